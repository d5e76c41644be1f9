-- Procedure spBCESGetResources: guid, name and type of the listed resources, by name (ValmeVel.Barcode.Synchronization GenerateResourceXMLHelper, for GetResources and SetResourceManifest).
CREATE PROCEDURE dbo.spBCESGetResources
    @ResourceGuids nvarchar(max)
AS
SET NOCOUNT ON
SELECT r.Guid AS ResourceGuid, r.Name, r.ResourceTypeGuid
FROM dbo.vResource r
JOIN dbo.fnBCESGuidList(@ResourceGuids) g ON g.Guid = r.Guid
ORDER BY r.Name, r.Guid

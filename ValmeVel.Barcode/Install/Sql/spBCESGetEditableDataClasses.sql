-- Procedure spBCESGetEditableDataClasses: the editable data classes a resource type (or a base of it) holds, limited to the listed ones unless the list is empty or NULL (ResourceTypeDataSet adapter, ResourceTypeDAL.GetEditableDataClasses, for ValmeVel.Barcode.Synchronization SyncHelper).
CREATE PROCEDURE dbo.spBCESGetEditableDataClasses
    @DataClassGuids nvarchar(max),
    @EditableResourceDataClassGuid uniqueidentifier,
    @ResourceTypeGuid uniqueidentifier
AS
SET NOCOUNT ON
SELECT DISTINCT d.DataClassGuid AS Guid
FROM dbo.ResourceTypeDataClass d
JOIN dbo.vItem i ON i.Guid = d.DataClassGuid AND i.ClassGuid = @EditableResourceDataClassGuid
WHERE (d.ResourceTypeGuid = @ResourceTypeGuid
       OR d.ResourceTypeGuid IN (SELECT BaseResourceTypeGuid FROM dbo.ResourceTypeHierarchy WHERE ResourceTypeGuid = @ResourceTypeGuid))
  AND (ISNULL(@DataClassGuids, '') = '' OR d.DataClassGuid IN (SELECT Guid FROM dbo.fnBCESGuidList(@DataClassGuids)))

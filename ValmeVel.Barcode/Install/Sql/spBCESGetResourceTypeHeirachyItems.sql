-- Procedure spBCESGetResourceTypeHeirachyItems: the resources of a type and of every type derived from it, names in the culture (ResourceTypeDataSet adapter, ResourceTypeDAL.GetResourceTypeHeirachyItems, for ValmeVel PickerDataSelectorProvider).
CREATE PROCEDURE dbo.spBCESGetResourceTypeHeirachyItems
    @ResourceTypeGuid uniqueidentifier,
    @Culture varchar(10)
AS
SET NOCOUNT ON
SELECT r.Guid, ISNULL(sc.String, r.Name) AS Name
FROM dbo.vResource r
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = r.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE r.ResourceTypeGuid = @ResourceTypeGuid
   OR r.ResourceTypeGuid IN (SELECT ResourceTypeGuid FROM dbo.ResourceTypeHierarchy WHERE BaseResourceTypeGuid = @ResourceTypeGuid)
ORDER BY Name

-- Procedure spBCESGetAllEditableResourceTypes: a resource type and every type derived from it, names in the culture (SyncProfileDataSet adapter, SyncProfileDAL.GetAllEditableResourceTypes, for ValmeVel SyncProfile).
CREATE PROCEDURE dbo.spBCESGetAllEditableResourceTypes
    @ParentResourceTypeGuid uniqueidentifier,
    @Culture varchar(10)
AS
SET NOCOUNT ON
SELECT i.Guid, ISNULL(sc.String, i.Name) AS Name
FROM dbo.vItem i
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = i.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE i.Guid = @ParentResourceTypeGuid
   OR i.Guid IN (SELECT ResourceTypeGuid FROM dbo.ResourceTypeHierarchy WHERE BaseResourceTypeGuid = @ParentResourceTypeGuid)
ORDER BY Name

-- Procedure spBCESGetAllEditableResourceAssociations: the editable association types held by every type derived from the base type and by the listed mandatory types, names in the culture (SyncProfileDataSet adapter, SyncProfileDAL.LoadAllEditableResourceAssociations, for ValmeVel SyncProfile).
CREATE PROCEDURE dbo.spBCESGetAllEditableResourceAssociations
    @Culture varchar(10),
    @EditableResourceAssociationTypeGuid uniqueidentifier,
    @BaseResourceTypeGuid uniqueidentifier,
    @MandatoryResourceTypes nvarchar(max)
AS
SET NOCOUNT ON
SELECT i.Guid, ISNULL(sc.String, i.Name) AS Name, i.Description
FROM dbo.vItem i
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = i.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE i.ClassGuid = @EditableResourceAssociationTypeGuid
  AND i.Guid IN (SELECT t.Guid FROM dbo.ResourceAssociationType t
                 WHERE t.ParentResourceTypeGuid = @BaseResourceTypeGuid
                    OR t.ParentResourceTypeGuid IN (SELECT ResourceTypeGuid FROM dbo.ResourceTypeHierarchy WHERE BaseResourceTypeGuid = @BaseResourceTypeGuid)
                    OR t.ParentResourceTypeGuid IN (SELECT Guid FROM dbo.fnBCESGuidList(@MandatoryResourceTypes)))
ORDER BY Name

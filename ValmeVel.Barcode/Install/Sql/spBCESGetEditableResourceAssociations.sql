-- Procedure spBCESGetEditableResourceAssociations: the editable association types a resource type (or a base of it) holds, limited to the listed ones unless the list is empty (ResourceTypeDataSet adapter, ResourceTypeDAL.GetEditableResourceAssociations, for ValmeVel.Barcode.Synchronization SyncHelper).
CREATE PROCEDURE dbo.spBCESGetEditableResourceAssociations
    @AssociationGuids nvarchar(max),
    @ResourceTypeGuid uniqueidentifier,
    @EditableResourceAssociationTypeGuid uniqueidentifier
AS
SET NOCOUNT ON
SELECT DISTINCT t.Guid
FROM dbo.ResourceAssociationType t
JOIN dbo.vItem i ON i.Guid = t.Guid AND i.ClassGuid = @EditableResourceAssociationTypeGuid
WHERE (t.ParentResourceTypeGuid = @ResourceTypeGuid
       OR t.ParentResourceTypeGuid IN (SELECT BaseResourceTypeGuid FROM dbo.ResourceTypeHierarchy WHERE ResourceTypeGuid = @ResourceTypeGuid))
  AND (ISNULL(@AssociationGuids, '') = '' OR t.Guid IN (SELECT Guid FROM dbo.fnBCESGuidList(@AssociationGuids)))

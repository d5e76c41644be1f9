-- Procedure spBCESGetAllEditableResourceDataClasses: the editable data classes of every type derived from the base type and of the listed mandatory types, names in the culture (SyncProfileDataSet adapter, SyncProfileDAL.LoadAllEditableResourceDataClasses, for ValmeVel SyncProfile).
CREATE PROCEDURE dbo.spBCESGetAllEditableResourceDataClasses
    @Culture varchar(10),
    @EditableResourceDataClassGuid uniqueidentifier,
    @BaseResourceTypeGuid uniqueidentifier,
    @MandatoryResourceTypes nvarchar(max)
AS
SET NOCOUNT ON
SELECT i.Guid, ISNULL(sc.String, i.Name) AS Name, i.Description
FROM dbo.vItem i
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = i.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE i.ClassGuid = @EditableResourceDataClassGuid
  AND i.Guid IN (SELECT d.DataClassGuid FROM dbo.ResourceTypeDataClass d
                 WHERE d.ResourceTypeGuid = @BaseResourceTypeGuid
                    OR d.ResourceTypeGuid IN (SELECT ResourceTypeGuid FROM dbo.ResourceTypeHierarchy WHERE BaseResourceTypeGuid = @BaseResourceTypeGuid)
                    OR d.ResourceTypeGuid IN (SELECT Guid FROM dbo.fnBCESGuidList(@MandatoryResourceTypes)))
ORDER BY Name

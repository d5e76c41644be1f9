-- Procedure spBuildResourceHierarchyTree: a resource type and every type derived from it, names in the culture, with their tree icon (ValmeVel TemplatePicker; spBCESGetDataClassAndAssociationTree).
CREATE PROCEDURE dbo.spBuildResourceHierarchyTree
    @ResourceTypeGuid uniqueidentifier,
    @Culture nvarchar(10)
AS
SET NOCOUNT ON
SELECT i.Guid AS _Guid, ISNULL(sc.String, i.Name) AS Name, '/Brareza/Images/icn20Item.gif' AS ImageUrl
FROM dbo.vItem i
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = i.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE i.Guid = @ResourceTypeGuid
   OR i.Guid IN (SELECT ResourceTypeGuid FROM dbo.ResourceTypeHierarchy WHERE BaseResourceTypeGuid = @ResourceTypeGuid)
ORDER BY Name

-- Procedure spBCESGetBarcodeAssetHierarchyTree: the resources of a type (and derived types) in the trustees' scope, each with the one of them it hangs under, names in the culture (ResourceTypeDataSet adapter, ResourceTypeDAL.GetBarcodeAssetHierarchyTree, for ValmeVel PickerDataSelectorProvider and Utils).
CREATE PROCEDURE dbo.spBCESGetBarcodeAssetHierarchyTree
    @ResourceTypeGuid uniqueidentifier,
    @TrusteeScope nvarchar(max),
    @Culture varchar(10)
AS
SET NOCOUNT ON
DECLARE @Tree TABLE (Guid uniqueidentifier NOT NULL PRIMARY KEY, Name nvarchar(255) NULL)

INSERT INTO @Tree
SELECT r.Guid, ISNULL(sc.String, r.Name)
FROM dbo.vResource r
JOIN dbo.fnBCESResourcesInScope(@TrusteeScope) s ON s.ResourceGuid = r.Guid
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = r.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE r.ResourceTypeGuid = @ResourceTypeGuid
   OR r.ResourceTypeGuid IN (SELECT ResourceTypeGuid FROM dbo.ResourceTypeHierarchy WHERE BaseResourceTypeGuid = @ResourceTypeGuid)

SELECT t.Guid, t.Name,
       (SELECT TOP 1 a.ParentResourceGuid
        FROM dbo.ResourceAssociation a
        JOIN @Tree p ON p.Guid = a.ParentResourceGuid
        WHERE a.ChildResourceGuid = t.Guid AND a.ParentResourceGuid <> t.Guid) AS ParentGuid
FROM @Tree t
ORDER BY t.Name

-- Procedure spBCESGetResourceTypeFolderHierarchy: the console folders holding the listed resource types and all folders above them, names in the culture (ValmeVel.Barcode.Synchronization GetFolders).
CREATE PROCEDURE dbo.spBCESGetResourceTypeFolderHierarchy
    @ResourceTypeGuids nvarchar(max),
    @Culture nvarchar(10)
AS
SET NOCOUNT ON;
WITH Folders (Guid) AS (
    SELECT i.ParentFolderGuid
    FROM dbo.vItem i
    JOIN dbo.fnBCESGuidList(@ResourceTypeGuids) g ON g.Guid = i.Guid
    WHERE i.ParentFolderGuid IS NOT NULL
    UNION ALL
    SELECT i.ParentFolderGuid
    FROM dbo.vItem i
    JOIN Folders f ON f.Guid = i.Guid
    WHERE i.ParentFolderGuid IS NOT NULL)
SELECT DISTINCT i.Guid AS guid, ISNULL(sc.String, i.Name) AS Name, i.ParentFolderGuid
FROM Folders f
JOIN dbo.vItem i ON i.Guid = f.Guid
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = i.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'

-- Procedure spBCESGetResourceTypeKeysList: the resource type keys (merge keys), names in the culture, with the names of the types each applies to (ResourceTypeDataSet adapter, ResourceTypeDAL.GetResourceTypeKeysList, for ValmeVel MergeSettings).
CREATE PROCEDURE dbo.spBCESGetResourceTypeKeysList
    @Culture varchar(10)
AS
SET NOCOUNT ON
SELECT k.Guid, ISNULL(ks.String, k.Name) AS Name,
       ISNULL(STUFF((SELECT N', ' + ISNULL(ts.String, t.Name)
                     FROM dbo.ResourceTypeKey kt
                     JOIN dbo.vItem t ON t.Guid = kt.ResourceTypeGuid
                     LEFT JOIN dbo.StringCache ts ON ts.BaseGuid = t.Guid AND ts.Culture = @Culture AND ts.StringRef = 'item.name'
                     WHERE kt.Guid = k.Guid
                     ORDER BY ISNULL(ts.String, t.Name)
                     FOR XML PATH(''), TYPE).value('.', 'nvarchar(max)'), 1, 2, N''), N'') AS Types
FROM dbo.vItem k
LEFT JOIN dbo.StringCache ks ON ks.BaseGuid = k.Guid AND ks.Culture = @Culture AND ks.StringRef = 'item.name'
WHERE k.Guid IN (SELECT Guid FROM dbo.ResourceTypeKey)
ORDER BY Name

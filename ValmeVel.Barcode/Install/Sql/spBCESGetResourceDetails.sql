-- Procedure spBCESGetResourceDetails: the listed resources with name and type name in the culture (SyncProfileDataSet adapter, SyncProfileDAL.LoadResourceDetails, for ValmeVel SyncProfile).
CREATE PROCEDURE dbo.spBCESGetResourceDetails
    @ResourceGuids nvarchar(max),
    @Culture varchar(10)
AS
SET NOCOUNT ON
SELECT r.Guid AS _ResourceGuid, ISNULL(rs.String, r.Name) AS Name, ISNULL(ISNULL(ts.String, t.Name), '') AS ResourceTypeName
FROM dbo.vResource r
JOIN dbo.fnBCESGuidList(@ResourceGuids) g ON g.Guid = r.Guid
LEFT JOIN dbo.vItem t ON t.Guid = r.ResourceTypeGuid
LEFT JOIN dbo.StringCache rs ON rs.BaseGuid = r.Guid AND rs.Culture = @Culture AND rs.StringRef = 'item.name'
LEFT JOIN dbo.StringCache ts ON ts.BaseGuid = r.ResourceTypeGuid AND ts.Culture = @Culture AND ts.StringRef = 'item.name'
ORDER BY Name

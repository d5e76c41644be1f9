-- Procedure spBCESGetSyncProfiles: every sync profile item (class BarcodeSyncProfile), Guid and name in the culture (ValmeVel AddToExportList; spGARRERIXGetSyncProfiles).
CREATE PROCEDURE dbo.spBCESGetSyncProfiles
    @Culture nvarchar(10)
AS
SET NOCOUNT ON
SELECT i.Guid, ISNULL(sc.String, i.Name) AS Name
FROM dbo.vItem i
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = i.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE i.ClassGuid = 'fe55cae3-40c0-4ce6-aae0-4a9ae856cdd5'
ORDER BY Name

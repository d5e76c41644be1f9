-- Procedure spBCESGetNameVersionSelectorData: each committed batch's name of a resource, oldest upload first (resource names have no translations; @Culture is taken as the other selectors take it); column 1 is the "<batch>_<resource>" key (ValmeVel VersionSelector's name conflict, VersionSelectorDAL).
CREATE PROCEDURE dbo.spBCESGetNameVersionSelectorData
    @ResourceGuid uniqueidentifier,
    @Culture nvarchar(10)
AS
SET NOCOUNT ON
SELECT r.BatchGuid,
       CAST(r.BatchGuid AS nvarchar(36)) + '_' + CAST(r.ResourceGuid AS nvarchar(36)) AS _Id,
       ISNULL(r.Name, '') AS Name,
       b.DateUploaded, b.UserId, b.DeviceName
FROM dbo.BarcodeResource r
JOIN dbo.BarcodeBatch b ON b.Guid = r.BatchGuid
WHERE r.ResourceGuid = @ResourceGuid
ORDER BY b.DateUploaded, r.BatchGuid

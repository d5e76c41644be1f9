-- Procedure spBCESGetDataClassVersionSelectorData: each committed batch's rows of one data class of a resource, the given batch first; column 1 is the "<batch>_<row>" key (ValmeVel VersionSelector).
CREATE PROCEDURE dbo.spBCESGetDataClassVersionSelectorData
    @ResourceGuid uniqueidentifier,
    @BatchGuid uniqueidentifier,
    @DCGuid uniqueidentifier,
    @Culture nvarchar(10)
AS
SET NOCOUNT ON
SELECT d.BatchGuid,
       CAST(d.BatchGuid AS nvarchar(36)) + '_' + CAST(d.InstanceId AS nvarchar(20)) AS _Id,
       ISNULL(STUFF((SELECT N'; ' + v.ShortName + N': ' + ISNULL(v.Value, N'')
                     FROM dbo.BarcodeDataClassColumnValue v
                     WHERE v.DataClassInstanceId = d.InstanceId
                     ORDER BY LEN(v.ShortName), v.ShortName
                     FOR XML PATH(''), TYPE).value('.', 'nvarchar(max)'), 1, 2, N''), N'') AS Value,
       b.DateUploaded, b.UserId, b.DeviceName
FROM dbo.BarcodeDataClass d
JOIN dbo.BarcodeBatch b ON b.Guid = d.BatchGuid
WHERE d.ResourceGuid = @ResourceGuid AND d.DataClassGuid = @DCGuid
ORDER BY CASE WHEN d.BatchGuid = @BatchGuid THEN 0 ELSE 1 END, b.DateUploaded, d.InstanceId

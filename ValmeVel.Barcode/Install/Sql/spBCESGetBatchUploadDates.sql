-- Procedure spBCESGetBatchUploadDates: the listed committed batches with their upload dates, oldest first, the order they are processed in (ValmeVel ProcessRequest.GetBatchUploadDates).
CREATE PROCEDURE dbo.spBCESGetBatchUploadDates
    @batchGuids nvarchar(max)
AS
SET NOCOUNT ON
SELECT b.Guid, b.DateUploaded
FROM dbo.BarcodeBatch b
JOIN dbo.fnBCESGuidList(@batchGuids) g ON g.Guid = b.Guid
ORDER BY b.DateUploaded, b.Guid

-- Procedure spGARRERIXResolveResourceDataClassConflict: drops a data class of a resource from the rejected batches the caller put in #BarcodeResolveResourceDataClassBatchGuid (BatchConflictManager.ResolveResourceConflicts, from ValmeVel VersionSelector).
CREATE PROCEDURE dbo.spGARRERIXResolveResourceDataClassConflict
    @ResourceGuid uniqueidentifier,
    @DataClass uniqueidentifier
AS
SET NOCOUNT ON
DELETE v
FROM dbo.BarcodeDataClassColumnValue v
JOIN dbo.BarcodeDataClass d ON d.InstanceId = v.DataClassInstanceId
WHERE d.ResourceGuid = @ResourceGuid AND d.DataClassGuid = @DataClass
  AND d.BatchGuid IN (SELECT BatchGuid FROM #BarcodeResolveResourceDataClassBatchGuid)

DELETE FROM dbo.BarcodeDataClass
WHERE ResourceGuid = @ResourceGuid AND DataClassGuid = @DataClass
  AND BatchGuid IN (SELECT BatchGuid FROM #BarcodeResolveResourceDataClassBatchGuid)

UPDATE dbo.BarcodeDataClass SET Conflict = 0 WHERE ResourceGuid = @ResourceGuid AND DataClassGuid = @DataClass

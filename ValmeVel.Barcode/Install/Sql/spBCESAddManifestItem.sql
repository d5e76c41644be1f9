-- Procedure spBCESAddManifestItem: records one resource the device holds, with the device's hash (ValmeVel.Barcode.Synchronization SetResourceManifest, one EXEC per resource).
CREATE PROCEDURE dbo.spBCESAddManifestItem
    @ProcessGuid uniqueidentifier,
    @BatchGuid uniqueidentifier,
    @ResourceGuid uniqueidentifier,
    @ResourceTypeGuid uniqueidentifier,
    @DeviceMD5 nvarchar(50)
AS
SET NOCOUNT ON
UPDATE dbo.BarcodeDeviceManifest
SET BatchGuid = @BatchGuid, ResourceTypeGuid = @ResourceTypeGuid, DeviceMD5 = @DeviceMD5
WHERE ProcessGuid = @ProcessGuid AND ResourceGuid = @ResourceGuid

IF @@ROWCOUNT = 0
    INSERT INTO dbo.BarcodeDeviceManifest (ProcessGuid, ResourceGuid, BatchGuid, ResourceTypeGuid, DeviceMD5)
    VALUES (@ProcessGuid, @ResourceGuid, @BatchGuid, @ResourceTypeGuid, @DeviceMD5)

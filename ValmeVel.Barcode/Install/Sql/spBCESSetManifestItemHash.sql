-- Procedure spBCESSetManifestItemHash: stores the server's hash of a resource the device holds (ValmeVel.Barcode.Synchronization GenerateResourceXMLHelper, from SetResourceManifest).
CREATE PROCEDURE dbo.spBCESSetManifestItemHash
    @ProcessGuid uniqueidentifier,
    @ResourceGuid uniqueidentifier,
    @ServerMD5 nvarchar(50)
AS
SET NOCOUNT ON
UPDATE dbo.BarcodeDeviceManifest
SET ServerMD5 = @ServerMD5
WHERE ProcessGuid = @ProcessGuid AND ResourceGuid = @ResourceGuid

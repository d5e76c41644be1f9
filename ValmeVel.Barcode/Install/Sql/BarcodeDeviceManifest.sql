-- Table BarcodeDeviceManifest: the resources and hashes a device holds, per download process (EF entity BarcodeDeviceManifest; spBCESAddManifestItem, spBCESSetManifestItemHash, spBCESGetProfileResourceDeltaManifest, BarcodeDeviceManifestDAL).
CREATE TABLE dbo.BarcodeDeviceManifest (
    ProcessGuid uniqueidentifier NOT NULL,
    ResourceGuid uniqueidentifier NOT NULL,
    BatchGuid uniqueidentifier NOT NULL,
    ResourceTypeGuid uniqueidentifier NOT NULL,
    DeviceMD5 nvarchar(50) NULL,
    ServerMD5 nvarchar(50) NULL,
    PRIMARY KEY (ProcessGuid, ResourceGuid))

-- Procedure spBCESGetProfileResourceDeltaManifest: what a device must add (1), update (2) or delete (3) against the manifest it sent for the process, then the types of the resources sent (BarcodeSyncProfile.GetCompleteDeltaResources, for ValmeVel.Barcode.Synchronization GetResourceDeltaManifest).
CREATE PROCEDURE dbo.spBCESGetProfileResourceDeltaManifest
    @ProcessGuid uniqueidentifier,
    @ProfileGuid uniqueidentifier,
    @AssociationLevel int,
    @Culture varchar(10),
    @TrusteeScope nvarchar(max),
    @UserSpecifiedResources xml = NULL
AS
SET NOCOUNT ON
DECLARE @Profile TABLE (ResourceGuid uniqueidentifier NOT NULL PRIMARY KEY, ResourceTypeGuid uniqueidentifier NOT NULL)
DECLARE @Delta TABLE (ResourceTypeGuid uniqueidentifier NOT NULL, ResourceGuid uniqueidentifier NOT NULL, Action int NOT NULL)

INSERT INTO @Profile
SELECT ResourceGuid, ResourceTypeGuid FROM dbo.fnBCESProfileResources(@ProfileGuid, @AssociationLevel, @TrusteeScope, @UserSpecifiedResources)

INSERT INTO @Delta
SELECT p.ResourceTypeGuid, p.ResourceGuid, CASE WHEN m.ResourceGuid IS NULL THEN 1 ELSE 2 END
FROM @Profile p
LEFT JOIN dbo.BarcodeDeviceManifest m ON m.ProcessGuid = @ProcessGuid AND m.ResourceGuid = p.ResourceGuid
WHERE m.ResourceGuid IS NULL OR ISNULL(m.DeviceMD5, '') <> ISNULL(m.ServerMD5, '')
UNION ALL
SELECT m.ResourceTypeGuid, m.ResourceGuid, 3
FROM dbo.BarcodeDeviceManifest m
WHERE m.ProcessGuid = @ProcessGuid AND m.ResourceGuid NOT IN (SELECT ResourceGuid FROM @Profile)

SELECT ResourceTypeGuid, ResourceGuid, Action FROM @Delta ORDER BY ResourceTypeGuid, ResourceGuid
SELECT DISTINCT ResourceTypeGuid FROM @Delta WHERE Action <> 3

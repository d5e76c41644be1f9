-- Procedure spBCESGetProfileResources: the full download manifest of a sync profile, every resource new to the device (Action 1), by type (BarcodeSyncProfile.GetCompleteResources, for ValmeVel.Barcode.Synchronization GetResourceManifest).
CREATE PROCEDURE dbo.spBCESGetProfileResources
    @ProfileGuid uniqueidentifier,
    @AssociationLevel int,
    @Culture varchar(10),
    @TrusteeScope nvarchar(max),
    @UserSpecifiedResources xml = NULL
AS
SET NOCOUNT ON
SELECT ResourceTypeGuid, ResourceGuid, 1 AS Action
FROM dbo.fnBCESProfileResources(@ProfileGuid, @AssociationLevel, @TrusteeScope, @UserSpecifiedResources)
ORDER BY ResourceTypeGuid, ResourceGuid

-- Procedure spBCESGetProfileResourceCount: how many resources a sync profile downloads (BarcodeSyncProfile.GetCompleteResourceCount, for ValmeVel.Barcode.Synchronization CheckDeviceMemory and ValmeVel's profile pages).
CREATE PROCEDURE dbo.spBCESGetProfileResourceCount
    @ProfileGuid uniqueidentifier,
    @AssociationLevel int,
    @TrusteeScope nvarchar(max),
    @UserSpecifiedResources xml = NULL
AS
SET NOCOUNT ON
SELECT COUNT(*) FROM dbo.fnBCESProfileResources(@ProfileGuid, @AssociationLevel, @TrusteeScope, @UserSpecifiedResources)

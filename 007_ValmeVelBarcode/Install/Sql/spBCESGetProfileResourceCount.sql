-- Procedure spBCESGetProfileResourceCount: how many resources a sync profile downloads (BarcodeSyncProfile.GetCompleteResourceCount, for 003 CheckDeviceMemory and 011's profile pages).
CREATE PROCEDURE dbo.spBCESGetProfileResourceCount
    @ProfileGuid uniqueidentifier,
    @AssociationLevel int,
    @TrusteeScope nvarchar(max),
    @UserSpecifiedResources xml = NULL
AS
SET NOCOUNT ON
SELECT COUNT(*) FROM dbo.fnBCESProfileResources(@ProfileGuid, @AssociationLevel, @TrusteeScope, @UserSpecifiedResources)

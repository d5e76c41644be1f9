-- Procedure spGARRERIXGetSyncProfiles: the sync profiles, as spBCESGetSyncProfiles gives them (SyncProfileManager.GetProfileList, for ValmeVel.Barcode.Synchronization GetProfileList and ValmeVel).
CREATE PROCEDURE dbo.spGARRERIXGetSyncProfiles
    @Culture varchar(10)
AS
SET NOCOUNT ON
EXEC dbo.spBCESGetSyncProfiles @Culture

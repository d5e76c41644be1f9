-- Procedure spGARRERIXGetSyncProfiles: the sync profiles, as spBCESGetSyncProfiles gives them (SyncProfileManager.GetProfileList, for 003 GetProfileList and 011).
CREATE PROCEDURE dbo.spGARRERIXGetSyncProfiles
    @Culture varchar(10)
AS
SET NOCOUNT ON
EXEC dbo.spBCESGetSyncProfiles @Culture

-- Procedure spBCESInsertAudit: one audit history row for each data class and association type an upload changed on a resource (BarcodeNseCallbackHandler.OnMessage).
CREATE PROCEDURE dbo.spBCESInsertAudit
    @user nvarchar(200),
    @machine nvarchar(200),
    @ParentResourceGuid uniqueidentifier,
    @TypeGuids ntext
AS
SET NOCOUNT ON
INSERT INTO dbo.BarcodeAuditHistory (ResourceGuid, TypeGuid, UserName, Machine)
SELECT @ParentResourceGuid, g.Guid, @user, @machine
FROM dbo.fnBCESGuidList(CAST(@TypeGuids AS nvarchar(max))) g

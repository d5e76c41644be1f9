-- Procedure spBCESResolveNameConflict: every batch takes the resource name the accepted batch gives, then the resource is evaluated again (ValmeVel VersionSelector.ResolveNameConflict).
CREATE PROCEDURE dbo.spBCESResolveNameConflict
    @ResourceGuid uniqueidentifier,
    @BatchGuid uniqueidentifier
AS
SET NOCOUNT ON
UPDATE r
SET Name = a.Name
FROM dbo.BarcodeResource r
JOIN dbo.BarcodeResource a ON a.ResourceGuid = r.ResourceGuid AND a.BatchGuid = @BatchGuid
WHERE r.ResourceGuid = @ResourceGuid

EXEC dbo.spGARRERIXEvaluateConflictsForResource @ResourceGuid

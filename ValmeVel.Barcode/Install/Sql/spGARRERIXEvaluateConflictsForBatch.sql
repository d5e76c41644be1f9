-- Procedure spGARRERIXEvaluateConflictsForBatch: evaluates conflicts for the batches queued now, then takes them off BarcodeBatchQueue; later rows wait for the next pass (BatchEvaluationManager.Evaluate).
CREATE PROCEDURE dbo.spGARRERIXEvaluateConflictsForBatch
AS
SET NOCOUNT ON
DECLARE @Queued TABLE (Guid uniqueidentifier NOT NULL PRIMARY KEY)
INSERT INTO @Queued SELECT Guid FROM dbo.BarcodeBatchQueue
IF NOT EXISTS (SELECT 1 FROM @Queued) RETURN

-- Conflicts lie between batches, so a queued batch changes the state of the others too: all are evaluated.
EXEC dbo.spGARRERIXEvaluateConflicts

DELETE q FROM dbo.BarcodeBatchQueue q JOIN @Queued d ON d.Guid = q.Guid

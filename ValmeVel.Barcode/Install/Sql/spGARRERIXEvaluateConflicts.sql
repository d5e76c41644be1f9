-- Procedure spGARRERIXEvaluateConflicts: evaluates the conflicts of every committed batch (BatchConflictManager.EvaluateAllBatches, from ValmeVel Global.asax; spGARRERIXEvaluateConflictsForBatch).
CREATE PROCEDURE dbo.spGARRERIXEvaluateConflicts
AS
SET NOCOUNT ON
EXEC dbo.spGARRERIXEvaluateConflictsForResource NULL

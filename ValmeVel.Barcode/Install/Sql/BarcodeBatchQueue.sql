-- Table BarcodeBatchQueue: batches waiting for conflict evaluation, Guid.Empty meaning all (EF entity BarcodeBatchQueue; BatchEvaluationManager, spGARRERIXEvaluateConflictsForBatch).
CREATE TABLE dbo.BarcodeBatchQueue (
    Guid uniqueidentifier NOT NULL PRIMARY KEY)

-- Table BarcodeBatch_InProgress: a batch while its upload is still coming in (EF entity BarcodeBatch_InProgress; BatchConflictManager.BeginBatch, BatchConflictManagerDAL commit).
CREATE TABLE dbo.BarcodeBatch_InProgress (
    Guid uniqueidentifier NOT NULL PRIMARY KEY,
    DateUploaded datetime NOT NULL,
    DeviceId nvarchar(100) NOT NULL,
    DeviceName nvarchar(100) NULL,
    UserId nvarchar(200) NOT NULL,
    ProfileGuid uniqueidentifier NULL)

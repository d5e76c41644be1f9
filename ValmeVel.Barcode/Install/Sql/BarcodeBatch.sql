-- Table BarcodeBatch: an uploaded batch once committed from BarcodeBatch_InProgress (EF entity BarcodeBatch; BatchConflictManagerDAL, the spGARRERIX procedures).
CREATE TABLE dbo.BarcodeBatch (
    Guid uniqueidentifier NOT NULL PRIMARY KEY,
    DateUploaded datetime NOT NULL,
    DeviceId nvarchar(100) NOT NULL,
    DeviceName nvarchar(100) NULL,
    UserId nvarchar(200) NOT NULL,
    ProfileGuid uniqueidentifier NULL,
    Accepted bit NOT NULL,
    Conflicts int NULL)

-- Table BarcodeDataClass_InProgress: a data class row of a batch still uploading; InstanceId is made here and read back after SaveChanges (EF entity BarcodeDataClass_InProgress; BatchConflictManager.AddDataClassRow).
CREATE TABLE dbo.BarcodeDataClass_InProgress (
    InstanceId bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BatchGuid uniqueidentifier NOT NULL,
    ResourceGuid uniqueidentifier NOT NULL,
    DataClassGuid uniqueidentifier NOT NULL,
    Action tinyint NULL)

-- Table BarcodeDataClass: one data class row of a resource in a committed batch; InstanceId is copied from BarcodeDataClass_InProgress (EF entity BarcodeDataClass; BatchConflictManagerDAL, the spGARRERIX procedures).
CREATE TABLE dbo.BarcodeDataClass (
    InstanceId bigint NOT NULL PRIMARY KEY,
    BatchGuid uniqueidentifier NOT NULL,
    ResourceGuid uniqueidentifier NOT NULL,
    DataClassGuid uniqueidentifier NOT NULL,
    Action tinyint NULL,
    Conflict tinyint NOT NULL,
    [Exists] bit NOT NULL)

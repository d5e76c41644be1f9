-- Table BarcodeDataClassColumnValue_InProgress: the column values of a BarcodeDataClass_InProgress row (EF entity BarcodeDataClassColumnValue_InProgress; BatchConflictManager.AddDataClassColumnValue).
CREATE TABLE dbo.BarcodeDataClassColumnValue_InProgress (
    DataClassInstanceId bigint NOT NULL,
    ShortName nvarchar(100) NOT NULL,
    Value nvarchar(max) NULL,
    Hash int NULL,
    PRIMARY KEY (DataClassInstanceId, ShortName))

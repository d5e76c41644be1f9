-- Table BarcodeDataClassColumnValue: the column values of a BarcodeDataClass row (EF entity BarcodeDataClassColumnValue; BatchConflictManagerDAL, the spGARRERIX procedures).
CREATE TABLE dbo.BarcodeDataClassColumnValue (
    DataClassInstanceId bigint NOT NULL,
    ShortName nvarchar(100) NOT NULL,
    Value nvarchar(max) NULL,
    Hash int NULL,
    PRIMARY KEY (DataClassInstanceId, ShortName))

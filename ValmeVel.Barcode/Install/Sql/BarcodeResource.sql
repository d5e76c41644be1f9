-- Table BarcodeResource: one resource as a committed batch uploaded it, with its conflict state (EF entity BarcodeResource; BatchConflictManagerDAL, BarcodeBatchDAL, the spGARRERIX procedures).
CREATE TABLE dbo.BarcodeResource (
    BatchGuid uniqueidentifier NOT NULL,
    ResourceGuid uniqueidentifier NOT NULL,
    ResourceTypeGuid uniqueidentifier NOT NULL,
    OwnerNS uniqueidentifier NULL,
    Version nvarchar(50) NULL,
    Name nvarchar(255) NULL,
    Action tinyint NULL,
    Conflict tinyint NOT NULL,
    [Exists] bit NOT NULL,
    PRIMARY KEY (BatchGuid, ResourceGuid))

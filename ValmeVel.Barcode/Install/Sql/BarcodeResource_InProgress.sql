-- Table BarcodeResource_InProgress: a resource of a batch still uploading (EF entity BarcodeResource_InProgress; BatchConflictManagerDAL.AddResourceToInProgressBatchTable and commit).
CREATE TABLE dbo.BarcodeResource_InProgress (
    BatchGuid uniqueidentifier NOT NULL,
    ResourceGuid uniqueidentifier NOT NULL,
    ResourceTypeGuid uniqueidentifier NOT NULL,
    OwnerNS uniqueidentifier NULL,
    Version nvarchar(50) NULL,
    Name nvarchar(255) NULL,
    Action tinyint NULL,
    PRIMARY KEY (BatchGuid, ResourceGuid))

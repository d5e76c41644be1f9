-- Table BarcodeAssociation_InProgress: an association type of a resource in a batch still uploading; InstanceId is made here (EF entity BarcodeAssociation_InProgress; BatchConflictManager.AddAssociation).
CREATE TABLE dbo.BarcodeAssociation_InProgress (
    InstanceId bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BatchGuid uniqueidentifier NOT NULL,
    ResourceGuid uniqueidentifier NOT NULL,
    AssociationGuid uniqueidentifier NOT NULL,
    Action tinyint NULL)

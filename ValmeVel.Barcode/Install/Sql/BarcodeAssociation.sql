-- Table BarcodeAssociation: one association type of a resource in a committed batch; InstanceId is copied from BarcodeAssociation_InProgress (EF entity BarcodeAssociation; BatchConflictManagerDAL, the spGARRERIX procedures).
CREATE TABLE dbo.BarcodeAssociation (
    InstanceId bigint NOT NULL PRIMARY KEY,
    BatchGuid uniqueidentifier NOT NULL,
    ResourceGuid uniqueidentifier NOT NULL,
    AssociationGuid uniqueidentifier NOT NULL,
    Action tinyint NULL,
    Conflict tinyint NOT NULL)

-- Table BarcodeAssociationValue_InProgress: the child resources of a BarcodeAssociation_InProgress row (EF entity BarcodeAssociationValue_InProgress; BatchConflictManager.AddAssociationValueToDb).
CREATE TABLE dbo.BarcodeAssociationValue_InProgress (
    AssociationInstanceId bigint NOT NULL,
    ChildResourceGuid uniqueidentifier NOT NULL,
    PRIMARY KEY (AssociationInstanceId, ChildResourceGuid))

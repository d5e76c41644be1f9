-- Table BarcodeAssociationValue: the child resources of a BarcodeAssociation row (EF entity BarcodeAssociationValue; BatchConflictManagerDAL, the spGARRERIX procedures).
CREATE TABLE dbo.BarcodeAssociationValue (
    AssociationInstanceId bigint NOT NULL,
    ChildResourceGuid uniqueidentifier NOT NULL,
    PRIMARY KEY (AssociationInstanceId, ChildResourceGuid))

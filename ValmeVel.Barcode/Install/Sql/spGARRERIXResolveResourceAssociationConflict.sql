-- Procedure spGARRERIXResolveResourceAssociationConflict: drops an association of a resource from the rejected batches the caller put in #BarcodeResolveResourceAssociationBatchGuid (BatchConflictManager.ResolveResourceConflicts, from ValmeVel VersionSelector).
CREATE PROCEDURE dbo.spGARRERIXResolveResourceAssociationConflict
    @ResourceGuid uniqueidentifier,
    @Association uniqueidentifier
AS
SET NOCOUNT ON
DELETE v
FROM dbo.BarcodeAssociationValue v
JOIN dbo.BarcodeAssociation a ON a.InstanceId = v.AssociationInstanceId
WHERE a.ResourceGuid = @ResourceGuid AND a.AssociationGuid = @Association
  AND a.BatchGuid IN (SELECT BatchGuid FROM #BarcodeResolveResourceAssociationBatchGuid)

DELETE FROM dbo.BarcodeAssociation
WHERE ResourceGuid = @ResourceGuid AND AssociationGuid = @Association
  AND BatchGuid IN (SELECT BatchGuid FROM #BarcodeResolveResourceAssociationBatchGuid)

UPDATE dbo.BarcodeAssociation SET Conflict = 0 WHERE ResourceGuid = @ResourceGuid AND AssociationGuid = @Association

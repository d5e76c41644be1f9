-- Procedure spGARRERIXGetBatchResourceDetail: one resource as one committed batch gives it: the resource, its data classes, their values by row, its associations and their children (BatchConflictManager.GetResourceDetail, from ValmeVel ResourceDetailsPicker and VersionSelector).
CREATE PROCEDURE dbo.spGARRERIXGetBatchResourceDetail
    @BatchGuid uniqueidentifier,
    @ResourceGuid uniqueidentifier
AS
SET NOCOUNT ON
SELECT Name, ResourceTypeGuid, Conflict
FROM dbo.BarcodeResource
WHERE BatchGuid = @BatchGuid AND ResourceGuid = @ResourceGuid

SELECT DataClassGuid, Conflict
FROM dbo.BarcodeDataClass
WHERE BatchGuid = @BatchGuid AND ResourceGuid = @ResourceGuid
ORDER BY DataClassGuid, InstanceId

SELECT d.BatchGuid, d.DataClassGuid, d.InstanceId AS RowId, ISNULL(d.Action, 0) AS Action, v.ShortName, v.Value
FROM dbo.BarcodeDataClass d
LEFT JOIN dbo.BarcodeDataClassColumnValue v ON v.DataClassInstanceId = d.InstanceId
WHERE d.BatchGuid = @BatchGuid AND d.ResourceGuid = @ResourceGuid
ORDER BY d.DataClassGuid, d.InstanceId, v.ShortName

SELECT AssociationGuid, Conflict
FROM dbo.BarcodeAssociation
WHERE BatchGuid = @BatchGuid AND ResourceGuid = @ResourceGuid
ORDER BY AssociationGuid, InstanceId

SELECT a.BatchGuid, a.AssociationGuid, v.ChildResourceGuid
FROM dbo.BarcodeAssociation a
LEFT JOIN dbo.BarcodeAssociationValue v ON v.AssociationInstanceId = a.InstanceId
WHERE a.BatchGuid = @BatchGuid AND a.ResourceGuid = @ResourceGuid
ORDER BY a.AssociationGuid, a.InstanceId

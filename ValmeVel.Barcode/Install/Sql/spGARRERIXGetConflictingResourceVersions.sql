-- Procedure spGARRERIXGetConflictingResourceVersions: every committed batch's version of a resource in six sets, Batch to AssociationValue, for the conflict resolution log (ConflictedResourcesLogWriter, from BatchConflictManager.ResolveResourceConflicts).
CREATE PROCEDURE dbo.spGARRERIXGetConflictingResourceVersions
    @ResourceGuid uniqueidentifier
AS
SET NOCOUNT ON
SELECT b.Guid AS BatchGuid, b.DeviceId, b.DeviceName, b.UserId, b.DateUploaded
FROM dbo.BarcodeBatch b
WHERE b.Guid IN (SELECT BatchGuid FROM dbo.BarcodeResource WHERE ResourceGuid = @ResourceGuid)
ORDER BY b.DateUploaded

SELECT BatchGuid, ResourceGuid, ResourceTypeGuid, Name, OwnerNS
FROM dbo.BarcodeResource
WHERE ResourceGuid = @ResourceGuid

SELECT BatchGuid, ResourceGuid, DataClassGuid, InstanceId AS RowId
FROM dbo.BarcodeDataClass
WHERE ResourceGuid = @ResourceGuid
ORDER BY DataClassGuid, InstanceId

SELECT d.BatchGuid, d.ResourceGuid, d.DataClassGuid, d.InstanceId AS RowId, v.ShortName, v.Value
FROM dbo.BarcodeDataClass d
JOIN dbo.BarcodeDataClassColumnValue v ON v.DataClassInstanceId = d.InstanceId
WHERE d.ResourceGuid = @ResourceGuid
ORDER BY d.DataClassGuid, d.InstanceId, v.ShortName

SELECT BatchGuid, ResourceGuid, AssociationGuid
FROM dbo.BarcodeAssociation
WHERE ResourceGuid = @ResourceGuid
ORDER BY AssociationGuid

SELECT a.BatchGuid, a.ResourceGuid, a.AssociationGuid, v.ChildResourceGuid
FROM dbo.BarcodeAssociation a
LEFT JOIN dbo.BarcodeAssociationValue v ON v.AssociationInstanceId = a.InstanceId
WHERE a.ResourceGuid = @ResourceGuid
ORDER BY a.AssociationGuid

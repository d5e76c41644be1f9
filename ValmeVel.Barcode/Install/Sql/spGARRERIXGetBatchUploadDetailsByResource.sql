-- Procedure spGARRERIXGetBatchUploadDetailsByResource: the listed resources of a committed batch in seven sets, from which the accept NSE is built (BatchConflictManager.AcceptBatchByResource, from ValmeVel ProcessRequest).
CREATE PROCEDURE dbo.spGARRERIXGetBatchUploadDetailsByResource
    @BatchGuid uniqueidentifier,
    @Resources nvarchar(max)
AS
SET NOCOUNT ON
DECLARE @List TABLE (ResourceGuid uniqueidentifier NOT NULL PRIMARY KEY)
INSERT INTO @List SELECT Guid FROM dbo.fnBCESGuidList(@Resources)

-- 0 resources
SELECT r.ResourceGuid, r.ResourceTypeGuid, r.Name, r.OwnerNS
FROM dbo.BarcodeResource r JOIN @List l ON l.ResourceGuid = r.ResourceGuid
WHERE r.BatchGuid = @BatchGuid
ORDER BY r.ResourceGuid

-- 1 data class column values
SELECT d.ResourceGuid, d.DataClassGuid, d.InstanceId AS RowId, v.ShortName, v.Value
FROM dbo.BarcodeDataClass d
JOIN @List l ON l.ResourceGuid = d.ResourceGuid
JOIN dbo.BarcodeDataClassColumnValue v ON v.DataClassInstanceId = d.InstanceId
WHERE d.BatchGuid = @BatchGuid
ORDER BY d.DataClassGuid, d.InstanceId

-- 2 associations, one row per child
SELECT a.ResourceGuid, a.AssociationGuid, v.ChildResourceGuid
FROM dbo.BarcodeAssociation a
JOIN @List l ON l.ResourceGuid = a.ResourceGuid
LEFT JOIN dbo.BarcodeAssociationValue v ON v.AssociationInstanceId = a.InstanceId
WHERE a.BatchGuid = @BatchGuid

-- 3 data classes
SELECT DISTINCT d.DataClassGuid
FROM dbo.BarcodeDataClass d JOIN @List l ON l.ResourceGuid = d.ResourceGuid
WHERE d.BatchGuid = @BatchGuid

-- 4 the batch
SELECT DeviceId, DeviceName, UserId, ProfileGuid
FROM dbo.BarcodeBatch
WHERE Guid = @BatchGuid

-- 5 data class rows
SELECT d.DataClassGuid, d.InstanceId AS RowId
FROM dbo.BarcodeDataClass d JOIN @List l ON l.ResourceGuid = d.ResourceGuid
WHERE d.BatchGuid = @BatchGuid
ORDER BY d.DataClassGuid, d.InstanceId

-- 6 association values
SELECT a.ResourceGuid, a.AssociationGuid, v.ChildResourceGuid
FROM dbo.BarcodeAssociation a
JOIN @List l ON l.ResourceGuid = a.ResourceGuid
JOIN dbo.BarcodeAssociationValue v ON v.AssociationInstanceId = a.InstanceId
WHERE a.BatchGuid = @BatchGuid

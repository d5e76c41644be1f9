-- Procedure spGARRERIXEvaluateConflictsForResource: marks, for one resource (all when NULL), which names, data classes and associations committed batches give differently, which resources the platform already has, and each batch's conflict count (BatchConflictManager.EvaluateResource, from ValmeVel VersionSelector; spGARRERIXEvaluateConflicts, spBCESResolveNameConflict).
CREATE PROCEDURE dbo.spGARRERIXEvaluateConflictsForResource
    @ResourceGuid uniqueidentifier = NULL
AS
SET NOCOUNT ON
DECLARE @DataClasses TABLE (BatchGuid uniqueidentifier, ResourceGuid uniqueidentifier, DataClassGuid uniqueidentifier, Version int)
DECLARE @Associations TABLE (BatchGuid uniqueidentifier, ResourceGuid uniqueidentifier, AssociationGuid uniqueidentifier, Version int)

-- One checksum per batch of what it gives a data class or association of the resource.
INSERT INTO @DataClasses
SELECT d.BatchGuid, d.ResourceGuid, d.DataClassGuid, CHECKSUM_AGG(CHECKSUM(d.Action, v.ShortName, v.Value))
FROM dbo.BarcodeDataClass d
LEFT JOIN dbo.BarcodeDataClassColumnValue v ON v.DataClassInstanceId = d.InstanceId
WHERE @ResourceGuid IS NULL OR d.ResourceGuid = @ResourceGuid
GROUP BY d.BatchGuid, d.ResourceGuid, d.DataClassGuid

INSERT INTO @Associations
SELECT a.BatchGuid, a.ResourceGuid, a.AssociationGuid, CHECKSUM_AGG(CHECKSUM(a.Action, v.ChildResourceGuid))
FROM dbo.BarcodeAssociation a
LEFT JOIN dbo.BarcodeAssociationValue v ON v.AssociationInstanceId = a.InstanceId
WHERE @ResourceGuid IS NULL OR a.ResourceGuid = @ResourceGuid
GROUP BY a.BatchGuid, a.ResourceGuid, a.AssociationGuid

UPDATE r
SET [Exists] = CASE WHEN EXISTS (SELECT 1 FROM dbo.vResource p WHERE p.Guid = r.ResourceGuid) THEN 1 ELSE 0 END,
    Conflict = CASE WHEN EXISTS (SELECT 1 FROM dbo.BarcodeResource o
                                 WHERE o.ResourceGuid = r.ResourceGuid AND o.BatchGuid <> r.BatchGuid
                                   AND ISNULL(o.Name, '') <> ISNULL(r.Name, '')) THEN 1 ELSE 0 END
FROM dbo.BarcodeResource r
WHERE @ResourceGuid IS NULL OR r.ResourceGuid = @ResourceGuid

UPDATE d
SET [Exists] = CASE WHEN EXISTS (SELECT 1 FROM dbo.vResource p WHERE p.Guid = d.ResourceGuid) THEN 1 ELSE 0 END,
    Conflict = CASE WHEN EXISTS (SELECT 1 FROM @DataClasses m
                                 JOIN @DataClasses o ON o.ResourceGuid = m.ResourceGuid AND o.DataClassGuid = m.DataClassGuid
                                                    AND o.BatchGuid <> m.BatchGuid AND ISNULL(o.Version, 0) <> ISNULL(m.Version, 0)
                                 WHERE m.BatchGuid = d.BatchGuid AND m.ResourceGuid = d.ResourceGuid AND m.DataClassGuid = d.DataClassGuid) THEN 1 ELSE 0 END
FROM dbo.BarcodeDataClass d
WHERE @ResourceGuid IS NULL OR d.ResourceGuid = @ResourceGuid

UPDATE a
SET Conflict = CASE WHEN EXISTS (SELECT 1 FROM @Associations m
                                 JOIN @Associations o ON o.ResourceGuid = m.ResourceGuid AND o.AssociationGuid = m.AssociationGuid
                                                     AND o.BatchGuid <> m.BatchGuid AND ISNULL(o.Version, 0) <> ISNULL(m.Version, 0)
                                 WHERE m.BatchGuid = a.BatchGuid AND m.ResourceGuid = a.ResourceGuid AND m.AssociationGuid = a.AssociationGuid) THEN 1 ELSE 0 END
FROM dbo.BarcodeAssociation a
WHERE @ResourceGuid IS NULL OR a.ResourceGuid = @ResourceGuid

-- A batch counts each conflicting name, data class and association once.
UPDATE b
SET Conflicts = (SELECT COUNT(*) FROM dbo.BarcodeResource r WHERE r.BatchGuid = b.Guid AND r.Conflict = 1)
              + (SELECT COUNT(*) FROM (SELECT DISTINCT d.ResourceGuid, d.DataClassGuid FROM dbo.BarcodeDataClass d
                                       WHERE d.BatchGuid = b.Guid AND d.Conflict = 1) x)
              + (SELECT COUNT(*) FROM (SELECT DISTINCT a.ResourceGuid, a.AssociationGuid FROM dbo.BarcodeAssociation a
                                       WHERE a.BatchGuid = b.Guid AND a.Conflict = 1) y)
FROM dbo.BarcodeBatch b
WHERE @ResourceGuid IS NULL OR b.Guid IN (SELECT r.BatchGuid FROM dbo.BarcodeResource r WHERE r.ResourceGuid = @ResourceGuid)

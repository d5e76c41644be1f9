-- Procedure spBCESGetResourceUploads: the uploaded resources awaiting review, one row per batch and resource, with the filters the page chose (ValmeVel ResourceUploads.Refresh).
CREATE PROCEDURE dbo.spBCESGetResourceUploads
    @Culture varchar(10),
    @InConflict varchar(1) = NULL,
    @UserId nvarchar(200) = NULL,
    @Version uniqueidentifier = NULL,
    @ResTypeId uniqueidentifier = NULL,
    @IsNew varchar(1) = NULL,
    @DeviceId varchar(100) = NULL
AS
SET NOCOUNT ON
SELECT CAST(u.BatchGuid AS nvarchar(36)) + '_' + CAST(u.ResourceGuid AS nvarchar(36)) AS _batchResGuid,
       u.ResourceName, u.NSName, u.TypeName, u.Version,
       CAST(1 - u.[Exists] AS bit) AS IsNew, 1 - u.[Exists] AS _IsNew,
       CAST(CASE WHEN u.ConflictCount > 0 THEN 1 ELSE 0 END AS bit) AS InConlfict,
       u.ConflictCount
FROM (SELECT r.BatchGuid, r.ResourceGuid, CAST(r.[Exists] AS int) AS [Exists], b.DateUploaded AS Version,
             ISNULL(r.Name, '') AS ResourceName,
             ISNULL(ns.Name, '') AS NSName,
             ISNULL(ISNULL(sc.String, t.Name), '') AS TypeName,
             r.Conflict
             + (SELECT COUNT(*) FROM (SELECT DISTINCT d.DataClassGuid FROM dbo.BarcodeDataClass d
                                      WHERE d.BatchGuid = r.BatchGuid AND d.ResourceGuid = r.ResourceGuid AND d.Conflict = 1) x)
             + (SELECT COUNT(*) FROM (SELECT DISTINCT a.AssociationGuid FROM dbo.BarcodeAssociation a
                                      WHERE a.BatchGuid = r.BatchGuid AND a.ResourceGuid = r.ResourceGuid AND a.Conflict = 1) y) AS ConflictCount,
             b.UserId, b.DeviceId, r.ResourceTypeGuid
      FROM dbo.BarcodeResource r
      JOIN dbo.BarcodeBatch b ON b.Guid = r.BatchGuid
      LEFT JOIN dbo.vItem ns ON ns.Guid = r.OwnerNS
      LEFT JOIN dbo.vItem t ON t.Guid = r.ResourceTypeGuid
      LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = r.ResourceTypeGuid AND sc.Culture = @Culture AND sc.StringRef = 'item.name') u
WHERE (@InConflict IS NULL OR (@InConflict = '1' AND u.ConflictCount > 0) OR (@InConflict = '0' AND u.ConflictCount = 0))
  AND (@UserId IS NULL OR u.UserId = @UserId)
  AND (@Version IS NULL OR u.BatchGuid = @Version)
  AND (@ResTypeId IS NULL OR u.ResourceTypeGuid = @ResTypeId)
  AND (@IsNew IS NULL OR (@IsNew = '1' AND u.[Exists] = 0) OR (@IsNew = '0' AND u.[Exists] = 1))
  AND (@DeviceId IS NULL OR u.DeviceId = @DeviceId)
ORDER BY u.Version, u.ResourceName

-- Procedure spBCESGetAssociationVersionSelectorData: each committed batch's children of one association of a resource, names in the culture, the given batch first; column 1 is the "<batch>_<child>" key (ValmeVel VersionSelector).
CREATE PROCEDURE dbo.spBCESGetAssociationVersionSelectorData
    @ResourceGuid uniqueidentifier,
    @BatchGuid uniqueidentifier,
    @AssociationGuid uniqueidentifier,
    @Culture nvarchar(10)
AS
SET NOCOUNT ON
SELECT a.BatchGuid,
       CAST(a.BatchGuid AS nvarchar(36)) + '_' + ISNULL(CAST(v.ChildResourceGuid AS nvarchar(36)), '') AS _Id,
       ISNULL(ISNULL(sc.String, c.Name), '') AS Value,
       b.DateUploaded, b.UserId, b.DeviceName
FROM dbo.BarcodeAssociation a
JOIN dbo.BarcodeBatch b ON b.Guid = a.BatchGuid
LEFT JOIN dbo.BarcodeAssociationValue v ON v.AssociationInstanceId = a.InstanceId
LEFT JOIN dbo.vResource c ON c.Guid = v.ChildResourceGuid
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = v.ChildResourceGuid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE a.ResourceGuid = @ResourceGuid AND a.AssociationGuid = @AssociationGuid
ORDER BY CASE WHEN a.BatchGuid = @BatchGuid THEN 0 ELSE 1 END, b.DateUploaded, Value

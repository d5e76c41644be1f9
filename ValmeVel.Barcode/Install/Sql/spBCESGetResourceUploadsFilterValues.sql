-- Procedure spBCESGetResourceUploadsFilterValues: the filter lists of the uploads awaiting review, four (Id, DisplayText) result sets: versions (batches by upload date), users, devices, resource types named in the culture (ValmeVel ResourceUploads.GetFilterValues, ResourceUploadDAL).
CREATE PROCEDURE dbo.spBCESGetResourceUploadsFilterValues
    @Culture nvarchar(10)
AS
SET NOCOUNT ON
SELECT CAST(b.Guid AS nvarchar(36)) AS Id, CONVERT(nvarchar(30), b.DateUploaded, 120) AS DisplayText
FROM dbo.BarcodeBatch b
WHERE EXISTS (SELECT * FROM dbo.BarcodeResource r WHERE r.BatchGuid = b.Guid)
ORDER BY b.DateUploaded

SELECT DISTINCT b.UserId AS Id, b.UserId AS DisplayText
FROM dbo.BarcodeBatch b
WHERE EXISTS (SELECT * FROM dbo.BarcodeResource r WHERE r.BatchGuid = b.Guid)
ORDER BY DisplayText

SELECT b.DeviceId AS Id, MAX(ISNULL(b.DeviceName, b.DeviceId)) AS DisplayText
FROM dbo.BarcodeBatch b
WHERE EXISTS (SELECT * FROM dbo.BarcodeResource r WHERE r.BatchGuid = b.Guid)
GROUP BY b.DeviceId
ORDER BY DisplayText

SELECT DISTINCT CAST(r.ResourceTypeGuid AS nvarchar(36)) AS Id, ISNULL(ISNULL(sc.String, t.Name), '') AS DisplayText
FROM dbo.BarcodeResource r
LEFT JOIN dbo.vItem t ON t.Guid = r.ResourceTypeGuid
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = r.ResourceTypeGuid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
ORDER BY DisplayText

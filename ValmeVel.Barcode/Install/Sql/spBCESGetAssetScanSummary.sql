-- Procedure spBCESGetAssetScanSummary: assets in the trustees' scope last scanned between minDay and maxDay days ago (maxDay 0: no bound, never scanned included), at one location or all (Guid.Empty) (ValmeVel AssetScanSummaryGridDataProvider, AssetScannedSummaryWebPart).
CREATE PROCEDURE dbo.spBCESGetAssetScanSummary
    @location uniqueidentifier,
    @minDay int,
    @maxDay int,
    @Culture nvarchar(10),
    @Trustee nvarchar(max)
AS
SET NOCOUNT ON
DECLARE @Asset uniqueidentifier, @AtLocation uniqueidentifier
SET @Asset = 'b9ee0ab2-ae0e-4867-bf4c-41d4a382163b' -- AssetConstants.constAssetTypeGuid
SET @AtLocation = '05de450f-39ea-4aae-8c5f-77817889c27c' -- AssetConstants.constBaseAssetToLocationAssocTypeGuid

SELECT r.Guid AS _ResourceGuid,
       ISNULL(rn.String, r.Name) AS [Asset Name],
       ISNULL(tn.String, t.Name) AS [Asset Type],
       ISNULL(ISNULL(ln.String, l.Name), '') AS [Location Name],
       bc.[Last Barcode Scan]
FROM dbo.vResource r
JOIN dbo.fnBCESResourcesInScope(@Trustee) s ON s.ResourceGuid = r.Guid
JOIN dbo.vItem t ON t.Guid = r.ResourceTypeGuid
LEFT JOIN dbo.Inv_Barcode bc ON bc._ResourceGuid = r.Guid
LEFT JOIN dbo.ResourceAssociation la ON la.ParentResourceGuid = r.Guid AND la.ResourceAssociationTypeGuid = @AtLocation
LEFT JOIN dbo.vResource l ON l.Guid = la.ChildResourceGuid
LEFT JOIN dbo.StringCache rn ON rn.BaseGuid = r.Guid AND rn.Culture = @Culture AND rn.StringRef = 'item.name'
LEFT JOIN dbo.StringCache tn ON tn.BaseGuid = t.Guid AND tn.Culture = @Culture AND tn.StringRef = 'item.name'
LEFT JOIN dbo.StringCache ln ON ln.BaseGuid = l.Guid AND ln.Culture = @Culture AND ln.StringRef = 'item.name'
WHERE (r.ResourceTypeGuid = @Asset OR r.ResourceTypeGuid IN (SELECT ResourceTypeGuid FROM dbo.ResourceTypeHierarchy WHERE BaseResourceTypeGuid = @Asset))
  AND (@location = '00000000-0000-0000-0000-000000000000' OR la.ChildResourceGuid = @location)
  AND ((bc.[Last Barcode Scan] IS NULL AND @maxDay = 0)
       OR (DATEDIFF(day, bc.[Last Barcode Scan], GETDATE()) >= @minDay
           AND (@maxDay = 0 OR DATEDIFF(day, bc.[Last Barcode Scan], GETDATE()) < @maxDay)))
ORDER BY [Asset Name]

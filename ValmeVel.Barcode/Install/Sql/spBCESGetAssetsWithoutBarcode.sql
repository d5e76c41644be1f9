-- Procedure spBCESGetAssetsWithoutBarcode: the first 1000 assets in the trustees' scope that have no barcode, with type, status and serial number (ValmeVel NoBarcodeAssetsGridDataProvider, NoBarcodeAssetsWebPart).
CREATE PROCEDURE dbo.spBCESGetAssetsWithoutBarcode
    @Culture nvarchar(10),
    @Trustee nvarchar(max)
AS
SET NOCOUNT ON
DECLARE @Asset uniqueidentifier, @HasStatus uniqueidentifier
SET @Asset = 'b9ee0ab2-ae0e-4867-bf4c-41d4a382163b' -- AssetConstants.constAssetTypeGuid
SET @HasStatus = '3028166f-c0d6-41d8-9cb7-f64852e0fd01' -- AssetConstants.constFixedAssetStateAssocTypeGuid

SELECT TOP 1000 r.Guid AS _ResourceGuid,
       ISNULL(tn.String, t.Name) AS Type,
       ISNULL(rn.String, r.Name) AS Name,
       ISNULL(ISNULL(sn.String, st.Name), '') AS Status,
       ISNULL(sr.[Serial Number], '') AS [Serial Number]
FROM dbo.vResource r
JOIN dbo.fnBCESResourcesInScope(@Trustee) s ON s.ResourceGuid = r.Guid
JOIN dbo.vItem t ON t.Guid = r.ResourceTypeGuid
LEFT JOIN dbo.ResourceAssociation sa ON sa.ParentResourceGuid = r.Guid AND sa.ResourceAssociationTypeGuid = @HasStatus
LEFT JOIN dbo.vResource st ON st.Guid = sa.ChildResourceGuid
LEFT JOIN dbo.Inv_Serial_Number sr ON sr._ResourceGuid = r.Guid
LEFT JOIN dbo.StringCache rn ON rn.BaseGuid = r.Guid AND rn.Culture = @Culture AND rn.StringRef = 'item.name'
LEFT JOIN dbo.StringCache tn ON tn.BaseGuid = t.Guid AND tn.Culture = @Culture AND tn.StringRef = 'item.name'
LEFT JOIN dbo.StringCache sn ON sn.BaseGuid = st.Guid AND sn.Culture = @Culture AND sn.StringRef = 'item.name'
WHERE (r.ResourceTypeGuid = @Asset OR r.ResourceTypeGuid IN (SELECT ResourceTypeGuid FROM dbo.ResourceTypeHierarchy WHERE BaseResourceTypeGuid = @Asset))
  AND NOT EXISTS (SELECT 1 FROM dbo.Inv_Barcode bc WHERE bc._ResourceGuid = r.Guid AND LEN(ISNULL(bc.Barcode, '')) > 0)
ORDER BY Type, Name

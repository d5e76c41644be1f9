-- Procedure spBCESGetProcurementLineItemDetails: the listed order line items in the column order of the device's Procurement table (CommonUtilities.GetProcurementLineItemDetails, for ValmeVel.Barcode.Synchronization GetProcurementLineItems).
CREATE PROCEDURE dbo.spBCESGetProcurementLineItemDetails
    @LineItemGuids nvarchar(max)
AS
SET NOCOUNT ON
DECLARE @Company uniqueidentifier
SET @Company = 'd2cfa253-5266-4e77-adf4-026d997ef7a2' -- GeneralConstants.constCompanyGuid, the supplier's resource type

SELECT o.Guid AS Id,
       li.[Line Item Id] AS LineItemId,
       ISNULL(li.[Quantity], 0) AS TotalQty,
       dbo.fnBCESLineItemReceivedQuantity(li.[Line Item Id]) AS ReceivedQty,
       s.Guid AS SupplierId,
       ISNULL(s.Name, '') AS SupplierName,
       CAST(NULL AS datetime) AS Date,
       ISNULL(li.[Display Name], '') AS LineItemName,
       ISNULL(li.[Description], '') AS LineItemDesc,
       cd.[Resource Type] AS ResourceTypeId,
       li.[Catalog Item] AS CatalogItemId,
       li.[Unit Cost] AS UnitCost,
       li.[Tax Amount] AS TaxAmount,
       li.[Owner] AS OwnerId,
       li.[Currency] AS CurrencyId,
       li.[Exchange Rate] AS ExchangeRate,
       CAST(NULL AS uniqueidentifier) AS RefPOId,
       CAST(NULL AS uniqueidentifier) AS StockRoomId,
       ISNULL(m.[Manufacturer], '') AS Manufacturer,
       ISNULL(m.[Model], '') AS Model
FROM dbo.Inv_Line_Items li
JOIN dbo.fnBCESGuidList(@LineItemGuids) g ON g.Guid = li.[Line Item Id]
JOIN dbo.vResource o ON o.Guid = li._ResourceGuid
LEFT JOIN dbo.Inv_Creatable_Catalog_Item_Details cd ON cd._ResourceGuid = li.[Catalog Item]
LEFT JOIN dbo.Inv_Manufacturer m ON m._ResourceGuid = li.[Catalog Item]
OUTER APPLY (SELECT TOP 1 c.Guid, c.Name
             FROM dbo.ResourceAssociation a
             JOIN dbo.vResource c ON c.Guid = a.ChildResourceGuid AND c.ResourceTypeGuid = @Company
             WHERE a.ParentResourceGuid = o.Guid) s

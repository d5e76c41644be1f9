-- Procedure spBCESGetProfileProcurementManifest: the line items still to receive on the purchase orders and invoices of a sync profile, with the order's type (BarcodeSyncProfile.GetReceivableLineItems, for ValmeVel.Barcode.Synchronization GetProcurementManifest).
CREATE PROCEDURE dbo.spBCESGetProfileProcurementManifest
    @ProfileGuid uniqueidentifier,
    @TrusteeScope nvarchar(max),
    @AssociationLevel int,
    @UserSpecifiedResources xml = NULL
AS
SET NOCOUNT ON
SELECT li.[Line Item Id] AS LineItemId, p.ResourceTypeGuid AS Type
FROM dbo.fnBCESProfileResources(@ProfileGuid, @AssociationLevel, @TrusteeScope, @UserSpecifiedResources) p
JOIN dbo.Inv_Line_Items li ON li._ResourceGuid = p.ResourceGuid
WHERE ISNULL(li.[Quantity], 0) > dbo.fnBCESLineItemReceivedQuantity(li.[Line Item Id])

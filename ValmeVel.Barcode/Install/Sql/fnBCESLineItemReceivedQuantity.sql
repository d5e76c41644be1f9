-- Function fnBCESLineItemReceivedQuantity: how many units of an order line item receiving slips have received, through their Parent Lines rows (spBCESGetProfileProcurementManifest, spBCESGetProcurementLineItemDetails).
CREATE FUNCTION dbo.fnBCESLineItemReceivedQuantity (@LineItemId uniqueidentifier)
RETURNS int
AS
BEGIN
    RETURN (SELECT ISNULL(SUM(rli.[Quantity]), 0)
            FROM dbo.Inv_Parent_Lines pl
            JOIN dbo.Inv_Received_Line_Items rli ON rli.[Line Item Id] = pl.[Child Line Item Id]
            WHERE pl.[Parent Line Item Id] = @LineItemId)
END

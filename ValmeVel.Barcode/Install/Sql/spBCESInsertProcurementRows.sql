-- Procedure spBCESInsertProcurementRows: a Barcode Procurement row for each resource received on the listed receiving slips, once per slip and resource (BarcodeNseCallbackHandler.OnMessage).
CREATE PROCEDURE dbo.spBCESInsertProcurementRows
    @rsList nvarchar(max),
    @dateUploaded datetime,
    @user nvarchar(200),
    @device nvarchar(200),
    @profileId uniqueidentifier
AS
SET NOCOUNT ON
INSERT INTO dbo.Inv_Barcode_Procurement (_ResourceGuid, [Date Uploaded], [User Name], [Device Name], [Profile Id], [Receiving Slip], [Resource Id])
SELECT DISTINCT rli.[Associated Resource], @dateUploaded, @user, @device, @profileId, rli._ResourceGuid, rli.[Associated Resource]
FROM dbo.Inv_Received_Line_Items rli
JOIN dbo.fnBCESGuidList(@rsList) s ON s.Guid = rli._ResourceGuid
WHERE rli.[Associated Resource] IS NOT NULL
  AND NOT EXISTS (SELECT 1 FROM dbo.Inv_Barcode_Procurement p
                  WHERE p._ResourceGuid = rli.[Associated Resource] AND p.[Receiving Slip] = rli._ResourceGuid)

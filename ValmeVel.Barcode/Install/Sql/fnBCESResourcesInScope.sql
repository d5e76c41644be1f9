-- Function fnBCESResourcesInScope: the resources within the security scope of the given trustees (comma-separated) (fnBCESProfileResources, spBCESGetAssetScanSummary, spBCESGetAssetsWithoutBarcode).
CREATE FUNCTION dbo.fnBCESResourcesInScope (@TrusteeScope nvarchar(max))
RETURNS TABLE
AS
RETURN
    SELECT DISTINCT s.ResourceGuid
    FROM dbo.vTrusteeScope s
    JOIN dbo.fnBCESGuidList(@TrusteeScope) t ON t.Guid = s.TrusteeGuid

-- Procedure spBCESGetParentResourceTypes: every base type of the listed resource types (ResourceTypeDataSet adapter, ResourceTypeDAL.GetAllParentResourceTypes, for ValmeVel.Barcode.Synchronization BarcodeSchema).
CREATE PROCEDURE dbo.spBCESGetParentResourceTypes
    @ResourceTypeGuids nvarchar(max)
AS
SET NOCOUNT ON
SELECT DISTINCT h.BaseResourceTypeGuid
FROM dbo.ResourceTypeHierarchy h
JOIN dbo.fnBCESGuidList(@ResourceTypeGuids) g ON g.Guid = h.ResourceTypeGuid

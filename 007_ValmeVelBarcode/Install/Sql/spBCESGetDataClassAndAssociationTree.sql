-- Procedure spBCESGetDataClassAndAssociationTree: the resource types a profile can hold, in three sets: asset types, procurement types, organisation types (011 ProfilePickerControl).
CREATE PROCEDURE dbo.spBCESGetDataClassAndAssociationTree
    @Culture nvarchar(10)
AS
SET NOCOUNT ON
DECLARE @Asset uniqueidentifier
SET @Asset = '12f4a9ec-8d82-459f-b714-82dfe405800e' -- AssetConstants.constAssetTypeGuid

EXEC dbo.spBuildResourceHierarchyTree @Asset, @Culture

-- ReceivingConstants: purchase order, invoice and receiving slip types.
SELECT i.Guid AS _Guid, ISNULL(sc.String, i.Name) AS Name, '/Brareza/Images/icn20Item.gif' AS ImageUrl
FROM dbo.vItem i
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = i.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE i.Guid IN ('3954367c-05b1-4dcf-87c7-e6f6305edd3b', '49eb763f-891e-4a14-9ab5-44f0028a60f1', '288d6238-042a-4931-ab33-cfa84bdbf6f1')
ORDER BY Name

-- GeneralConstants: user, department, cost centre and location types.
SELECT i.Guid AS _Guid, ISNULL(sc.String, i.Name) AS Name, '/Brareza/Images/icn20Item.gif' AS ImageUrl
FROM dbo.vItem i
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = i.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE i.Guid IN ('5173a255-d5e3-4541-ba4a-1f6b631b6b3b', 'af71bff0-55e9-4236-ab5c-2c80894362ba', 'd22c4e88-6f67-4c69-b67e-6d382eaf7a1e', '6a4c9ff9-4d3b-424d-a0be-789ae9f7dce8')
ORDER BY Name

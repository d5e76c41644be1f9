-- Procedure spBCESGetDataClassAndAssociationTree: the resource types a profile can hold, in three sets: asset types, procurement types, organisation types (ValmeVel ProfilePickerControl).
CREATE PROCEDURE dbo.spBCESGetDataClassAndAssociationTree
    @Culture nvarchar(10)
AS
SET NOCOUNT ON
DECLARE @Asset uniqueidentifier
SET @Asset = 'b9ee0ab2-ae0e-4867-bf4c-41d4a382163b' -- AssetConstants.constAssetTypeGuid

EXEC dbo.spBuildResourceHierarchyTree @Asset, @Culture

-- ReceivingConstants: purchase order, invoice and receiving slip types.
SELECT i.Guid AS _Guid, ISNULL(sc.String, i.Name) AS Name, '/Brareza/Images/icn20Item.gif' AS ImageUrl
FROM dbo.vItem i
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = i.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE i.Guid IN ('df81e731-09ab-4391-b2d9-3b16e9c4aa86', '22538eed-17fe-42cd-889d-949a15e3cf03', 'df2f98f8-b408-4776-88e0-5418d917e833')
ORDER BY Name

-- GeneralConstants: user, department, cost centre and location types.
SELECT i.Guid AS _Guid, ISNULL(sc.String, i.Name) AS Name, '/Brareza/Images/icn20Item.gif' AS ImageUrl
FROM dbo.vItem i
LEFT JOIN dbo.StringCache sc ON sc.BaseGuid = i.Guid AND sc.Culture = @Culture AND sc.StringRef = 'item.name'
WHERE i.Guid IN ('fd864f19-4437-4a4f-8709-58eb5e3ae0a4', '857b18cd-2603-4ac5-b8cc-b116bae5bbbe', '03e525d8-43b1-4ae3-8592-9a9e5ae9c8c0', '834bc951-d70f-48f4-9e8e-d7e32c68788d')
ORDER BY Name

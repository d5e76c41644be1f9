/*
 * Stands in for the asset solution's constants (Brareza.AssetContractCommon): the Guids of its
 * products, resource types, data classes and association types. The values are this stand-in's
 * own; the product reads them by name only (ValmeVel.Barcode.Base.SharedData.Guids).
 */
using System;

namespace Brareza.AssetContractCommon
{
    public static class AssetConstants
    {
        public static readonly Guid AssetProductGuid = new Guid("b9b279e8-85e7-488a-9309-f202aed408d8");
        public static readonly Guid constAccountingDetailsInvGuid = new Guid("da749d47-0777-4ffb-8ef1-78b6933bed2d");
        public static readonly Guid constAssetTagInvClassGuid = new Guid("ae68f099-41f7-4a95-b635-1867f4bdfc31");
        public static readonly Guid constAssetTypeGuid = new Guid("12f4a9ec-8d82-459f-b714-82dfe405800e");
        public static readonly Guid constBarcodeInvClassGuid = new Guid("a6dd5a33-6749-499d-a2ed-62aab9c27585");
        public static readonly Guid constBaseAssetToCostCenterAssocTypeGuid = new Guid("886795be-d72c-4a66-b535-b30b0496f23b");
        public static readonly Guid constBaseAssetToLocationAssocTypeGuid = new Guid("89e79a29-41d3-4a3e-97b8-113ddb709170");
        public static readonly Guid constBookDepreciationAssocTypeGuid = new Guid("5d83fdc1-3cb1-4a65-a05c-99ac25500bf1");
        public static readonly Guid constCustomDepreciationAssocTypeGuid = new Guid("cf792f54-ec10-4eae-9c17-14373337f3ad");
        public static readonly Guid constFixedAssetDepartmentAssocTypeGuid = new Guid("fb19d65e-eb77-4ce8-aaef-2c530536a06c");
        public static readonly Guid constFixedAssetStateAssocTypeGuid = new Guid("0db4228d-f041-4b6c-8b32-7fbfa50d6bb5");
        public static readonly Guid constFixedAssetStateResourceTypeGuid = new Guid("3cf9a3ff-341a-489b-a3a8-2837b96177a0");
        public static readonly Guid constFixedAssetUserAssocTypeGuid = new Guid("f11f1a39-a901-449a-b46a-ee78468df1d9");
        public static readonly Guid constGlobalComment = new Guid("11b84b42-4df8-4398-986f-870d4a7190d5");
        public static readonly Guid constGlobalCostItems = new Guid("203c89e8-6e59-45cb-a7e6-360679121e92");
        public static readonly Guid constGlobalManufacturer = new Guid("8dfe9a16-03ad-462d-b5b4-6a927db8422f");
        public static readonly Guid constSerialNumberInvClassGuid = new Guid("699173d2-3ae9-4660-b481-51f48ed23a8b");
        public static readonly Guid constTaxDepreciationAssocTypeGuid = new Guid("925602ec-5462-4f66-ac18-2ceb69a4b7ef");
        public static readonly Guid rTKBarcode = new Guid("3e5da667-ea36-4922-b40a-65885a1f7379");
    }

    public static class AssetContractCommonConstants
    {
        public static readonly Guid CMDBProductGuid = new Guid("82e95ef0-c013-4181-82f2-3d6fa9d989d4");
    }

    public static class GeneralConstants
    {
        public static readonly Guid constCompanyGuid = new Guid("428c15b7-e150-48a2-9c13-77b3b5955449");
        public static readonly Guid constCostCenterOwnershipDataClassGuid = new Guid("6eef487c-ef4d-4227-870f-2dd4039c1a1b");
        public static readonly Guid constCostCenterTypeGuid = new Guid("d22c4e88-6f67-4c69-b67e-6d382eaf7a1e");
        public static readonly Guid constDepartmentTypeGuid = new Guid("af71bff0-55e9-4236-ab5c-2c80894362ba");
        public static readonly Guid constIDAuditInvClassGuid = new Guid("2fe46282-ad01-4323-bebf-8c0f2ddfa0fc");
        public static readonly Guid constLocationTypeGuid = new Guid("6a4c9ff9-4d3b-424d-a0be-789ae9f7dce8");
        public static readonly Guid constOwnershipDataClassGuid = new Guid("c9799537-451d-4c89-920c-c018322098b6");
        public static readonly Guid constResTypeResource = new Guid("6fafe3db-9df4-45dc-a86c-8cc46733a261");
        public static readonly Guid constStockRoomTypeGuid = new Guid("1bcef01a-abea-4b99-92e7-10cfd52f77ec");
        public static readonly Guid constUserTypeGuid = new Guid("5173a255-d5e3-4541-ba4a-1f6b631b6b3b");
    }

    public static class ReceivingConstants
    {
        public static readonly Guid conAssoTypeGuidStockRoomsLocation = new Guid("2eb27cc4-f14d-40a9-8b19-62ab51a73be7");
        public static readonly Guid conCatalogTypeGuid = new Guid("7d485ea3-8399-4201-b49b-1cd4be348e13");
        public static readonly Guid conDCGuidParentLines = new Guid("e0e900e6-e340-4638-8226-e8367af5e950");
        public static readonly Guid conInvoiceTypeGuid = new Guid("49eb763f-891e-4a14-9ab5-44f0028a60f1");
        public static readonly Guid conLineItemsDCGuid = new Guid("fe8be7ab-0272-45cb-9b35-b90a55d72f1f");
        public static readonly Guid conPurchaseRequestTypeGuid = new Guid("a6998d88-c586-4e07-842a-ad7a3ebd9f9e");
        public static readonly Guid conRSDetailsDCGuid = new Guid("8e79eb94-f0e1-4f3f-88b0-10acee68fe2a");
        public static readonly Guid conReceivingSlipTypeGuid = new Guid("288d6238-042a-4931-ab33-cfa84bdbf6f1");
        public static readonly Guid constPurchaseOrderTypeGuidForRecieving = new Guid("3954367c-05b1-4dcf-87c7-e6f6305edd3b");
    }
}

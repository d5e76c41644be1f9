/*
 * Stands in for the asset solution's constants (Brareza.AssetContractCommon): the Guids of its
 * products, resource types, data classes and association types. Where the device (Brareza.Barcoder) names the
 * same type, data class or association, the value is the device's, so that server and device
 * agree; the others are this stand-in's own. The server reads them by name only
 * (ValmeVel.Barcode.Base.SharedData.Guids).
 */
using System;

namespace Brareza.AssetContractCommon
{
    public static class AssetConstants
    {
        public static readonly Guid AssetProductGuid = new Guid("b9b279e8-85e7-488a-9309-f202aed408d8");
        public static readonly Guid constAccountingDetailsInvGuid = new Guid("da749d47-0777-4ffb-8ef1-78b6933bed2d");
        public static readonly Guid constAssetTagInvClassGuid = new Guid("cfbb6c2e-5240-4cf5-a764-868a44df708b");
        public static readonly Guid constAssetTypeGuid = new Guid("b9ee0ab2-ae0e-4867-bf4c-41d4a382163b");
        public static readonly Guid constBarcodeInvClassGuid = new Guid("304d685b-9f1a-47c8-bc94-ea9dd69634b3");
        public static readonly Guid constBaseAssetToCostCenterAssocTypeGuid = new Guid("9bc22d17-c0cf-45d5-9a8f-d62bbafd955d");
        public static readonly Guid constBaseAssetToLocationAssocTypeGuid = new Guid("05de450f-39ea-4aae-8c5f-77817889c27c");
        public static readonly Guid constBookDepreciationAssocTypeGuid = new Guid("5d83fdc1-3cb1-4a65-a05c-99ac25500bf1");
        public static readonly Guid constCustomDepreciationAssocTypeGuid = new Guid("cf792f54-ec10-4eae-9c17-14373337f3ad");
        public static readonly Guid constFixedAssetDepartmentAssocTypeGuid = new Guid("1466e770-4413-4517-a89d-6599b8a7f144");
        public static readonly Guid constFixedAssetStateAssocTypeGuid = new Guid("3028166f-c0d6-41d8-9cb7-f64852e0fd01");
        public static readonly Guid constFixedAssetStateResourceTypeGuid = new Guid("a095c52e-f701-4378-919f-de5dab95e03c");
        public static readonly Guid constFixedAssetUserAssocTypeGuid = new Guid("ed35a8d1-bf60-4771-9dde-092c146c485a");
        public static readonly Guid constGlobalComment = new Guid("3cf98cb3-07b7-4ea8-aa4c-175205d921d5");
        public static readonly Guid constGlobalCostItems = new Guid("60b43197-35f3-45a3-a8a7-999370cbd1b9");
        public static readonly Guid constGlobalManufacturer = new Guid("b9d54fd2-0863-4aa9-9909-ad2fab9bdaec");
        public static readonly Guid constSerialNumberInvClassGuid = new Guid("b33eb7e3-611f-406d-a7b5-897ec470048d");
        public static readonly Guid constTaxDepreciationAssocTypeGuid = new Guid("925602ec-5462-4f66-ac18-2ceb69a4b7ef");
        public static readonly Guid rTKBarcode = new Guid("3e5da667-ea36-4922-b40a-65885a1f7379");
    }

    public static class AssetContractCommonConstants
    {
        public static readonly Guid CMDBProductGuid = new Guid("82e95ef0-c013-4181-82f2-3d6fa9d989d4");
    }

    public static class GeneralConstants
    {
        public static readonly Guid constCompanyGuid = new Guid("d2cfa253-5266-4e77-adf4-026d997ef7a2");
        public static readonly Guid constCostCenterOwnershipDataClassGuid = new Guid("4aafad02-4ef3-48ef-82e6-6822a82f8da5");
        public static readonly Guid constCostCenterTypeGuid = new Guid("03e525d8-43b1-4ae3-8592-9a9e5ae9c8c0");
        public static readonly Guid constDepartmentTypeGuid = new Guid("857b18cd-2603-4ac5-b8cc-b116bae5bbbe");
        public static readonly Guid constIDAuditInvClassGuid = new Guid("2fe46282-ad01-4323-bebf-8c0f2ddfa0fc");
        public static readonly Guid constLocationTypeGuid = new Guid("834bc951-d70f-48f4-9e8e-d7e32c68788d");
        public static readonly Guid constOwnershipDataClassGuid = new Guid("0cd0318b-ad51-4d38-8ea3-2612d12189de");
        public static readonly Guid constResTypeResource = new Guid("4e638fc6-0de4-4ea1-aeb9-d5d1e14a124f");
        public static readonly Guid constStockRoomTypeGuid = new Guid("8824f100-7431-49f1-995b-ae8ac3f7f6fc");
        public static readonly Guid constUserTypeGuid = new Guid("fd864f19-4437-4a4f-8709-58eb5e3ae0a4");
    }

    public static class ReceivingConstants
    {
        public static readonly Guid conAssoTypeGuidStockRoomsLocation = new Guid("ead0bd83-5458-43ad-80f4-4586e3da5215");
        public static readonly Guid conCatalogTypeGuid = new Guid("7d485ea3-8399-4201-b49b-1cd4be348e13");
        public static readonly Guid conDCGuidParentLines = new Guid("5a191d19-538f-4ae0-8805-9595e7b0fd76");
        public static readonly Guid conInvoiceTypeGuid = new Guid("22538eed-17fe-42cd-889d-949a15e3cf03");
        public static readonly Guid conLineItemsDCGuid = new Guid("e8a94b54-e2a5-4c88-be78-d1d750c031a5");
        public static readonly Guid conPurchaseRequestTypeGuid = new Guid("a6998d88-c586-4e07-842a-ad7a3ebd9f9e");
        public static readonly Guid conRSDetailsDCGuid = new Guid("d546ed5b-9dce-4cfa-a865-806ae839f3e8");
        public static readonly Guid conReceivingSlipTypeGuid = new Guid("df2f98f8-b408-4776-88e0-5418d917e833");
        public static readonly Guid constPurchaseOrderTypeGuidForRecieving = new Guid("df81e731-09ab-4391-b2d9-3b16e9c4aa86");
    }
}

/*
 * Collects the fixed identifiers that the barcode code uses for products, resource types, data
 * classes, association types and a few solution items. Most values are read from AssetConstants,
 * GeneralConstants, ReceivingConstants and AssetContractCommonConstants, so they follow those
 * constants. The rest are literals written here. The nested classes only group the values by kind,
 * and every member is static, so callers read them as Guids.ResourceType.Location and so on. The
 * Guid values are static readonly fields, while the OverriddenClass entries are const strings.
 */
using System;
using Brareza.AssetContractCommon;

namespace ValmeVel.Barcode.Base.SharedData
{
    public static class Guids
    {
        /// <summary>
        /// Product identifiers for the asset and CMDB products, both read from the contract
        /// constants.
        /// </summary>
        public class SMPSolution
        {
            public static readonly Guid Asset = AssetConstants.AssetProductGuid;

            public static readonly Guid Cmdb = AssetContractCommonConstants.CMDBProductGuid;
        }

        /// <summary>
        /// Literal identifiers, except BarcodeResourceTypeKey, which is read from AssetConstants.
        /// </summary>
        public class BarcodeSolution
        {
            public static readonly Guid Product = new Guid("BAD39B51-140A-43E9-8AFD-24201F83B466");

            public static readonly Guid ProductInstall = new Guid("f10298b6-6360-447b-a9b9-648c2a2081bd");

            public static readonly Guid MsiProductCode = new Guid("E1223E37-DB1C-4d94-A21C-4B7DE5219E11");

            public static readonly Guid DefaultProfile = new Guid("326E7EB4-455F-469b-9586-E8D4A1E76D82");

            public static readonly Guid BarcodeSolutionRootItem = new Guid("6ed4ecc6-d76e-4281-99f1-638b485306ac");

            public static readonly Guid BarcodeInventoryHandler = new Guid("21a63c76-b184-4609-a2d9-01819958a947");

            public static readonly Guid BarcodeResourceTypeKey = AssetConstants.rTKBarcode;

            /// <summary>
            /// These are const strings because a const field cannot be of type Guid. As strings
            /// they can be used where a compile-time constant is required, such as attribute
            /// arguments, and new Guid(text) turns them into Guid values.
            /// </summary>
            public class OverriddenClass
            {
                public const string DownloadProfile = "fe55cae3-40c0-4ce6-aae0-4a9ae856cdd5";
                public const string BarcoderWorkflowTemplate = "6c3d5c3e-7c86-4864-bffc-9d9bb1682002";
                public const string BarcodeDataEventHandler = "1b907336-b353-47c6-a6d7-bbdddaf9e0bb";
                public const string BarcodeSolution = "01dceed4-1d5a-4a28-983c-5a191639fa40";
                public const string BarcodeConfigItem = "9D5A8119-8EC0-4198-9584-581627F473C1";
                /// <summary>
                /// Same text as BarcodeSolution.ProductInstall, so both refer to one identifier.
                /// Change both together.
                /// </summary>
                public const string BarcodeInstallation = "f10298b6-6360-447b-a9b9-648c2a2081bd";
                /// <summary>
                /// Same text as BarcodeSolution.Product, so both refer to one identifier. Change
                /// both together.
                /// </summary>
                public const string BarcodeLicensingPolicy = "BAD39B51-140A-43E9-8AFD-24201F83B466";
            }
        }

        /// <summary>
        /// Every resource type here is read from the contract constants, and none is a literal.
        /// </summary>
        public class ResourceType
        {
            public static readonly Guid Resource = GeneralConstants.constResTypeResource;
            public static readonly Guid Asset = AssetConstants.constAssetTypeGuid;
            public static readonly Guid User = GeneralConstants.constUserTypeGuid;
            public static readonly Guid CostCenter = GeneralConstants.constCostCenterTypeGuid;
            public static readonly Guid Department = GeneralConstants.constDepartmentTypeGuid;
            public static readonly Guid Location = GeneralConstants.constLocationTypeGuid;
            public static readonly Guid Status = AssetConstants.constFixedAssetStateResourceTypeGuid;
            public static readonly Guid Purchase = ReceivingConstants.constPurchaseOrderTypeGuidForRecieving;
            public static readonly Guid Invoice = ReceivingConstants.conInvoiceTypeGuid;
            public static readonly Guid ReceivingSlip = ReceivingConstants.conReceivingSlipTypeGuid;
            public static readonly Guid StockRoom = GeneralConstants.constStockRoomTypeGuid;
            public static readonly Guid CostItem = AssetConstants.constGlobalCostItems;
            public static readonly Guid PurchaseRequest = ReceivingConstants.conPurchaseRequestTypeGuid;
            public static readonly Guid Catalog = ReceivingConstants.conCatalogTypeGuid;
            public static readonly Guid Company = GeneralConstants.constCompanyGuid;
        }

        /// <summary>
        /// BarcodeScanner is the only literal in this group. The others are read from the contract
        /// constants.
        /// </summary>
        public class DataClass
        {
            public static readonly Guid Comment = AssetConstants.constGlobalComment;
            public static readonly Guid Identity = AssetConstants.constAssetTagInvClassGuid;
            public static readonly Guid Barcode = AssetConstants.constBarcodeInvClassGuid;
            public static readonly Guid Manufacturer = AssetConstants.constGlobalManufacturer;
            public static readonly Guid SerialNumber = AssetConstants.constSerialNumberInvClassGuid;
            public static readonly Guid OwnershipDetails = GeneralConstants.constOwnershipDataClassGuid;
            public static readonly Guid CostCenterOwnership = GeneralConstants.constCostCenterOwnershipDataClassGuid;
            public static readonly Guid BarcodeScanner = new Guid("DFE794F7-E622-42f6-963A-BB8C2EE89E81");
            public static readonly Guid Audit = GeneralConstants.constIDAuditInvClassGuid;
            public static readonly Guid AccountingInformation = AssetConstants.constAccountingDetailsInvGuid;
            public static readonly Guid ReceivingSlipDetails = ReceivingConstants.conRSDetailsDCGuid;
            public static readonly Guid ReceivedLineItems = ReceivingConstants.conLineItemsDCGuid;
            public static readonly Guid ParentLines = ReceivingConstants.conDCGuidParentLines;
        }

        /// <summary>
        /// All association types are read from AssetConstants, except StockRoomsLocation, which
        /// comes from ReceivingConstants.
        /// </summary>
        public class Association
        {
            public static readonly Guid AssetUserOwner = AssetConstants.constFixedAssetUserAssocTypeGuid;
            public static readonly Guid AssetDepartmentOwner = AssetConstants.constFixedAssetDepartmentAssocTypeGuid;
            public static readonly Guid AssetStatus = AssetConstants.constFixedAssetStateAssocTypeGuid;
            public static readonly Guid CostCenter = AssetConstants.constBaseAssetToCostCenterAssocTypeGuid;
            public static readonly Guid Location = AssetConstants.constBaseAssetToLocationAssocTypeGuid;
            public static readonly Guid StockRoomsLocation = ReceivingConstants.conAssoTypeGuidStockRoomsLocation;
            public static readonly Guid CustomDepreciation = AssetConstants.constCustomDepreciationAssocTypeGuid;
            public static readonly Guid BookDepreciation = AssetConstants.constBookDepreciationAssocTypeGuid;
            public static readonly Guid TaxDepreciation = AssetConstants.constTaxDepreciationAssocTypeGuid;
        }

        public class SyncProfilePermission
        {
            public static readonly Guid AssetUserOwnerMultiSelect = new Guid("367E49DE-0083-409a-B24F-80A02CB0C44E");
        }

        public class Asstd
        {
            /// <summary>
            /// The Guid constructor accepts this braced text and reads it like the unbraced form.
            /// </summary>
            public static readonly Guid ConfigItemGuid = new Guid("{33ee3ed1-781a-49ea-bcad-819f3ed4a59d}");
        }
    }
}

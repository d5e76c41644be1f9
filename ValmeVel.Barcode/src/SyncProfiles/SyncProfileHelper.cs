/*
 * Supplies fixed lists for sync profiles. A dictionary of the standard barcode templates, keyed by
 * template Guid, is built once per process and shared. Arrays of data class and association guids
 * are always downloaded or excluded. GetAllStandardTemplates builds the dictionary on its first
 * call and returns that same instance afterwards. The Purchase Order Receiving entry is included
 * only if the procurement feature was available at that first call. Each array method builds a new
 * array on every call, so callers may change what they receive.
 */
using System;
using System.Collections.Generic;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.Templates;

namespace ValmeVel.Barcode.SyncProfiles
{
    public class SyncProfileHelper
    {
        /// <summary>
        /// This is the template GUID for the standard Procurement plugin's PO Receiving template.
        /// If the Procurement plugin's PO Receiving template is changed from it's current GUID then we need
        /// to update this GUID to the new GUID.
        /// </summary>
        public static readonly Guid PURCHASE_ORDER_RECEIVING_TEMPLATE = new Guid("efcdc10d-71c9-4405-b307-6265978f3ed5");

        /// <summary>
        /// Serves as both the key and the id of the New Asset entry.
        /// </summary>
        public static readonly Guid NEW_ASSET_TEMPLATE = new Guid("756ffffe-127f-4440-b9a3-427923618209");

        /// <summary>
        /// This is the template GUID for the standard RFIDV2 plugin's RFID Audit template.
        /// If the RFIDV2 plugin's RFID Audit template is changed from it's current GUID then we need
        /// to update this GUID to the new GUID.
        /// </summary>
        public static readonly Guid RFID_AUDIT_TEMPLATE = new Guid("8dea3db2-ca92-4371-8dff-f0f3cef3f1c2");

        /// <summary>
        /// Null until the first successful build; afterwards every caller gets this same
        /// dictionary, so a change made by one caller is seen by all.
        /// </summary>
        private static Dictionary<Guid, TemplateDefinition> m_allStandardTemplatesCache; 
        public static Dictionary<Guid, TemplateDefinition> GetAllStandardTemplates()
        {
            if (m_allStandardTemplatesCache == null)
            {
                // Holds twelve entries, each keyed by the same Guid passed to its
                // TemplateDefinition. The collection initializer calls Add, so a repeated Guid
                // throws ArgumentException and leaves the cache null. Six of the thirteen possible
                // entries pass an empty string as the fourth argument.
                Dictionary<Guid, TemplateDefinition> cache = new Dictionary<Guid, TemplateDefinition>
                {
                    {
                        new Guid("B40EE27D-7B25-4960-BC9E-4E44AC0965BB"),
                        new TemplateDefinition(new Guid("B40EE27D-7B25-4960-BC9E-4E44AC0965BB"),
                        "Search",
                        TemplateDefinition.Group.Search,
                        "#Brareza.Barcoder.States.SearchState.xml",
                        "#Brareza.Barcoder.States.SearchState.xpd")
                    },
                    {
                        new Guid("28CA6324-31A0-4a23-AF32-FAA24D6E0B19"),
                        new TemplateDefinition(new Guid("28CA6324-31A0-4a23-AF32-FAA24D6E0B19"),
                        "Asset Scan",
                        TemplateDefinition.Group.View,
                        "#Brareza.Barcoder.States.AssetScanState.xml",
                        "#Brareza.Barcoder.States.AssetScanState.xpd")
                    },
                    {
                        new Guid("BA67814F-DF24-405c-999A-BE1462D46F78"),
                        new TemplateDefinition(new Guid("BA67814F-DF24-405c-999A-BE1462D46F78"),
                        "Quick Scan",
                        TemplateDefinition.Group.Update,
                        "#Brareza.Barcoder.States.QuickScanState.xml",
                        "#Brareza.Barcoder.States.QuickScanState.xpd")
                    },
                    {
                        new Guid("B3F49764-2477-47a2-9EF6-4309FEEDC361"),
                        new TemplateDefinition(new Guid("B3F49764-2477-47a2-9EF6-4309FEEDC361"),
                        "Location Scan",
                        TemplateDefinition.Group.Update,
                        "#Brareza.Barcoder.States.LocationScanState.xml",
                        "#Brareza.Barcoder.States.LocationScanState.xpd")
                    },
                    {
                        new Guid("39F6E6FD-DA3F-4fec-BF45-B745E303C176"),
                        new TemplateDefinition(new Guid("39F6E6FD-DA3F-4fec-BF45-B745E303C176"),
                        "Owner Scan",
                        TemplateDefinition.Group.Update,
                        "#Brareza.Barcoder.States.OwnerScanState.xml",
                        "#Brareza.Barcoder.States.OwnerScanState.xpd")
                    },
                    {
                        new Guid("fc366b24-35f5-4726-94da-be6180613bb3"),
                        new TemplateDefinition(new Guid("fc366b24-35f5-4726-94da-be6180613bb3"),
                        "Assign Barcode",
                        TemplateDefinition.Group.Update,
                        "",
                        "#Brareza.Barcoder.States.AssignBarcodeState.xpd")
                    },
                    {
                        new Guid("c23d3745-2be5-4a62-8076-75ecdf4aeb52"),
                        new TemplateDefinition(new Guid("c23d3745-2be5-4a62-8076-75ecdf4aeb52"),
                        "Asset Replacement",
                        TemplateDefinition.Group.Update,
                        "#Brareza.Barcoder.States.AssetReplacementState.xml",
                        "#Brareza.Barcoder.States.AssetReplacementState.xpd")
                    },
                    {
                        new Guid("497861CA-3255-4e2d-97FF-C7A415827459"),
                        new TemplateDefinition(new Guid("497861CA-3255-4e2d-97FF-C7A415827459"),
                        "Receiving",
                        TemplateDefinition.Group.Create,
                        "#Brareza.Barcoder.States.ReceivingState.xml",
                        "#Brareza.Barcoder.States.ReceivingState.xpd")
                    },
                    { NEW_ASSET_TEMPLATE,
                        new TemplateDefinition(NEW_ASSET_TEMPLATE,
                        "New Asset",
                        TemplateDefinition.Group.Create,
                        "",
                        "#Brareza.Barcoder.States.NewState.xpd")
                    },
                    {
                        new Guid("B424AC82-8EC6-40d9-895E-375A8F72CD87"),
                        new TemplateDefinition( new Guid("B424AC82-8EC6-40d9-895E-375A8F72CD87"),
                        "Inventory Browse",
                        TemplateDefinition.Group.Audit,
                        "",
                        "#Brareza.Barcoder.States.InventoryBrowseState.xpd")
                    },
                    {
                        new Guid("FDE6CB04-63C2-4018-B16C-E8A759ACCAF0"),
                        new TemplateDefinition( new Guid("FDE6CB04-63C2-4018-B16C-E8A759ACCAF0"),
                        "Location Audit",
                        TemplateDefinition.Group.Audit,
                        "",
                        "#Brareza.Barcoder.States.LocationAuditState.xpd")
                    },
                    {
                        RFID_AUDIT_TEMPLATE,
                        new TemplateDefinition( RFID_AUDIT_TEMPLATE,
                        "RFID Audit",
                        TemplateDefinition.Group.Audit,
                        "",
                        "#Brareza.Barcoder.States.RFIDAuditState.xpd")
                    }
                };
                // Checked only when the dictionary is first built; later changes in availability
                // are not reflected until the process restarts.
                if (ValmeVel.Barcode.SMPIntegration.SMPEnvironment.IsProcurementFeatureAvailable())
                {
                    // Add throws if the key is already present; none of the twelve entries above
                    // uses this Guid.
                    cache.Add(
                        PURCHASE_ORDER_RECEIVING_TEMPLATE,
                        new TemplateDefinition(
                            PURCHASE_ORDER_RECEIVING_TEMPLATE,
                            "Purchase Order Receiving",
                            TemplateDefinition.Group.Create,
                            "",
                            "#Brareza.Barcoder.States.POListState.xpd")
                            );
                }
                // Assigned only after the dictionary is complete, so a throw during building
                // leaves the cache null and the next call tries again.
                m_allStandardTemplatesCache = cache;
            }

            return m_allStandardTemplatesCache;
        }

        /// <summary>
        /// Returns five data class guids for Purchase Order Receiving, one of them given as a
        /// literal.
        /// </summary>
        public static Guid[] GetAlwaysDownloadableDataClassesForPOReceiving()
        {
            return new Guid[]
            {
                ValmeVel.Barcode.Base.SharedData.Guids.DataClass.ReceivingSlipDetails,
                ValmeVel.Barcode.Base.SharedData.Guids.DataClass.ReceivedLineItems,
                ValmeVel.Barcode.Base.SharedData.Guids.DataClass.ParentLines,
                new Guid("60b43197-35f3-45a3-a8a7-999370cbd1b9"),
                ValmeVel.Barcode.Base.SharedData.Guids.DataClass.Comment
            };
        }

        /// <summary>
        /// Returns a single association guid for Purchase Order Receiving.
        /// </summary>
        public static Guid[] GetAlwaysDownloadableAssociationsForPOReceiving()
        {
            return new Guid[]
            {
                    ValmeVel.Barcode.Base.SharedData.Guids.Association.StockRoomsLocation
            };
        }

        /// <summary>
        /// Returns four data class guids that are always downloaded.
        /// </summary>
        public static Guid[] GetAlwaysDownloadableDataClasses()
        {
            return new Guid[]
            {
                ValmeVel.Barcode.Base.SharedData.Guids.DataClass.Barcode,
                ValmeVel.Barcode.Base.SharedData.Guids.DataClass.Identity,
                ValmeVel.Barcode.Base.SharedData.Guids.DataClass.SerialNumber,
                ValmeVel.Barcode.Base.SharedData.Guids.DataClass.Manufacturer
            };
        }

        /// <summary>
        /// Returns an empty array, not null, so callers can enumerate it directly.
        /// </summary>
        public static Guid[] GetExcludedDataClasses()
        {
            return new Guid[]
            {
            };
        }

        /// <summary>
        /// Returns five association guids that are always downloaded.
        /// </summary>
        public static Guid[] GetAlwaysDownloadableAssociations()
        {
            return new Guid[]
                       {
                           ValmeVel.Barcode.Base.SharedData.Guids.Association.AssetStatus,
                           ValmeVel.Barcode.Base.SharedData.Guids.Association.Location,
                           ValmeVel.Barcode.Base.SharedData.Guids.Association.CostCenter,
                           ValmeVel.Barcode.Base.SharedData.Guids.Association.AssetUserOwner,
                           ValmeVel.Barcode.Base.SharedData.Guids.Association.AssetDepartmentOwner
                       };
        }
    }
}

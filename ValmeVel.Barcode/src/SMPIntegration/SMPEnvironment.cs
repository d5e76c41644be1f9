/*
 * Static helpers that check whether a product is installed with unexpired licenses, cache that
 * answer for one fixed product, and turn a data class column into a type label.
 * GetTypeNameFromDataClass yields either a bare SQL type name or the keywords "staticlist" or
 * "sqlquerylist", which GetLocalizedSQLTypeName then maps to a localized label. The only shared
 * state is the nullable flag behind IsProcurementFeatureAvailable.
 */
using System;
using System.Linq;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Licensing;
using Brareza.NS.StandardItems.Product;
using Brareza.Resource;
using Brareza.NS.Utilities;
using ValmeVel.Barcode.Base.SharedData;

namespace ValmeVel.Barcode.SMPIntegration
{
    public class SMPEnvironment
    {
        public static bool IsProductInstalledAndLicensed(Guid productGuid)
        {
            // With no installation records the product counts as absent, and the licensing check
            // is skipped.
            GuidCollection guidCollection = ProductInstallation.GetProductInstallationGuids(productGuid);
            if (guidCollection.Count == 0)
            {
                return false;
            }

            IProduct prod = Brareza.NS.ItemManagement.Item.GetItem(productGuid) as IProduct;
            if (prod != null)
            {
                // LINQ All returns true for an empty policy list, so a product with no licensing
                // policies counts as licensed.
                return prod.LicensingPolicies.All(license => !license.Expired);
            }

            return false;
        }

        /// <summary>
        /// Null means not computed yet. After the first call the value stays fixed, so a later
        /// install or license change is not seen.
        /// </summary>
        private static bool? isProcurementFeatureAvailable = null;
        public static bool IsProcurementFeatureAvailable()
        {
            if (isProcurementFeatureAvailable == null)
            {
                isProcurementFeatureAvailable = SMPEnvironment.IsProductInstalledAndLicensed(ValmeVel.Barcode.Base.SharedData.Guids.SMPSolution.Asset);
            }
            return isProcurementFeatureAvailable.Value;
        }

        public static string GetTypeNameFromDataClass(EditableResourceDataClass dataclass, string colName, string shortName)
        {
            string text = dataclass.Attributes.GetAttribute(shortName).sqlType;
            // Drops any length or precision suffix, for example "nvarchar(255)" becomes
            // "nvarchar", so the result matches the cases in GetLocalizedSQLTypeName.
            text = text.Split('(')[0].Trim();
            DataClassColumnPresentation dataClassColumnPresentation = dataclass.DataClassPresentation.GetDataClassColumnPresentation(colName);
            DataClassColumnPresentation.DisplayList displayType = dataClassColumnPresentation.DisplayListType;
            // A static or SQL query display list replaces the SQL type name, whatever the column's
            // storage type.
            if (displayType == DataClassColumnPresentation.DisplayList.StaticList)
            {
                text = "staticlist";
            }
            else if (displayType == DataClassColumnPresentation.DisplayList.SqlQueryList)
            {
                text = "sqlquerylist";
            }
            return text;
        }

        public static string GetLocalizedSQLTypeName(string str, BrarezaResourceManager resMgr)
        {
            // Matching ignores case. Any unknown name falls through and is returned unchanged
            // rather than localized.
            switch (str.ToLower())
            {
                case "nvarchar":
                    return resMgr.GetString("pageString.ls.lblstring");
                case "int":
                    return resMgr.GetString("pageString.ls.lblinteger");
                case "float":
                    return resMgr.GetString("pageString.ls.lbldecimal");
                case "bit":
                    return resMgr.GetString("pageString.ls.lblboolean");
                case "datetime":
                    return resMgr.GetString("pageString.ls.lbldate");
                case "money":
                    return resMgr.GetString("pageString.ls.lblcurrency");
                case "uniqueidentifier":
                    return resMgr.GetString("pageString.ls.lbluniqueidentifier");
                case "resourceforeignkey":
                    return resMgr.GetString("pageString.ls.lblresourceforeignkey");
                case "itemforeignkey":
                    return resMgr.GetString("pageString.ls.lblitemforeignkey");
                case "staticlist":
                    return resMgr.GetString("pageString.ls.lblstaticlist");
                case "sqlquerylist":
                    return resMgr.GetString("pageString.ls.lblsqlquerylist");
                case "url":
                    return resMgr.GetString("pageString.ls.lblurl");
                case "n/a":
                    return resMgr.GetString("pageString.ls.lblnotapplicable");
                default:
                    return str;
            }
        }

        public static System.Collections.Generic.Dictionary<System.Guid, System.Guid> GetAssociationToDataClassMappingForSMPSpecialMultiStorageReplicatedDataTypes()
        {
            // A new dictionary is built on every call, so a caller may change it without affecting
            // other callers. Four of the six associations map to the same accounting data class.
            return new System.Collections.Generic.Dictionary<System.Guid, System.Guid>()
            {
                {Guids.Association.AssetUserOwner,Guids.DataClass.OwnershipDetails},
                {Guids.Association.CostCenter,Guids.DataClass.CostCenterOwnership},
                {Guids.Association.AssetStatus,Guids.DataClass.AccountingInformation},
                {Guids.Association.CustomDepreciation,Guids.DataClass.AccountingInformation},
                {Guids.Association.BookDepreciation,Guids.DataClass.AccountingInformation},
                {Guids.Association.TaxDepreciation, Guids.DataClass.AccountingInformation}
            };
        }
    }
}

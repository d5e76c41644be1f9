/*
 * Product installation hook. It runs the base installation step, then imports the SQL objects
 * listed under postInstallSqlObjects/sqlObject of the installation node. InstallationPath looks up
 * the install directory from the MSI product code on first use and caches it in a static field.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Product;
using static ValmeVel.Barcode.Base.SharedData.Guids;
using ValmeVel.Barcode.Common;

namespace ValmeVel.Barcode.SMPIntegration
{
    [Guid("F10298B6-6360-447b-A9B9-648C2A2081BD")]
    public class BarcodeSmpInstallationCallbackHandler : ProductInstallation
    {
        private static string _installPath;

        public static string InstallationPath
        {
            get
            {
                // Only a non-null result is cached; a null lookup result is queried again on the
                // next read.
                if (_installPath == null) _installPath = MsiHelper.GetProductInstallationDirectory(BarcodeSolution.MsiProductCode);
                return _installPath;
            }
        }

        public BarcodeSmpInstallationCallbackHandler() : base()
        {
            CommonUtilities.ConfigureApplication();
        }

        protected override void OnInstallProduct(XmlNode productInstallationNodeInProductInstallationItem)
        {
            base.OnInstallProduct(productInstallationNodeInProductInstallationItem);
            // This runs after the base step. If no sqlObject nodes exist, an empty list is passed
            // on.
            XmlNodeList sqlNode = productInstallationNodeInProductInstallationItem.SelectNodes("postInstallSqlObjects/sqlObject");
            ItemHelper.ImportSqlObjectNodes(sqlNode);
        }

    }
}

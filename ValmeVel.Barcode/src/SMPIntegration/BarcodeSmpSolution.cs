using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Product;
using Brareza.NS.Licensing;
using System.Xml.XPath;

namespace ValmeVel.Barcode.SMPIntegration
{
    /// <summary>
    /// BarcodeSmpSolution is a singleton class, representing the definition 
    /// of the Barcode Essentials Solution within SMP.
    /// </summary>
    [Serializable, Guid("01dceed4-1d5a-4a28-983c-5a191639fa40")]
    public class BarcodeSmpSolution : Solution
    {
        /// <summary>
        /// Handle to Solution object from SMP DB
        /// </summary>
        public static BarcodeSmpSolution Solution
        {
            get
            {
                // The cast assumes the item stored under the product guid is a BarcodeSmpSolution;
                // another item type there makes this throw InvalidCastException.
                return (BarcodeSmpSolution)GetItem(ValmeVel.Barcode.Base.SharedData.Guids.BarcodeSolution.Product);
            }
        }

        /// <summary>
        /// Constructor configures the Barcode Essentials application
        /// </summary>
        public BarcodeSmpSolution()
        {
            //set the site configurations for the Barcode Essentials application
            Common.CommonUtilities.ConfigureApplication();
        }

        protected override ILicensingPolicy ConstructLicensingPolicyFromDetails(Guid licensingPolicyId, string styleName, XPathNavigator licensingPolicyLoc)
        {
            // The style name is ignored, so every licensing policy for this solution is built as a
            // BarcodeLicensingPolicy from the policy id and its XML node.
            return new BarcodeLicensingPolicy(licensingPolicyId, licensingPolicyLoc);
        }

        /// <summary>
        /// Provides the xml custom-license string for the solution.
        /// </summary>
        /// <returns>XML License string</returns>
        /// <remarks>Trial only, 7 day trial </remarks>
        protected override string GetLicensingXml()
        {
            // The product guid is wrapped in braces for both the style guid and the licence guid,
            // so both must keep that form. The trial allows 7 days and 10 licences, checked every
            // minute, with a 300 second timeout.
            return
            "<xmlData style=\"customBarcodeLicense\" guid=\"{" + ValmeVel.Barcode.Base.SharedData.Guids.BarcodeSolution.Product + "}\">" +
            "\r\n            \t\t\t\t    <licenseGuid>{" + ValmeVel.Barcode.Base.SharedData.Guids.BarcodeSolution.Product + "}</licenseGuid>" +
            "\r\n            \t\t\t\t    <allowedTrialDays>7</allowedTrialDays> " +
            "\r\n            \t\t\t\t    <allowedTrialLicenses>10</allowedTrialLicenses>" +
            "\r\n            \t\t\t\t    <checkIntervalMinutes>1</checkIntervalMinutes>" +
            "\r\n                                <timeoutSecs>" + 300 + "</timeoutSecs>" +
            "\r\n            \t\t\t    </xmlData>";
        }

    }
}

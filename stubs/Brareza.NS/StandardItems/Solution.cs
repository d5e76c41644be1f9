/*
 * Stands in for the platform's product solution item (Brareza.NS.StandardItems.Product.Solution):
 * the item a product shows in the console. Its licensing policies come from the licensing XML the
 * solution gives (GetLicensingXml: <xmlData style= guid=>), each made by the solution's
 * ConstructLicensingPolicyFromDetails from the policy Guid, the style and the xmlData node.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Brareza.NS.ItemManagement;
using Brareza.NS.Licensing;

namespace Brareza.NS.StandardItems.Product
{
    public class Solution : Item, IProduct
    {
        public IEnumerable<ILicensingPolicy> LicensingPolicies
        {
            get
            {
                var policies = new List<ILicensingPolicy>();
                string licensingXml = GetLicensingXml();
                if (string.IsNullOrEmpty(licensingXml))
                    return policies;

                var doc = new XmlDocument();
                doc.LoadXml(licensingXml);
                XmlElement policyNode = doc.DocumentElement;
                policies.Add(ConstructLicensingPolicyFromDetails(new Guid(policyNode.GetAttribute("guid")), policyNode.GetAttribute("style"), policyNode.CreateNavigator()));
                return policies;
            }
        }

        protected virtual ILicensingPolicy ConstructLicensingPolicyFromDetails(Guid licensingPolicyId, string styleName, XPathNavigator licensingPolicyLoc)
        {
            return new LicensingPolicy(licensingPolicyId);
        }

        protected virtual string GetLicensingXml()
        {
            return null;
        }
    }
}

/*
 * Stands in for the platform's product installation item
 * (Brareza.NS.StandardItems.Product.ProductInstallation): the item that records a product's
 * install. The platform's installer calls InstallProduct with the product's installation node; the
 * item keeps the product Guid and the install date (in its XML as productGuid and installDate,
 * which an item not yet installed lacks), is saved, and then runs OnInstallProduct, which
 * subclasses extend.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.Product
{
    public class ProductInstallation : Item
    {
        private static readonly GuidCollection installations = new GuidCollection();

        public Guid ProductGuid { get; set; }

        public DateTime InstallDate { get; set; }

        public static GuidCollection GetProductInstallationGuids(Guid productGuid)
        {
            lock (installations)
            {
                return new GuidCollection(installations.Where(g =>
                {
                    var installation = GetItem(g) as ProductInstallation;
                    return installation != null && installation.ProductGuid == productGuid;
                }));
            }
        }

        public void InstallProduct(Guid productGuid, XmlNode productInstallationNode)
        {
            ProductGuid = productGuid;
            InstallDate = DateTime.Now;
            Save();
            OnInstallProduct(productInstallationNode);
        }

        protected virtual void OnInstallProduct(XmlNode productInstallationNodeInProductInstallationItem)
        {
        }

        protected override void OnSave(bool bExistingItem)
        {
            lock (installations)
            {
                if (!installations.Contains(Guid))
                    installations.Add(Guid);
            }
        }

        protected override void OnToXml(XmlTextWriter itemXmlBuilder)
        {
            itemXmlBuilder.WriteElementString("productGuid", ProductGuid.ToString());
            itemXmlBuilder.WriteElementString("installDate", InstallDate.ToString("s", CultureInfo.InvariantCulture));
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            XmlNode productGuid = itemNode.SelectSingleNode("productGuid");
            XmlNode installDate = itemNode.SelectSingleNode("installDate");
            if (productGuid != null)
                ProductGuid = new Guid(productGuid.InnerText);
            if (installDate != null)
                InstallDate = DateTime.Parse(installDate.InnerText, CultureInfo.InvariantCulture);
        }
    }
}

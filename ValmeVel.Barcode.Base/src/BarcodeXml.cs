/*
 * Reading and writing the add-on's XML: checks on the attributes of the device's requests, the
 * Guid lists, flags and numbers of profile XML, and names, descriptions and exports of platform
 * items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Brareza.NS.ItemManagement;
using ValmeVel.Barcode.SharedData.Constants;

namespace ValmeVel.Barcode
{
    public static class BarcodeXml
    {
        /// <summary>
        /// Returns null when the attribute is there and fits the type, else the reason, such as
        /// "Xml Attribute 'res' is an invalid Guid type"; callers put the node's path in front.
        /// </summary>
        public static string IsAttributeValid(XmlNode node, string attributeName, BarcodeXmlAttributeType type)
        {
            XmlAttribute attribute = node == null || node.Attributes == null ? null : node.Attributes[attributeName];
            if (attribute == null)
                return string.Format("Xml Attribute '{0}' is missing", attributeName);

            string value = attribute.Value;
            bool valid;
            switch (type)
            {
                case BarcodeXmlAttributeType.String:
                    valid = value.Length > 0;
                    break;
                case BarcodeXmlAttributeType.Guid:
                    Guid guid;
                    valid = Base.Utilities.GuidHelper.TryParse(value, out guid);
                    break;
                case BarcodeXmlAttributeType.Int:
                    int intValue;
                    valid = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue);
                    break;
                case BarcodeXmlAttributeType.Long:
                    long longValue;
                    valid = long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue);
                    break;
                case BarcodeXmlAttributeType.Date:
                    DateTime date;
                    valid = DateTime.TryParseExact(value, "u", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date);
                    break;
                default:
                    valid = true;
                    break;
            }

            return valid ? null : string.Format("Xml Attribute '{0}' is an invalid {1} type", attributeName, type);
        }

        /// <summary>
        /// The item's name in the given culture when its export carries one, else its own name.
        /// </summary>
        public static string GetItemName(XmlNode itemNode, string culture)
        {
            return GetLocalizedItemString(itemNode, "item.name", "name", culture);
        }

        public static string GetItemDescription(XmlNode itemNode, string culture)
        {
            return GetLocalizedItemString(itemNode, "item.description", "description", culture);
        }

        /// <summary>
        /// Any failure, such as a Guid that names no item, comes out as "Failed to get [itemName]
        /// xml".
        /// </summary>
        public static XmlDocument GetItemXmlDoc(Guid itemGuid, string itemName)
        {
            try
            {
                var item = Item.GetItem(itemGuid);
                var itemDoc = new XmlDocument();
                itemDoc.LoadXml(item.Export());
                return itemDoc;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to get " + itemName + " xml", ex);
            }
        }

        /// <summary>
        /// Null when the node at xpath is absent, so callers can tell "no list" from an empty one.
        /// </summary>
        public static ICollection<Guid> DeserializeGuidsFromXml(XmlNode itemNode, string xpath)
        {
            XmlNode listNode = itemNode.SelectSingleNode(xpath);
            if (listNode == null)
                return null;

            var guids = new List<Guid>();
            foreach (XmlNode child in listNode.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                    guids.Add(new Guid(child.InnerText));
            }
            return guids;
        }

        /// <summary>
        /// A missing node reads as false.
        /// </summary>
        public static bool DeserializeBoolValueFromXml(XmlNode itemNode, string xpath)
        {
            XmlNode node = itemNode.SelectSingleNode(xpath);
            return node != null && bool.Parse(node.InnerText);
        }

        /// <summary>
        /// A missing node reads as 0.
        /// </summary>
        public static int DeserializeIntValueFromXml(XmlNode itemNode, string xpath)
        {
            XmlNode node = itemNode.SelectSingleNode(xpath);
            return node == null ? 0 : int.Parse(node.InnerText, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes &lt;block&gt;&lt;element&gt;guid&lt;/element&gt;...&lt;/block&gt;, the form
        /// DeserializeGuidsFromXml reads back.
        /// </summary>
        public static void WriteItemXmlBlockFromSet(XmlWriter writer, IEnumerable<Guid> items, string block, string element)
        {
            writer.WriteStartElement(block);
            foreach (Guid item in items)
                writer.WriteElementString(element, item.ToString());
            writer.WriteEndElement();
        }

        private static string GetLocalizedItemString(XmlNode itemNode, string key, string elementName, string culture)
        {
            XmlNodeList strings = itemNode.SelectNodes("strings/string");
            foreach (XmlElement localized in strings)
            {
                if (localized.GetAttribute("key") == key &&
                    string.Equals(localized.GetAttribute("culture"), culture, StringComparison.OrdinalIgnoreCase))
                    return localized.InnerText;
            }

            XmlNode node = itemNode.SelectSingleNode(elementName);
            return node == null ? string.Empty : node.InnerText;
        }
    }
}

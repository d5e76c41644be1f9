/*
 * Stands in for the platform's management item (Brareza.NS.ItemManagement.ManagementItem): an
 * item object that is filled in place from item XML (Import).
 */
using System;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
    public partial class ManagementItem
    {
        /// <summary>
        /// Takes the Guid, name, description and the item's own settings (OnFromXml) from the XML.
        /// </summary>
        public new void Import(string itemXml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(itemXml);
            XmlElement itemNode = doc.DocumentElement;
            Guid = new Guid(itemNode.GetAttribute("guid"));
            XmlNode name = itemNode.SelectSingleNode("name");
            XmlNode description = itemNode.SelectSingleNode("description");
            Name = name == null ? null : name.InnerText;
            Description = description == null ? null : description.InnerText;
            OnFromXml(itemNode);
        }
    }
}

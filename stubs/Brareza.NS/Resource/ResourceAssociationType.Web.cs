/*
 * Stands in for what the console's edit forms read of an association type
 * (Brareza.Resource.ResourceAssociationType and EditableResourceAssociationType): its parent and
 * child resource types, its least cardinality, whether users edit it, its editors and reverse
 * name; and the association types of a resource type, found among the saved items. The item XML
 * carries them as the sync commands read its export: <parentResourceTypeGuid>,
 * <childResourceTypeGuid>, <cardinality minimum= maximum=/> and <userEditable>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
    public partial class ResourceAssociationType
    {
        public Guid ParentResourceType { get; set; }

        public Guid ChildResourceType { get; set; }

        public int MinimumCardinality { get; set; }

        public bool IsUserEditable { get; set; }

        protected override void OnToXml(XmlTextWriter itemXmlBuilder)
        {
            itemXmlBuilder.WriteElementString("parentResourceTypeGuid", ParentResourceType.ToString());
            itemXmlBuilder.WriteElementString("childResourceTypeGuid", ChildResourceType.ToString());
            itemXmlBuilder.WriteStartElement("cardinality");
            itemXmlBuilder.WriteAttributeString("minimum", MinimumCardinality.ToString());
            itemXmlBuilder.WriteAttributeString("maximum", MaximumCardinality.ToString());
            itemXmlBuilder.WriteEndElement();
            itemXmlBuilder.WriteElementString("userEditable", IsUserEditable.ToString());
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            var cardinality = itemNode.SelectSingleNode("cardinality") as XmlElement;
            if (cardinality == null)
                return;
            ParentResourceType = new Guid(itemNode.SelectSingleNode("parentResourceTypeGuid").InnerText);
            ChildResourceType = new Guid(itemNode.SelectSingleNode("childResourceTypeGuid").InnerText);
            MinimumCardinality = int.Parse(cardinality.GetAttribute("minimum"));
            MaximumCardinality = int.Parse(cardinality.GetAttribute("maximum"));
            IsUserEditable = bool.Parse(itemNode.SelectSingleNode("userEditable").InnerText);
        }

        /// <summary>
        /// The association types whose parent (forward) or child (reverse) is the resource type
        /// or, with includeInherited, one of its base types.
        /// </summary>
        public static GuidCollection GetAssociationTypesForResourceType(Guid resourceTypeGuid, bool includeInherited, bool forward)
        {
            var types = new HashSet<Guid> { resourceTypeGuid };
            ResourceTypeItem resourceType = Item.GetItem(resourceTypeGuid) as ResourceTypeItem;
            while (includeInherited && resourceType != null && resourceType.BaseResourceTypeGuid != Guid.Empty && types.Add(resourceType.BaseResourceTypeGuid))
                resourceType = Item.GetItem(resourceType.BaseResourceTypeGuid) as ResourceTypeItem;
            return new GuidCollection(Item.GetItemsOfType<ResourceAssociationType>()
                .Where(a => types.Contains(forward ? a.ParentResourceType : a.ChildResourceType))
                .Select(a => a.Guid));
        }

        public static ItemCollection GetResourceAssociationTypes(Guid resourceTypeGuid, bool forward)
        {
            return GetItems(GetAssociationTypesForResourceType(resourceTypeGuid, true, forward), ItemLoadFlags.Default);
        }
    }

    [System.Runtime.InteropServices.Guid("a1d3c5e7-9b2f-4d6a-8e1c-3f5b7d9a2c46")]
    public class EditableResourceAssociationType : ResourceAssociationType
    {
        public Guid EditControlClassGuid { get; set; }

        public Guid ReverseEditControlClassGuid { get; set; }

        public string ReverseDisplayName { get; set; }
    }
}

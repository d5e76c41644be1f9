/*
 * Stands in for what the console's edit forms read of an association type
 * (Brareza.Resource.ResourceAssociationType and EditableResourceAssociationType): its parent and
 * child resource types, its least cardinality, whether users edit it, its editors and reverse
 * name; and the association types of a resource type, found among the saved items. The item XML
 * carries them as <association parent= child= minimum= maximum= userEditable=/>.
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
            itemXmlBuilder.WriteStartElement("association");
            itemXmlBuilder.WriteAttributeString("parent", ParentResourceType.ToString());
            itemXmlBuilder.WriteAttributeString("child", ChildResourceType.ToString());
            itemXmlBuilder.WriteAttributeString("minimum", MinimumCardinality.ToString());
            itemXmlBuilder.WriteAttributeString("maximum", MaximumCardinality.ToString());
            itemXmlBuilder.WriteAttributeString("userEditable", IsUserEditable.ToString());
            itemXmlBuilder.WriteEndElement();
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            var node = itemNode.SelectSingleNode("association") as XmlElement;
            if (node == null)
                return;
            ParentResourceType = new Guid(node.GetAttribute("parent"));
            ChildResourceType = new Guid(node.GetAttribute("child"));
            MinimumCardinality = int.Parse(node.GetAttribute("minimum"));
            MaximumCardinality = int.Parse(node.GetAttribute("maximum"));
            IsUserEditable = bool.Parse(node.GetAttribute("userEditable"));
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

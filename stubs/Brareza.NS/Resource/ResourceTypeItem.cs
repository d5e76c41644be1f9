/*
 * Stands in for the platform's resource type (Brareza.Resource.ResourceTypeItem), as its item XML
 * carries it: <baseResourceType> (none for the root type), <parentFolderGuid> and
 * <dataClasses><dataClass dataClassGuid=/></dataClasses>.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
    [System.Runtime.InteropServices.Guid("f6c8d0e2-5a7b-4cbd-9e6f-8a0bc2d4e675")]
    public partial class ResourceTypeItem : Item
    {
        private readonly GuidCollection dataClasses = new GuidCollection();

        public Guid BaseResourceTypeGuid { get; set; }

        public Guid ParentFolderGuid { get; set; }

        public GuidCollection DataClasses
        {
            get { return dataClasses; }
        }

        protected override void OnToXml(XmlTextWriter itemXmlBuilder)
        {
            if (BaseResourceTypeGuid != Guid.Empty)
                itemXmlBuilder.WriteElementString("baseResourceType", BaseResourceTypeGuid.ToString());
            itemXmlBuilder.WriteElementString("parentFolderGuid", ParentFolderGuid.ToString());
            itemXmlBuilder.WriteStartElement("dataClasses");
            foreach (Guid dataClass in dataClasses)
            {
                itemXmlBuilder.WriteStartElement("dataClass");
                itemXmlBuilder.WriteAttributeString("dataClassGuid", dataClass.ToString());
                itemXmlBuilder.WriteEndElement();
            }
            itemXmlBuilder.WriteEndElement();
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            XmlNode baseType = itemNode.SelectSingleNode("baseResourceType");
            BaseResourceTypeGuid = baseType == null ? Guid.Empty : new Guid(baseType.InnerText);
            ParentFolderGuid = new Guid(itemNode.SelectSingleNode("parentFolderGuid").InnerText);
            dataClasses.Clear();
            foreach (XmlElement dataClass in itemNode.SelectNodes("dataClasses/dataClass"))
                dataClasses.Add(new Guid(dataClass.GetAttribute("dataClassGuid")));
        }
    }
}

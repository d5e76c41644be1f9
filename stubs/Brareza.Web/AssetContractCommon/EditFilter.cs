/*
 * Stands in for the asset solution's edit filters (Brareza.AssetContractCommon.EditFilters): the
 * data classes and associations an edit form shows, in order, kept as XML
 * <editFilter><entry guid= name= type=/></editFilter>. The show-all filter of a resource type
 * holds every data class and every forward and reverse association type the type has.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.EditFilters
{
    public class EditFilter : IEnumerable<EditFilter.Entry>
    {
        public class Entry
        {
            public enum DataType
            {
                DataClass,
                ForwardAssociation,
                ReverseAssociation
            }

            public Entry(Guid itemGuid, string name, DataType type)
            {
                ItemGuid = itemGuid;
                Name = name;
                Type = type;
            }

            public Guid ItemGuid { get; private set; }

            public string Name { get; private set; }

            public DataType Type { get; private set; }
        }

        private readonly List<Entry> entries = new List<Entry>();

        public EditFilter()
        {
        }

        public EditFilter(string xml, bool fromXml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            foreach (XmlElement entry in doc.SelectNodes("/editFilter/entry"))
                entries.Add(new Entry(new Guid(entry.GetAttribute("guid")), entry.GetAttribute("name"),
                    (Entry.DataType)Enum.Parse(typeof(Entry.DataType), entry.GetAttribute("type"))));
        }

        public int Count
        {
            get { return entries.Count; }
        }

        public void Add(Entry entry)
        {
            entries.Add(entry);
        }

        public string ToXmlString()
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("editFilter");
            doc.AppendChild(root);
            foreach (Entry entry in entries)
            {
                XmlElement element = doc.CreateElement("entry");
                element.SetAttribute("guid", entry.ItemGuid.ToString());
                element.SetAttribute("name", entry.Name);
                element.SetAttribute("type", entry.Type.ToString());
                root.AppendChild(element);
            }
            return doc.OuterXml;
        }

        public IEnumerator<Entry> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return entries.GetEnumerator();
        }
    }

    public static class EditFilterFactory
    {
        public static EditFilter GetShowAllFilter(ResourceTypeItem resourceType)
        {
            var filter = new EditFilter();
            foreach (Guid dataClass in resourceType.DataClasses)
                filter.Add(new EditFilter.Entry(dataClass, Item.GetName(dataClass), EditFilter.Entry.DataType.DataClass));
            foreach (Guid association in ResourceAssociationType.GetAssociationTypesForResourceType(resourceType.Guid, true, true))
                filter.Add(new EditFilter.Entry(association, Item.GetName(association), EditFilter.Entry.DataType.ForwardAssociation));
            foreach (Guid association in ResourceAssociationType.GetAssociationTypesForResourceType(resourceType.Guid, true, false))
                filter.Add(new EditFilter.Entry(association, Item.GetName(association), EditFilter.Entry.DataType.ReverseAssociation));
            return filter;
        }
    }
}

/*
 * Stands in for the platform's resources (Brareza.Resource: ResourceItem, IResource, the resource's
 * data, its association lists, ResourceDataTable, ResourceTypeKey, ResourceAssociationType). A
 * resource is an item of a resource type; its data class rows and its associations are kept in
 * memory per resource (ResourceStore), one table per data class with the data class's columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
    public interface IResource
    {
        ResourceData Data { get; }
    }

    [System.Runtime.InteropServices.Guid("c3f5a7b9-2d4e-4f8a-8b3c-5d7e9f1a3b42")]
    public partial class ResourceItem : Brareza.NS.ResourceManagement.Resource, IResource
    {
        private ResourceData data;

        public ResourceData Data
        {
            get { return data ?? (data = new ResourceData(Guid)); }
        }

        protected override void OnToXml(XmlTextWriter itemXmlBuilder)
        {
            itemXmlBuilder.WriteElementString("resourceType", ResourceTypeGuid.ToString());
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            ResourceTypeGuid = new Guid(itemNode.SelectSingleNode("resourceType").InnerText);
        }
    }

    /// <summary>
    /// Lookups by Guid: a resource's table of one data class (null for an unknown data class),
    /// the data class itself, and its child list of one association type.
    /// </summary>
    public partial class ResourceData
    {
        private readonly Guid resourceGuid;

        public ResourceData(Guid resourceGuid)
        {
            this.resourceGuid = resourceGuid;
        }

        public GuidLookup<DataTable> Tables
        {
            get { return new GuidLookup<DataTable>(dataClass => ResourceStore.GetTable(resourceGuid, dataClass, true)); }
        }

        public GuidLookup<ResourceDataClass> ResourceDataClasses
        {
            get { return new GuidLookup<ResourceDataClass>(dataClass => Item.GetItem(dataClass) as ResourceDataClass); }
        }

        public ResourceAssociationsCollection ParentResourceAssociations
        {
            get { return new ResourceAssociationsCollection(type => new ResourceAssociations(ResourceStore.GetChildren(resourceGuid, type))); }
        }
    }

    public partial class GuidLookup<T>
    {
        private readonly Func<Guid, T> lookup;

        public GuidLookup(Func<Guid, T> lookup)
        {
            this.lookup = lookup;
        }

        public T this[Guid guid]
        {
            get { return lookup(guid); }
        }
    }

    public class ResourceAssociations
    {
        public ResourceAssociations(GuidCollection resources)
        {
            Resources = resources;
        }

        public GuidCollection Resources { get; private set; }
    }

    /// <summary>
    /// A data class's rows of one resource, as stored.
    /// </summary>
    public class ResourceDataTable : DataTable
    {
        private readonly ResourceDataClass dataClass;

        public ResourceDataTable(ResourceDataClass dataClass)
        {
            this.dataClass = dataClass;
            foreach (DataClassAttribute attribute in dataClass.Attributes)
                Columns.Add(attribute.columnName, typeof(object));
        }

        public void Load(Guid resourceGuid)
        {
            DataTable stored = ResourceStore.GetTable(resourceGuid, dataClass.Guid, false);
            if (stored == null)
                return;
            foreach (DataRow row in stored.Rows)
                Rows.Add(row.ItemArray);
        }
    }

    /// <summary>
    /// A key of a resource type: columns of one data class whose values, taken together, name one
    /// resource. Kept in item XML as &lt;dataClass&gt; and &lt;columns&gt;&lt;column&gt;.
    /// </summary>
    [System.Runtime.InteropServices.Guid("d4a6b8c0-3e5f-4a9b-9c4d-6e8fa0b2c453")]
    public class ResourceTypeKey : Item
    {
        private readonly ArrayList columnNames = new ArrayList();

        public Guid DataClassGuid { get; set; }

        public ArrayList ColumnNames
        {
            get { return columnNames; }
        }

        /// <summary>
        /// The resources of the type whose stored row of the key's data class holds the same
        /// values in every key column as keyValues.
        /// </summary>
        public GuidCollection FindResources(DataRow keyValues, Guid resourceTypeGuid, bool includeDerivedTypes)
        {
            var found = new GuidCollection();
            foreach (Guid resource in ResourceStore.ResourcesWithData(DataClassGuid))
            {
                var item = Item.GetItem(resource) as ResourceItem;
                if (item == null || item.ResourceTypeGuid != resourceTypeGuid)
                    continue;
                DataTable table = ResourceStore.GetTable(resource, DataClassGuid, false);
                if (table.Rows.Cast<DataRow>().Any(row => columnNames.Cast<string>().All(c => Equals(row[c].ToString(), keyValues[c].ToString()))))
                    found.Add(resource);
            }
            return found;
        }

        protected override void OnToXml(XmlTextWriter itemXmlBuilder)
        {
            itemXmlBuilder.WriteElementString("dataClass", DataClassGuid.ToString());
            itemXmlBuilder.WriteStartElement("columns");
            foreach (string column in columnNames)
                itemXmlBuilder.WriteElementString("column", column);
            itemXmlBuilder.WriteEndElement();
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            DataClassGuid = new Guid(itemNode.SelectSingleNode("dataClass").InnerText);
            columnNames.Clear();
            foreach (XmlNode column in itemNode.SelectNodes("columns/column"))
                columnNames.Add(column.InnerText);
        }
    }

    [System.Runtime.InteropServices.Guid("e5b7c9d1-4f6a-4bac-8d5e-7f9ab1c3d564")]
    public partial class ResourceAssociationType : Item
    {
    }
}

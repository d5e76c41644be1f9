/*
 * Stands in for the platform's data classes (Brareza.Resource: DataClass, ResourceDataClass,
 * EditableResourceDataClass) and their column descriptions (DataClassAttribute), as the platform
 * keeps them in item XML and the sync commands read its export: <dataClass><multiRow/><schema>
 * <columns><column name= id= shortName= sqlType= isNullable= defaultValue=/></columns></schema>
 * </dataClass> and <dataClassPresentation><columns><column columnName= displayName= displayOrder=
 * displayListType=/></columns></dataClassPresentation>, a column's id and display order being its
 * place, and a guid column's reference to a resource type as <itemReferences><itemReference><item>
 * <ForeignKey><KeyObject columnName=/><ForeignObject resourceTypeGuid= includeDerivedTypes=/>
 * </ForeignKey></item></itemReference></itemReferences>. Each data class keeps its rows in its own
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Brareza.Resource
{
    public partial class DataClassAttribute
    {
        public string columnName;
        public string shortName;
        public string sqlType;
        public bool isNullable;
        public string displayName;
        public DataClassColumnPresentation.DisplayList displayList;
        /// <summary>
        /// The resource type a guid column refers to; null when it refers to none.
        /// </summary>
        public string foreignResourceTypeGuid;
        public bool includeDerivedTypes;

        public bool IsGuid
        {
            get { return sqlType != null && sqlType.StartsWith("uniqueidentifier", StringComparison.OrdinalIgnoreCase); }
        }
    }

    public class DataClassAttributeCollection : List<DataClassAttribute>
    {
        /// <summary>
        /// Null when no column has that short name.
        /// </summary>
        public DataClassAttribute GetAttribute(string shortName)
        {
            return this.FirstOrDefault(a => a.shortName == shortName);
        }
    }

    public partial class DataClass : Brareza.NS.ItemManagement.Item
    {
        private readonly DataClassAttributeCollection attributes = new DataClassAttributeCollection();

        public DataClassAttributeCollection Attributes
        {
            get { return attributes; }
        }

        /// <summary>
        /// -1 when no column has that short name.
        /// </summary>
        public int GetColumnPosFromShortName(string shortName)
        {
            return attributes.FindIndex(a => a.shortName == shortName);
        }

        public string GetColumnLongName(string shortName)
        {
            DataClassAttribute attribute = attributes.GetAttribute(shortName);
            return attribute == null ? null : attribute.columnName;
        }

        /// <summary>
        /// The data class's own string table: "column.&lt;column name&gt;" gives the column's
        /// display name; other keys are not in it.
        /// </summary>
        public string GetString(string key)
        {
            DataClassAttribute attribute = attributes.FirstOrDefault(a => "column." + a.columnName == key);
            return attribute == null ? null : attribute.displayName ?? attribute.columnName;
        }

        protected override void OnToXml(XmlTextWriter itemXmlBuilder)
        {
            itemXmlBuilder.WriteStartElement("dataClass");
            itemXmlBuilder.WriteElementString("multiRow", MultiRow.ToString());
            itemXmlBuilder.WriteStartElement("schema");
            itemXmlBuilder.WriteStartElement("columns");
            for (int i = 0; i < attributes.Count; i++)
            {
                DataClassAttribute attribute = attributes[i];
                itemXmlBuilder.WriteStartElement("column");
                itemXmlBuilder.WriteAttributeString("name", attribute.columnName);
                itemXmlBuilder.WriteAttributeString("id", (i + 1).ToString());
                itemXmlBuilder.WriteAttributeString("shortName", attribute.shortName);
                itemXmlBuilder.WriteAttributeString("sqlType", attribute.sqlType);
                itemXmlBuilder.WriteAttributeString("isNullable", attribute.isNullable.ToString());
                if (attribute.HasDefaultValueSpecified && !attribute.IsDefaultValueNull)
                    itemXmlBuilder.WriteAttributeString("defaultValue", attribute.DefaultValue);
                itemXmlBuilder.WriteEndElement();
            }
            itemXmlBuilder.WriteEndElement();
            itemXmlBuilder.WriteEndElement();
            itemXmlBuilder.WriteEndElement();

            itemXmlBuilder.WriteStartElement("dataClassPresentation");
            itemXmlBuilder.WriteStartElement("columns");
            for (int i = 0; i < attributes.Count; i++)
            {
                DataClassAttribute attribute = attributes[i];
                itemXmlBuilder.WriteStartElement("column");
                itemXmlBuilder.WriteAttributeString("columnName", attribute.columnName);
                if (attribute.displayName != null)
                    itemXmlBuilder.WriteAttributeString("displayName", attribute.displayName);
                itemXmlBuilder.WriteAttributeString("displayOrder", (i + 1).ToString());
                itemXmlBuilder.WriteAttributeString("displayListType", attribute.displayList.ToString());
                itemXmlBuilder.WriteEndElement();
            }
            itemXmlBuilder.WriteEndElement();
            itemXmlBuilder.WriteEndElement();

            itemXmlBuilder.WriteStartElement("itemReferences");
            foreach (DataClassAttribute attribute in attributes.Where(a => a.foreignResourceTypeGuid != null))
            {
                itemXmlBuilder.WriteStartElement("itemReference");
                itemXmlBuilder.WriteStartElement("item");
                itemXmlBuilder.WriteStartElement("ForeignKey");
                itemXmlBuilder.WriteStartElement("KeyObject");
                itemXmlBuilder.WriteAttributeString("columnName", attribute.columnName);
                itemXmlBuilder.WriteEndElement();
                itemXmlBuilder.WriteStartElement("ForeignObject");
                itemXmlBuilder.WriteAttributeString("resourceTypeGuid", attribute.foreignResourceTypeGuid);
                itemXmlBuilder.WriteAttributeString("includeDerivedTypes", attribute.includeDerivedTypes.ToString().ToLowerInvariant());
                itemXmlBuilder.WriteEndElement();
                itemXmlBuilder.WriteEndElement();
                itemXmlBuilder.WriteEndElement();
                itemXmlBuilder.WriteEndElement();
            }
            itemXmlBuilder.WriteEndElement();
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            XmlNode multiRow = itemNode.SelectSingleNode("dataClass/multiRow");
            MultiRow = multiRow != null && bool.Parse(multiRow.InnerText);
            attributes.Clear();
            foreach (XmlElement node in itemNode.SelectNodes("dataClass/schema/columns/column"))
            {
                string name = node.GetAttribute("name");
                var presentation = (XmlElement)itemNode.SelectSingleNode(string.Format("dataClassPresentation/columns/column[@columnName=\"{0}\"]", name));
                var foreignObject = (XmlElement)itemNode.SelectSingleNode(string.Format("itemReferences/itemReference/item/ForeignKey[KeyObject/@columnName=\"{0}\"]/ForeignObject", name));
                attributes.Add(new DataClassAttribute
                {
                    columnName = name,
                    shortName = node.GetAttribute("shortName"),
                    sqlType = node.GetAttribute("sqlType"),
                    isNullable = bool.Parse(node.GetAttribute("isNullable")),
                    HasDefaultValueSpecified = node.HasAttribute("defaultValue"),
                    DefaultValue = node.HasAttribute("defaultValue") ? node.GetAttribute("defaultValue") : null,
                    displayName = presentation != null && presentation.HasAttribute("displayName") ? presentation.GetAttribute("displayName") : null,
                    displayList = presentation != null && presentation.HasAttribute("displayListType")
                        ? (DataClassColumnPresentation.DisplayList)Enum.Parse(typeof(DataClassColumnPresentation.DisplayList), presentation.GetAttribute("displayListType"))
                        : DataClassColumnPresentation.DisplayList.None,
                    foreignResourceTypeGuid = foreignObject == null ? null : foreignObject.GetAttribute("resourceTypeGuid"),
                    includeDerivedTypes = foreignObject != null && bool.Parse(foreignObject.GetAttribute("includeDerivedTypes"))
                });
            }
        }
    }

    [System.Runtime.InteropServices.Guid("a1d3e5f7-0b2c-4d6e-8f1a-3b5c7d9e1f20")]
    public partial class ResourceDataClass : DataClass
    {
    }

    [System.Runtime.InteropServices.Guid("b2e4f6a8-1c3d-4e7f-9a2b-4c6d8e0f2a31")]
    public class EditableResourceDataClass : ResourceDataClass
    {
        public DataClassPresentation DataClassPresentation
        {
            get { return new DataClassPresentation(this); }
        }
    }

    /// <summary>
    /// How the console shows the columns of an editable data class.
    /// </summary>
    public partial class DataClassPresentation
    {
        private readonly DataClass dataClass;

        public DataClassPresentation(DataClass dataClass)
        {
            this.dataClass = dataClass;
        }

        public DataClassColumnPresentation GetDataClassColumnPresentation(string columnName)
        {
            DataClassAttribute attribute = dataClass.Attributes.FirstOrDefault(a => a.columnName == columnName);
            return new DataClassColumnPresentation { DisplayListType = attribute == null ? DataClassColumnPresentation.DisplayList.None : attribute.displayList, ColumnName = columnName, Attribute = attribute };
        }
    }

    public partial class DataClassColumnPresentation
    {
        public enum DisplayList
        {
            None,
            StaticList,
            SqlQueryList
        }

        public DisplayList DisplayListType { get; set; }
    }
}

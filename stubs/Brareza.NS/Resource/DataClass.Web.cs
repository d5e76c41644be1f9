/*
 * Stands in for what the console's pages read of a data class (Brareza.Resource): whether it holds
 * several rows per resource, whether users edit it, the name of its table and its invariant name.
 * A data class's item XML carries the first in <dataClass><multiRow/>, a resource data class's the
 * second as <resourceDataClass userEditable=/>, with each generated column's pattern in it as
 * <autoGenerate columnName= pattern=/>.
 */
using System.Linq;
using System.Xml;

namespace Brareza.Resource
{
    public partial class DataClass
    {
        public bool MultiRow { get; set; }
    }

    public partial class ResourceDataClass
    {
        private string dataTableName;

        public bool UserEditable { get; set; }

        /// <summary>
        /// The platform names a data class's table Inv_ and its name without spaces.
        /// </summary>
        public string DataTableName
        {
            get { return dataTableName ?? "Inv_" + (Name ?? string.Empty).Replace(" ", "_"); }
            set { dataTableName = value; }
        }

        public string InvariantName
        {
            get { return Name; }
        }

        protected override void OnToXml(XmlTextWriter itemXmlBuilder)
        {
            base.OnToXml(itemXmlBuilder);
            itemXmlBuilder.WriteStartElement("resourceDataClass");
            itemXmlBuilder.WriteAttributeString("userEditable", UserEditable.ToString());
            foreach (DataClassAttribute attribute in Attributes.Where(a => a.autoGeneratePattern != null))
            {
                itemXmlBuilder.WriteStartElement("autoGenerate");
                itemXmlBuilder.WriteAttributeString("columnName", attribute.columnName);
                itemXmlBuilder.WriteAttributeString("pattern", attribute.autoGeneratePattern);
                itemXmlBuilder.WriteEndElement();
            }
            itemXmlBuilder.WriteEndElement();
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
            var node = itemNode.SelectSingleNode("resourceDataClass") as XmlElement;
            if (node == null)
                return;
            UserEditable = bool.Parse(node.GetAttribute("userEditable"));
            foreach (XmlElement generated in node.SelectNodes("autoGenerate"))
            {
                DataClassAttribute attribute = Attributes.FirstOrDefault(a => a.columnName == generated.GetAttribute("columnName"));
                if (attribute != null)
                    attribute.autoGeneratePattern = generated.GetAttribute("pattern");
            }
        }
    }
}

/*
 * Stands in for the rest of a data class's presentation (Brareza.Resource): the editor class an
 * edit form makes for it, and the columns whose value the console generates: such a column's
 * attribute carries a pattern, and each generated value formats the pattern with the next number
 * of that column for the resource type.
 */
using System;
using System.Collections.Generic;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
    public partial class DataClassAttribute
    {
        /// <summary>
        /// A composite format with one number ({0}), or null for a column entered by hand.
        /// </summary>
        public string autoGeneratePattern;
    }

    public partial class ResourceDataClass
    {
        public DataClassPresentation GetDataClassPresentation(object context)
        {
            return new DataClassPresentation(this);
        }
    }

    public partial class DataClassPresentation
    {
        public Guid EditControlClassGuid { get; set; }
    }

    public partial class DataClassColumnPresentation
    {
        private static readonly Dictionary<string, int> lastNumbers = new Dictionary<string, int>();

        public string ColumnName { get; set; }

        internal DataClassAttribute Attribute { get; set; }

        public bool AutoGenerate
        {
            get { return Attribute != null && !string.IsNullOrEmpty(Attribute.autoGeneratePattern); }
        }

        public string GetAutoGenerateValue(Guid resourceTypeGuid)
        {
            if (!AutoGenerate)
                return null;
            string counter = resourceTypeGuid + "/" + ColumnName + "/" + Attribute.autoGeneratePattern;
            int next;
            lock (lastNumbers)
            {
                int last;
                lastNumbers.TryGetValue(counter, out last);
                lastNumbers[counter] = next = last + 1;
            }
            return string.Format(Attribute.autoGeneratePattern, next);
        }

        /// <summary>
        /// Null when the data class is no editable data class or the column is not generated.
        /// </summary>
        public static string GetAutoGenerateValue(Guid resourceTypeGuid, Guid editableResourceDataClassGuid, string columnName)
        {
            var dataClass = Item.GetItem(editableResourceDataClassGuid) as EditableResourceDataClass;
            if (dataClass == null)
                return null;
            return dataClass.DataClassPresentation.GetDataClassColumnPresentation(columnName).GetAutoGenerateValue(resourceTypeGuid);
        }
    }
}

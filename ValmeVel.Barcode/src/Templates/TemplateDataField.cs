/*
 * Describes one field of a scanning template, built from the string attributes TemplateModel
 * reads; the column name is exposed only for data-class fields.
 */
using System;
using ValmeVel.Barcode.SharedData;

namespace ValmeVel.Barcode.Templates
{
    public class TemplateDataField
    {
        #region Structure

        /// <summary>
        /// type is parsed case-insensitively, so 'dataclass' works. visible must be true or false
        /// in any case, or bool.Parse throws.
        /// </summary>
        public TemplateDataField(string type, string guid, string defaultValue, string visible, string columnName)
        {
            Type = (FieldType)Enum.Parse(typeof(FieldType), type, true);
            Id = new Guid(guid);
            DefaultValue = defaultValue;
            Visible = bool.Parse(visible);
            m_ColumnName = columnName;
        }

        #endregion

        #region Properties

        public FieldType Type { get; set; }

        public Guid Id { get; set; }

        public bool Visible { get; set; }

        private string m_ColumnName;
        public object DefaultValue { get; set; }

        public string ColumnName
        {
            // Association fields report an empty string and ignore writes. A name passed to the
            // constructor is still stored, so changing Type to DataClass later exposes it.
            get
            {
                if (Type == FieldType.DataClass)
                {
                    return m_ColumnName;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                if (Type == FieldType.DataClass)
                {
                    m_ColumnName = value;
                }
            }

        }

        #endregion

        #region Nested Types

        public enum FieldType
        {
            DataClass,
            Association
        }

        #endregion
    }
}

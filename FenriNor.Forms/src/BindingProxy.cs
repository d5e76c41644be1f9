/*
 * Holds binding settings from markup and turns them into a Windows Forms Binding on demand.
 * CreateBinding copies the property name, source, member, update mode and formatting options. For
 * any direction with no Parse or Format subscriber (and, for Format, no format string or format
 * provider) it attaches a tolerant converter, which tries
 * Convert.ChangeType with the current UI culture and, when conversion fails, leaves the value
 * unchanged for the binding to handle. Each call returns a new, independent Binding.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace FenriNor.Forms
{
    public class BindingProxy
    {
        #region Properties

        private Object m_dataSource;
        public Object DataSource { get { return m_dataSource; } set { m_dataSource = value; } }

        private String m_dataMember;
        public String DataMember { get { return m_dataMember; } set { m_dataMember = value; } }

        private DataSourceUpdateMode m_dataSourceUpdateMode;
        public DataSourceUpdateMode DataSourceUpdateMode { get { return m_dataSourceUpdateMode; } set { m_dataSourceUpdateMode = value; } }

        public String DataSourceNullValue { get; set; }

        private String m_property;
        public String Property { get { return m_property; } set { m_property = value; } }

        private Boolean m_formattingEnabled;
        public Boolean FormattingEnabled { get { return m_formattingEnabled; } set { m_formattingEnabled = value; } }

        private String m_formatString;
        public String FormatString { get { return m_formatString; } set { m_formatString = value; } }

        private IFormatProvider m_formatInfo;
        public IFormatProvider FormatInfo { get { return m_formatInfo; } set { m_formatInfo = value; } }

        public String NullValue { get; set; }

        #endregion

        #region Events

        public event ConvertEventHandler Parse;
        public event ConvertEventHandler Format;

        public BindingCompleteEventHandler BindingComplete;

        #endregion

        public Binding CreateBinding(Object controller)
        {
            // m_property names the control property, m_dataSource the object or list, and
            // m_dataMember the path within it.
            Binding binding = new Binding(m_property, m_dataSource, m_dataMember);
            
            binding.DataSourceUpdateMode = m_dataSourceUpdateMode;

            // Check whether a copy-cast converter is in place
            if (Parse == null)
            {
                // A subscriber to Parse replaces this default converter rather than running after
                // it.
                binding.Parse += new ConvertEventHandler(Binding_Parse);
            }

            if (Format == null && m_formatString == null && m_formatInfo == null)
            {
                binding.Format += new ConvertEventHandler(Binding_Format);
            }
            if (NullValue != null)
            {
                binding.NullValue = NullValue;
            }
            if (DataSourceNullValue != null)
            {
                binding.DataSourceNullValue = DataSourceNullValue;
            }

            // A format string turns formatting on even when FormattingEnabled is false.
            if (m_formatString != null)
            {
                binding.FormatString = m_formatString;
                binding.FormattingEnabled = true;
            }
            else if (m_formattingEnabled)
            {
                binding.FormattingEnabled = true;
            }
            if (m_formatInfo != null)
            {
                binding.FormatInfo = m_formatInfo;
            }
            if (Parse != null)
            {
                binding.Parse += Parse;
            }
            if (Format != null)
            {
                binding.Format += Format;
            }
            if (BindingComplete != null)
            {
                // BindingComplete is a plain delegate field, so its whole invocation list is
                // attached as it stands at this call.
                binding.BindingComplete += BindingComplete;
            }
            return binding;
        }

        /// <summary>
        /// Converts typed text back to the source type, so "42" becomes 42 for an Int32 member.
        /// DBNull and non-IConvertible values pass through, and a failed conversion such as "abc"
        /// leaves the text in place.
        /// </summary>
        private static void Binding_Parse(Object sender, ConvertEventArgs e)
        {
            try
            {
                if (e.Value is IConvertible && !(e.Value is DBNull))
                {
                    e.Value = Convert.ChangeType(e.Value, e.DesiredType, CultureInfo.CurrentUICulture);
                }
            }
            catch (Exception)
            {
                // Could not coerce type
            }
        }

        private static void Binding_Format(Object sender, ConvertEventArgs e)
        {
            try
            {
                if (e.Value is IConvertible)
                {
                    // Special double/float handler that renders the value in fixed-point notation
                    // using the current UI culture.
                    if (e.DesiredType == typeof(String))
                    {
                        // Floating values become fixed-point text with the culture's default
                        // decimal count, so 3.14159 shows as "3.14" where that count is two.
                        if (e.Value is Double || e.Value is Single)
                        {
                            e.Value = Convert.ToDouble(e.Value).ToString("F", CultureInfo.CurrentUICulture);
                            return;
                        }
                    }
                    e.Value = Convert.ChangeType(e.Value, e.DesiredType, CultureInfo.CurrentUICulture);
                }
                else if (Reflector.Is(e.DesiredType, Reflector.StringType))
                {
                    // A null value throws here, and the catch leaves it null.
                    e.Value = e.Value.ToString();
                }
            }
            catch (Exception)
            {
                // Could not carry out conversion
            }
        }
    }
}

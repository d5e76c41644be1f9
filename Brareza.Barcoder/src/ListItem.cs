/*
 * Pairs a display name with a typed value for use in bindable lists, raising PropertyChanged when
 * either one changes. Equality and hashing use only the value, and the string form substitutes a
 * resource message for the placeholder name ~. The non-generic ListItem fixes the value type to
 * string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Brareza.Barcoder
{
    public class ListItem<T> : INotifyPropertyChanged
    {
        private string m_name = string.Empty;
        private T m_value;

        #region ctors
        public ListItem() { }

        public ListItem(string name, T value)
        {
            m_name = name;
            m_value = value;
        }
        #endregion

        #region public properties
        public string Name
        {
            get { return m_name; }
            set
            {
                m_name = value;
                OnPropertyChanged("Name");
            }
        }

        public T Value
        {
            get { return m_value; }
            set
            {
                m_value = value;
                OnPropertyChanged("Value");
            }
        }
        #endregion

        #region overrides
        public override bool Equals(object obj)
        {
            ListItem<T> li = obj as ListItem<T>;
            // Names are ignored, so two items with equal values but different names are equal;
            // this keeps Equals consistent with GetHashCode.
            return (li == null ? false : EqualityComparer<T>.Default.Equals(m_value, li.m_value));
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T>.Default.GetHashCode(m_value);
        }

        public override string ToString()
        {
            // A name of exactly ~ is shown as the resource-unavailable message instead.
            return (m_name == "~" ? Properties.Resources.Scanning_Value_ResourceUnavailable : m_name);
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            PropertyChangedEventHandler ev = this.PropertyChanged;
            if (ev != null)
                ev(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    public class ListItem : ListItem<string>
    {
        #region ctors
        public ListItem() : base() { }
        public ListItem(string name, string value) : base(name, value) { }
        #endregion
    }
}

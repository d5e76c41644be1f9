/*
 * Extends DataColumn with a Selected flag and a virtual CopyTo that subclasses override to copy
 * their own settings onto another column; the base CopyTo copies nothing.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Brareza.Barcoder;
using Brareza.Barcoder.Synchronization;

namespace Brareza.Barcoder
{
    class DataClassColumn : System.Data.DataColumn
    {
        public virtual void CopyTo(DataClassColumn column)
        {

        }

        public bool Selected
        {
            get;set;
        }
    }

    class StaticListDataColumn : DataClassColumn
    {
        public List<string> Options
        {
            get { return m_options; }
            set { m_options = value; }
        }

        public override void CopyTo(DataClassColumn column)
        {
            base.CopyTo(column);
            StaticListDataColumn staticColumn = column as StaticListDataColumn;
            if (staticColumn != null)
            {
                // A new list is built so the two columns never share one; a null list is copied as
                // null.
                staticColumn.Options = m_options == null ? null : new List<string>(m_options);
            }
        }

        private List<string> m_options = new List<string>();
    }
}

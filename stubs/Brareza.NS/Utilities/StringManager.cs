/*
 * Stands in for the platform's string tables (Brareza.NS.Utilities.StringManager). A string is
 * looked up in the string tables of the items named, in order; here the only string tables are
 * the data classes' own, which hold "column.<column name>" for each column's display name. A key
 * found nowhere comes back as it is.
 */
using System;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.Resource;

namespace Brareza.NS.Utilities
{
    public static partial class StringManager
    {
        public static string GetString(GuidCollection stringTables, string key)
        {
            foreach (Guid table in stringTables)
            {
                var dataClass = Item.GetItem(table) as DataClass;
                string value = dataClass == null ? null : dataClass.GetString(key);
                if (value != null)
                    return value;
            }
            return key;
        }
    }
}

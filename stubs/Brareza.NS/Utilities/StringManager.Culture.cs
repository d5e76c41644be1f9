/*
 * Stands in for the platform's culture-specific string lookups (Brareza.NS.Utilities): a string
 * table lookup in a given culture (StringManager) and an item's own localized strings
 * (StringManager2). The string tables here hold one language, so the culture changes nothing; an
 * item's "item.name" and "item.description" are its name and description, and any other key, or
 * an unknown item, gives null.
 */
using System;
using System.Globalization;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Utilities
{
    public static partial class StringManager
    {
        public static string GetString(GuidCollection stringTables, string key, CultureInfo culture)
        {
            return GetString(stringTables, key);
        }
    }

    public static class StringManager2
    {
        public static string GetString(Guid itemGuid, string key, CultureInfo culture)
        {
            Item item = Item.GetItem(itemGuid);
            if (item == null)
                return null;
            switch (key)
            {
                case "item.name":
                    return item.Name;
                case "item.description":
                    return item.Description;
                default:
                    return null;
            }
        }
    }
}

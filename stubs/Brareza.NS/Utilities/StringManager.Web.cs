/*
 * Stands in for the platform's string lookup in one item's string table
 * (Brareza.NS.Utilities.StringManager): every item's table holds its name ("item.name") and
 * description ("item.description"); other keys are looked up as in a list of tables.
 */
using System;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Utilities
{
    public static partial class StringManager
    {
        public static string GetString(Guid baseGuid, string stringRef)
        {
            Item item = Item.GetItem(baseGuid);
            if (item != null && stringRef == "item.name")
                return item.Name;
            if (item != null && stringRef == "item.description")
                return item.Description;
            return GetString(new GuidCollection { baseGuid }, stringRef);
        }
    }
}

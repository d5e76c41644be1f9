/*
 * Stands in for the platform's lookups of several items at once (Brareza.NS.ItemManagement.Item):
 * the items of a Guid list, all of them or those of one item class; Guids naming no item are left
 * out.
 */
using System.Collections.Generic;
using System.Linq;
using Brareza.Common;

namespace Brareza.NS.ItemManagement
{
    public partial class Item
    {
        public static ItemCollection GetItems(GuidCollection itemGuids)
        {
            return GetItems(itemGuids, ItemLoadFlags.Default);
        }

        public static IList<T> GetItems<T>(GuidCollection itemGuids) where T : Item
        {
            return GetItems(itemGuids).OfType<T>().ToList();
        }
    }
}

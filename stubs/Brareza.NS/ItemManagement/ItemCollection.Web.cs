/*
 * Stands in for the platform's item list looked up by Guid (Brareza.NS.ItemManagement.ItemCollection):
 * null when the list holds no item of that Guid.
 */
using System;

namespace Brareza.NS.ItemManagement
{
    public partial class ItemCollection
    {
        public Item this[Guid itemGuid]
        {
            get { return Find(i => i.Guid == itemGuid); }
        }
    }
}

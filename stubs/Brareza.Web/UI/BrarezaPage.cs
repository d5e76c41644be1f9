/*
 * Stands in for the platform console's base pages (Brareza.NS.UI.BrarezaPage and ItemPage): a
 * console page reads Guids from its query string; an item page shows the item named by its
 * "ItemGuid" query value, which must exist.
 */
using System;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI
{
    public class BrarezaPage : System.Web.UI.Page
    {
        /// <summary>
        /// The Guid in the query string value of the key, or Guid.Empty when it is absent or no Guid.
        /// </summary>
        protected Guid GetParamGuid(string queryStringKey)
        {
            string value = Request.QueryString[queryStringKey];
            Guid guid;
            return Guid.TryParse(value, out guid) ? guid : Guid.Empty;
        }
    }

    public class ItemPage : BrarezaPage
    {
        private Item pageItem;

        public Item PageItem
        {
            get
            {
                if (pageItem == null)
                {
                    Guid itemGuid = GetParamGuid("ItemGuid");
                    pageItem = Item.GetItem(itemGuid);
                    if (pageItem == null)
                        throw new ArgumentException("The console holds no item " + itemGuid.ToString("B") + ".", "ItemGuid");
                }
                return pageItem;
            }
        }
    }
}

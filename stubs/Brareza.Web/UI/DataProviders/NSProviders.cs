/*
 * Stands in for the console's item-backed providers (Brareza.NS.UI.DataProviders): the breadcrumb
 * and page title of a page or item, read from the platform's items by Guid.
 */
using System;
using System.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
    public class NSBreadCrumbProvider : IBreadCrumbProvider
    {
        private readonly Guid itemGuid;

        public NSBreadCrumbProvider(Guid itemGuid)
        {
            this.itemGuid = itemGuid;
        }

        public IList<string> GetPath()
        {
            var path = new List<string>();
            string name = Item.GetName(itemGuid);
            if (!string.IsNullOrEmpty(name))
                path.Add(name);
            return path;
        }
    }

    public class NSPageTitleProvider : IPageTitleProvider
    {
        private readonly Guid itemGuid;

        public NSPageTitleProvider(Guid itemGuid)
        {
            this.itemGuid = itemGuid;
        }

        private Item TitleItem
        {
            get { return Item.GetItem(itemGuid); }
        }

        public bool CanEditDescription
        {
            get { return false; }
        }

        public bool CanEditTitle
        {
            get { return false; }
        }

        public IMenuProvider ContextMenuDataProvider
        {
            get { return null; }
        }

        public string Description
        {
            get { return TitleItem == null ? null : TitleItem.Description; }
        }

        public string IconUrl
        {
            get { return TitleItem == null ? null : TitleItem.GetTreeNodeImage(TreeNodeImage.Closed); }
        }

        public bool IsHierarchyManaged
        {
            get { return false; }
        }

        public string Title
        {
            get { return Item.GetName(itemGuid); }
        }

        public void UpdateDescription(string newDescription)
        {
            Item item = TitleItem;
            item.Description = newDescription;
            item.Save();
        }

        public void UpdateTitle(string newTitle)
        {
            Item item = TitleItem;
            item.Name = newTitle;
            item.Save();
        }
    }
}

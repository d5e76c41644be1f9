/*
 * Stands in for the platform's item (Brareza.NS.ItemManagement.Item): a configuration object with
 * a Guid, a name and a description, kept in an in-memory item store once saved. The console asks
 * an item for its page (GetBaseUrl) and tree icon (GetTreeNodeImage); subclasses answer through
 * the OnGet... overrides. Export gives the item as XML: <item guid= classGuid=> holding <name>
 * and <description>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
    public enum TreeNodeImage
    {
        Closed,
        Open
    }

    public class Item
    {
        private static readonly Dictionary<Guid, Item> store = new Dictionary<Guid, Item>();

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public static Item GetItem(Guid itemGuid)
        {
            lock (store)
            {
                Item item;
                return store.TryGetValue(itemGuid, out item) ? item : null;
            }
        }

        public void Save()
        {
            lock (store)
            {
                store[Guid] = this;
            }
        }

        public string GetBaseUrl(Hashtable args)
        {
            return OnGetBaseUrl(args);
        }

        public virtual string GetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return OnGetTreeNodeImage(treeNodeImage);
        }

        protected virtual string OnGetBaseUrl(Hashtable args)
        {
            return null;
        }

        protected virtual string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return null;
        }

        public virtual string Export()
        {
            var doc = new XmlDocument();
            XmlElement item = doc.CreateElement("item");
            doc.AppendChild(item);
            item.SetAttribute("guid", Guid.ToString("B"));
            item.SetAttribute("classGuid", GetType().GUID.ToString("B"));
            item.AppendChild(doc.CreateElement("name")).InnerText = Name ?? string.Empty;
            item.AppendChild(doc.CreateElement("description")).InnerText = Description ?? string.Empty;
            return doc.OuterXml;
        }
    }
}

/*
 * Stands in for the rest of the platform's item API that the web console's pages call
 * (Brareza.NS.ItemManagement.Item): typed lookups without flags, lists and names of items, loading
 * an item's saved state into an instance already made, the permission checks an item answers
 * through the security cache, and the item's attributes and modified date.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.NS.Security;

namespace Brareza.NS.ItemManagement
{
    [Flags]
    public enum ItemAttributes
    {
        None = 0,
        ItemDeleted = 1,
        ReadOnlyItem = 2,
        BuiltInItem = 4,
        SystemItem = 8
    }

    public partial class Item
    {
        public DateTime ModifiedDate { get; set; }

        public ItemAttributes ItemAttributes { get; set; }

        public static T GetItem<T>(Guid itemGuid) where T : class
        {
            return GetItem(itemGuid) as T;
        }

        public static bool TryGetItem<T>(Guid itemGuid, out T item) where T : class
        {
            item = GetItem<T>(itemGuid);
            return item != null;
        }

        public static ItemCollection GetItems(IEnumerable<Guid> itemGuids, ItemLoadFlags flags)
        {
            var items = new ItemCollection();
            foreach (Guid itemGuid in itemGuids)
            {
                Item item = GetItem(itemGuid, flags);
                if (item != null)
                    items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// The saved items of a class (and of the classes derived from it).
        /// </summary>
        public static IList<T> GetItemsOfType<T>() where T : Item
        {
            List<Guid> saved;
            lock (store)
            {
                saved = new List<Guid>(xmlStore.Keys);
            }
            var items = new List<T>();
            foreach (Guid itemGuid in saved)
            {
                T item = GetItem(itemGuid) as T;
                if (item != null)
                    items.Add(item);
            }
            return items;
        }

        public static string GetName(Guid itemGuid)
        {
            Item item = GetItem(itemGuid);
            return item == null ? null : item.Name;
        }

        /// <summary>
        /// Fills this instance from the saved item of the Guid, as Import fills a new one.
        /// </summary>
        public void Load(Guid itemGuid)
        {
            string xml;
            lock (store)
            {
                if (!xmlStore.TryGetValue(itemGuid, out xml))
                    throw new ArgumentException("The item store holds no item " + itemGuid.ToString("B") + ".");
            }
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement itemNode = doc.DocumentElement;
            Guid = itemGuid;
            XmlNode name = itemNode.SelectSingleNode("name");
            XmlNode description = itemNode.SelectSingleNode("description");
            Name = name == null ? null : name.InnerText;
            Description = description == null ? null : description.InnerText;
            OnFromXml(itemNode);
        }

        public bool CanModify()
        {
            return CheckPermission(SecurityPermissionConstant.Write);
        }

        public bool CheckPermission(Guid permissionGuid)
        {
            return SecurityCache.Demand(Guid, permissionGuid);
        }
    }
}

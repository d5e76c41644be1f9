/*
 * Stands in for the platform's item (Brareza.NS.ItemManagement.Item): a configuration object with
 * a Guid, a name and a description. Save writes the item as XML (ToXml: <item guid= classGuid=>
 * holding <name>, <description> and what the item's OnToXml adds) into an in-memory item store and
 * keeps the saved object as the cached copy. GetItem hands out the cached copy; with NoCache or
 * Writeable it builds a new object from the stored XML, as the platform does: the class is found
 * by the classGuid (the [Guid] of a loaded class derived from Item), made with its parameterless
 * constructor and filled by OnFromXml. The console asks an item for its page (GetBaseUrl) and tree
 * icon (GetTreeNodeImage); subclasses answer through the OnGet... overrides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.Security;

namespace Brareza.NS.ItemManagement
{
    public enum TreeNodeImage
    {
        Closed,
        Open
    }

    public partial class Item : IItem
    {
        private static readonly Dictionary<Guid, Item> store = new Dictionary<Guid, Item>();
        private static readonly Dictionary<Guid, string> xmlStore = new Dictionary<Guid, string>();

        private readonly ItemReferences references = new ItemReferences();

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public ItemReferences References
        {
            get { return references; }
        }

        public static Item GetItem(Guid itemGuid)
        {
            return GetItem(itemGuid, ItemLoadFlags.Default);
        }

        public static Item GetItem(Guid itemGuid, ItemLoadFlags flags)
        {
            string xml;
            lock (store)
            {
                Item item;
                if ((flags & (ItemLoadFlags.NoCache | ItemLoadFlags.Writeable)) == 0 && store.TryGetValue(itemGuid, out item))
                    return item;
                if (!xmlStore.TryGetValue(itemGuid, out xml))
                    return null;
            }
            return Import(xml);
        }

        public static T GetItem<T>(Guid itemGuid, ItemLoadFlags flags) where T : class
        {
            return GetItem(itemGuid, flags) as T;
        }

        public static bool ItemExists(Guid itemGuid)
        {
            lock (store)
            {
                return xmlStore.ContainsKey(itemGuid);
            }
        }

        internal static void Delete(Guid itemGuid)
        {
            lock (store)
            {
                store.Remove(itemGuid);
                xmlStore.Remove(itemGuid);
            }
        }

        /// <summary>
        /// Makes an item from its XML as the platform's import does; the item is not saved.
        /// </summary>
        public static Item Import(string itemXml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(itemXml);
            XmlElement itemNode = doc.DocumentElement;
            var classGuid = new Guid(itemNode.GetAttribute("classGuid"));
            Type itemClass = FindItemClass(classGuid);
            if (itemClass == null)
                throw new InvalidOperationException("No item class is registered under " + classGuid.ToString("B"));

            var item = (Item)Activator.CreateInstance(itemClass);
            item.Guid = new Guid(itemNode.GetAttribute("guid"));
            XmlNode name = itemNode.SelectSingleNode("name");
            XmlNode description = itemNode.SelectSingleNode("description");
            item.Name = name == null ? null : name.InnerText;
            item.Description = description == null ? null : description.InnerText;
            item.OnFromXml(itemNode);
            return item;
        }

        public virtual bool CanRead()
        {
            return SecurityCache.Demand(Guid, SecurityPermissionConstant.Read);
        }

        public void Save()
        {
            bool existingItem = ItemExists(Guid);
            OnSave(existingItem);
            string xml = ToXml();
            lock (store)
            {
                store[Guid] = this;
                xmlStore[Guid] = xml;
            }
        }

        public string ToXml()
        {
            var text = new StringWriter();
            using (var writer = new XmlTextWriter(text))
            {
                writer.WriteStartElement("item");
                writer.WriteAttributeString("guid", Guid.ToString("B"));
                writer.WriteAttributeString("classGuid", GetType().GUID.ToString("B"));
                writer.WriteElementString("name", Name ?? string.Empty);
                writer.WriteElementString("description", Description ?? string.Empty);
                OnToXml(writer);
                writer.WriteEndElement();
            }
            return text.ToString();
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

        protected virtual void OnToXml(XmlTextWriter itemXmlBuilder)
        {
        }

        protected virtual void OnFromXml(XmlNode itemNode)
        {
        }

        protected virtual void OnSave(bool bExistingItem)
        {
        }

        public virtual string Export()
        {
            return ToXml();
        }

        private static Type FindItemClass(Guid classGuid)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                })
                .FirstOrDefault(t => typeof(Item).IsAssignableFrom(t) && !t.IsAbstract
                    && t.IsDefined(typeof(GuidAttribute), false) && t.GUID == classGuid);
        }
    }
}

/*
 * Stands in for the platform's inventory capture (Brareza.NS.StandardItems.Messaging): the
 * handler item that stores an inventory NSE, and the event queue that picks NSE files up from
 * <InstallPath>\NSCap\EvtInBox and hands each to the handler item its <to> names; once started, it
 * looks into the inbox every few seconds, as the platform's service does.
 *
 * An inventory NSE is message/body/inventory holding resources/resource (guid, ref, typeGuid,
 * name), dataClass (guid) / data / resource (resourceRef, partialUpdate) with one element per row
 * whose attributes are the data class's short names, and resourceAssociations/resourceAssociation
 * (typeGuid, parentResourceRef, childResourceGuid, operationType Replace or Delete). Each resource
 * is saved as a resource item; each data class's rows replace the resource's rows, or with
 * partialUpdate set only the given columns of its first row; associations replace or clear the
 * parent's children of that type. A ref that names no resource of the message fails the message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Brareza.NS.Installation;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Resource;

namespace Brareza.NS.StandardItems.Messaging
{
    public class InventoryCaptureItem : Item
    {
        public virtual void OnMessage(string messageXml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(messageXml);
            XmlNode inventory = doc.SelectSingleNode("message/body/inventory");

            var refs = new Dictionary<string, Guid>();
            foreach (XmlElement resourceNode in inventory.SelectNodes("resources/resource"))
            {
                var resource = new ResourceItem
                {
                    Guid = new Guid(resourceNode.GetAttribute("guid")),
                    ResourceTypeGuid = new Guid(resourceNode.GetAttribute("typeGuid")),
                    Name = resourceNode.GetAttribute("name")
                };
                resource.Save();
                refs[resourceNode.GetAttribute("ref")] = resource.Guid;
            }

            foreach (XmlElement dataClassNode in inventory.SelectNodes("dataClass"))
            {
                var dataClass = Item.GetItem(new Guid(dataClassNode.GetAttribute("guid"))) as DataClass;
                if (dataClass == null)
                    throw new InvalidOperationException("Unknown data class " + dataClassNode.GetAttribute("guid"));
                foreach (XmlElement resourceNode in dataClassNode.SelectNodes("data/resource"))
                {
                    DataTable table = ResourceStore.GetTable(Resolve(refs, resourceNode.GetAttribute("resourceRef")), dataClass.Guid, true);
                    bool partialUpdate = resourceNode.GetAttribute("partialUpdate") == "true";
                    if (!partialUpdate)
                        table.Rows.Clear();
                    foreach (XmlElement rowNode in resourceNode.ChildNodes.OfType<XmlElement>())
                    {
                        DataRow row = partialUpdate && table.Rows.Count > 0 ? table.Rows[0] : table.Rows.Add();
                        foreach (XmlAttribute value in rowNode.Attributes)
                            row[dataClass.GetColumnLongName(value.Name) ?? value.Name] = value.Value;
                    }
                }
            }

            foreach (XmlElement association in inventory.SelectNodes("resourceAssociations/resourceAssociation"))
            {
                var children = ResourceStore.GetChildren(Resolve(refs, association.GetAttribute("parentResourceRef")), new Guid(association.GetAttribute("typeGuid")));
                children.Clear();
                if (association.GetAttribute("operationType") != "Delete" && association.HasAttribute("childResourceGuid"))
                    children.Add(new Guid(association.GetAttribute("childResourceGuid")));
            }
        }

        private static Guid Resolve(Dictionary<string, Guid> refs, string reference)
        {
            Guid resource;
            if (!refs.TryGetValue(reference, out resource))
                throw new InvalidOperationException("The message has no resource with ref " + reference);
            return resource;
        }
    }

    public static class EventQueue
    {
        private static Timer s_timer;

        /// <summary>
        /// Makes the inbox and processes it every five seconds, one turn after the other.
        /// </summary>
        public static void Start()
        {
            Directory.CreateDirectory(InboxPath);
            s_timer = new Timer(state =>
            {
                ProcessInbox();
                s_timer.Change(5000, Timeout.Infinite);
            }, null, 5000, Timeout.Infinite);
        }

        public static string InboxPath
        {
            get { return Path.Combine(Path.Combine(InstallationHelper.InstallPath, "NSCap"), "EvtInBox"); }
        }

        /// <summary>
        /// Hands every NSE file in the inbox, oldest first, to its handler item and removes it; a
        /// message that fails is reported to the event log and moved to NSCap\Bad. Returns the
        /// number handled without failure.
        /// </summary>
        public static int ProcessInbox()
        {
            int handled = 0;
            if (!Directory.Exists(InboxPath))
                return handled;
            foreach (string file in Directory.GetFiles(InboxPath, "*.nse").OrderBy(File.GetCreationTimeUtc))
            {
                string message = File.ReadAllText(file);
                try
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(message);
                    var handler = Item.GetItem(new Guid(doc.SelectSingleNode("message/to").InnerText)) as InventoryCaptureItem;
                    if (handler == null)
                        throw new InvalidOperationException("No inventory handler item " + doc.SelectSingleNode("message/to").InnerText);
                    handler.OnMessage(message);
                    File.Delete(file);
                    handled++;
                }
                catch (Exception e)
                {
                    EventLog.ReportException("Failed to process NSE " + Path.GetFileName(file), e);
                    string bad = Path.Combine(Path.Combine(InstallationHelper.InstallPath, "NSCap"), "Bad");
                    Directory.CreateDirectory(bad);
                    File.Move(file, Path.Combine(bad, Path.GetFileName(file)));
                }
            }
            return handled;
        }
    }
}

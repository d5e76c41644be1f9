/*
 * Requests resource-type details for one batch of type nodes and saves the reply to the local data
 * store. ChunkedBatchedDownloadTask drives the request and calls these overrides to write an rts
 * element containing one rt per item with its guid. The reply is then passed to
 * StoreResourceTypes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace Brareza.Barcoder.Synchronization
{
    class DownloadResourceHierarchyBatchTask : ChunkedBatchedDownloadTask
    {
        protected static object m_dbSyncLock = new object();

        public DownloadResourceHierarchyBatchTask(ISyncServer server, Dictionary<string, object> parameters, XmlNodeList items, int startOffset)
            : base(server, parameters, items, startOffset)
        {
            m_sAction = "GetResourceTypes";
        }

        protected override void GenerateRequestHeader(XmlWriter writer) {
            writer.WriteStartElement("rts");
        }

        protected override void GenerateRequestItem(XmlNode item, XmlWriter writer) {
            writer.WriteStartElement("rt");
            // Only the guid attribute is copied from each manifest node.
            writer.WriteAttributeString("guid", item.Attributes["guid"].Value);
            writer.WriteEndElement();
        }

        protected override void GenerateRequestFooter(XmlWriter writer) {
            writer.WriteEndElement();
        }

        /// <summary>
        /// Logs the raw reply under a name that ends with the current thread id, then stores it. A
        /// store failure is rethrown as SynchronizationException with the original exception as the
        /// inner exception.
        /// </summary>
        protected override void SaveInDataStore(XmlDocument xmlData) {
            // Log download data
            LogFile.Write("DownloadResourceHierarchyChunk" + Thread.CurrentThread.ManagedThreadId, xmlData.OuterXml);

            // Save the downloaded data.
            try {
                Program.DataManager.StoreResourceTypes(xmlData);
            } catch (Exception ex) {
                throw new SynchronizationException(global::Brareza.Barcoder.Properties.Resources.Sync_Message_UnableToWriteData, ex);
            }
        }
    }
}

/*
 * Downloads data from the server in batches. BatchedDownloadTask.Run builds one XML request from a
 * window of the item list through overridable header, item and footer hooks. It sends the request
 * and passes the reply to StoreBatch. ChunkedBatchedDownloadTask reads the reply as delimited
 * Base64 chunks, each of which is compressed XML, and hands each chunk to SaveInDataStore.
 * DownloadResourcesBatchTask fills the hooks to request resources by guid and stores what comes
 * back through Program.DataManager.
 */
namespace Brareza.Barcoder.Synchronization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Xml;
    using System.Xml.XPath;
    using Brareza.Barcoder.Properties;

    internal abstract class BatchedDownloadTask : DownloadTask
    {
        protected string m_sAction;
        /// <summary>
        /// Index of the first item this batch sends; one task covers at most m_iBatchSize items
        /// from here.
        /// </summary>
        protected int m_iItemsToProcessStartOffset;
        protected XmlNodeList m_itemsToProcess;

        public BatchedDownloadTask(ISyncServer server, Dictionary<string, object> parameters, XmlNodeList items, int startOffset)
            : base(server, parameters)
        {
            m_iItemsToProcessStartOffset = startOffset;
            m_itemsToProcess = items;
        }


        /// <summary>
        /// Returns false only when cancelled before the request is sent; a server reply whose text
        /// is "false" throws instead of returning.
        /// </summary>
        public override bool Run()
        {
            BeforeBatch();

            using (MemoryStream sRequest = new MemoryStream())
            using (XmlTextWriter writer = new XmlTextWriter(sRequest, m_server.Encoding))
            {
                m_server.StartCommand(m_sAction, sRequest);

                GenerateRequestHeader(writer);

                if (m_itemsToProcess != null)
                {
                    // For example, offset 100, batch size 50 and 120 items sends items 100 to 119,
                    // because the count bound stops the loop first.
                    for (int i = m_iItemsToProcessStartOffset; i < (m_iItemsToProcessStartOffset + m_iBatchSize) && i < m_itemsToProcess.Count; i++)
                    {
                        GenerateRequestItem(m_itemsToProcess[i], writer);
                    }
                }
                else
                {
                    // With no item list, the item hook still runs once, with a null node.
                    GenerateRequestItem(null, writer);
                }

                GenerateRequestFooter(writer);

                // The XmlTextWriter buffers, so it must flush before EndCommand, or the stream
                // would lack the end of the request.
                writer.Flush();

                m_server.EndCommand(sRequest);

                if (isCancelled)
                    return false;

                XmlDocument xmlResponse = m_server.RunCommandOnServer(sRequest);

                if (xmlResponse.InnerText.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                    throw new SynchronizationException(Resources.Sync_Message_UnknownError);

                StoreBatch(xmlResponse);
            }
            AfterBatch();
            return true;
        }

        protected virtual void BeforeBatch()
        {
        }

        protected virtual void AfterBatch()
        {
            // Progress is reported only after a batch is stored, never after a cancelled send.
            OnProgressChanged(m_iLength);
        }

        protected virtual void GenerateRequestHeader(XmlWriter writer)
        {
        }

        protected virtual void GenerateRequestItem(XmlNode item, XmlWriter writer)
        {
        }

        protected virtual void GenerateRequestFooter(XmlWriter writer)
        {
        }

        protected abstract void StoreBatch(XmlDocument xmlData);
    }

    internal abstract class ChunkedBatchedDownloadTask : BatchedDownloadTask
    {
        private const char CHUNK_DELIMITER = '|';

        public ChunkedBatchedDownloadTask(ISyncServer server, Dictionary<string, object> parameters, XmlNodeList items, int startOffset)
            : base(server, parameters, items, startOffset)
        {
        }

        protected override void StoreBatch(XmlDocument xmlData)
        {
            // The /data text is a run of Base64 chunks separated by '|', each holding one
            // compressed XML document.
            string sData = xmlData.SelectSingleNode(@"/data").InnerText;
            XmlDocument xdoc = new XmlDocument();
            string inflatedXml = null;
            try
            {
                int startIndex = 0;
                int endIndex = sData.IndexOf(CHUNK_DELIMITER);
                while (startIndex < sData.Length)
                {
                    if (isCancelled)
                        return;

                    // The last chunk has no delimiter after it, so it runs to the end of the
                    // string.
                    if (endIndex == -1)
                        endIndex = sData.Length;

                    inflatedXml = sData.Substring(startIndex, endIndex - startIndex);

                    byte[] compressedData = Convert.FromBase64String(inflatedXml);

                    byte[] decompressedData = DataManager.Decompress(compressedData);

                    inflatedXml = DataManager.DataEncoding.GetString(decompressedData, 0, decompressedData.Length);
                    xdoc.LoadXml(inflatedXml);
                    SaveInDataStore(xdoc);

                    startIndex = endIndex + 1;
                    // For "AAA|BBB", the first pass reads "AAA" (0 to 3); then startIndex becomes
                    // 4, no delimiter is found, and "BBB" runs to 7; startIndex 8 ends the loop.
                    // The clamp keeps the search start inside the string.
                    endIndex = sData.IndexOf(CHUNK_DELIMITER, (startIndex >= sData.Length) ? sData.Length - 1 : startIndex);
                }
            }
            catch (SynchronizationException exc)
            {
                // SynchronizationException from SaveInDataStore passes through unchanged, so its
                // message is kept; any other failure (bad Base64, decompression, XML) is wrapped
                // as unable to process the response.
                throw exc;
            }
            catch (Exception exc)
            {
                throw new SynchronizationException(Resources.Sync_Message_UnableToProcessResponse, exc);
            }
        }

        protected abstract void SaveInDataStore(XmlDocument xmlData);
    }

    internal class DownloadResourcesBatchTask : ChunkedBatchedDownloadTask
    {
        public DownloadResourcesBatchTask(ISyncServer server, Dictionary<string, object> parameters, XmlNodeList resources, int startOffset)
            : base(server, parameters, resources, startOffset)
        {
            m_sAction = "GetResources";
        }

        protected override void GenerateRequestHeader(XmlWriter writer)
        {
            writer.WriteStartElement("rs");
            // The request type comes from the parent of the first item, so all items in a batch
            // are taken to share one parent; the request looks like <rs type="..."><r
            // guid="..."/>…</rs>.
            writer.WriteAttributeString("type", m_itemsToProcess[0].ParentNode.Attributes["guid"].Value);
        }

        protected override void GenerateRequestItem(XmlNode item, XmlWriter writer)
        {
            writer.WriteStartElement("r");
            writer.WriteAttributeString("guid", item.Attributes["guid"].Value);
            writer.WriteEndElement();
        }

        protected override void GenerateRequestFooter(XmlWriter writer)
        {
            // Closes the rs element that the header opened.
            writer.WriteEndElement();
        }

        protected override void SaveInDataStore(XmlDocument xmlData)
        {
            // Each chunk is logged under a name that includes the thread id, so chunks from
            // concurrent tasks go to separate entries.
            LogFile.Write("DownloadResourceChunk" + Thread.CurrentThread.ManagedThreadId, xmlData.OuterXml);
            try
            {
                Program.DataManager.StoreResources(xmlData);
            }
            catch (Exception exc)
            {
                // A store failure becomes a SynchronizationException, which the chunk loop
                // rethrows without wrapping it again.
                throw new SynchronizationException(Resources.Sync_Message_UnableToWriteData, exc);
            }
        }
    }
}

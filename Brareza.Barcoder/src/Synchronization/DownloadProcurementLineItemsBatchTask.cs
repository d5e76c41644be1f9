using System;
using System.Collections.Generic;
using Brareza.Barcoder;
using System.Xml;
using System.Threading;
#if USESQLCE35
using System.Data.SqlServerCe;
#endif
namespace Brareza.Barcoder.Synchronization
{
    class DownloadProcurementLineItemsBatchTask : ChunkedBatchedDownloadTask
    {
        #region Ctor
        public DownloadProcurementLineItemsBatchTask(ISyncServer server, Dictionary<string, object> parameters, XmlNodeList resources, Int32 startOffset)
            : base(server, parameters, resources, startOffset)
        {
            m_sAction = "GetProcurementLineItems";
        }
        #endregion

        #region Private Methods

        protected override void GenerateRequestHeader(XmlWriter writer)
        {
            writer.WriteStartElement("ls");
        }

        protected override void GenerateRequestItem(XmlNode item, XmlWriter writer)
        {
            writer.WriteStartElement("l");

            writer.WriteAttributeString("guid", item.Attributes["guid"].Value);

            writer.WriteEndElement();
        }

        protected override void GenerateRequestFooter(XmlWriter writer)
        {
            writer.WriteEndElement();
        }

        protected override void SaveInDataStore(XmlDocument xmlData)
        {
            LogFile.Write("DownloadProcurementLineItemChunk" + Thread.CurrentThread.ManagedThreadId, xmlData.OuterXml);
            try
            {
                Program.DataManager.StoreProcurementLineItems(xmlData);
            }
            catch (Exception e)
            {
                throw new SynchronizationException(Properties.Resources.Sync_Message_UnableToWriteData, e);
            }
        }
        #endregion
    }
}

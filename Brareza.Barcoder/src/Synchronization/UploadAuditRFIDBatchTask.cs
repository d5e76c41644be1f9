/*
 * Sends one batch of RFID audit rows to the server as an audit element of type rfid.
 * BatchedUploadTask supplies the reader, the batching and the request flow, and this class fills
 * in the query and the XML for each row. The batch size comes from UploadAuditBatchSize, which
 * SyncController sets to five times the resource upload batch size.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace Brareza.Barcoder.Synchronization
{
    class UploadAuditRFIDBatchTask : BatchedUploadTask {
        public UploadAuditRFIDBatchTask(ISyncServer server, Dictionary<string, object> parameters, List<Guid> items, int startOffset)
                : base(server, parameters, "AuditRFID", items, startOffset) {
            m_ItemsInBatch = (int) m_parameters["UploadAuditBatchSize"];
            m_sAction = "UploadRFIDAudit";
            // Selects the AuditRFID rows whose Id is in the base class's sqlParameters list.
            sqlGetResources = string.Format("SELECT {0}.Id, {0}.ScanId, {0}.LastScanned, {0}.LocationId, {0}.ResourceId \r\nFROM {0}\r\nWHERE {0}.Id in ({1})", "AuditRFID", sqlParameters);
        }

        protected override void WriteHeader(XmlWriter writer) {
            writer.WriteStartElement("audit");
            writer.WriteAttributeString("type", "rfid");
        }

        /// <summary>
        /// Writes one item per row, with LastScanned formatted as UTC. A null LocationId or
        /// ResourceId becomes an empty attribute. The base WriteData runs after the item element is
        /// closed.
        /// </summary>
        protected override void WriteData(XmlWriter writer) {
            writer.WriteStartElement("item");
            writer.WriteAttributeString("val", m_reader["ScanId"].ToString());
            writer.WriteAttributeString("date", DataManager.FormatDateTimeAsUTC((DateTime) m_reader["LastScanned"]));
            writer.WriteAttributeString("loc", m_reader.IsDBNull(m_reader.GetOrdinal("LocationId")) ? string.Empty : m_reader["LocationId"].ToString());
            writer.WriteAttributeString("res", m_reader.IsDBNull(m_reader.GetOrdinal("ResourceId")) ? string.Empty : m_reader["ResourceId"].ToString());
            writer.WriteEndElement();
            base.WriteData(writer);
        }

        /// <summary>
        /// Closes the audit element that WriteHeader opened.
        /// </summary>
        protected override void WriteFooter(XmlWriter writer) {
            writer.WriteEndElement();
        }
    }
}

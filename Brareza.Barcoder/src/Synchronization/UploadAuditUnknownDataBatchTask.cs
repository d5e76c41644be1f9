/*
 * Writes one batch of AuditUnknown rows as XML for the UploadUnknownBarcodes action. The
 * constructor reads the batch size from the shared parameters and sets a query that selects only
 * the Ids in this batch. The overrides then write an opening audit element, one item element for
 * each row read through m_reader, and the closing tag.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Xml;

namespace Brareza.Barcoder.Synchronization
{
    /// <summary>
    /// Uploads a batch of unknown barcodes captured during an audit
    /// </summary>
    class UploadAuditUnknownDataBatchTask : BatchedUploadTask
    {
        public UploadAuditUnknownDataBatchTask(ISyncServer server, Dictionary<string, object> parameters, List<Guid> items, int startOffset)
            : base(server, parameters, "AuditUnknown", items, startOffset)
        {
            // The batch size comes from the shared parameter dictionary. The lookup throws if the
            // key is missing, and the unboxing cast throws if the value is not an int.
            m_ItemsInBatch = (int)m_parameters["UploadAuditBatchSize"];
            // The action name and query are set after the base constructor has run. In the query,
            // {0} is the table name and {1} is the sqlParameters text, which fills the IN list so
            // that only this batch's rows are selected.
            m_sAction = "UploadUnknownBarcodes";

            // Update the SQL to use the full SQL Resource query to include the columns required for this action
            sqlGetResources = String.Format(
                "SELECT {0}.Id, {0}.ScanId, {0}.LastScanned\r\n" +
                "FROM {0}\r\n" +
                "WHERE {0}.Id in ({1})",
                "AuditUnknown", sqlParameters);
        }

        protected override void WriteHeader(XmlWriter writer)
        {
            // WriteFooter closes this element, so every item written by WriteData is nested inside
            // it.
            writer.WriteStartElement("audit");
            writer.WriteAttributeString("type", "unknown");
        }

        protected override void WriteData(XmlWriter writer)
        {
            // Serialize the data
            writer.WriteStartElement("item");
            // Each row becomes an item with val set to ScanId and date set to LastScanned in UTC
            // form. The DateTime cast throws if LastScanned is DBNull.
            writer.WriteAttributeString("val", m_reader["ScanId"].ToString());
            writer.WriteAttributeString("date", DataManager.FormatDateTimeAsUTC((DateTime)m_reader["LastScanned"]));
            writer.WriteEndElement();
            // The base WriteData still runs for each row, after this row's item element has been
            // closed.
            base.WriteData(writer);
        }
        protected override void WriteFooter(XmlWriter writer)
        {
            // Closes the audit element opened in WriteHeader.
            writer.WriteEndElement();
        }
    }
}

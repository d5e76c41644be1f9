/*
 * Uploads scanned-location audit records. Each AuditLocation row becomes an item element holding
 * the scan id, the UTC-formatted scan time, the location and an optional resource. After a
 * successful upload, the uploaded ids are deleted from AuditLocation.
 */
using System;
using System.Data;
using System.Xml;
using System.Data.SqlServerCe;
using System.Collections.Generic;

namespace Brareza.Barcoder.Synchronization {
    /// <summary>
    /// Class that will take a list of location audits and send them to the server 
    /// in batches, removing them from the database when the upload succeeds.
    /// </summary>
    internal class UploadAuditLocationBatchTask : BatchedUploadTask {
		/// <summary>
		/// Constructor
		/// </summary>
		public UploadAuditLocationBatchTask(ISyncServer server, Dictionary<string, object> parameters, List<Guid> items, int startOffset) 
			: base(server, parameters, "AuditLocation", items, startOffset) {
			// Uses the same audit batch size setting as the device manifest upload.
			m_ItemsInBatch = (int)m_parameters["UploadAuditBatchSize"];
			m_sAction = "UploadLocationAudit";
			
			sqlGetResources = String.Format(
				"SELECT {0}.Id, {0}.ScanId, {0}.LastScanned, {0}.LocationId, {0}.ResourceId \r\n" +
				"FROM {0}\r\n" +
				"WHERE {0}.Id in ({1})",
				"AuditLocation",
				sqlParameters);
		}

		protected override void WriteHeader(XmlWriter writer) {
			writer.WriteStartElement("audit");
    		writer.WriteAttributeString("type", "location");
    	}

    	/// <summary>
    	/// Serializes the data sent to the server with a batch request.
    	/// </summary>
    	protected override void WriteData(XmlWriter writer) {
            writer.WriteStartElement("item");
            writer.WriteAttributeString("val", m_reader["ScanId"].ToString());
    		writer.WriteAttributeString("date", DataManager.FormatDateTimeAsUTC((DateTime)m_reader["LastScanned"]));
    		writer.WriteAttributeString("loc", m_reader["LocationId"].ToString());
    		// A null ResourceId is written as an empty attribute instead of being left out.
    		writer.WriteAttributeString("res", (m_reader.IsDBNull(m_reader.GetOrdinal("ResourceId"))) ? string.Empty : m_reader["ResourceId"].ToString());
            writer.WriteEndElement();

    		base.WriteData(writer);
    	}
		protected override void WriteFooter(XmlWriter writer) {
			writer.WriteEndElement();
		}
    }
}

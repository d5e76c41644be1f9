/*
 * Sends the id and MD5 of every listed resource to the server, grouped by resource type. WriteData
 * opens a new t element whenever the TypeId changes and closes the previous one. WriteFooter
 * closes the last one before closing rs. Nothing is deleted locally afterwards.
 */
using System;
using System.Xml;
using System.Data.SqlServerCe;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Brareza.Barcoder.Synchronization {
	/// <summary>
	/// Generates a list of all resources on the device, converts it to xml, and sends it to the server.
	/// </summary>
	internal class UploadDeviceManifestBatchTask : BatchedUploadTask {
		// A reference to the last used resource type guid.
		private Guid m_lastResourceTypeGuid = Guid.Empty;
	
		public UploadDeviceManifestBatchTask(ISyncServer server, Dictionary<string, object> parameters, List<Guid> items, int startOffset)  
			: base(server, parameters, null, items, startOffset) {
			
			m_sAction = "SetResourceManifest";
			m_ItemsInBatch = (int)m_parameters["UploadAuditBatchSize"];
			
			// The sort applies within each query of ten ids, so one type can open more than one t
			// element when its rows fall in different queries.
			sqlGetResources = String.Format(
				"SELECT Id, TypeId, MD5 \r\n" +
				"FROM {0} \r\n" +
				"WHERE {0}.Id in ({1})\r\n"+
				"ORDER BY TypeId", 
				"Resource",
				sqlParameters);
		}

		protected override void WriteHeader(XmlWriter writer) {
			writer.WriteStartElement("rs");
			writer.WriteAttributeString("process-guid", m_parameters["SynchronizationId"].ToString());
			writer.WriteAttributeString("profile-guid", m_parameters["ProfileId"].ToString());
			// Resetting to Guid.Empty marks that no t element is open yet, so WriteData does not
			// close one before the first type.
			m_lastResourceTypeGuid = Guid.Empty;
		}

		protected override void WriteData(XmlWriter writer) {
			// Rows of types A, A, B produce two t elements. The first is closed when B is read,
			// and the second by WriteFooter.
			if (m_lastResourceTypeGuid != (Guid)m_reader["TypeId"]) {
				// Check to see if this is subsequent, not first, iteration.
				if (m_lastResourceTypeGuid != Guid.Empty) {
					writer.WriteEndElement();
				}
				
				m_lastResourceTypeGuid = (Guid)m_reader["TypeId"];
				writer.WriteStartElement("t");
				writer.WriteAttributeString("guid", m_lastResourceTypeGuid.ToString());
			} 
			writer.WriteStartElement("r");
			writer.WriteAttributeString("guid", m_reader["Id"].ToString());
			writer.WriteAttributeString("md5", m_reader["MD5"].ToString());
			writer.WriteEndElement();
		}

		protected override void WriteFooter(XmlWriter writer) {
			// Closes the open t element only if at least one row was written.
			if (m_lastResourceTypeGuid != Guid.Empty) {
				writer.WriteEndElement(); // Close the resource type (t)
			}
			writer.WriteEndElement();    // Close the resources (rs)
		}
		
		/// <summary>
		/// No-op; we do not need to remove anything from the local database after uploading.
		/// </summary>
		protected override void UpdateLocalDataAfterUpload() {}
	}
}

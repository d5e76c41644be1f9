/*
 * Uploads changed resources of one resource type. Each selected Resource row holds compressed XML,
 * which WriteData decompresses and parses. It then writes a trimmed copy with the guid, state,
 * name, and only those data classes and associations that carry a non-empty state. After the
 * upload, the uploaded ids are deleted from ChangeLog, not from Resource.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;

namespace Brareza.Barcoder.Synchronization {
    /// <summary>
    /// Class that will take a list of resources and send them to the server 
    /// in batches, updating them in the database when the upload succeeds.
    /// </summary>
    internal class UploadResourceBatchTask : BatchedUploadTask {
    	/// <summary>
    	/// Constructor.
    	/// </summary>
    	public UploadResourceBatchTask(ISyncServer server, Dictionary<string, object> parameters, Guid typeId, List<Guid> resources, int startOffset) : 
		    base(server, parameters, "ChangeLog", resources, startOffset) {

			m_sAction = "UploadResources";
			// The batch size comes from the parameters dictionary and must be stored there as a
			// boxed int, or the cast throws.
			m_ItemsInBatch = (int)m_parameters["UploadBatchSize"];

			m_currentResourceTypeId = typeId;
    		// Selects Id as column 0 and the compressed XML as column 1. WriteData decompresses
    		// column 1.
    		sqlGetResources =  String.Format(
						  "SELECT {0}.Id, {0}.XML\r\n" +
						  "FROM {0}\r\n" +
						  "WHERE {0}.Id IN ({1})",
						  "Resource",
						  sqlParameters);
    	}

    	/// <summary>
    	/// Serializes the data sent to the server with a batch request.
    	/// </summary>
    	protected override void WriteHeader(XmlWriter writer) {
			writer.WriteStartElement("rs");
			writer.WriteAttributeString("batch", m_parameters["SynchronizationId"].ToString());
			writer.WriteAttributeString("profile", m_parameters["ProfileId"].ToString());
			writer.WriteAttributeString("type", m_currentResourceTypeId.ToString());
    	}


    	protected override void WriteData(XmlWriter writer) {

    		// The document is reused for every row, and LoadXml replaces its previous contents.
    		byte[] bData = DataManager.Decompress(m_reader, 1);
    		string sData = DataManager.DataEncoding.GetString(bData, 0, bData.Length);
    		m_xmlResource.LoadXml(sData);

    		// A row whose XML has no root r element writes nothing of its own, but still calls the
    		// base WriteData.
    		XmlNode xmlNodeResource = m_xmlResource.SelectSingleNode("r");
    		if (xmlNodeResource != null) {
    			writer.WriteStartElement("r");
    			writer.WriteAttributeString("guid", xmlNodeResource.Attributes["guid"].Value);
    			writer.WriteAttributeString("state", xmlNodeResource.Attributes["state"].Value);

    			// Add Resource Name
    			writer.WriteStartElement("name");
    			// The name is written as CDATA, so markup characters in it reach the server
    			// unescaped.
    			writer.WriteCData(xmlNodeResource["name"].InnerText);
    			writer.WriteEndElement();

    			// Add data classes with changes
    			WriteModifiedDataClasses(writer);

    			// Add associations with changes
    			WriteModifiedAssociations(writer);

    			writer.WriteEndElement();
    		}

    		base.WriteData(writer);
    	}

    	protected override void WriteFooter(XmlWriter writer) {
    		writer.WriteEndElement();
    	}

    	#region Private methods
    	// XmlDocument to hold xml resource.
    	private readonly XmlDocument m_xmlResource = new XmlDocument();

    	// Current resource type id assigned to all uploaded resources.
    	private Guid m_currentResourceTypeId;

    	// Serializes data classes that have been modified on the device.
    	private void WriteModifiedDataClasses(XmlWriter writer) {
    		writer.WriteStartElement("dcs");
    		// In XPath, @state!='' is true only when the attribute exists and is non-empty, so
    		// nodes with no state attribute are skipped. The matching nodes are copied verbatim
    		// with WriteRaw.
    		XmlNodeList dcNodes = m_xmlResource.SelectNodes("r/dcs/dc[@state!='']");
    		if (dcNodes != null) {
    			foreach (XmlNode node in dcNodes) {
    				writer.WriteRaw(node.OuterXml);
    			}
    		}
    		writer.WriteEndElement();
    	}

    	// Serializes associations that have been modified on the device.
    	private void WriteModifiedAssociations(XmlWriter writer) {
    		writer.WriteStartElement("as");
    		// Uses the same state filter as the data classes. An empty "as" element is still
    		// written when nothing has changed.
    		foreach (XmlNode node in m_xmlResource.SelectNodes("r/as/a[@state!='']")) {
    			writer.WriteRaw(node.OuterXml);
    		}
    		writer.WriteEndElement();
    	}
    	#endregion
    }
}

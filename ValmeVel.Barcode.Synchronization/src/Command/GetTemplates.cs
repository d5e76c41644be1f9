/*
 * Builds the reply to a template download request: for each template guid asked for, it writes a
 * "t" element holding the template's data description ("xml") and a generated layout ("xpd"), then
 * sends them as encoded chunks of up to ten templates each, joined by a delimiter. Standard
 * templates are copied from a prebuilt definition. Other templates are loaded as items, described
 * by their data classes and associations, and run through one of three XSLT stylesheets chosen by
 * the template's model type. Helper loads those stylesheets from embedded resources, runs the
 * in-memory transform and offers an MD5 hex helper.
 */
using System.Xml.XPath;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;
using ValmeVel.Barcode.Common;
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.Base.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Xsl;
using ValmeVel.Barcode.Base.CodeQuality;

using Brareza.Common.Collections.Generic;
using Brareza.NS;
using System.Text;

using BE = ValmeVel.Barcode.Base.SharedData.Guids;
using Brareza.NS.ItemManagement;
using ValmeVel.Barcode.Templates;
using Brareza.NS.Utilities;

namespace ValmeVel.Barcode.Synchronization.Command
{
    /// <summary>
    /// Reads the request from the inherited m_requestedXml and returns its answer by setting the
    /// inherited ResponseXml; everything else here serves ExecuteCommand.
    /// </summary>
    public class GetTemplates : DownloadSynchronization
	{
		/// <summary>
		/// Each stylesheet is loaded and compiled when an instance is constructed, so a missing
		/// embedded resource makes construction fail rather than a single template; all templates
		/// in one command share these compiled copies.
		/// </summary>
		private XslCompiledTransform m_UpdateXslt = Helper.GetCompiledTransform("UpdateTemplateXPDGenerator.xsl");
        private XslCompiledTransform m_CreateXslt = Helper.GetCompiledTransform("CreateTemplateXPDGenerator.xsl");
        private XslCompiledTransform m_ViewXslt = Helper.GetCompiledTransform("ViewTemplateXPDGenerator.xsl");

        /// <summary>
        /// Added to the "dcs" list of every non-system template, whether or not its fields mention
        /// them.
        /// </summary>
        private Guid[]
				m_RequiredDataClasses = new Guid[] { BE.DataClass.Identity, BE.DataClass.Barcode };
		public BrarezaResourceManager m_ResMgr;
        protected override string CommandName { get { return "GetTemplates"; } }
        protected override string CommandDescription { get { return "Get available templates"; } }

		/// <summary>
		/// Each "t" element in the request adds one template to the current "ts" document; every
		/// tenth one closes that document into an encoded chunk. Example: 23 templates give chunks
		/// of 10, 10 and 3; with no templates, i stays 0 and ResponseXml is set to an empty string.
		/// </summary>
		protected override void ExecuteCommand()
        {
            StringBuilder result = new StringBuilder();
            int i = 0;
            try
            {
				BarcodeSyncProfile currentDownloadProfile = RequestedProfile;

				XmlDocument xmlDoc = new XmlDocument();
                XmlElement tsNode = xmlDoc.CreateElement("ts");
				xmlDoc.AppendChild(tsNode);

				XmlNodeList requiredTemplates = m_requestedXml.SelectNodes("sync/data/ts/t");

                foreach (XmlNode typeNode in requiredTemplates)
                {
                    // The guid attribute must be present and parse as a Guid; otherwise the error
                    // is wrapped by the catch below and no response is set.
                    Guid typeGuid = new Guid(typeNode.Attributes["guid"].Value);
					
					// A template counts as system only if its guid is a key in the standard
					// template dictionary; that flag picks the branch in AppendTemplateType.
					AppendTemplateType(tsNode, typeGuid, xmlDoc, currentDownloadProfile, SyncProfileHelper.GetAllStandardTemplates().ContainsKey(typeGuid));

					++i;
                    // A new document replaces the full one, so each chunk is a separate, complete
                    // "ts" root and not a fragment.
                    if (i == 10)
                    {
                        // The delimiter only goes between chunks, never before the first one.
                        if (result.Length != 0)
                        {
                            result.Append(CommandConstants.ChunkDelimiter);
                        }
                        result.Append(Chunk.Encode(tsNode.OuterXml));

                        xmlDoc = new XmlDocument();
                        tsNode = xmlDoc.CreateElement("ts");
						xmlDoc.AppendChild(tsNode);

						i = 0;
                    }
                }

                // Sends the last, partly filled chunk; when the count was an exact multiple of
                // ten, i was reset in the loop and nothing is added twice.
                if (i > 0)
                {
                    if (result.Length != 0)
                    {
                        result.Append(CommandConstants.ChunkDelimiter);
                    }
                    result.Append(Chunk.Encode(tsNode.OuterXml));
                }

                ResponseXml = result.ToString();
            }
            catch (Exception ex)
            {
                // Any failure, including the wrapped per-template ones, drops the whole reply; no
                // partial ResponseXml is assigned.
                throw new ApplicationException("Failed to get Available Templates for synchronization.", ex);
            }
        }

		/// <summary>
		/// Appends one "t" element to tsNode with an "xml" child and an "xpd" child, both encoded
		/// through Chunk; isSystem picks between the stored standard definition and a template
		/// built from the item store.
		/// </summary>
		private void AppendTemplateType(XmlNode tsNode, Guid typeGuid, XmlDocument xmlDoc, BarcodeSyncProfile currentDownloadProfile, bool isSystem)
        {
            try
            {
                if (isSystem == true)
                {
					//In some scenarios templateName is requested but GetTemplate message is still sent (no idea why).
					//If this is the case - we need to return the needed template if it is a system template.

					TemplateDefinition standardTemplate = SyncProfileHelper.GetAllStandardTemplates()[typeGuid];

					// System templates take their name, group, xml and xpd straight from the
					// standard definition, with no transform.
					XmlElement tNode = CreateTNode(xmlDoc, typeGuid, isSystem, standardTemplate.Name, standardTemplate.GroupId);
					tsNode.AppendChild(tNode);

					XmlElement node;

					node = xmlDoc.CreateElement("xml");
					// When the definition's Xml has no characters, the "xml" element is still
					// added but has no text.
					if (standardTemplate.Xml.Length > 0)
						node.InnerText = Chunk.Encode(standardTemplate.Xml);
					tNode.AppendChild(node);

					node = xmlDoc.CreateElement("xpd");
					node.InnerText = Chunk.Encode(standardTemplate.Xpd);
					tNode.AppendChild(node);
				}
                else
                {
					// Loads the stored item by guid and moves it into a template object through
					// Export/Import, which gives the name, group and data model used below.
					BarcoderWorkflowTemplate syncTemplate = new BarcoderWorkflowTemplate();
					syncTemplate.Import(Item.GetItem(typeGuid).Export());

					XmlElement tNode = CreateTNode(xmlDoc, typeGuid, isSystem, syncTemplate.Name, syncTemplate.TemplateGroup);
					tsNode.AppendChild(tNode);

                    // A throwaway wrapper, so that its InnerXml later gives just the "t" element
                    // that PopulateTemplateXml builds.
                    XmlElement templateContainer = xmlDoc.CreateElement("_");

                    PopulateTemplateXml(templateContainer, typeGuid, xmlDoc, currentDownloadProfile, syncTemplate);

					// Taken before the config element is added below, so the "xml" sent to the
					// client leaves out the template configuration that only the transform input
					// gets.
					string xml = templateContainer.InnerXml;

					//issue - SMP and Web use more than one model, but the _XML builder still only uses one.
					//The _XML builder is parsed using _XSLT, so can't just get it from the model. 

					//The easiest way I can get around this is to append the configuration to the _clientXML output.
					XmlDocument tempPackage = new XmlDocument();
					// The item's config is read from a fresh export; its children and attributes
					// are copied into a new element owned by xmlDoc, because a node from one
					// XmlDocument cannot be appended to another.
					tempPackage.LoadXml(syncTemplate.Export());
					XmlNode tempModel = tempPackage.SelectSingleNode("/item/config/template");

					XmlElement templateConfig = xmlDoc.CreateElement("template");
					templateConfig.InnerXml = tempModel.InnerXml;
					foreach (XmlAttribute attrib in tempModel.Attributes)
						templateConfig.SetAttribute(attrib.Name, attrib.Value);

					// ChildNodes[0] is the "t" element made by PopulateTemplateXml, so the config
					// sits beside its name, desc, dcs and as children.
					templateContainer.ChildNodes[0].AppendChild(templateConfig);

                    XmlDocument docToTransform = new XmlDocument();
                    // Parsed again into its own document, so the "t" element is the root the
                    // stylesheet sees.
                    docToTransform.LoadXml(templateContainer.InnerXml);

					XslCompiledTransform xslt;
					// Receive models use the create stylesheet, View models the view stylesheet,
					// and any other type falls back to the update stylesheet.
					switch (syncTemplate.DataModel.Type)
					{
						case TemplateModel.TemplateType.Receive:
							xslt = m_CreateXslt;
							break;
						case TemplateModel.TemplateType.View:
							xslt = m_ViewXslt;
							break;
						default:
							xslt = m_UpdateXslt;
							break;
					}

					XsltArgumentList xslArgs = new XsltArgumentList();
                    // The platform is passed as its integer enum value in the parameter
                    // "platform", with no namespace, which the stylesheet reads to adjust its
                    // output.
                    xslArgs.AddParam("platform", "", (int)ClientPlatform);
					// One tick-stamped name is shared by the input and output debug logs, so the
					// two files for one transform can be matched.
					string logFileName = "ServerProcessingEvent_Ticks_" + DateTime.Now.Ticks + ".Log";
					Logger.WriteDebugToFileInLogDirectoryForXPDInputXML(logFileName, docToTransform.InnerXml, string.Format("XSLT parsing of \"{0}\" template", syncTemplate.Name));
					docToTransform = Helper.TransformXml(docToTransform, xslt, xslArgs);
					Logger.WriteDebugToFileInLogDirectoryForXPDOutputXML(logFileName, docToTransform.InnerXml);
                    XmlElement node = xmlDoc.CreateElement("xml");
					// View templates send an empty "xml" element; the others send the encoded data
					// description taken before the config was added.
					node.InnerText = syncTemplate.DataModel.Type == TemplateModel.TemplateType.View ?
							 "":
								Chunk.Encode(xml);
                    tNode.AppendChild(node);

                    node = xmlDoc.CreateElement("xpd");
                    string xpd = docToTransform.OuterXml;
					// Only on the two PDA platforms, the exact swf namespace declaration in the
					// generated XPD text is swapped for the second string; a plain text replace,
					// so any other spelling stays as it is.
					if (ClientPlatform == ClientPlatform.PdaCF || ClientPlatform == ClientPlatform.PdaWM)
						xpd = xpd.Replace("xmlns:swf=\"System.Windows.Forms[,2.0.0.0,,969db8053d3322ac]\"", "xmlns:swf=\"System.Windows.Forms[,2.0.0.0,,b77a5c561934e089]\"");
					
                    node.InnerText = Chunk.Encode (xpd);
                    tNode.AppendChild(node);
                }
            }
            catch (Exception ex)
            {
                // Puts the failing guid in the message; the caller wraps this again, so the whole
                // command fails.
                throw new ApplicationException(string.Format("Failed to append Resource Type [{0}].", typeGuid), ex);
            }
        }

		/// <summary>
		/// Builds the "t" header shared by both branches: sys is "1" or "0", ord is always "1", and
		/// grp is the group guid as text.
		/// </summary>
		private static XmlElement CreateTNode(XmlDocument xmlDoc, Guid typeGuid, bool isSystem, string name, Guid group)
		{
			XmlElement result = xmlDoc.CreateElement("t");
			result.SetAttribute("guid", typeGuid.ToString());
			result.SetAttribute("name", name);
			result.SetAttribute("sys", isSystem ? "1" : "0");
			result.SetAttribute("ord", "1");
			result.SetAttribute("grp", group.ToString());
			return result;
		}

        /// <summary>
        /// Builds &lt;t guid&gt;&lt;name/&gt;&lt;desc/&gt;&lt;dcs/&gt;&lt;as/&gt;&lt;/t&gt; inside
        /// templateContainer, using doc as the owner; the caller later appends the config to this
        /// same "t" element.
        /// </summary>
        private void PopulateTemplateXml(XmlNode templateContainer, 
			Guid typeGuid, XmlDocument doc, BarcodeSyncProfile currentDownloadProfile, BarcoderWorkflowTemplate syncTemplate)
        {
			string description = syncTemplate.Description;
			string name = syncTemplate.Name;

			XmlElement templateNode = doc.CreateElement("t");
            templateNode.SetAttribute("guid", typeGuid.ToString());
            templateContainer.AppendChild(templateNode);

            XmlElement nameNode = doc.CreateElement("name");
            // Name and description go in CDATA sections, so markup characters in them need no
            // escaping.
            nameNode.AppendChild (doc.CreateCDataSection(name));
            templateNode.AppendChild(nameNode);

            XmlElement descNode = doc.CreateElement("desc");
            descNode.AppendChild(doc.CreateCDataSection(description));
            templateNode.AppendChild(descNode);

            XmlElement dataClasses = doc.CreateElement("dcs");
            templateNode.AppendChild(dataClasses);

            Set<Guid> dataClassIds = new Set<Guid>();
			Set<Guid> associationIds = new Set<Guid>();

            // Fields of DataClass type are taken as data classes; every other field type is taken
            // as an association id.
            foreach (TemplateDataField field in syncTemplate.DataModel.Fields)
            {
                if (field.Type == TemplateDataField.FieldType.DataClass)
                    dataClassIds.Add(field.Id);
                else
                    associationIds.Add(field.Id);
            }

            // The identity and barcode data classes are always sent, and serial number is added
            // when the template can scan serial numbers. Since these are sets, a class also listed
            // in the fields appears only once.
            dataClassIds.AddRange(m_RequiredDataClasses);
            // Serial number is added whenever the scan field is anything other than Barcode.
            if (syncTemplate.DataModel.ScanField != TemplateModel.ScanningType.Barcode)
                dataClassIds.Add(BE.DataClass.SerialNumber);

            foreach (Guid dataClassId in dataClassIds)
                AppendDataClass(dataClasses, dataClassId, doc);

			///////////////////Add Associations
			XmlElement associations = doc.CreateElement("as");
			templateNode.AppendChild(associations);

			try
			{
				// Only associations that the template uses and that also appear in the requested
				// profile's model are sent; the rest are dropped.
				Set<Guid> templateAssociations = currentDownloadProfile.Model.Associations;

				Set<Guid> templateDataAssociations = new Set<Guid>();
				foreach (Guid id in associationIds.Where(templateAssociations.Contains))
					templateDataAssociations.Add(id);

				// Caches schema documents by guid, both for associations and for their child
				// resource types, so each distinct child type is loaded once even when several
				// associations point to it.
				Hashtable associationSchemas = new Hashtable();
				foreach (Guid associationId in templateDataAssociations)
				{
					XmlDocument associationDoc = BarcodeXml.GetItemXmlDoc(associationId, "Association Schema");
					associationSchemas.Add(associationId, associationDoc);

					// The association schema must hold a childResourceTypeGuid that parses as a
					// Guid, or the catch below wraps the error.
					XmlNode childTypeNode = associationDoc.SelectSingleNode("item/childResourceTypeGuid");
					Guid childType = new Guid(childTypeNode.InnerText);

					if (!associationSchemas.Contains(childType))
					{
						XmlDocument childResourceTypeXml = BarcodeXml.GetItemXmlDoc(childType, "Association ChildResource");
						associationSchemas.Add(childType, childResourceTypeXml);
					}
					AppendAssociation(associations, associationId, doc, associationSchemas);
				}
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Failed to append associations to XmlDocument.", ex);
			}
        }

        /// <summary>
        /// Rebuilds xNode's content by selecting the children that share the first child's name,
        /// sorted by the given attribute; other children and text are not written back. Null or
        /// empty nodes are left alone.
        /// </summary>
        private void SortChildNodes(XmlNode xNode, string sortAttributeName, XmlSortOrder sortOrder, XmlDataType dataType)
        {
            if (xNode == null || xNode.ChildNodes.Count == 0)
                return;

            StringBuilder sb = new StringBuilder();
			XPathNavigator navigator = xNode.CreateNavigator();


            // The XPath is just the first child's element name, evaluated against xNode, so it
            // selects the same-named direct children.
            XPathExpression expr = navigator.Compile(xNode.ChildNodes[0].Name);
            expr.AddSort("@" + sortAttributeName, sortOrder, XmlCaseOrder.None, "", dataType);

            foreach (XPathNavigator node in navigator.Select(expr))
				sb.Append(node.OuterXml);

			xNode.InnerXml = sb.ToString();
        }

        /// <summary>
        /// Adds a "dc" element with its columns for one data class, taken from BarcodeSchemaXml; an
        /// unknown guid adds nothing.
        /// </summary>
        private void AppendDataClass(XmlElement dataClassesElement, 
			Guid dataClassGuid, XmlDocument rootDoc)
        {
            // The guid is wrapped in braces because Guid.ToString() gives none, so only schema
            // items whose guid attribute has braces will match.
            XmlNode dataClassNode = BarcodeSchemaXml.SelectSingleNode("items/item" + "[@guid='{" + dataClassGuid.ToString() + "}']");

			if (dataClassNode == null)
				return;

            XmlElement parentNode = dataClassesElement;

            string name = BarcodeXml.GetItemName(dataClassNode, Language);
            string desc = BarcodeXml.GetItemDescription(dataClassNode, Language);

            XmlNode dataClassNumberOfRows = dataClassNode.SelectSingleNode("dataClass/multiRow");
            string maxRows = dataClassNumberOfRows.InnerText;
            // An empty multiRow, or "true" in any case, gives an empty max; any other value, such
            // as "false", gives "1".
            maxRows = (string.IsNullOrEmpty(maxRows) || (maxRows.ToLower() == "true") ? string.Empty : "1");

            XmlElement node = rootDoc.CreateElement("dc");
            node.SetAttribute("guid", dataClassGuid.ToString());
            node.SetAttribute("max", maxRows);

            parentNode.AppendChild(node);

            XmlElement nameNode = rootDoc.CreateElement("name");
            nameNode.AppendChild(rootDoc.CreateCDataSection(name));
            node.AppendChild(nameNode);

            XmlElement descNode = rootDoc.CreateElement("desc");
            descNode.AppendChild(rootDoc.CreateCDataSection(desc));
            node.AppendChild(descNode);

            XmlElement colsNode = rootDoc.CreateElement("cs");
            node.AppendChild(colsNode);

            // True when no column lacks a displayOrder, which includes having no columns at all;
            // columns are then sorted numerically by displayOrder before being read.
            bool hasDisplayOrder = dataClassNode.SelectSingleNode("dataClassPresentation/columns/column[not(@displayOrder)]") == null;
            // The sort rewrites the columns node inside BarcodeSchemaXml itself, not a copy.
            if (hasDisplayOrder)
                SortChildNodes(dataClassNode.SelectSingleNode("dataClassPresentation/columns"), "displayOrder", XmlSortOrder.Ascending, XmlDataType.Number);

            XmlNodeList cols = dataClassNode.SelectNodes("dataClassPresentation/columns/column");

            foreach (XmlElement colElement in cols)
            {
                string columnName = colElement.GetAttribute("columnName");
                string displayName = colElement.GetAttribute("displayName");
				string hidden = colElement.GetAttribute("hidden");
				bool isHidden= !string.IsNullOrEmpty(hidden) && hidden.Equals("true",StringComparison.InvariantCultureIgnoreCase);

                // Columns whose name starts with an underscore, or whose hidden attribute is
                // "true" in any case, are left out.
                if (columnName.StartsWith("_")/*Ignore compund columns*/ || isHidden)
                    continue;

				// Every presented column must have a schema column with the same name; otherwise
				// the cast result is null and reading its attributes throws.
				XmlElement schemaColumn = (XmlElement)dataClassNode.SelectSingleNode(string.Format("dataClass/schema/columns/column[@name='{0}']", columnName));

				SqlType sqlType = SqlType.Parse(schemaColumn.GetAttribute("sqlType"));

				string displayListType = colElement.GetAttribute("displayListType");

                XmlElement columnNode = rootDoc.CreateElement("c");
                columnNode.SetAttribute("id", schemaColumn.GetAttribute("id"));
                columnNode.SetAttribute("name", columnName);
                columnNode.SetAttribute("sname", schemaColumn.GetAttribute("shortName"));
                columnNode.SetAttribute("label", !string.IsNullOrEmpty(displayName) ? displayName : columnName);
                columnNode.SetAttribute("type", sqlType.Type);
                columnNode.SetAttribute("size", sqlType.Size);
                // bool.ToString gives "True" or "False"; a column is required only when isNullable
                // is "false" in any case.
                columnNode.SetAttribute("req", (schemaColumn.GetAttribute("isNullable").Equals("false", StringComparison.InvariantCultureIgnoreCase)).ToString());
                columnNode.SetAttribute("def", schemaColumn.GetAttribute("defaultValue"));

                colsNode.AppendChild(columnNode);

                // A guid column with a foreign key to a non-empty resource type becomes a
                // "ForeignKey" control with a "ref" child; strict is the reverse of
                // includeDerivedTypes, so "True" there gives strict="false".
                if (sqlType.Type == "uniqueidentifier")
                {
					//See this bit of query - it is needed in SearchRNAssociation2002.sql stored procedure
					XmlNode relationshipReference = dataClassNode.SelectSingleNode(
						string.Format("itemReferences/itemReference/item/ForeignKey[KeyObject[@columnName='{0}']]/ForeignObject[@resourceTypeGuid!='']",
							columnName));

					if (relationshipReference != null)
					{
						displayListType = "ForeignKey";

						XmlElement referenceNode = rootDoc.CreateElement("ref");
						referenceNode.SetAttribute("guid", relationshipReference.Attributes["resourceTypeGuid"].Value);
						referenceNode.SetAttribute("strict", relationshipReference.Attributes["includeDerivedTypes"].Value.Equals("true", StringComparison.InvariantCultureIgnoreCase) ? "false" : "true");
						columnNode.AppendChild(referenceNode);
					}
                }
                else if (displayListType == "StaticList")
                {
					XmlNodeList staticListItems = colElement.SelectNodes("staticListItems/item");
					foreach (XmlNode item in staticListItems)
					{
						XmlElement itemElement = rootDoc.CreateElement("item");
						itemElement.AppendChild(rootDoc.CreateCDataSection(item.InnerText));
						columnNode.AppendChild(itemElement);
					}
                }

				// Set last, so the ForeignKey override above takes precedence over the
				// presentation's displayListType.
				columnNode.SetAttribute("ctrl", displayListType);
            }
            // Without a full displayOrder, the output columns are sorted numerically by their
            // schema id instead.
            if (!hasDisplayOrder)
                SortChildNodes(colsNode, "id", XmlSortOrder.Ascending, XmlDataType.Number);
        }

        /// <summary>
        /// Writes one "a" element from the cached association schema: its cardinality maximum, name
        /// and child resource type guid; state is always empty.
        /// </summary>
        private void AppendAssociation(XmlNode associations, 
            Guid associationGuid, XmlDocument doc, IDictionary associationsSchema)
        {
			XmlDocument associationSchema = (XmlDocument)associationsSchema[associationGuid];

			XmlElement node = doc.CreateElement("a");
            associations.AppendChild(node);
            node.SetAttribute("guid", associationGuid.ToString());

            XmlElement cardinalityNode = (XmlElement)associationSchema.SelectSingleNode("item/cardinality");
            string maxAssociations = cardinalityNode.GetAttribute("maximum");
            node.SetAttribute("max", maxAssociations);
            node.SetAttribute("state", "");

            XmlElement nameNode = doc.CreateElement("name");
			// The document indexer gives the first child element named "item", the same node the
			// XPath lookups above start from.
			string name = BarcodeXml.GetItemName(associationSchema["item"], Language);
            nameNode.AppendChild(doc.CreateCDataSection(name));
            node.AppendChild(nameNode);

            XmlElement refNode = doc.CreateElement("ref");
            node.AppendChild(refNode);
            XmlNode childGuidNode = associationSchema.SelectSingleNode("item/childResourceTypeGuid");
            string childGuid = childGuidNode.InnerText;
            refNode.SetAttribute("guid", childGuid);
        }
	}

	/// <summary>
	/// Stateless helpers for the command: MD5 text, loading stylesheets from embedded resources,
	/// and transforms done in memory.
	/// </summary>
	internal static class Helper
	{
		private const string XslResourceFolder = "Command.Xsl";

		/// <summary>
		/// Encoding.Default uses the system code page, so the same string may hash differently on
		/// machines with other code pages; the result is two lowercase hex digits per byte, 32
		/// characters for MD5's 16 bytes.
		/// </summary>
		internal static string GetMd5Hash(string input)
		{
			// Create a new instance of the MD5CryptoServiceProvider object.
			MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();

			// Convert the input string to a byte array and compute the hash.
			byte[] data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(input));

			// Create a new Stringbuilder to collect the bytes
			// and create a string.
			StringBuilder sBuilder = new StringBuilder();

			// Loop through each byte of the hashed data 
			// and format each one as a hexadecimal string.
			for (int i = 0; i < data.Length; i++)
			{
				sBuilder.Append(data[i].ToString("x2"));
			}

			// Return the hexadecimal string.
			return sBuilder.ToString();
		}


		/// <summary>
		/// Loads and compiles the stylesheet again on each call, unlike the cached fields in
		/// GetTemplates.
		/// </summary>
		internal static XmlDocument TransformXml(XmlDocument doc, string xsltPath, XsltArgumentList xslArgs)
		{
			return TransformXml(doc, GetCompiledTransform(xsltPath), xslArgs);
		}

		internal static XslCompiledTransform GetCompiledTransform(string xsltPath)
		{
			return GetCompiledTransform(xsltPath, false);
		}

		/// <summary>
		/// Stylesheets are read from the resource "Command.Xsl." plus the file name. With
		/// resolveEmbeddedUrls, TrustedXslt turns on document() and script blocks, and imports and
		/// includes resolve through a resolver given the assembly and the prefix "&lt;assembly
		/// name&gt;.Command.Xsl".
		/// </summary>
		internal static XslCompiledTransform GetCompiledTransform(string xsltPath, bool resolveEmbeddedUrls)
		{
			XslCompiledTransform xslt;
			Assembly thisAssem = Assembly.GetExecutingAssembly();
			using (XmlTextReader xmlReader = new XmlTextReader(EmbeddedResource.Get(thisAssem, XslResourceFolder + "." + xsltPath)))
			{
				xslt = new XslCompiledTransform();
				if (resolveEmbeddedUrls)
				{
					xslt.Load(xmlReader, XsltSettings.TrustedXslt, new XmlEmbeddedResourceResolver(thisAssem, thisAssem.GetName().Name + "." + XslResourceFolder));
				}
				else
				{
					xslt.Load(xmlReader);
				}
			}
			return xslt;
		}

		/// <summary>
		/// Saves the document to memory, reloads it as a read-only XPathDocument for the transform,
		/// and parses the transform output into a new XmlDocument; both streams are rewound, since
		/// reading would otherwise start at their end.
		/// </summary>
		internal static XmlDocument TransformXml(XmlDocument doc, XslCompiledTransform xslt, XsltArgumentList xslArgs)
		{
			using (MemoryStream ms = new MemoryStream())
			using (MemoryStream targetMemStream = new MemoryStream())
			{
				doc.Save(ms);
				ms.Flush();
				ms.Position = 0;
				XPathDocument xPathDoc = new XPathDocument(ms);

				xslt.Transform(xPathDoc, xslArgs, targetMemStream);
				targetMemStream.Flush();
				targetMemStream.Position = 0;

				XmlDocument outputDoc = new XmlDocument();
				// The stylesheet must produce well-formed XML with a single root, or Load throws.
				outputDoc.Load(targetMemStream);

				return outputDoc;
			}
		}
	}

}

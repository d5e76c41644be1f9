/*
 * Answers a download-synchronization request for resource types. ExecuteCommand reads each rt guid
 * under sync/data/rts/rt, and AppendResourceType builds an rt element for it from the schema and
 * hierarchy documents. Each rt holds hierarchy attributes, a create flag from the requested
 * profile, an encoded template built by GetTemplate (data classes through AppendDataClass,
 * associations through AppendAssociation) and an encoded XPD made by running that template through
 * a compiled XSL transform. The rt elements are grouped into rts documents of
 * CommandConstants.DownloadResourceTypesChunkSize, each encoded and joined into ResponseXml.
 * ExecuteCommand must set m_canCreateResources before AppendResourceType reads it.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Logging;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;

namespace ValmeVel.Barcode.Synchronization.Command
{
    /// <summary>
    /// This class gets the requested resource types with their data classes, associations and XPDs.
    /// </summary>
    public class GetResourceTypes : DownloadSynchronization
    {
        #region Fields

        /// <summary>
        /// Resource type guids taken from the requested profile's model at the start of
        /// ExecuteCommand; each type checks membership here to set its crt attribute.
        /// </summary>
        private Set<Guid> m_canCreateResources;

        /// <summary>
        /// Compiled once per command instance and reused for every requested type's template-to-XPD
        /// transform.
        /// </summary>
        private XslCompiledTransform m_resourceTypeXPDTransform = Helper.GetCompiledTransform("ResourceTypeXPDGenerator.xsl", true);

        #endregion

        #region Properties

        /// <summary>
        /// The Name of the Command: GetResourceType.
        /// </summary>
        protected override string CommandName
        {
            get
            {
                return "GetResourceType";
            }
        }

        /// <summary>
        /// Gets the command description.
        /// </summary>
        protected override string CommandDescription
        {
            get { return "Get resource type"; }
        }
        #endregion


        #region Overrides
        /// <summary>
        /// Executes the GetResourceTypes synchronization command.
        /// </summary>
        protected override void ExecuteCommand()
        {
            // Assigned only inside the try; the catch always rethrows, so ResponseXml is set only
            // after every requested type succeeded.
            string xmlResponse;
            // Collects the encoded chunks, with CommandConstants.ChunkDelimiter placed only
            // between them.
            StringBuilder chunks = new StringBuilder();
            // Number of rt elements in the current rts document that has not yet been encoded.
            int count = 0;

            try
            {
                BarcodeSyncProfile profile = RequestedProfile;
                m_canCreateResources = profile.Model.ResourceTypes;

                XmlDocument xmlDoc = new XmlDocument();
                XmlElement resourceTypesNode = xmlDoc.CreateElement("rts");
                xmlDoc.AppendChild(resourceTypesNode);

                XmlNodeList requestedTypes = m_requestedXml.SelectNodes("sync/data/rts/rt");
                foreach (XmlElement requestedType in requestedTypes)
                {
                    // A single rt without a valid guid attribute fails the whole request; the
                    // catch below wraps it, so chunks already built are dropped.
                    string error = BarcodeXml.IsAttributeValid(requestedType, "guid", BarcodeXmlAttributeType.Guid);
                    if (!string.IsNullOrEmpty(error))
                    {
                        throw new ApplicationException("XmlNode [sync/data/rts/rt], " + error);
                    }

                    AppendResourceType(resourceTypesNode, new Guid(requestedType.GetAttribute("guid")), xmlDoc, profile);
                    count++;

                    // Send the resource types in chunks of ten
                    if (count == CommandConstants.DownloadResourceTypesChunkSize)
                    {
                        // No delimiter before the first chunk, so the response never starts with
                        // one.
                        if (chunks.Length != 0)
                        {
                            chunks.Append(CommandConstants.ChunkDelimiter);
                        }
                        chunks.Append(Chunk.Encode(resourceTypesNode.OuterXml));

                        // A new document per chunk, so the next chunk's OuterXml holds only its
                        // own types. With chunk size N and 2N+3 requested types, this branch runs
                        // twice and the final 3 go out after the loop.
                        xmlDoc = new XmlDocument();
                        resourceTypesNode = xmlDoc.CreateElement("rts");
                        xmlDoc.AppendChild(resourceTypesNode);
                        count = 0;
                    }
                }

                // Encodes the trailing partial chunk. When the request has no rt elements, nothing
                // is appended and the response is an empty string.
                if (count > 0)
                {
                    if (chunks.Length != 0)
                    {
                        chunks.Append(CommandConstants.ChunkDelimiter);
                    }
                    chunks.Append(Chunk.Encode(resourceTypesNode.OuterXml));
                }

                xmlResponse = chunks.ToString();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to get Resource Types for synchronization.", ex);
            }
            ResponseXml = xmlResponse;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Appends one rt to resourceTypes: attributes from the schema item and hierarchy row, then
        /// an xml child with the encoded template and an xpd child with the encoded transform
        /// output. Any failure is rethrown with the type guid in the message, and ExecuteCommand
        /// wraps it again.
        /// </summary>
        private void AppendResourceType(XmlNode resourceTypes, Guid typeGuid, XmlDocument doc, BarcodeSyncProfile currentDownloadProfile)
        {
            try
            {
                // Schema items are keyed by the braced "b" guid format, while the emitted guid
                // attributes use the default hyphenated format.
                XmlNode itemNode = BarcodeSchemaXml.SelectSingleNode("items/item[@guid='" + typeGuid.ToString("b") + "']");
                // The base type is optional; without it prnt is written as an empty string.
                XmlNode baseTypeNode = itemNode.SelectSingleNode("baseResourceType");

                XmlElement resourceTypeNode = doc.CreateElement("rt");
                resourceTypes.AppendChild(resourceTypeNode);
                resourceTypeNode.SetAttribute("guid", typeGuid.ToString());
                resourceTypeNode.SetAttribute("name", BarcodeXml.GetItemName(itemNode, Language));
                // Adds lft, rgt and bid when the hierarchy has a row for the type, otherwise
                // leaves them off.
                GetHierarchy(resourceTypeNode, typeGuid);
                // Written as Boolean.ToString output, "True" or "False".
                resourceTypeNode.SetAttribute("crt", m_canCreateResources.Contains(typeGuid).ToString());
                resourceTypeNode.SetAttribute("prnt", baseTypeNode != null ? baseTypeNode.InnerText : string.Empty);
                resourceTypeNode.SetAttribute("fldr", itemNode.SelectSingleNode("parentFolderGuid").InnerText);

                // A throwaway wrapper: GetTemplate appends a single rt under it, so its InnerXml
                // is one root element that LoadXml can parse.
                XmlElement templateNode = doc.CreateElement("_");
                GetTemplate(templateNode, typeGuid, doc, currentDownloadProfile);

                XmlDocument templateDoc = new XmlDocument();
                templateDoc.LoadXml(templateNode.InnerXml);

                // The stylesheet gets the platform as an int and three booleans from the profile;
                // for example HideOwnerAssociations is true when the profile's data classes
                // include the ownership details class.
                XsltArgumentList args = new XsltArgumentList();
                args.AddParam("Platform", "", (int)ClientPlatform);
                args.AddParam("HideSystemNumber", "", RequestedProfile.Model.AutoPopulateSystemNumber == SyncProfileModel.AutoPopulate.BarcodeHideSystemNumber);
                args.AddParam("HideCostCenterAssociation", "", RequestedProfile.Model.DataClasses.Contains(Guids.DataClass.CostCenterOwnership));
                args.AddParam("HideOwnerAssociations", "", RequestedProfile.Model.DataClasses.Contains(Guids.DataClass.OwnershipDetails));

                // The name is built from the current ticks, so the input and output logs for this
                // type go to the same file.
                string logFileName = "ServerProcessingEvent_Ticks_" + DateTime.Now.Ticks + ".Log";
                XmlDocument xpdDoc = Helper.TransformXml(templateDoc, m_resourceTypeXPDTransform, args);
                // The XPD name serves only as the description of the input log entry.
                string xpdName = GetXPDName(xpdDoc);
                Logger.WriteDebugToFileInLogDirectoryForXPDInputXML(logFileName, templateDoc.InnerXml, string.Format("XSLT Parsing of \"{0}\" template", xpdName));
                Logger.WriteDebugToFileInLogDirectoryForXPDOutputXML(logFileName, xpdDoc.InnerXml);

                XmlElement xmlNode = doc.CreateElement("xml");
                // The xml child carries the template as it was before the transform.
                xmlNode.InnerText = Chunk.Encode(templateNode.InnerXml);
                resourceTypeNode.AppendChild(xmlNode);

                XmlElement xpdNode = doc.CreateElement("xpd");
                string xpd = xpdDoc.OuterXml;
                // For the two WM6 platforms, the swf namespace declaration in the XPD is rewritten
                // to carry a different token. Replace changes nothing unless the exact first
                // string is present.
                if (ClientPlatform == ClientPlatform.HTC_WM6 || ClientPlatform == ClientPlatform.Motorola_WM6)
                {
                    xpd = xpd.Replace("xmlns:swf=\"System.Windows.Forms[,2.0.0.0,,969db8053d3322ac]\"", "xmlns:swf=\"System.Windows.Forms[,2.0.0.0,,b77a5c561934e089]\"");
                }
                xpdNode.InnerText = Chunk.Encode(xpd);
                resourceTypeNode.AppendChild(xpdNode);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Failed to get Resource Type [{0}].", typeGuid), ex);
            }
        }

        /// <summary>
        /// Reads the Name attribute of ab:ViewState under the bm:Presentation root. The prefixes
        /// match only when the XPD uses these exact namespace URIs. Returns an empty string when
        /// the node is absent or the query throws.
        /// </summary>
        private static string GetXPDName(XmlDocument xmlXPD)
        {
            try
            {
                XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlXPD.NameTable);
                nsManager.AddNamespace("bm", "FenriNor.Forms");
                nsManager.AddNamespace("bmv", "FenriNor.Forms.Validation[FenriNor.Forms]");
                nsManager.AddNamespace("swf", "System.Windows.Forms[,2.0.0.0,,969db8053d3322ac]");
                nsManager.AddNamespace("ab", "Brareza.Barcoder[Barcoder]");
                nsManager.AddNamespace("ctrl", "Brareza.Barcoder.Controls[Barcoder]");
                nsManager.AddNamespace("string", "Brareza.Barcoder.Properties.Resources[Barcoder]");

                XmlNode nameNode = xmlXPD.SelectSingleNode("bm:Presentation/ab:ViewState/@Name", nsManager);
                string name = "";
                if (nameNode != null)
                {
                    name = nameNode.Value;
                }
                return name;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Copies ileft, iright and sbaseguidtype from the hierarchy row whose sguidtype equals the
        /// hyphenated guid into lft, rgt and bid. A missing row is reported to the event log and
        /// does not fail the type.
        /// </summary>
        private void GetHierarchy(XmlElement resourceTypeNode, Guid typeGuid)
        {
            XmlNode rowNode = BarcodeHierarchyXml.SelectSingleNode("rows/row[sguidtype='" + typeGuid.ToString() + "']");
            if (rowNode == null)
            {
                EventLog.ReportError("Failed to get type Guid [" + typeGuid.ToString() + "] from Hierarchy XmlDocument", "GetResourceTypes.GetHierarchy()");
                return;
            }

            resourceTypeNode.SetAttribute("lft", rowNode["ileft"].InnerText);
            resourceTypeNode.SetAttribute("rgt", rowNode["iright"].InnerText);
            resourceTypeNode.SetAttribute("bid", rowNode["sbaseguidtype"].InnerText);
        }

        /// <summary>
        /// Builds the template rt under the given wrapper. It holds the name and description as
        /// CDATA, a dcs element with one dc per data class listed on the schema item, and an as
        /// element with one a per association returned by
        /// SyncHelper.GetEditableResourceAssociations for this type and the profile's associations.
        /// </summary>
        private void GetTemplate(XmlNode template, Guid typeGuid, XmlDocument doc, BarcodeSyncProfile currentDownloadProfile)
        {
            XmlNode itemNode = BarcodeSchemaXml.SelectSingleNode("items/item[@guid='" + typeGuid.ToString("b") + "']");
            string description = BarcodeXml.GetItemDescription(itemNode, Language);
            string name = BarcodeXml.GetItemName(itemNode, Language);

            XmlElement resourceTypeNode = doc.CreateElement("rt");
            template.AppendChild(resourceTypeNode);
            resourceTypeNode.SetAttribute("guid", typeGuid.ToString());

            XmlElement nameNode = doc.CreateElement("name");
            nameNode.AppendChild(doc.CreateCDataSection(name));
            resourceTypeNode.AppendChild(nameNode);

            XmlElement descNode = doc.CreateElement("desc");
            descNode.AppendChild(doc.CreateCDataSection(description));
            resourceTypeNode.AppendChild(descNode);

            XmlElement dataClassesNode = doc.CreateElement("dcs");
            resourceTypeNode.AppendChild(dataClassesNode);

            XmlNodeList dataClassNodes = itemNode.SelectNodes("dataClasses/dataClass");
            // Data class guids come from the dataClassGuid attributes in schema order. Classes
            // missing from the schema are skipped inside AppendDataClass.
            foreach (Guid dataClassGuid in dataClassNodes.Cast<XmlElement>().Select(dataClassNode => new Guid(dataClassNode.GetAttribute("dataClassGuid"))))
            {
                AppendDataClass(dataClassesNode, dataClassGuid, doc);
            }

            XmlElement associationsNode = doc.CreateElement("as");
            resourceTypeNode.AppendChild(associationsNode);

            try
            {
                Set<Guid> profileAssociations = currentDownloadProfile.Model.Associations;
                Set<Guid> editableAssociations = SyncHelper.GetEditableResourceAssociations(typeGuid, profileAssociations);
                // Association documents and their child-type documents, keyed by guid. A child
                // type shared by several associations is loaded only once, and AppendAssociation
                // later reads the association document from here.
                Hashtable associationsSchema = new Hashtable();

                foreach (Guid associationGuid in editableAssociations)
                {
                    XmlDocument associationDoc = BarcodeXml.GetItemXmlDoc(associationGuid, "Association Schema");
                    associationsSchema.Add(associationGuid, associationDoc);

                    XmlNode childTypeNode = associationDoc.SelectSingleNode("item/childResourceTypeGuid");
                    Guid childTypeGuid = new Guid(childTypeNode.InnerText);
                    if (!associationsSchema.Contains(childTypeGuid))
                    {
                        XmlDocument childTypeDoc = BarcodeXml.GetItemXmlDoc(childTypeGuid, "Association ChildResource");
                        associationsSchema.Add(childTypeGuid, childTypeDoc);
                    }

                    AppendAssociation(associationsNode, associationGuid, doc, associationsSchema);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to append associations to XmlDocument.", ex);
            }
        }

        /// <summary>
        /// Reorders the children of xNode by an attribute through an XPath sort, then replaces
        /// xNode's content with the sorted copies. A null or childless node is left unchanged.
        /// </summary>
        private void SortChildNodes(XmlNode xNode, string sortAttributeName, XmlSortOrder sortOrder, XmlDataType dataType)
        {
            if (xNode == null || xNode.ChildNodes.Count == 0)
                return;

            StringBuilder sortedXml = new StringBuilder();
            XPathNavigator navigator = xNode.CreateNavigator();
            // Sorts by the first child's element name, so all children should share that name. The
            // node's content is replaced by the sorted copies.
            XPathExpression expression = navigator.Compile(xNode.ChildNodes[0].Name);
            expression.AddSort("@" + sortAttributeName, sortOrder, XmlCaseOrder.None, "", dataType);

            foreach (XPathNavigator node in navigator.Select(expression))
            {
                sortedXml.Append(node.OuterXml);
            }
            // Setting InnerXml reparses the copies, so any earlier references to the old child
            // nodes no longer point into xNode.
            xNode.InnerXml = sortedXml.ToString();
        }

        /// <summary>
        /// Appends a dc element with name, description and one c per visible column, each with its
        /// type, size, required flag, default and control kind. A guid missing from the schema adds
        /// nothing.
        /// </summary>
        private void AppendDataClass(XmlNode dataClassesElement, Guid dataClassGuid, XmlDocument rootDoc)
        {
            XmlNode itemNode = BarcodeSchemaXml.SelectSingleNode("items/item[@guid='" + dataClassGuid.ToString("b") + "']");
            if (itemNode == null)
            {
                return;
            }

            string name = BarcodeXml.GetItemName(itemNode, Language);
            string description = BarcodeXml.GetItemDescription(itemNode, Language);

            XmlNode multiRowNode = itemNode.SelectSingleNode("dataClass/multiRow");
            string max = multiRowNode.InnerText;
            // Empty or "true" multiRow gives an empty max, which means no row limit; "false" or
            // any other text gives "1".
            max = string.IsNullOrEmpty(max) || max.Equals("true", StringComparison.InvariantCultureIgnoreCase) ? "" : "1";

            XmlElement dataClassNode = rootDoc.CreateElement("dc");
            dataClassNode.SetAttribute("guid", dataClassGuid.ToString());
            dataClassNode.SetAttribute("max", max);
            dataClassesElement.AppendChild(dataClassNode);

            XmlElement nameNode = rootDoc.CreateElement("name");
            nameNode.AppendChild(rootDoc.CreateCDataSection(name));
            dataClassNode.AppendChild(nameNode);

            XmlElement descNode = rootDoc.CreateElement("desc");
            descNode.AppendChild(rootDoc.CreateCDataSection(description));
            dataClassNode.AppendChild(descNode);

            XmlElement columnsNode = rootDoc.CreateElement("cs");
            dataClassNode.AppendChild(columnsNode);

            // Sort by display order when every column has one, otherwise sort by id afterwards
            bool hasDisplayOrder = itemNode.SelectSingleNode("dataClassPresentation/columns/column[not(@displayOrder)]") == null;
            if (hasDisplayOrder)
            {
                // This sorts the columns element of the shared schema document in place, so the
                // new order stays in BarcodeSchemaXml for later calls. Display orders 3, 1, 2 are
                // read back as 1, 2, 3.
                SortChildNodes(itemNode.SelectSingleNode("dataClassPresentation/columns"), "displayOrder", XmlSortOrder.Ascending, XmlDataType.Number);
            }

            XmlNodeList presentationColumns = itemNode.SelectNodes("dataClassPresentation/columns/column");
            foreach (XmlElement presentationColumn in presentationColumns)
            {
                string columnName = presentationColumn.GetAttribute("columnName");
                string displayName = presentationColumn.GetAttribute("displayName");
                string hiddenValue = presentationColumn.GetAttribute("hidden");
                // Only the text "true", in any case, hides a column; a missing or other value
                // leaves it visible.
                bool hidden = !string.IsNullOrEmpty(hiddenValue) && hiddenValue.Equals("true", StringComparison.InvariantCultureIgnoreCase);

                // Columns whose name starts with an underscore, and hidden columns, produce no c
                // element.
                if (columnName.StartsWith("_") || hidden)
                {
                    continue;
                }

                // The presentation column is matched to its schema column by name; the schema
                // column gives the id, short name, SQL type, nullability and default.
                XmlElement schemaColumn = (XmlElement)itemNode.SelectSingleNode(string.Format("dataClass/schema/columns/column[@name='{0}']", columnName));
                SqlType sqlType = SqlType.Parse(schemaColumn.GetAttribute("sqlType"));
                string controlType = presentationColumn.GetAttribute("displayListType");

                XmlElement columnNode = rootDoc.CreateElement("c");
                columnNode.SetAttribute("id", schemaColumn.GetAttribute("id"));
                columnNode.SetAttribute("name", columnName);
                columnNode.SetAttribute("sname", schemaColumn.GetAttribute("shortName"));
                columnNode.SetAttribute("label", !string.IsNullOrEmpty(displayName) ? displayName : columnName);
                columnNode.SetAttribute("type", sqlType.Type);
                columnNode.SetAttribute("size", sqlType.Size);

                // Every column of the Barcode data class is marked required. Other columns are
                // required only when isNullable is "false".
                if (dataClassGuid.Equals(Guids.DataClass.Barcode))
                {
                    columnNode.SetAttribute("req", true.ToString());
                }
                else
                {
                    columnNode.SetAttribute("req", schemaColumn.GetAttribute("isNullable").Equals("false", StringComparison.InvariantCultureIgnoreCase).ToString());
                }
                columnNode.SetAttribute("def", schemaColumn.GetAttribute("defaultValue"));
                columnsNode.AppendChild(columnNode);

                // A uniqueidentifier column that references a resource type becomes a ForeignKey
                // control with a ref child. strict is "true" unless includeDerivedTypes is "true";
                // for example includeDerivedTypes="TRUE" gives strict="false".
                if (sqlType.Type == "uniqueidentifier")
                {
                    XmlNode foreignObject = itemNode.SelectSingleNode(string.Format("itemReferences/itemReference/item/ForeignKey[KeyObject[@columnName='{0}']]/ForeignObject[@resourceTypeGuid!='']", columnName));
                    if (foreignObject != null)
                    {
                        controlType = "ForeignKey";
                        XmlElement refNode = rootDoc.CreateElement("ref");
                        refNode.SetAttribute("guid", foreignObject.Attributes["resourceTypeGuid"].Value);
                        refNode.SetAttribute("strict", !foreignObject.Attributes["includeDerivedTypes"].Value.Equals("true", StringComparison.InvariantCultureIgnoreCase) ? "true" : "false");
                        columnNode.AppendChild(refNode);
                    }
                }
                else if (controlType == "StaticList")
                {
                    // Each static list entry is copied as CDATA, keeping its text as it stands.
                    XmlNodeList listItems = presentationColumn.SelectNodes("staticListItems/item");
                    foreach (XmlNode listItem in listItems)
                    {
                        XmlElement itemElement = rootDoc.CreateElement("item");
                        itemElement.AppendChild(rootDoc.CreateCDataSection(listItem.InnerText));
                        columnNode.AppendChild(itemElement);
                    }
                }

                // Set after the branches because the ForeignKey case replaces the displayListType
                // value.
                columnNode.SetAttribute("ctrl", controlType);
            }

            // When any column lacked a displayOrder, the emitted columns are sorted by numeric id
            // instead. This sorts the output cs element, not the schema.
            if (!hasDisplayOrder)
            {
                SortChildNodes(columnsNode, "id", XmlSortOrder.Ascending, XmlDataType.Number);
            }
        }

        /// <summary>
        /// Appends an a element from the association document cached by GetTemplate. max is copied
        /// from the cardinality maximum, state is empty, the name is CDATA, and ref holds the child
        /// resource type guid text as stored.
        /// </summary>
        private void AppendAssociation(XmlNode associations, Guid associationGuid, XmlDocument doc, IDictionary associationsSchema)
        {
            XmlDocument associationDoc = (XmlDocument)associationsSchema[associationGuid];

            XmlElement associationNode = doc.CreateElement("a");
            associations.AppendChild(associationNode);
            associationNode.SetAttribute("guid", associationGuid.ToString());

            XmlElement cardinalityNode = (XmlElement)associationDoc.SelectSingleNode("item/cardinality");
            string maximum = cardinalityNode.GetAttribute("maximum");
            associationNode.SetAttribute("max", maximum);
            associationNode.SetAttribute("state", "");

            XmlElement nameNode = doc.CreateElement("name");
            nameNode.AppendChild(doc.CreateCDataSection(BarcodeXml.GetItemName(associationDoc["item"], Language)));
            associationNode.AppendChild(nameNode);

            XmlElement refNode = doc.CreateElement("ref");
            associationNode.AppendChild(refNode);
            XmlNode childTypeNode = associationDoc.SelectSingleNode("item/childResourceTypeGuid");
            string childTypeGuid = childTypeNode.InnerText;
            refNode.SetAttribute("guid", childTypeGuid);
        }

        #endregion
    }
}

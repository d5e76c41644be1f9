using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.SMPIntegration.DAL;
using ValmeVel.Barcode.Common;
using ValmeVel.Barcode.Base.SharedData;
using System.Collections.Generic;
using System.Globalization;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.Resource;
using ValmeVel.Barcode.SyncProfiles;
using Brareza.NS.Configuration;

namespace ValmeVel.Barcode.Synchronization.Command
{
    /// <summary>
    /// Class for creating the barcode schema xml document
    /// </summary>
    public class BarcodeSchema
    {
        /// <summary>
        /// The database context is used only to resolve parent resource types, so it must stay open
        /// for the lifetime of this object.
        /// </summary>
        private DatabaseContext m_context;

        /// <summary>
        /// Instantiate class with database context
        /// </summary>
        /// <param name="context"></param>
        public BarcodeSchema(DatabaseContext context)
        {
            m_context = context;
        }

        /// <summary>
        /// Returns a Schema document with the SchemaElements in accordance with
        /// the requirements of the Barcode SMP download schema.
        /// </summary>
        /// <param name="resourceTypeGuids">Resource type guids to find interesting children for hierarchy xml.</param>
        /// <param name="dataClassGuids">Data class guids to get that are always downloaded in the schema as well.</param>
        /// <param name="editableAssocTypesGuids">Assoc types guids to get that are always downloaded in the schema as well.</param>
        /// <param name="culture">Language string.</param>
        /// <returns>The value of the Schema node.</returns>
        public XmlDocument GetSchemaForResourceTypes(Set<Guid> resourceTypeGuids, Set<Guid> dataClassGuids, 
            Set<Guid> editableAssocTypesGuids, string culture)
        {
            try
            {
                // This builder is never written to, and the output goes through the XmlTextWriter
                // instead.
                StringBuilder schemaElements = new StringBuilder();

                Set<Guid> requiredPermissions=new Set<Guid>();
                requiredPermissions.Add(SecurityPermissionConstant.DataClassWrite);
                Set<Guid> schemaDataClasses=new Set<Guid>();
                // Only data classes the caller may write are placed in the schema. The requested
                // set and the always-downloadable set are filtered separately and merged, and the
                // Set keeps each Guid once.
                schemaDataClasses.AddRange(SecurityCache.Demand
                    (dataClassGuids, requiredPermissions));
                schemaDataClasses.AddRange(SecurityCache.Demand(new Set<Guid>(
                    SyncProfileHelper.GetAlwaysDownloadableDataClasses()), requiredPermissions));
                
                // We always need to download ownership data classes (to store the '(None)' entry)
                Set<Guid> ownershipDataClasses= new Set<Guid>();
                ownershipDataClasses.Add(ValmeVel.Barcode.Base.SharedData.Guids.DataClass.CostCenterOwnership);
                ownershipDataClasses.Add(ValmeVel.Barcode.Base.SharedData.Guids.DataClass.OwnershipDetails);
                schemaDataClasses.AddRange(ownershipDataClasses);

                using (MemoryStream ms = new MemoryStream())
                {
                    // open the xml element
                    XmlTextWriter xmlBuilder = new XmlTextWriter(ms, UTF8NoPreamble);
                    // The writer uses UTF-8 without a byte-order mark, so the bytes decoded below
                    // do not start with a BOM character that LoadXml would reject.
                    xmlBuilder.WriteStartDocument();
                    xmlBuilder.WriteStartElement("items");

                    // get resource types
                    Set<Guid> allResourceTypeGuids=SMPIntegration.DAL.ResourceTypeDAL.
                        GetAllParentResourceTypes(m_context, resourceTypeGuids);

                    // if it throws an exception we won't proceed
                    if (allResourceTypeGuids.Count == 0)
                    {
                        // This throw is caught by the outer handler, logged and rethrown, so an
                        // empty parent set always aborts the whole schema build.
                        throw new AeXException("Resource Type guid is invalid");
                    }

                    ItemCollection resourceItems=Item.GetItems(CommonUtilities.GuidSetToCollection(
                        allResourceTypeGuids, true));
                    
                    foreach (ResourceTypeItem resourceType in resourceItems)
                    {
                        WriteFilteredResourceTypeSchema(xmlBuilder, resourceType, schemaDataClasses);
                    }

                    IList<DataClass> dataClasses = Item.GetItems<DataClass>(CommonUtilities.GuidSetToCollection(
                        schemaDataClasses,true));

                    // for some fields (fields with ln: values set in columnName, and in the columns element) we need to update the
                    // columns element by translated values from the columnName ln elements
                    GuidCollection languages = new GuidCollection();
                    // Slot 0 is a placeholder that is overwritten with each data class's Guid
                    // before lookup, so strings are searched in the data class first and then in
                    // the fallback.
                    languages.Add(Guid.Empty);
                    languages.Add(Core.NSLocalizationFallbackGuid);
                    // A null culture maps to the invariant culture.
                    CultureInfo ci = CultureInfo.GetCultureInfo(culture == null ? string.Empty : culture);

                    // now the data classes
                    XmlDocument itemDoc = new XmlDocument();
                    foreach (DataClass dataclass in dataClasses)
                    {
                        string itemXml;
                        try
                        {
                            // A data class that fails to export is logged and skipped, so the
                            // schema can be delivered with some data classes missing rather than
                            // failing outright.
                            itemXml = dataclass.Export();
                        }
                        catch(Exception e)
                        {
                            EventLog.ReportException("An error occurred while trying to export data class. Skipping Daclass " + dataclass.Name + "...", e);
                            continue;
                        }
                        // The same XmlDocument is reused for each data class, and LoadXml replaces
                        // its whole content each time.
                        itemDoc.LoadXml(itemXml);

                        XmlNode presentationColumns = itemDoc.SelectSingleNode("/item/dataClassPresentation/columns");
                        XmlNode schemaColumns = itemDoc.SelectSingleNode("/item/dataClass/schema/columns");
                        languages[0] = dataclass.Guid;

                        // for each attribute we figured out if the columnName ln key exists and uses it to override the column.displayName value
                        foreach (DataClassAttribute attr in dataclass.Attributes)
                        {
                            // If the export has no presentation columns node, presentationColumns
                            // is null and this line throws, which aborts the whole schema.
                            XmlElement column = (XmlElement)presentationColumns.SelectSingleNode(string.Format("column[@columnName=\"{0}\"]", attr.columnName));

                            if (column != null)
                            {
                                column.SetAttribute("displayName", StringManager.GetString(languages, "column." + attr.columnName, ci));
                            }

                            // Set with default value in case its set so it can be used when offline capturing.
                            if (attr.HasDefaultValueSpecified && !attr.IsDefaultValueNull)
                            {
                                // Default values are written onto the schema column, not the
                                // presentation column, so the device can apply them when it
                                // captures offline.
                                column = (XmlElement)schemaColumns.SelectSingleNode(string.Format("column[@name=\"{0}\"]", attr.columnName));

                                if (column != null)
                                {
                                    column.SetAttribute("defaultValue", attr.DefaultValue);
                                }
                            }
                        }

                        // WriteRaw inserts the markup unchecked, so the final LoadXml below is the
                        // first point where malformed export output is detected.
                        xmlBuilder.WriteRaw(itemDoc.OuterXml);
                    }

                    ItemCollection assocTypes=Item.GetItems(CommonUtilities.GuidSetToCollection(
                        editableAssocTypesGuids, true));

                    // and finally the assoc types
                    foreach (Item assocType in assocTypes)
                    {
                        string itemXml;
                        try
                        {
                            itemXml = assocType.Export();
                        }
                        catch (Exception e)
                        {
                            EventLog.ReportException("An error occurred while trying to export item. Skipping item " + assocType.Name + "...", e);
                            continue;
                        }

                        // An empty export is not written, because it would add nothing and
                        // WriteRaw does not validate it.
                        if (itemXml != "")
                        {
                            xmlBuilder.WriteRaw(itemXml);
                        }
                    }

                    // close the xml element
                    xmlBuilder.WriteEndElement();
                    xmlBuilder.WriteEndDocument();

                    // The writer must be flushed before ms.ToArray, or buffered output would be
                    // missing from the result.
                    xmlBuilder.Flush();

                    // turn the result in to an xml document
                    string result = Encoding.UTF8.GetString(ms.ToArray());

                    XmlDocument doc = new XmlDocument();
                    // Reparsing validates everything that was written raw and gives the caller a
                    // document.
                    doc.LoadXml(result);

                    return doc;
                }
            }
            catch (Exception e)
            {
                // Every failure is logged here and then rethrown unchanged, so callers still see
                // the original exception.
                EventLog.ReportException("An exception occured while exporting schema information. ", e);
                throw;
            }
        }

        private void WriteFilteredResourceTypeSchema(XmlTextWriter xmlBuilder,
            ResourceTypeItem resourceType, Set<Guid> readableDataClasses)
        {
            XmlDocument itemXml = new XmlDocument();
            string itemString;
            try
            {
                // A resource type that fails to export is skipped, and its data classes are also
                // omitted from the schema.
                itemString = resourceType.Export();
            }
            catch(Exception ex)
            {
                EventLog.ReportException("An error occurred while trying to export resource type. Skipping Resource Type " + resourceType.Name + "...", ex);
                return;
            }
            itemXml.LoadXml(itemString);

            XmlNode dataClassNode = itemXml.SelectSingleNode("item/dataClasses");
            // GetElementsByTagName returns a live list. After a successful RemoveChild the list
            // shrinks, so i is decremented to revisit the same index.
            XmlNodeList xmlNodes = itemXml.GetElementsByTagName("dataClass");
            for (int i = 0; i < xmlNodes.Count; ++i)
            {
                // Any dataClass element the caller may not write is removed. An element without a
                // dataClassGuid attribute throws here.
                if (!readableDataClasses.Contains(new Guid(xmlNodes[i].Attributes["dataClassGuid"].Value)))
                {
                    try
                    {
                        dataClassNode.RemoveChild(xmlNodes[i]);
                        i--;
                    }
                    catch(ArgumentException)
                    {                    
                        // If RemoveChild fails because the node is not a direct child of
                        // item/dataClasses, i is not decremented, so the loop moves past it.
                        EventLog.ReportWarning("Tried to delete an xml node that did not exist, ignoring." + xmlNodes[i].OuterXml);
                    }
                }
            }

            // Only the content of the document is written, so no second XML declaration appears
            // inside the items element.
            itemXml.WriteContentTo(xmlBuilder);
        }

        /// <summary>
        /// Hierarchy node is used for the Resource Selector (controls the various resources, and why resources appear
        /// under which folder.
        /// </summary>
        /// <param name="barcodeSchemaDoc">The barcode schema xml document</param>
        /// <returns>The hierarchy portion of the barcode schema element.</returns>
        public XmlDocument GetHierarchyTypeResource(XmlDocument barcodeSchemaDoc)
        {
            // produce the Hierarchy Type Resource string using XSL Transformation file(s)
            XmlDocument resourceHierarchyDoc = Helper.TransformXml(barcodeSchemaDoc, "ABMDownloadTxNSSchemaToResourceHierarchy.xsl", null);
            // Two transformations run in sequence. The second takes the output of the first, so
            // their order is fixed.
            return Helper.TransformXml(resourceHierarchyDoc, "ABMDownloadTxResourceHierarcyToTblHierarchyResourceType.xsl", null);
        }

        /// <summary>
        /// This will encode using utf8 and without a preamble
        /// Ensures we don't include a byte-order mark.
        /// </summary>
        public static readonly UTF8Encoding
            UTF8NoPreamble = new UTF8Encoding(false);
    }
}

/*
 * Builds the XML sent for resources in a barcode sync download. In the other mode it builds only
 * the EXEC statements that store each resource's MD5 in the manifest. The entry method finds the
 * resource type's editable data classes and associations and caches them, with their exported
 * schema documents, in synchronized hashtables kept in the session values, so later calls reuse
 * them. It then loads resource rows, data class rows and association rows for all requested
 * resources into local hashtables keyed by data class or association GUID. For each resource row,
 * the per-resource overload builds an inner element from those tables and hashes it. It then wraps
 * it, encoded, in an outer element that carries the hash and the index attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.Database;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.Common;
using ValmeVel.Barcode.Data;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SMPIntegration.DAL;

namespace ValmeVel.Barcode.Synchronization.Command.Helpers
{
    public static class GenerateResourceXMLHelper
    {
        /// <summary>
        /// Editable data class and association GUIDs of one resource type, cached per resource type
        /// GUID in the session's ResourceTypeCache table and shared by every later call for that
        /// type.
        /// </summary>
        private class ResourceTypeDetails
        {
            public Set<Guid> DataClasses;
            public Set<Guid> Associations;
        }

        /// <summary>
        /// With generateUpdateSQL true, appends one spBCESSetManifestItemHash statement per
        /// resource row to updateDeltaManifestHashesSql and returns null; otherwise returns the
        /// chunks built by SyncHelper.AppendChunk from every resource's outer XML. The session
        /// values must accept new entries, because missing caches are added to them. The schema
        /// caches are filled before any resource is generated, because AppendDataClasses reads each
        /// data class schema from htDataClassSchema.
        /// </summary>
        internal static string GenerateResourceXML(BarcodeSyncProfile currentDownloadProfile, Guid resourceTypeGuid, DatabaseContext context, IEnumerable<Guid> requestedResources, bool generateUpdateSQL, string processGuid, StringBuilder updateDeltaManifestHashesSql, IMinimalDictionary sessionValues, string culture)
        {
            // Millisecond tick count used only for the elapsed-time log lines; it is reset before
            // each timed phase.
            var tickCount = Environment.TickCount;

            // Cache the resource type details
            var htResourceType = GetSingletonHashtableFromSession(sessionValues, "ResourceTypeCache");
            // Exported data class schema documents, keyed by data class GUID; AppendDataClasses
            // reads the column list from these.
            var htDataClassSchema = GetSingletonHashtableFromSession(sessionValues, "DataClassCache");
            // Holds association schema documents and, under their own GUIDs, the exported
            // documents of the associations' child resource types.
            var htAssociationSchema = GetSingletonHashtableFromSession(sessionValues, "AssociationCache");
                                                                                                        
            ResourceTypeDetails resourceType;
            // Contains followed by a store is not atomic even on a synchronized table; two concurrent
            // calls for a new type can both miss, and the later store overwrites the earlier entry.
            if (htResourceType.Contains(resourceTypeGuid))
                resourceType = (ResourceTypeDetails)htResourceType[resourceTypeGuid];
            else
            {
                // Built only on a cache miss, from the download profile's model, so a profile
                // change does not refresh an entry already cached for this type.
                resourceType = new ResourceTypeDetails
                                  {
                                      Associations = SyncHelper.GetEditableResourceAssociations(resourceTypeGuid, currentDownloadProfile.Model.Associations),
                                      DataClasses = SyncHelper.GetEditableResourceDataClasses(resourceTypeGuid, currentDownloadProfile.Model.DataClasses)
                                  };
                htResourceType[resourceTypeGuid] = resourceType;
            }

            // Populate the schema hashtables
            foreach (var dataClassGuid in resourceType.DataClasses)
                GetCachedSchemaDocument(htDataClassSchema, dataClassGuid, "DataClass Schema");

            // The Select is lazy, so each association's schema is cached just before its
            // item/childResourceTypeGuid element is read; the child resource type's exported XML
            // is then cached in the same table under that child GUID. A schema without that
            // element makes the indexer chain return null and throw.
            foreach (var associationChildSchemaDoc in resourceType.Associations.Select(associationGuid => GetCachedSchemaDocument(htAssociationSchema, associationGuid, "Association Schema")))
                GetCachedSchemaDocument(htAssociationSchema, new Guid(associationChildSchemaDoc["item"]["childResourceTypeGuid"].InnerText), "Association ChildResource");

            Logger.LogMessageToCustomFile(string.Format("SyncHelper.GenerateResourceXML Populate Schema Hash Tables in {0} ms", Environment.TickCount - tickCount));
            tickCount = Environment.TickCount;

            // Populate the data hashtables
            var htDataClass = new Hashtable();
            {
                // Receives table 0 of each data class result set, while htDataClass receives table
                // 1, the rows that feed the XML.
                var htDataClassSummary = new Hashtable();
                var htAssociation = new Hashtable();
                {
                    // One string holding all requested GUIDs, passed unchanged to every query
                    // below.
                    var resoucreList = CommonUtilities.SetGuidToString(requestedResources);
                    {
                        // Count() enumerates the requested GUIDs again; the flag only selects how
                        // ResourceDAL.GetAssocations queries associations.
                        var isLargeResourceList = requestedResources.Count() > 1000;
                        {
                            // One stored procedure call for the resource rows, then one call per
                            // data class and one per association, so query count grows with the
                            // type's schema, not with the number of resources.
                            var tableResources = PopulateResourceDataTableDB(resoucreList, context);
                            PopulateDataClassesHashTable(resoucreList, resourceType.DataClasses, htDataClass, htDataClassSummary, context);
                            PopulateAssociationHashTable(resoucreList, isLargeResourceList, resourceType.Associations, htAssociation, context);

                            Logger.LogMessageToCustomFile(string.Format("SyncHelper.GenerateResourceXML Populate Data Hash Tables in {0} ms", Environment.TickCount - tickCount));

                            // Generate MD5 hash for each resource and cache it
                            if (generateUpdateSQL)
                            {
                                tickCount = Environment.TickCount;

                                // Iterates the rows returned by spBCESGetResources, not the
                                // requested GUIDs, so a requested GUID with no row gets no hash
                                // statement.
                                foreach (DataRow drResource in tableResources.Rows)
                                {
                                    var resourceGuid = (Guid)drResource["ResourceGuid"];

                                    // Generate (this method calls Helper.GetMd5Hash)
                                    string md5;
                                    // Only the out MD5 is used here; the generated document is
                                    // discarded.
                                    GenerateResourceXML(resourceGuid, resourceTypeGuid, drResource["Name"].ToString(), culture, resourceType.DataClasses, htDataClass, htDataClassSchema, resourceType.Associations, htAssociation, out md5);

                                    // Values are written inline in quotes; the caller executes the
                                    // accumulated batch, for example "EXEC
                                    // spBCESSetManifestItemHash 'process', 'resource', 'hash';".
                                    updateDeltaManifestHashesSql.AppendLine(String.Format("EXEC spBCESSetManifestItemHash '{0}', '{1}', '{2}';", processGuid, resourceGuid, md5));
                                }
                                Logger.LogMessageToCustomFile(string.Format("SyncHelper.GenerateResourceXML Generate MD5 in {0} ms", Environment.TickCount - tickCount));
                                // In hash mode the caller must use the StringBuilder, not the
                                // return value.
                                return null;
                            }

                            // Number of resources appended since the last chunk was emitted.
                            var nCount = 0;
                            {
                                var xmlBuilder = new StringBuilder();
                                {
                                    var xml = new StringBuilder();

                                    // Generate XML and Chunk it
                                    foreach (var xmlDocResource in tableResources.Rows
                                                                    .Cast<DataRow>()
                                                                    .Select(drResource => new { drResource, resourceGuid = (Guid)drResource["ResourceGuid"] })
                                                                    .Select(t => GenerateResourceXML(t.resourceGuid, resourceTypeGuid, t.drResource["Name"].ToString(), culture, resourceType.DataClasses, htDataClass, htDataClassSchema, resourceType.Associations, htAssociation, out string md5)))
                                    {
                                        // The outer XML is the root r element with its md5 and
                                        // index attributes and the encoded inner element as text.
                                        xmlBuilder.Append(xmlDocResource.OuterXml);
                                        nCount++;
                                        // With a chunk size of N, 2N+3 resources give three
                                        // AppendChunk calls: two here with N each, then one with 3
                                        // from the trailing check.
                                        if (nCount == CommandConstants.DownloadResourcesChunkSize)
                                        {
                                            SyncHelper.AppendChunk(xmlBuilder, xml);
                                            nCount = 0;
                                        }
                                    }
                                    // Emits the last partial chunk; with no resource rows nothing
                                    // is appended and an empty string is returned.
                                    if (nCount > 0)
                                        SyncHelper.AppendChunk(xmlBuilder, xml);

                                    return xml.ToString();
                                }
                            }
                        }
                    }
                }
            }
            }

            /// <summary>
            /// Returns a document whose root r element carries guid, type, name, md5 and the index
            /// attributes, with the encoded outer XML of a detached inner r element as its text.
            /// The MD5 covers only that inner element (name, dcs, as), so a change in any data
            /// class value, association or localized name changes the hash. The tables must hold an
            /// entry for every included data class and association.
            /// </summary>
            internal static XmlDocument GenerateResourceXML(Guid resourceGuid, Guid resourceTypeGuid, string name, string culture, IEnumerable<Guid> includedDataClasses, IDictionary htDataClass, IDictionary htDataClassSchema, IEnumerable<Guid> includedAssociations, IDictionary htAssociation, out string md5)
            {
                // Localized name for the given culture; a null or empty result falls back to the
                // name from the resource row.
                var updatedName = StringManager2.GetString(resourceGuid, "item.name", new CultureInfo(culture));
                if (string.IsNullOrEmpty(updatedName))
                    updatedName = name;

                // Prepare the new document
                var xmlRes = new XmlDocument();

                // Populate all the key attributes in the return document, in some form...
                var rootElement = xmlRes.CreateElement("r");
                // The outer element repeats guid, type and name unencoded, so they can be read
                // without decoding the inner content.
                rootElement.SetAttribute("guid", resourceGuid.ToString());
                rootElement.SetAttribute("type", resourceTypeGuid.ToString());
                rootElement.SetAttribute("name", updatedName);
                xmlRes.AppendChild(rootElement);

                // Never appended to the document; only its serialized text reaches the root, via
                // the encoding below.
                var resourceElement = xmlRes.CreateElement("r");
                resourceElement.SetAttribute("guid", resourceGuid.ToString());
                resourceElement.SetAttribute("state", "");
                resourceElement.SetAttribute("type", resourceTypeGuid.ToString());

                var nameElement = xmlRes.CreateElement("name");
                resourceElement.AppendChild(nameElement);
                // CDATA keeps markup characters in the name as literal text.
                nameElement.AppendChild(xmlRes.CreateCDataSection(updatedName));

                AppendDataClasses(resourceGuid, resourceElement, includedDataClasses, htDataClass, htDataClassSchema, xmlRes);
                AppendAssociations(resourceGuid, resourceElement, includedAssociations, htAssociation, xmlRes);
                // Index attributes go on the outer element, after the inner content is complete,
                // so they stay outside the hashed XML.
                AppendMandatoryIndexes(resourceGuid, htDataClass, htAssociation, rootElement);

                // Hash is taken before any attribute is added to the root, so the root's own
                // attributes never affect it.
                md5 = Helper.GetMd5Hash(resourceElement.OuterXml);
                rootElement.SetAttribute("md5", md5);
                // Stored as a text node; serialization escapes any markup characters in the
                // encoded string.
                rootElement.InnerText = Chunk.Encode(resourceElement.OuterXml);

                // Writes the full inner XML of every resource to the log, so log size grows with
                // the resource count.
                Logger.LogMessageToCustomFile(string.Format("MD5 is '{0}' with culture '{1}' and currentUI culture '{2}' for this xml: {3}.", md5, culture, CultureInfo.CurrentUICulture.Name, resourceElement.OuterXml));

                return xmlRes;
            }

            /// <summary>
            /// Gets a synchronized hashtable cached in the session values, creating it when absent
            /// </summary>
            /// <param name="sessionValues">The session values</param>
            /// <param name="sessionKey">Session key to lookup</param>
            /// <returns>The cached hashtable</returns>
            private static Hashtable GetSingletonHashtableFromSession(IMinimalDictionary sessionValues, string sessionKey)
            {
                // A value of another type under this key makes the cast throw
                // InvalidCastException.
                var returnObj = (Hashtable)sessionValues[sessionKey];
                if (returnObj == null)
                {
                    // The synchronized wrapper makes single reads and writes thread-safe for
                    // callers that share the session.
                    returnObj = Hashtable.Synchronized(new Hashtable());
                    sessionValues.Add(sessionKey, returnObj);
                }
                return returnObj;
            }

            /// <summary>
            /// Load all required resource details into a datatable
            /// </summary>
            /// <param name="resourceList"></param>
            /// <param name="context"></param>
            /// <returns></returns>
            private static DataTable PopulateResourceDataTableDB(string resourceList, IDatabaseContext context)
            {
                try
                {
                    var tableResources = new DataSet();
                    {
                        // Get Resource details as a new DataSet
                        using (var cmd = (SqlCommand)context.CreateCommand("spBCESGetResources"))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            // A size of -1 declares the parameter as nvarchar(max), so the GUID
                            // list length is not limited by the parameter size.
                            cmd.Parameters.Add("@ResourceGuids", SqlDbType.NVarChar, -1).Value = resourceList;
                            using (var adapter = new SqlDataAdapter(cmd))
                                adapter.Fill(tableResources);
                        }
                    }
                    // Only the first result table is used; unlike the data class query, the table
                    // count is not checked, and no table at all surfaces as the wrapped exception
                    // below.
                    return tableResources.Tables[0];
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to get a list of resources from database for GetResources\r\nStore Procedure: spBCESGetResources", ex);
                }
            }

            /// <summary>
            /// Populate 'static' hashtables to allow faster referencing of data in DataClass DataTables
            /// </summary>
            /// <param name="resourceList"></param>
            /// <param name="includedDataClasses"></param>
            /// <param name="htDataClass"></param>
            /// <param name="htDataClassSummary"></param>
            /// <param name="context"></param>
            private static void PopulateDataClassesHashTable(string resourceList, IEnumerable<Guid> includedDataClasses, IDictionary htDataClass, IDictionary htDataClassSummary, DatabaseContext context)
            {
                // One stored procedure call per data class; Hashtable.Add throws if a data class
                // GUID repeats or is already present.
                foreach (var dataClass in includedDataClasses)
                {
                    var ds = GetDataClassesTableDB(resourceList, dataClass, context);
                    htDataClassSummary.Add(dataClass, ds.Tables[0]);
                    htDataClass.Add(dataClass, ds.Tables[1]);
                }
            }

            private static XmlDocument GetCachedSchemaDocument(IDictionary htSchema, Guid itemKey, string itemName)
            {
                // Check and store are separate steps, so two concurrent misses both export the
                // item and the later store wins.
                if (htSchema.Contains(itemKey))
                    return (XmlDocument)htSchema[itemKey];

                var xmlSchema = GetItemXml(itemKey, itemName);
                htSchema[itemKey] = xmlSchema;
                return xmlSchema;
            }

            private static XmlDocument GetItemXml(Guid itemGuid, string itemName)
            {
                try
                {
                    // If the item is not an Item, the as cast yields null and Export throws, which
                    // is wrapped below with the item label.
                    var item = Item.GetItem(itemGuid) as Item;
                    var itemDoc = new XmlDocument();
                    itemDoc.LoadXml(item.Export());

                    return itemDoc;
                }
                catch (Exception ex)
                {
                    // itemName tells which kind of lookup failed, for example "Failed to get
                    // DataClass Schema xml".
                    throw new ApplicationException("Failed to get " + itemName + " xml", ex);
                }
            }

            /// <summary>
            /// Load all required association details into a datatable
            /// </summary>
            /// <param name="resourceList"></param>
            /// <param name="isLargeResourceList"></param>
            /// <param name="includedAssociation"></param>
            /// <param name="htAssociation"></param>
            /// <param name="context"></param>
            private static void PopulateAssociationHashTable(string resourceList, bool isLargeResourceList, IEnumerable<Guid> includedAssociation, IDictionary htAssociation, DatabaseContext context)
            {
                // One DAL call per association; the stored value is later cast to DataTable, so
                // the DAL must return one.
                foreach (var resourceAssociation in includedAssociation)
                {
                    var association = ResourceDAL.GetAssocations(resourceList, isLargeResourceList, resourceAssociation, context);
                    htAssociation.Add(resourceAssociation, association);
                }
            }

            /// <summary>
            /// Get the datatable with the key datavalues for the resource
            /// </summary>
            /// <param name="resourceList">COMMA Delimited LIST of resource guids</param>
            /// <param name="includedDataClass">DataClass Guid as provided by the database</param>
            /// <param name="context">The current database context</param>
            /// <returns>A populated dataset</returns>
            private static DataSet GetDataClassesTableDB(string resourceList, Guid includedDataClass, IDatabaseContext context)
            {
                var ds = new DataSet();
                try
                {
                    using (var cmd = (SqlCommand)context.CreateCommand("spBCESGetDataClassRows"))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@ResourceGuids", SqlDbType.NVarChar, -1).Value = resourceList;
                        // Filters the rows to one data class; the resource list narrows them to
                        // the requested resources.
                        cmd.Parameters.Add("@DataClassGuid", SqlDbType.UniqueIdentifier).Value = includedDataClass;

                        using (var adapter = new SqlDataAdapter(cmd))
                            adapter.Fill(ds);
                    }

                    // Table 0 is the summary and table 1 the value rows; this exception is raised
                    // inside the try, so it reaches the caller wrapped again with the message
                    // below.
                    if (ds.Tables.Count < 2)
                        throw new ApplicationException("Unexpected number of tables returned.");

                    return ds;
                }
                catch (Exception ex)
                {
                    // The message embeds the whole resource list, which can be long for large
                    // requests.
                    var message = "Failed to get a dataclass details from database for GetResources\r\n    Stored Procedure: spBCESGetDataClassRows\r\n    ResourceList:"+resourceList+"\r\n    DataClass:"+ includedDataClass;
                    throw new ApplicationException(message, ex);
                }
            }

            /// <summary>
            /// Appends object dataclass information to the xml document in question
            /// </summary>
            /// <param name="resourceGuid">Unique Resource Id to find DataClass values on</param>
            /// <param name="resourceElement">The parent element to be appended to</param>
            /// <param name="includedDataClasses">The current list of dataclasses being cached</param>
            /// <param name="htDataClass">DataValues cached in a hashtable</param>
            /// <param name="htDataClassSchema">DataClass Schemas cached in a hashtable</param>
            /// <param name="rootDoc">The xml document to be appended against</param>
            private static void AppendDataClasses(Guid resourceGuid, XmlNode resourceElement, IEnumerable<Guid> includedDataClasses, IDictionary htDataClass, IDictionary htDataClassSchema,
                                                  XmlDocument rootDoc)
            {
                try
                {
                    // The dcs container is added even when the type has no data classes, so the
                    // inner XML always has this element.
                    var dcContainer = rootDoc.CreateElement("dcs");
                    resourceElement.AppendChild(dcContainer);

                    foreach (var dataClass in includedDataClasses)
                    {
                        var dcItem = rootDoc.CreateElement("dc");
                        dcItem.SetAttribute("guid", dataClass.ToString());
                        dcItem.SetAttribute("state", "");
                        dcContainer.AppendChild(dcItem);

                        // A data class with no cached schema yields null here and fails on
                        // SelectNodes, surfacing as the wrapped exception below.
                        var docDataClassSchema = (XmlDocument)htDataClassSchema[dataClass];

                        var tableDataClassValue = (DataTable) htDataClass[dataClass];
                        // DataTable.Select filter on the _ResourceGuid column; the GUID is
                        // formatted in its default hyphenated form to match the column's text.
                        var drDataClasses = tableDataClassValue.Select("_ResourceGuid = '" + resourceGuid + "'");

                        var propertyList = docDataClassSchema.SelectNodes("item/dataClass/schema/columns/column");
                        // A resource with no rows for this data class still gets an empty dc
                        // element, so the data class list is identical for every resource.
                        if (drDataClasses.Length > 0)
                        {
                            foreach (var drDataClass in drDataClasses)
                            {
                                var rElement = rootDoc.CreateElement("r");
                                // One r element per data class row, identified by the row's _id
                                // value.
                                rElement.SetAttribute("id", drDataClass["_id"].ToString());
                                rElement.SetAttribute("state", "");
                                dcItem.AppendChild(rElement);

                                // One c element per schema column, in schema order: the value is
                                // read by the column's name and written under its shortName.
                                foreach (XmlElement xmlElement in propertyList)
                                {
                                    var colSqlType = xmlElement.GetAttribute("sqlType");
                                    var colShortName = xmlElement.GetAttribute("shortName");
                                    var colName = xmlElement.GetAttribute("name");
                                    var dbValue = GetRowColumnValue(drDataClass, colName, colSqlType);

                                    var dcElement = rootDoc.CreateElement("c");
                                    dcElement.SetAttribute("id", colShortName);
                                    dcElement.SetAttribute("state", "");
                                    // CDATA keeps the formatted value verbatim regardless of
                                    // markup characters.
                                    dcElement.AppendChild(rootDoc.CreateCDataSection(dbValue));
                                    rElement.AppendChild(dcElement);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Failed to generate DataClass for output XmlDocument", ex);
                }
            }

            /// <summary>
            /// Correctly formats the datavalue to the client db value...
            /// </summary>
            /// <param name="drRow"></param>
            /// <param name="colName"></param>
            /// <param name="sqlType"></param>
            /// <returns></returns>
            private static string GetRowColumnValue(DataRow drRow, string colName, string sqlType)
            {
                // DBNull converts to an empty string, so null values skip the type conversion and
                // are written as empty.
                var dbValue = drRow[colName].ToString();
                if (dbValue.Length > 0)
                {
                    switch (sqlType)
                    {
                        case "int":
                        case "float":
                        case "money":
                            // Numeric types are normalized through double with the invariant
                            // culture, so a money value of 12.50 becomes "12.5" and an int 7
                            // becomes "7" on any server culture.
                            dbValue = Convert.ToDouble(drRow[colName]).ToString("g", CultureInfo.InvariantCulture);
                            break;
                        case "datetime":
                            // ToUniversalTime treats an unspecified kind as local time; "u" then
                            // gives the sortable form ending in Z, such as "2000-01-02 03:04:05Z".
                            var dtDate = (DateTime)drRow[colName];
                            dbValue = dtDate.ToUniversalTime().ToString("u");
                            break;

                    }
                }
                // Other SQL types keep the default ToString text, which follows the current
                // culture.
                return dbValue;
            }

            /// <summary>
            /// Ensures that there is mandatory indexes for each resource:
            /// barcode, system number, serial number, location and owner
            /// </summary>
            /// <param name="resourceGuid"></param>
            /// <param name="htDataClass"></param>
            /// <param name="htAssociation"></param>
            /// <param name="resourceNode"></param>
            private static void AppendMandatoryIndexes(Guid resourceGuid, IDictionary htDataClass, IDictionary htAssociation, XmlElement resourceNode)
            {
                // Each value is taken from the first row of its data class for this resource, or
                // is empty when the table or row is missing.
                var barcode = GetDataClassFieldValue(resourceGuid, htDataClass, Guids.DataClass.Barcode, "Barcode");
                var systemNumber = GetDataClassFieldValue(resourceGuid, htDataClass, Guids.DataClass.Identity, "System Number");
                var serialNumber = GetDataClassFieldValue(resourceGuid, htDataClass, Guids.DataClass.SerialNumber, "Serial Number");
                // Location keeps only the first matching child resource GUID.
                var location = GetAssociationValue(resourceGuid, htAssociation, Guids.Association.Location);
                var owner = GetAssociationValues(resourceGuid, htAssociation, Guids.Association.AssetUserOwner);
                // Department owners are used only when the resource has no user owner rows.
                if (owner.Length == 0)
                    owner = GetAssociationValues(resourceGuid, htAssociation, Guids.Association.AssetDepartmentOwner);

                // Attributes are always written, with empty strings when a value is missing.
                resourceNode.SetAttribute("bc", barcode);
                resourceNode.SetAttribute("sys", systemNumber);
                resourceNode.SetAttribute("ser", serialNumber);
                resourceNode.SetAttribute("loc", location);
                resourceNode.SetAttribute("own", owner);
            }

            /// <summary>
            /// Find any children associations, and include them in this resource
            /// </summary>
            /// <param name="resourceGuid">identical for parent and all children for this specific resource</param>
            /// <param name="resourceElement">The current container into which these associations are to be added</param>
            /// <param name="includedAssociation"></param>
            /// <param name="htAssociation"></param>
            /// <param name="rootDoc"></param>
            private static void AppendAssociations(Guid resourceGuid, XmlNode resourceElement, IEnumerable<Guid> includedAssociation, IDictionary htAssociation, XmlDocument rootDoc)
            {
                try
                {
                    // Like dcs, the as container is always present, even with no associations.
                    var asContainer = rootDoc.CreateElement("as");
                    resourceElement.AppendChild(asContainer);

                    foreach (var association in includedAssociation)
                    {
                        var asItem = rootDoc.CreateElement("a");
                        asContainer.AppendChild(asItem);
                        asItem.SetAttribute("guid", association.ToString());
                        asItem.SetAttribute("state", "");

                        var tableAssociations = (DataTable)htAssociation[association];
                        // Matches both the resource and the association type, so rows of other
                        // types in the same table are ignored.
                        var assocations = tableAssociations.Select($"[ResourceGuid] = '{resourceGuid}' AND [AssociationTypeGuid] = '{association}'");
                        foreach (var drAssocation in assocations)
                        {
                            var rElement = rootDoc.CreateElement("r");
                            asItem.AppendChild(rElement);
                            // Each child resource is written only as its GUID; its data is not
                            // embedded.
                            rElement.SetAttribute("guid", drAssocation["ChildResourceGuid"].ToString());
                            rElement.SetAttribute("state", "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Failed to append association to XmlDocument", ex);
                }
            }

            private static string GetDataClassFieldValue(Guid resourceGuid, IDictionary htDataClasses, Guid dataClassGuid, string fieldName)
            {
                // A data class outside the type's editable set has no table, and the value is then
                // empty.
                var dataClass = (DataTable)htDataClasses[dataClassGuid];
                if (dataClass != null)
                {
                    var results = dataClass.Select($"_ResourceGuid = '{resourceGuid}'");
                    if (results.Length > 0)
                        return results[0][fieldName].ToString();
                }
                return "";
            }

            private static string GetAssociationValue(Guid resourceGuid, IDictionary htAssociations, Guid associationGuid)
            {
                // A missing table, for an association not included for this type, yields an empty
                // string.
                var association = (DataTable)htAssociations[associationGuid];
                if (association != null)
                {
                    var drResults = association.Select($"[ResourceGuid] = '{resourceGuid}' AND [AssociationTypeGuid] = '{associationGuid}'");
                    if (drResults.Length > 0)
                        return drResults[0]["ChildResourceGuid"].ToString();
                }
                return "";
            }

            private static string GetAssociationValues(Guid resourceGuid, IDictionary htAssociations, Guid associationGuid)
            {
                var resouceAssociation = (DataTable)htAssociations[associationGuid];
                if (resouceAssociation != null)
                {
                    // Matches every child for this resource, unlike GetAssociationValue, which
                    // keeps only the first.
                    var drResults = resouceAssociation.Select($"[ResourceGuid] = '{resourceGuid}' AND [AssociationTypeGuid] = '{associationGuid}'");

                    if (drResults.Length > 0)
                    {
                        var values = new StringBuilder();
                        foreach (var drResult in drResults)
                            values.Append(",").Append(drResult["ChildResourceGuid"]);
                        // Rows A and B build ",A,B"; removing the first character gives "A,B".
                        return values.Remove(0, 1).ToString();
                    }
                }
                return "";
            }
        }
    }

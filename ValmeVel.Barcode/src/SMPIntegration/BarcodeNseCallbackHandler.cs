/*
 * Takes an inventory XML message from a barcode device, rewrites it, passes it to the base
 * inventory capture handler, and then does follow-up database work for the resources it named. The
 * message is parsed and each resource's ref is mapped to its guid. A barcode-scanner data class
 * row is added for each resource, blank owner guids are filled in, and empty or broken
 * associations are removed. The result is serialized and handed to base.OnMessage. Only after that
 * call do duplicate merging, the procurement insert and the audit insert run. Any exception on
 * this path is logged together with the raw message and then rethrown.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.Messaging;
using static ValmeVel.Barcode.Base.SharedData.Guids;
using CodeQualityLogger = ValmeVel.Barcode.Base.CodeQuality.Logger;
using ValmeVel.Barcode.Common;
using System.Linq;
using Brareza.Resource;
using System.Collections.Generic;

namespace ValmeVel.Barcode.SMPIntegration
{

    [Guid("1B907336-B353-47c6-A6D7-BBDDDAF9E0BB")]
    public class BarcodeNseCallbackHandler : InventoryCaptureItem
    {
        const string EmptyScannerID = "0000000000";

        public BarcodeNseCallbackHandler()
        {
            CommonUtilities.ConfigureApplication();
        }

        /// <summary>
        /// Every incoming message goes through the rewrite below. The base implementation is
        /// reached only from inside it, and it receives the modified XML rather than the original.
        /// </summary>
        public override void OnMessage(string barcoderNSEMessage)
        {
            BarcodeSolutionSpecificLicenseCheck(barcoderNSEMessage);
        }

        /// <summary>
        /// Runs the whole processing path in a fixed order: parse, map refs to guids, add the
        /// scanner data class, patch and strip the XML, call the base handler, and finally merge,
        /// backfill procurement and write audits. The ref-to-guid table built early is reused by
        /// the scanner rows, the merge guid set and the audit lookup.
        /// </summary>
        private void BarcodeSolutionSpecificLicenseCheck(string message)
        {
            CodeQualityLogger.LogMessageToCustomFile("BarcodeDataEventHandler Message");
            CodeQualityLogger.LogMessageToCustomFile(message);

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the message text are
                // not fetched while loading.
                doc.XmlResolver = null;
                doc.LoadXml(message);

                XmlNodeList messageResourcesNode = doc.SelectNodes("message/body/inventory/resources/resource");
                // A message without resources is never handed to the base handler; it only
                // produces a warning.
                if (messageResourcesNode.Count < 1)
                {
                    EventLog.ReportWarning("no resource(s) in the message, exit the process from BarcodeDataEventHandler");
                    return;
                }
                XmlNode inventoryNode = doc.SelectSingleNode("message/body/inventory");

                // Only deviceid is checked for presence; userid and devicename are read
                // through .Value and throw if their attribute is absent.
                XmlNode deviceId = inventoryNode.Attributes["deviceid"];
                string userId = inventoryNode.Attributes["userid"].Value;
                string deviceName = inventoryNode.Attributes["devicename"].Value;
                if (deviceId == null)
                    throw new Brareza.NS.Exceptions.AeXException("Inventory node is missing the 'deviceid' attribute.");

                // The scanner id is trimmed, so " 123 " becomes "123". An empty result later
                // suppresses the scanner rows.
                string scannerId = deviceId.Value.Trim();

                // Check license to manage barcode
                CheckLicense(inventoryNode, scannerId);

                // Maps each resource ref to its guid string. Hashtable.Add throws
                // ArgumentException on a repeated ref, which reaches the outer catch and aborts
                // the message.
                Hashtable htbl = new Hashtable();
                // profileid is optional; when it is absent this stays null and becomes Guid.Empty
                // in the procurement call.
                string profileId = inventoryNode.Attributes["profileid"]?.Value;

                // XPath string comparison is case-sensitive, so both the upper- and lower-case
                // spellings of the guid are listed. A mixed-case guid would not match.
                XmlNode nseUsedBarcodeNode = doc.SelectSingleNode(@"message/body/inventory/dataClass[@guid='E8A94B54-E2A5-4C88-BE78-D1D750C031A5' or @guid='e8a94b54-e2a5-4c88-be78-d1d750c031a5']");

                Set<Guid> procurementResources = new Set<Guid>(); // Resources to backfill with procurement data

                foreach (XmlNode resNode in messageResourcesNode)
                {
                    string resourceGuid = resNode.Attributes["guid"].Value;
                    string reference = resNode.Attributes["ref"].Value;
                    string resourceType = resNode.Attributes["typeGuid"].Value;

                    // Guid.ToString yields lower-case text, so the type guid is lowered before
                    // comparing. A receiving-slip resource is queued for procurement only when a
                    // resource row in the selected data class refers to its ref.
                    if (resourceType != null && resourceType.ToLower() == ValmeVel.Barcode.Base.SharedData.Guids.ResourceType.ReceivingSlip.ToString() && nseUsedBarcodeNode != null)
                    {
                        XmlNodeList barcodeResourcesNodes = nseUsedBarcodeNode.SelectNodes("data/resource[@resourceRef='" + reference + "']");
                        if (barcodeResourcesNodes != null && barcodeResourcesNodes.Count > 0)
                            procurementResources.Add(new Guid(resourceGuid));
                    }
                    // Store the reference since it is a uniqueidentifier within the message but it can be change once in the resource manager.
                    htbl.Add(reference, resourceGuid);
                }

                // The new dataClass element is appended after the inventory's existing children,
                // and it uses the ref keys gathered above.
                AddBarcodeScannerDataClassNode(scannerId, doc, inventoryNode, htbl, userId);

                // Missing Node set to the NSE GUID
                XmlNodeList nsGuidNodes = doc.SelectNodes(@"//resource[@ownerNSGuid = """"]");
                // Only resources that carry an ownerNSGuid attribute with an empty value match.
                // Resources lacking the attribute entirely are left alone.
                foreach (XmlNode nsgNode in nsGuidNodes)
                {
                    nsgNode.Attributes["ownerNSGuid"].Value = Brareza.NS.Configuration.Core.NSResourceGuid.ToString();
                }

                // Remove association nodes with null child resource ref values
                XmlNode associationsNode = doc.SelectSingleNode("message/body/inventory/resourceAssociations");
                // Every matched node is a child of the resourceAssociations element selected just
                // above, so that element is non-null whenever this list is non-empty.
                XmlNodeList nullChildRefAssociations = doc.SelectNodes("message/body/inventory/resourceAssociations/resourceAssociation[@childResourceGuid=\"\"]");
                // This runs before StripUnhandledXml, so a resourceAssociations element left empty
                // by these removals is deleted there as well.
                foreach (XmlNode badAssociationNode in nullChildRefAssociations)
                {
                    associationsNode.RemoveChild(badAssociationNode);
                }

                // Removed extra unhandledXml nodes that came in from the original message
                StripUnhandledXml(doc);

                // The document is serialized once, and the same string goes to the base handler,
                // the log and any merge error messages.
                string outStr = doc.OuterXml;
                // Inventory tool does not like the space between the opening Node and </resourceAssociation> so replace with a ' />'
                outStr = outStr.Replace("></resourceAssociation>", " />");

                CodeQualityLogger.LogMessageToCustomFile("Resource NSE");
                CodeQualityLogger.LogMessageToCustomFile(outStr);

                // If the base handler throws, control jumps to the outer catch, and merging,
                // procurement and audits are all skipped.
                base.OnMessage(outStr);

                // This query runs after the scanner data class was appended, so that data class is
                // included whenever it was added.
                XmlNodeList dataClassNodes = doc.SelectNodes("message/body/inventory/dataClass");

                // This set holds the guids of all message resources, taken from the ref table.
                // MergeDuplicates checks each of them.
                Set<Guid> resourceGuids = new Set<Guid>();
                foreach (string itemGuid in htbl.Values)
                {
                    resourceGuids.Add(new Guid(itemGuid));
                }
                // MergeDuplicates uses these data class guids to consider only merge keys whose
                // data class appeared in this message.
                Set<Guid> updatedDataClasses = new Set<Guid>();
                foreach (XmlNode dataClassNode in dataClassNodes)
                {
                    updatedDataClasses.Add(new Guid(dataClassNode.Attributes["guid"].Value));
                }

                Dictionary<Guid, UpdatedResourceInfo> guidToResourceInfoMap = new Dictionary<Guid, UpdatedResourceInfo>();
                Guid guid, typeGuid;
                string name;
                // If the same guid appears twice, the later entry replaces the earlier one. The
                // stored name is later given to the surviving resource after a merge.
                foreach (XmlNode resNode in messageResourcesNode)
                {
                    guid = new Guid(resNode.Attributes["guid"].Value);
                    typeGuid = new Guid(resNode.Attributes["typeGuid"].Value);
                    name = resNode.Attributes["name"].Value;

                    guidToResourceInfoMap[guid] = new UpdatedResourceInfo();
                    guidToResourceInfoMap[guid].Guid = guid;
                    guidToResourceInfoMap[guid].TypeGuid = typeGuid;
                    guidToResourceInfoMap[guid].Name = name;
                }

                MergeDuplicates(resourceGuids, guidToResourceInfoMap, updatedDataClasses, outStr);

                #region BackFill Procurement RO
                // This runs only when at least one receiving-slip resource had a matching row in
                // the selected data class.
                if (procurementResources.Count > 0)
                {
                    using (DatabaseContext dbc = DatabaseContext.GetContext())
                    {
                        using (SqlCommand cmd = (SqlCommand)dbc.CreateCommand("spBCESInsertProcurementRows"))
                        {
                            try
                            {
                                cmd.CommandType = CommandType.StoredProcedure;

                                cmd.Parameters.Add("@rsList", System.Data.SqlDbType.NVarChar).Value = CommonUtilities.SetGuidToString(procurementResources);
                                cmd.Parameters.Add("@dateUploaded", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                                cmd.Parameters.Add("@user", System.Data.SqlDbType.NVarChar).Value = userId;
                                cmd.Parameters.Add("@device", System.Data.SqlDbType.NVarChar).Value = deviceName;
                                // A malformed profileid makes new Guid throw FormatException here.
                                // It is caught by the surrounding try, so only the procurement
                                // insert is lost.
                                cmd.Parameters.Add("@profileId", System.Data.SqlDbType.UniqueIdentifier).Value = profileId != null ? new Guid(profileId) : Guid.Empty;

                                cmd.Prepare();
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception exc)
                            {
                                // The failure is logged and not rethrown, so the audit section
                                // still runs.
                                CodeQualityLogger.LogExceptionToBrarezaLog(String.Format("Error Occured while inserting Procurement Rows for: {0}, Error Message:{1} ", CommonUtilities.SetGuidToString(procurementResources, ','), exc.Message), exc);
                            }
                        }
                    }
                }
                #endregion


                #region Audits
                // Collects, for each resource ref, the data class guids and association type guids
                // it touched. For example, a ref found in data classes A and B and as the parent
                // of an association of type T yields {A, B, T}.
                Dictionary<string, Set<Guid>> auditTypesByResourceRef = new Dictionary<string, Set<Guid>>();

                //Reverse association to get the typeGuids
                foreach (XmlNode dataClassNode in dataClassNodes)
                {
                    // A ref is recorded under every data class that holds a row for it. When a
                    // scanner id was present, each message resource therefore gets at least the
                    // scanner data class guid.
                    foreach (string resRef in (from dcResNode in dataClassNode.SelectNodes("data/resource").Cast<XmlNode>()
                                               select dcResNode.Attributes["resourceRef"].Value))
                    {
                        if (!auditTypesByResourceRef.ContainsKey(resRef))
                            auditTypesByResourceRef.Add(resRef, new Set<Guid>());
                        auditTypesByResourceRef[resRef].Add(new Guid(dataClassNode.Attributes["guid"].Value));
                    }
                }

                // An association's type guid is recorded only under its parent ref; the child side
                // gets nothing.
                XmlNodeList assoNodes = doc.SelectNodes("message/body/inventory/resourceAssociations/resourceAssociation");
                foreach (XmlNode associNode in assoNodes)
                {
                    string parentResRef = associNode.Attributes["parentResourceRef"].Value;

                    if (!auditTypesByResourceRef.ContainsKey(parentResRef))
                        auditTypesByResourceRef.Add(parentResRef, new Set<Guid>());
                    auditTypesByResourceRef[parentResRef].Add(new Guid(associNode.Attributes["typeGuid"].Value));
                }

                using (DatabaseContext dbc = DatabaseContext.GetContext())
                {
                    using (SqlCommand auditCmd = (SqlCommand)dbc.CreateCommand("spBCESInsertAudit"))
                    {
                        auditCmd.CommandType = CommandType.StoredProcedure;

                        // The parameters are created and the command is prepared once, outside the
                        // loop. Each iteration only assigns new values and executes again.
                        SqlParameter userParam = auditCmd.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 200);
                        SqlParameter machineParam = auditCmd.Parameters.Add("@machine", System.Data.SqlDbType.NVarChar, 200);
                        SqlParameter parentResParam = auditCmd.Parameters.Add("@ParentResourceGuid", System.Data.SqlDbType.UniqueIdentifier);
                        SqlParameter typeGuidParam = auditCmd.Parameters.Add("@TypeGuids", System.Data.SqlDbType.NText);

                        auditCmd.Prepare();

                        foreach (KeyValuePair<string, Set<Guid>> auditTupple in auditTypesByResourceRef)
                        {
                            userParam.Value = userId;
                            machineParam.Value = deviceName;
                            // Every ref here comes from a data class row or an association parent;
                            // one not listed among the message resources has no guid in htbl and
                            // is skipped.
                            if (!htbl.ContainsKey(auditTupple.Key))
                                continue;
                            parentResParam.Value = new Guid((string)htbl[auditTupple.Key]);
                            typeGuidParam.Value = CommonUtilities.SetGuidToString(auditTupple.Value);

                            // A failed insert for one parent is logged, and the loop moves on to
                            // the next ref.
                            try
                            {
                                auditCmd.ExecuteNonQuery();
                            }
                            catch (Exception exc)
                            {
                                CodeQualityLogger.LogExceptionToBrarezaLog(String.Format("Error Occured while inserting Audit History for: {0}, Error Message:{1} ", parentResParam.Value, exc.Message), exc);
                            }
                        }
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                // The message is logged to two destinations, and a bare throw rethrows it with its
                // original stack.
                CodeQualityLogger.LogExceptionToBrarezaLog("Error Occured while processing NSE: " + ex.Message, ex);
                CodeQualityLogger.LogMessageToCustomFile("Error Occurred while processing NSE: " + ex.Message + "\nMessage XML:\n============\n\n" + message);
                throw;
            }
        }

        private void CheckLicense(XmlNode inventoryNode, string scannerId)
        {
        }

        /// <summary>
        /// Builds a dataClass element with the scanner data class guid, containing a data element.
        /// Unless the scanner id is empty, it holds one resource element per ref, marked
        /// partialUpdate="true", each with a single row: c1 is the scanner id, c2 the user, c3 the
        /// local time. Exceptions are reported to the event log and not rethrown, so the message
        /// continues without the scanner rows.
        /// </summary>
        private static void AddBarcodeScannerDataClassNode(string scannerId, XmlDocument messageDoc, XmlNode inventoryNode, IDictionary colResources, string userName)
        {
            try
            {
                XmlNode dataClassNode = messageDoc.CreateNode(XmlNodeType.Element, "dataClass", "");
                XmlAttribute dataClassGuid = messageDoc.CreateAttribute("guid");
                dataClassGuid.Value = ValmeVel.Barcode.Base.SharedData.Guids.DataClass.BarcodeScanner.ToString();
                dataClassNode.Attributes.Append(dataClassGuid);
                inventoryNode.AppendChild(dataClassNode);

                XmlNode dataNode = messageDoc.CreateNode(XmlNodeType.Element, "data", "");
                dataClassNode.AppendChild(dataNode);

                // The empty dataClass and data elements have already been appended when this
                // returns, so they stay in the message.
                if (string.IsNullOrEmpty(scannerId))
                    return;

                // Hashtable enumeration order is not defined, so the resource elements may appear
                // in any order.
                IDictionaryEnumerator enumerator = colResources.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    XmlNode resNode = messageDoc.CreateNode(XmlNodeType.Element, "resource", "");
                    XmlAttribute attResourceRef = messageDoc.CreateAttribute("resourceRef");
                    attResourceRef.Value = enumerator.Key.ToString();
                    XmlAttribute partialUpdate = messageDoc.CreateAttribute("partialUpdate");
                    partialUpdate.Value = "true";
                    resNode.Attributes.Append(attResourceRef);
                    resNode.Attributes.Append(partialUpdate);
                    dataNode.AppendChild(resNode);

                    XmlNode rowNode = messageDoc.CreateNode(XmlNodeType.Element, "row", "");
                    resNode.AppendChild(rowNode);

                    XmlAttribute scannerIdAttr = messageDoc.CreateAttribute("c1");
                    scannerIdAttr.Value = scannerId;

                    XmlAttribute userNameAttr = messageDoc.CreateAttribute("c2");
                    userNameAttr.Value = userName;

                    XmlAttribute usedOnAttr = messageDoc.CreateAttribute("c3");
                    // The escaped colons are written literally rather than as the culture's time
                    // separator. Each row reads DateTime.Now separately, so rows can differ by
                    // milliseconds.
                    usedOnAttr.Value = DateTime.Now.ToString("yyyy-MM-dd HH\\:mm\\:ss.fff");

                    rowNode.Attributes.Append(scannerIdAttr);
                    rowNode.Attributes.Append(userNameAttr);
                    rowNode.Attributes.Append(usedOnAttr);
                }
            }
            catch (Exception exc)
            {
                EventLog.ReportException("Fail to get barcode device Id, ", exc);
            }
        }


        /// <summary>
        /// For each configured merge key whose data class appears in this message, every uploaded
        /// resource is checked. If its first row in that data class has all key columns filled,
        /// resources of the same type with matching key values are looked up. When another one
        /// exists, the uploaded resource is merged into it and the survivor takes the uploaded
        /// name. Only SqlException is caught per merge; any other exception propagates to the
        /// caller's catch, which then skips the procurement and audit steps.
        /// </summary>
        static void MergeDuplicates(Brareza.Common.Collections.Generic.Set<Guid> resourceGuids, System.Collections.Generic.Dictionary<Guid, UpdatedResourceInfo> guidToResourceInfoMap, System.Collections.Generic.ICollection<Guid> updatedDataClasses, string outStr)
        {
            int totalMerges = 0;
            DateTime queryStartTime = DateTime.Now;
            Set<Guid> selectedMergeKeys = BarcodeSmpConfigItem.GetItemFromSMP(ItemLoadFlags.Default).SelectedRTAutoMergeKeys;

            foreach (Guid mergeKey in selectedMergeKeys)
            {
                ResourceTypeKey rt = Item.GetItem(mergeKey) as ResourceTypeKey;

				// Configured guids that do not load as a ResourceTypeKey, and keys whose data
				// class was not in this message, are skipped.
				if (rt != null && updatedDataClasses.Contains(rt.DataClassGuid))
				{
					ResourceDataClass dataClassKey;
					dataClassKey = Item.GetItem(rt.DataClassGuid) as ResourceDataClass;
					ResourceDataTable originalDataInOldResource = new ResourceDataTable(dataClassKey);
					foreach (Guid givenResourceGuid in resourceGuids)
					{
						//To Eliminate the multiple entries in Resource and to ensure subsequent resources are affacted by previously merged records
						originalDataInOldResource.Clear();
						originalDataInOldResource.Load(givenResourceGuid);
						// A resource with no rows in this data class is skipped. Only the first
						// row is used for key matching.
						if (originalDataInOldResource.Rows.Count > 0)
						{
							bool hasNullOrEmptyKeyColumn = false;
							//Selects Column names from ResourceTypeKey
							var columnNameSchema = (from e in rt.ColumnNames.Cast<string>()
													select new
													{
														keyColumn = e,
														o = originalDataInOldResource.Rows[0][e]
													}).Where(e => e.o == null || e.o == DBNull.Value || e.o.ToString().Trim() == "");

							// The loop breaks after the first blank column, so it acts as an "any"
							// test and logs only that first column.
							foreach (string nullKeyColumn in columnNameSchema.Select(e => e.keyColumn))
							{
								hasNullOrEmptyKeyColumn = true;
								CodeQualityLogger.LogInfoToBrarezaLog($"Barcode upload merge for resource {givenResourceGuid}, ignoring key '{rt.Name}:{nullKeyColumn}' because it is blank.");
								break;
							}
							if (!hasNullOrEmptyKeyColumn)
							{
								// Both resourceGuids and this map are built from the message
								// resources, so the lookup finds an entry.
								var newResource = guidToResourceInfoMap[givenResourceGuid];
								GuidCollection matchingResources = rt.FindResources(originalDataInOldResource.Rows[0], newResource.TypeGuid, true);

								if (matchingResources.Count > 1) // Any ResourceType there are more than one resource that matches.
                                {
									// Once the uploaded resource is removed, the first remaining
									// match becomes the merge target. For example, matches {U, E1,
									// E2} become {E1, E2}, and U merges into E1.
									matchingResources.Remove(givenResourceGuid); //Since we are merging the given NSE Resource we remove it, so we don't merge it with itself.
									// The counter is raised before the type check. It therefore
									// also counts merges skipped for a type mismatch or stopped by
									// a SQL error.
									totalMerges += 1;
									CodeQualityLogger.LogInfoToBrarezaLog($"Barcode Upload Merge: " +
										$"keyColumn, merging {givenResourceGuid} into {matchingResources[0]}.");
									try
									{
										Guid givenResourceGuidResourceTypeGuid = Resource.GetResourceType(givenResourceGuid);    
										Guid matchingResourceGuidResourceTypeGuid = Resource.GetResourceType(matchingResources[0]);

										if (givenResourceGuidResourceTypeGuid.CompareTo(matchingResourceGuidResourceTypeGuid) ==0)
                                        {
											// After the merge, the surviving resource is loaded
											// writable and renamed to the name the uploaded
											// resource carried in the message.
											Resource.MergeResources(givenResourceGuid, matchingResources[0]);
											IItem item = Item.GetItem(matchingResources[0], ItemLoadFlags.Writeable);
											item.Name = newResource.Name;
											item.Save();
										}
                                        else
                                        {
											CodeQualityLogger.LogErrorToBrarezaLog($"Merging of duplicate uploaded resources failed because Resource types do not match. From Resource: {givenResourceGuid}\n To Resource: {matchingResources[0]}\n Key Guid: {mergeKey} - Key Name: {rt.Name}\n NSE Posted:\n{outStr}");
                                        }
									}
									catch (SqlException sqlE)
									{
										CodeQualityLogger.LogExceptionToBrarezaLog($"Merging of duplicate uploaded resources failed with SQL exception. From Resource: {givenResourceGuid} To Resource: {matchingResources[0]}", sqlE);
									}
								}	
							}
						}
					}
				}
            }

            DateTime queryEndTime = DateTime.Now;
            // The elapsed time is converted from milliseconds, so 1530 ms is reported as 1.53
            // seconds.
            double seconds = (queryEndTime - queryStartTime).TotalMilliseconds / 1000.0;
            if (totalMerges > 0)
            {
                CodeQualityLogger.LogInfoToBrarezaLog($"Barcode Upload Merge: {totalMerges} Duplicate resources merged in {seconds} seconds.");
            }
            else
            {
                CodeQualityLogger.LogInfoToBrarezaLog($"Barcode Upload Merge: No Duplicate resources merged. Time taken {seconds} seconds.");
            }
        }

        /// <summary>
        /// Deletes every resourceAssociations element anywhere in the document that has no child
        /// nodes. ChildNodes counts any kind of child node, so an element holding only text is
        /// kept.
        /// </summary>
        static void StripUnhandledXml(XmlNode messageDoc)
        {
            // find resourceAssociations with no Children (no resourceAssociations)
            XmlNodeList resourceAssociationsList = messageDoc.SelectNodes("//resourceAssociations");
            foreach (XmlNode associationsNode in (from associationsNode in resourceAssociationsList.Cast<XmlNode>()
                                                  where associationsNode.ChildNodes.Count == 0
                                                  select associationsNode))
            {
                // remove the hanging node so that we are doing a full update on the parent resource resource associations
                associationsNode.ParentNode.RemoveChild(associationsNode);
            }
        }

    }
}

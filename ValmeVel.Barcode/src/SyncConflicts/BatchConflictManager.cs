/*
 * Stages barcode device uploads in in-progress batch tables, reads them back merged over the
 * stored resource items, runs the conflict evaluation and resolution stored procedures, and sends
 * accepted data on as NSE XML message files. BeginBatch records a batch row and opens the batch on
 * the instance. AddResource then parses each <r> node through ProcessResource, ProcessDataClass,
 * ProcessDataClassColumn and ProcessAssocationAndChildResources, each writing its own rows.
 * CommitBatch moves the batch to the main tables and passes the related batch ids to the BEM.
 * Accepting runs GetBatchUploadDetailsByResources, then GetNSEFromBatchUploadDetailsDataSet, then
 * UploadResourcesBySendingNSEToBrarezaEventQueue, which saves each message into the event inbox
 * folder. Only one batch can be open per instance, and BeginBatch must come before AddResource or
 * CommitBatch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.Database.BatchInsertion;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Installation;
using Brareza.NS.ItemManagement;
using Brareza.NS.Licensing;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.Base.Utilities;
using ValmeVel.Barcode.Common;
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SMPIntegration.DAL;

namespace ValmeVel.Barcode.SyncConflicts
{
    /// <summary>
    /// Holds at most one open batch, through IsInProgress and BatchId. The other public methods
    /// take their batch and resource ids as arguments and do not depend on that state.
    /// </summary>
    public class BatchConflictManager : IDisposable
    {
        /// <summary>
        /// The numeric values are the bytes stored in the Action columns of the batch tables. Bytes
        /// produced by ResourceStateSerializer.StringToByte are compared against Deleted (3) in
        /// ProcessDataClass, and stored rows are compared against it in MergeDataClassFieldValues.
        /// </summary>
        public enum Action
        {
            Unchanged = 0,
            New = 1,
            Modified = 2,
            Deleted = 3
        }

        #region Properties

        /// <summary>
        /// Reports Server.IsPaused directly. No field of this instance affects the result.
        /// </summary>
        public bool IsQueued
        {
            get { return Server.IsPaused; }
        }

        /// <summary>
        /// Becomes true only in BeginBatch, after its context commits. It becomes false after a
        /// successful CommitBatch or CommitAllBatchesFromInProgressToMainTables.
        /// </summary>
        public bool IsInProgress { get; protected set; }
        /// <summary>
        /// The id used by AddResource and CommitBatch for the open batch. It is reset to Guid.Empty
        /// once the batch is committed.
        /// </summary>
        public Guid BatchId { get; protected set; }
        /// <summary>
        /// Receives sets of batch ids through AppendBatches after CommitBatch and
        /// ResolveResourceConflicts have committed their work.
        /// </summary>
        public BatchEvaluationManager BEM { get; protected set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Does no database work. The instance starts with no open batch.
        /// </summary>
        public BatchConflictManager(BatchEvaluationManager bem)
        {
            BEM = bem;
            IsInProgress = false;
        }

        #endregion

        #region Pull This Stuff Into DAL
        /// <summary>
        /// Opens a batch on this instance. Throws ApplicationException if one is already open. The
        /// batch row is written first, and IsInProgress and BatchId are set only after the commit
        /// succeeds. A failure therefore leaves the instance closed, so BeginBatch can be called
        /// again.
        /// </summary>
        public void BeginBatch(Guid batchId, string oemDeviceId, string deviceName, string userName, Guid? profileId)
        {
            if (this.IsInProgress)
            {
                throw new ApplicationException("A batch is already in progress!");
            }

            // A transactional context at ReadUncommitted wraps the insert. AddBatchEntryToTable
            // opens its own unit of work inside it, and this context is committed or rolled back
            // around that work.
            using (var context = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // AddBatchEntryToTable inserts nothing if a row with this id already exists.
                    // Passing an existing batch id therefore reopens that batch instead of
                    // failing.
                    AddBatchEntryToTable(batchId, userName, oemDeviceId, deviceName, profileId);
                    context.Commit();

                    this.IsInProgress = true;
                    this.BatchId = batchId;

                }
                catch (Exception ex)
                {
                    context.Rollback();
                    EventLog.ReportException("Could not commit the batch to the batch tables.", ex);
                    throw new ApplicationException("Could not commit the batch to the batch tables.", ex);
                }
            }
        }
        /// <summary>
        /// Passes straight through to BatchConflictManagerDAL with the batch and line-item resource
        /// ids.
        /// </summary>
        public static Guid GetReceivingSlipFromLineItem(Guid batchGuid, Guid resourceGuid)
        {
            return BatchConflictManagerDAL.GetReceivingSlipFromLineItem(batchGuid, resourceGuid);
        }

        /// <summary>
        /// Passes through to the DAL. Needs no open batch.
        /// </summary>
        public bool IsReceivingSlipRecord(Guid resourceGuid)
        {
            return BatchConflictManagerDAL.IsReceivingSlipRecord(resourceGuid);
        }

        /// <summary>
        /// Returns the line-item resource guids that the DAL links to the given receiving slip.
        /// </summary>
        public Set<Guid> GetLineItems(Guid receivingSlipResourceGuid)
        {
            return BatchConflictManagerDAL.GetLineItems(receivingSlipResourceGuid);           
        }
        /// <summary>
        /// Closes the open batch: throws ApplicationException if none is open. The unit of work
        /// transfers and saves the batch, and then the outer context commits. The batches related
        /// to this one, plus this batch itself, are then handed to BEM. Only after all of this
        /// succeeds is the instance state cleared.
        /// </summary>
        public void CommitBatch()
        {
            if (!this.IsInProgress)
            {
                throw new ApplicationException("No batch is in progress!");
            }
            using (var context = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
            {
                try
                {
                    using (var dbContext = Database.NewUOW())
                    {
                        // The unit of work is set to the same read-uncommitted level as the
                        // surrounding context before the DAL transfer runs on it.
                        dbContext.SetIsolationLevelReadUncomitted();
                        // Moves only the rows of this.BatchId from the in-progress tables into the
                        // main tables. The DAL does this on the unit of work it is given, and
                        // SaveChanges follows.
                        BatchConflictManagerDAL.CommitSingleBatchFromInProgressToMainTables(dbContext, this.BatchId);
                        dbContext.SaveChanges();
                    }
                    context.Commit();
                    Guid batchId = Guid.NewGuid();
                    // Related batches are looked up from the batch id. The committed batch is then
                    // added so that BEM sees it whether or not the lookup returns it.
                    var relatedBatches = BatchEvaluationManager.GetRelatedBatchBasedOnBatch(this.BatchId);
                    relatedBatches.Add(this.BatchId);
                    BEM.AppendBatches(relatedBatches);

                    // State is cleared only on success. On failure IsInProgress stays true, and
                    // Dispose will try to commit again.
                    this.IsInProgress = false;
                    this.BatchId = Guid.Empty;
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Could not commit the batch to the batch tables.", ex);
                    throw new ApplicationException("Could not commit the batch to the batch tables.", ex);
                }
            }
        }

        /// <summary>
        /// Moves every in-progress batch through the DAL, not just the one open on this instance.
        /// It then closes the instance's batch. Unlike CommitBatch, it opens no context of its own
        /// and does not notify BEM.
        /// </summary>
        public void CommitAllBatchesFromInProgressToMainTables()
        {
            try
            {
                BatchConflictManagerDAL.CommitAllBatchesFromInProgressToMainTables();

                Guid batchId = Guid.NewGuid();

                this.IsInProgress = false;
                this.BatchId = Guid.Empty;
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Could not commit in progress batchs to the batch tables.", ex);
                throw new ApplicationException("Could not commit in progress batchs to the batch tables.", ex);
            }
        }

        /// <summary>
        /// Stages one &lt;r&gt; node into the open batch. Throws a plain Exception, not
        /// ApplicationException, when no batch is open. Each call runs in its own transactional
        /// context, so a failed resource is rolled back and the resources added before it stay
        /// staged. The node's parent must carry the type attribute, because ProcessResource reads
        /// it there.
        /// </summary>
        public void AddResource(XmlNode resource)
        {
            if (!this.IsInProgress)
            {
                throw new Exception("No batch is in progress!");
            }

            using (var context = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
            {

                try
                {
                    ProcessResource(this.BatchId, resource, context);

                    context.Commit();

                }
                catch (Exception ex)
                {
                    context.Rollback();
                    EventLog.ReportException("Could not add resource to the batch tables.", ex);
                    throw new ApplicationException("Could not add resource to the batch tables.", ex);
                }
            }

        }

        /// <summary>
        /// Builds the view of a resource as the batch would leave it. The stored item is loaded
        /// without the cache. With an empty batchId, that item is returned as is, which may be
        /// null. Otherwise the batch detail rows are laid over it by MergeResourceItem. Any
        /// failure, including a missing detail row, surfaces as ApplicationException.
        /// </summary>
        public ResourceItem GetMergedResourceItem(Guid batchId, Guid resourceId)
        {
            ResourceItem resourceItem = null;

            try
            {
                resourceItem = Item.GetItem<ResourceItem>(resourceId, ItemLoadFlags.NoCache);

                if (batchId != Guid.Empty)
                {
                    // Fetches all result sets of spGARRERIXGetBatchResourceDetail. Both the type
                    // lookup below and MergeResourceItem read from this one DataSet.
                    DataSet batchResourceDetails = GetResourceDetail(batchId, resourceId);

                    //If we don't have a resourceItem then that means this is a new batch with a new resource...
                    if (resourceItem == null)
                    {
                        // Tables[0] is the same result set that MergeResourceItem reads as
                        // "Table". If it has no rows, Rows[0] throws, and the catch below wraps
                        // the error.
                        Guid resourceType = (Guid)batchResourceDetails.Tables[0].Rows[0]["ResourceTypeGuid"];
                        resourceItem = GetAnEmptyResourceForTheSpecifiedAssetType(resourceId, resourceType);
                    }

                    resourceItem = MergeResourceItem(resourceItem, batchResourceDetails);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Could not get merged resource item", ex);
            }

            return resourceItem;
        }

        /// <summary>
        /// Creates a blank in-memory item of the given type with the given id. The context is
        /// rolled back rather than committed, so nothing CreateItem does on it is kept; only the
        /// returned object is used. The "as" cast yields null if the created item is not a
        /// ResourceItem.
        /// </summary>
        private static ResourceItem GetAnEmptyResourceForTheSpecifiedAssetType(Guid resourceId, Guid resourceType)
        {
            ResourceItem resourceItem = null;

            using (var context = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
            {
                resourceItem = Brareza.NS.ResourceManagement.Resource.CreateItem(Guids.BarcodeSolution.Product, resourceType, resourceId) as ResourceItem;
                context.Rollback();
            }

            return resourceItem;
        }

        /// <summary>
        /// Runs spGARRERIXEvaluateConflicts with no parameters in one transaction. It is rolled
        /// back, logged and wrapped in ApplicationException on failure.
        /// </summary>
        public void EvaluateAllBatches()
        {
            using (var context = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
            {
                try
                {
                    //Evaluate all batches...
                    using (var command = (SqlCommand)context.CreateCommand("spGARRERIXEvaluateConflicts"))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.ExecuteNonQuery();
                    }

                    context.Commit();
                }
                catch (Exception ex)
                {
                    context.Rollback();
                    EventLog.ReportException("Could not evaluate conflicts for all batches", ex);
                    throw new ApplicationException("Could not evaluate conflicts for all batches", ex);
                }
            }
        }

        /// <summary>
        /// Runs the per-resource evaluation procedure inside the scope returned by
        /// Impersonate.ImpersonateAsSvc. That scope is disposed only after the context has
        /// committed or rolled back.
        /// </summary>
        public void EvaluateResource(Guid resourceId)
        {
            using (Impersonate.ImpersonateAsSvc())
            {
                using (var context = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        //Evaluate all batches...
                        using (var command = (SqlCommand)context.CreateCommand("spGARRERIXEvaluateConflictsForResource"))
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier).Value = resourceId;
                            command.ExecuteNonQuery();
                        }

                        context.Commit();
                    }
                    catch (Exception ex)
                    {
                        context.Rollback();
                        EventLog.ReportException("Could not evaluate conflicts for all resources in the specified batch.", ex);
                        throw new ApplicationException("Could not evaluate conflicts for all resources in the specified batch.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the staged data for the chosen resources of a batch, in messages of at most
        /// maxResourcesPerNSE resources each; 0 or less means one message. Chunks with no resource
        /// rows are skipped, so the empty trailing chunk the splitter can produce is never sent.
        /// Each message is saved as soon as it is built, so files written before a failure remain.
        /// </summary>
        public void AcceptBatchByResource(Guid batchId, IEnumerable<Guid> resources, int maxResourcesPerNSE)
        {
            try
            {
                IEnumerable<DataSet> batchUploadDetails = GetBatchUploadDetailsByResources(batchId, resources, maxResourcesPerNSE);
                // Lazy query: each DataSet is filtered, turned into an NSE document and saved in
                // turn. With 10 resources and a limit of 5, the splitter returns three sets. The
                // third has no rows in Tables[0] and is dropped here.
                foreach (XmlDocument nse in batchUploadDetails.Where(uploadDetails => uploadDetails.Tables[0].Rows.Count != 0).Select(uploadDetails => GetNSEFromBatchUploadDetailsDataSet(uploadDetails)))
                {
                    UploadResourcesBySendingNSEToBrarezaEventQueue(nse);
                }
            }
            catch (LicenseExpiredException)
            {
                // Don't throw an application exception here
                // Because the message of the LicenseExpiredException will be displayed nicely
                // The caller will catch this exception and handle it
                throw;
            }
            catch (Exception ex)
            {
                Logger.LogExceptionToBrarezaLog("Could not accept batch.", ex);
                throw new ApplicationException("Could not accept batch.", ex);
            }
        }

        /// <summary>
        /// Settles one resource's data class or association conflict. The choice is logged, the
        /// rejected batch ids are bulk-loaded into a temp table, and the matching stored procedure
        /// runs; isDataClass picks the table, procedure and parameter together. After the commit,
        /// the related batches go to BEM. Batches left empty are deleted afterwards, outside the
        /// transaction.
        /// </summary>
        public void ResolveResourceConflicts(Guid acceptedBatchId, IEnumerable<Guid> rejectedBatchIDs, Guid resourceId, Guid associationDataClassId, bool isDataClass)
        {
            using (var context = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // Read before the stored procedure runs. Batches whose rows are removed by the
                    // resolution are still included in what BEM receives.
                    Set<Guid> relatedBatches = BatchEvaluationManager.GetRelatedBatchBasedOnResource(resourceId);

                    // An empty acceptedBatchId means no batch was accepted, so the log write
                    // carries only the resource id.
                    if (acceptedBatchId == Guid.Empty)
                        ConflictedResourcesLogWriter.WriteResolution(resourceId);
                    else
                        ConflictedResourcesLogWriter.WriteResolution(resourceId, acceptedBatchId);

                    // The temp table name is chosen by the same isDataClass flag as the procedure
                    // below, and the rejected ids go into its BatchGuid column. An index on that
                    // column is not created.
                    context.BatchInserter.SimpleBulkTempTableInsert(
                        isDataClass ? "BarcodeResolveResourceDataClassBatchGuid" : "BarcodeResolveResourceAssociationBatchGuid"
                        , "BatchGuid", rejectedBatchIDs, TableCreationOptions.DoNotCreateIndexOnGuidColumn);

                    //Read conflicts for single resource ignore missing resources is false...
                    using (var command = (SqlCommand)context.CreateCommand(isDataClass ? "spGARRERIXResolveResourceDataClassConflict" : "spGARRERIXResolveResourceAssociationConflict"))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        var parameter = new SqlParameter("@ResourceGuid", SqlDbType.UniqueIdentifier);
                        parameter.Value = resourceId;
                        command.Parameters.Add(parameter);
                        // The second parameter is renamed to match the chosen procedure, but it
                        // carries the same associationDataClassId value either way.
                        parameter = new SqlParameter(isDataClass ? "@DataClass" : "@Association", SqlDbType.UniqueIdentifier);
                        parameter.Value = associationDataClassId;
                        command.Parameters.Add(parameter);
                        command.ExecuteNonQuery();
                    }

                    context.Commit();
                    Guid batchId = Guid.NewGuid();
                    BEM.AppendBatches(relatedBatches);
                }
                catch (Exception ex)
                {
                    context.Rollback();
                    EventLog.ReportException("Could not resolve resource by DataClass or Association conflict.", ex);
                    throw new Exception("Could not resolve resource by DataClass or Association conflict.", ex);
                }
            }

            // clean the empty batch
            DeleteAllEmptyBatches();
        }

        /// <summary>
        /// Fills a DataSet with every result set of spGARRERIXGetBatchResourceDetail for one batch
        /// and resource, with no transaction. SqlDataAdapter names the tables Table, Table1, Table2
        /// and so on, in result order, which is what MergeResourceItem relies on. Failures are
        /// logged and rethrown as a plain Exception.
        /// </summary>
        public DataSet GetResourceDetail(Guid batchId, Guid resourceId)
        {
            DataSet batchResourceDetail = new DataSet("ResourceDetail");

            using (var context = DatabaseContext.GetContext())
            {
                try
                {
                    var command = (SqlCommand)context.CreateCommand("spGARRERIXGetBatchResourceDetail");
                    command.CommandType = CommandType.StoredProcedure;
                    SqlParameter parameter = new SqlParameter("@BatchGuid", SqlDbType.UniqueIdentifier);
                    parameter.Value = batchId;
                    command.Parameters.Add(parameter);
                    parameter = new SqlParameter("@ResourceGuid", SqlDbType.UniqueIdentifier);
                    parameter.Value = resourceId;
                    command.Parameters.Add(parameter);
                    var adapter = new SqlDataAdapter(command);
                    adapter.Fill(batchResourceDetail);
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Could not get the full resource detail for the specified batch and resource from the batch conflict tables.", ex);
                    throw new Exception("Could not get the full resource detail for the specified batch and resource from the batch conflict tables.", ex);
                }
            }

            return batchResourceDetail;
        }

        /// <summary>
        /// Sends an upload document straight to the handler, without staging it in the batch
        /// tables. A first pass rewrites column values in the input XML in place. A second pass
        /// builds one NSE message from the rewritten document and saves it to the event inbox.
        /// </summary>
        public void UploadBatchBypassingVerificationQueue(XmlDocument xmlResources)
        {
            XmlNodeList dataClassNodes = xmlResources.SelectNodes("inventory/rs/r/dcs/dc");

            foreach (XmlNode dataClassNode in dataClassNodes)
            {
                XmlNodeList dataClassColumnNode = dataClassNode.SelectNodes("r/c");
                // A data class that cannot be loaded leaves its columns untouched. The cast throws
                // if the item found is not a DataClass.
                DataClass dataClass = (DataClass)Item.GetItem(new Guid(dataClassNode.Attributes["guid"].Value));
                if (dataClass != null)
                {
                    foreach (XmlNode c in dataClassColumnNode)
                    {
                        var columnName = c.Attributes["id"].Value;
                        var value = c.InnerText;

                        #region 

                        // Columns are matched to the data class by the c element's id attribute.
                        // Ids the data class does not know are left as they are.
                        var dataClassColumn = dataClass.Attributes.GetAttribute(columnName);
                        if (dataClassColumn != null)
                        {
                            // Format Datetime string
                            if (dataClassColumn.sqlType.ToLower() == "datetime" && value != string.Empty)
                            {
                                // Format Datetime string
                                try
                                {
                                    // Parsing uses the current culture, and the result is written
                                    // back in invariant culture with a 24-hour clock. If parsing
                                    // fails, the error is logged and the original text is kept.
                                    var dt = Convert.ToDateTime(value);
                                    const string DATEFORMATFORDB = "yyyy-MM-dd HH:mm:ss";
                                    c.InnerText = dt.ToString(DATEFORMATFORDB, CultureInfo.InvariantCulture);
                                }
                                catch (Exception ex)
                                {
                                    EventLog.ReportException("Unable to format value '" + value + "' to sqlDateTime", ex);
                                }
                            }
                            else if (dataClassColumn.IsGuid && value == string.Empty)
                            {
                                if (!dataClassColumn.isNullable)
                                {
                                    c.InnerText = Guid.Empty.ToString();
                                }
                                else
                                {
                                    // delete this node
                                    c.ParentNode.RemoveChild(c);
                                }
                            }
                        }

                        #endregion
                    }
                }
            }

            // dataClassNodesBag holds one dataClass element per guid, shared by all resources.
            // Being sorted, it also fixes the output order by guid. resourceRef maps each resource
            // guid to its ref number, and a repeated resource guid in the input makes its Add
            // throw ArgumentException.
            Set<Guid> resourceTypeGuids = new Set<Guid>();
            SortedList<Guid, XmlNode> dataClassNodesBag = new SortedList<Guid, XmlNode>();
            SortedList<Guid, int> resourceRef = new SortedList<Guid, int>();

            // Ref numbers start at 1 and follow document order, so the third <r> gets ref 3.
            // Associations and data rows point back to their resource through this number.
            var refNumber = 1;

            XmlNode resourcesNode = xmlResources.SelectSingleNode("inventory/rs");
            // Every resource in the message takes its typeGuid from the single type attribute on
            // <rs>.
            var resourceType = new Guid(resourcesNode.Attributes["type"].Value);

            // Create NSE
            var nseDoc = new XmlDocument();

            // Message header: addressed to the barcode inventory handler, with priority "0" and a
            // fresh msgId for each message.
            XmlElement messageElem = nseDoc.CreateElement("message");
            nseDoc.AppendChild(messageElem);

            XmlElement toElem = nseDoc.CreateElement("to");
            toElem.InnerText = Guids.BarcodeSolution.BarcodeInventoryHandler.ToString();
            messageElem.AppendChild(toElem);

            XmlElement priorityElem = nseDoc.CreateElement("priority");
            priorityElem.InnerText = "0";
            messageElem.AppendChild(priorityElem);

            XmlElement msgIdElem = nseDoc.CreateElement("msgId");
            msgIdElem.InnerText = Guid.NewGuid().ToString();
            messageElem.AppendChild(msgIdElem);

            XmlElement bodyElem = nseDoc.CreateElement("body");
            XmlElement inventoryElem = nseDoc.CreateElement("inventory");

            // Device, user and profile come from fixed child elements of <inventory>. If any is
            // missing, SelectSingleNode returns null and reading InnerText throws.
            inventoryElem.SetAttribute("deviceid", xmlResources.SelectSingleNode("inventory/deviceId").InnerText);
            inventoryElem.SetAttribute("devicename", xmlResources.SelectSingleNode("inventory/deviceName").InnerText);
            inventoryElem.SetAttribute("userid", xmlResources.SelectSingleNode("inventory/userId").InnerText);
            inventoryElem.SetAttribute("profileid", xmlResources.SelectSingleNode("inventory/profileId").InnerText);

            // Get node names for rs and its sub elements
            XmlElement resourcesElem = nseDoc.CreateElement("resources");
            XmlElement associationsElem = nseDoc.CreateElement("resourceAssociations");
            foreach (XmlNode resourceNode in xmlResources.SelectNodes("inventory/rs/r"))
            {
                var resourceGuid = new Guid(resourceNode.Attributes["guid"].Value);
                XmlElement resourceElem = nseDoc.CreateElement("resource");
                resourceElem.SetAttribute("typeGuid", resourceType.ToString());
                resourceElem.SetAttribute("guid", resourceGuid.ToString());
                resourceElem.SetAttribute("name", resourceNode.SelectSingleNode("name").InnerText);
                resourceElem.SetAttribute("ref", refNumber.ToString());
                // Owner is left blank on this path, while the staged path copies the OwnerNS
                // column.
                resourceElem.SetAttribute("ownerNSGuid", "");
                resourceRef.Add(resourceGuid, refNumber);
                refNumber++;
                resourcesElem.AppendChild(resourceElem);

                // Process sub-elements of the rs->r

                // Clear the resource type hash set
                resourceTypeGuids.Clear();

                // Process associations
                foreach (
                    XmlNode asGuid in resourceNode.SelectNodes("as/a"))
                {
                    var associationTypeGuid = new Guid(asGuid.Attributes["guid"].Value);

                    // Each child <r> of an association becomes its own Replace element. For
                    // example, an association listing two children yields two Replace elements
                    // with the same type and parent ref.
                    XmlNodeList assocationChildResources = asGuid.SelectNodes("r");
                    foreach (XmlNode assocationChildResource in assocationChildResources)
                    {
                        XmlElement associationElem = CreareAssociationElement(nseDoc, resourceRef[resourceGuid], associationTypeGuid);
                        associationElem.SetAttribute("childResourceGuid", assocationChildResource.Attributes["guid"].Value);
                        associationElem.SetAttribute("operationType", "Replace");
                        associationsElem.AppendChild(associationElem);
                    }
                    // Do a deletion if no child resource found
                    if (asGuid.SelectNodes("r").Count == 0)
                    {
                        XmlElement associationElem = CreareAssociationElement(nseDoc, resourceRef[resourceGuid], associationTypeGuid);
                        associationElem.SetAttribute("operationType", "Delete");
                        associationsElem.AppendChild(associationElem);
                    }
                }

                // Process dataClasses
                foreach (XmlNode dataClassNode in resourceNode.SelectNodes("dcs/dc"))
                {
                    var dataClassGuid = new Guid(dataClassNode.Attributes["guid"].Value);
                    XmlElement dataClassElem;
                    // The first resource that mentions a data class creates its element. Later
                    // resources reuse that element and add their rows under its single data child.
                    if (!dataClassNodesBag.ContainsKey(dataClassGuid))
                    {
                        dataClassElem = nseDoc.CreateElement("dataClass");
                        dataClassElem.SetAttribute("guid", dataClassGuid.ToString());
                        // The flag comes only from the first resource that mentions this data
                        // class: "true" if that dc had rows. Later resources do not change it.
                        dataClassElem.SetAttribute("ignoreMissingResources", dataClassNode.SelectNodes("r").Count > 0 ? "true" : "false");
                        XmlElement dataElem = nseDoc.CreateElement("data");
                        dataClassElem.AppendChild(dataElem);

                        dataClassNodesBag.Add(dataClassGuid, dataClassElem);
                    }
                    else
                        dataClassElem = (XmlElement)dataClassNodesBag[dataClassGuid];

                    // One resource element per resource and data class pair. Every r row becomes
                    // an rRow whose attributes are named after the column ids. A dc with no rows
                    // adds no resource element.
                    XmlElement rResourceElem = nseDoc.CreateElement("resource");
                    rResourceElem.SetAttribute("resourceRef", resourceRef[resourceGuid].ToString());

                    foreach (XmlNode r in dataClassNode.SelectNodes("r"))
                    {
                        XmlElement rRowElem = nseDoc.CreateElement("rRow");
                        foreach (XmlNode cc in r.SelectNodes("c"))
                        {
                            rRowElem.SetAttribute(cc.Attributes["id"].Value, cc.InnerText);
                        }
                        rResourceElem.AppendChild(rRowElem);
                        // The same resourceElem is appended once per row. Appending a node that is
                        // already attached moves it, so it appears once and holds all of its
                        // rRows.
                        dataClassElem.ChildNodes[0].AppendChild(rResourceElem);
                    }
                }
            }

            // Output order is all resources, then all associations, then data classes sorted by
            // guid.
            inventoryElem.AppendChild(resourcesElem);
            inventoryElem.AppendChild(associationsElem);
            foreach (XmlNode dataClassElem in dataClassNodesBag.Values)
            {
                inventoryElem.AppendChild(dataClassElem);
            }

            bodyElem.AppendChild(inventoryElem);
            messageElem.AppendChild(bodyElem);

            // Write the file to disk
            try
            {
                // Failures while saving the file are logged and wrapped in ApplicationException.
                UploadResourcesBySendingNSEToBrarezaEventQueue(nseDoc);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Could not upload resources to the Notification Server.", ex);
                throw new ApplicationException("Could not upload resources to the Notification Server.", ex);
            }
        }

        /// <summary>
        /// Builds only the parts shared by Replace and Delete. The caller adds the operationType
        /// and, for Replace, the child guid.
        /// </summary>
        private static XmlElement CreareAssociationElement(XmlDocument doc, int parentResourceRef, Guid associationTypeGuid)
        {
            XmlElement associationElem = doc.CreateElement("resourceAssociation");
            associationElem.SetAttribute("typeGuid", associationTypeGuid.ToString());
            associationElem.SetAttribute("parentResourceRef", parentResourceRef.ToString());
            return associationElem;
        }

        /// <summary>
        /// Passes the batch, resource set and line-item flag unchanged to the DAL. Failures are
        /// logged and rethrown as a plain Exception.
        /// </summary>
        public void DeleteAllResourcesInBatch(Guid batchId, Set<Guid> resourceGuids, bool deleteLineItemDetail)
        {
            try
            {

                BatchConflictManagerDAL.DeleteAllResourcesInBatch(batchId, resourceGuids, deleteLineItemDetail);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Could not delete resourceS from batch conflict tables.", ex);
                throw new Exception("Could not delete resourceS from batch conflict tables.", ex);
            }
        }

        #endregion



        #region Data Initialization Routines
        /// <summary>
        /// Overlays, in this order, the staged name, the data class rows and the association
        /// children onto the given item, which is changed in place and also returned. A missing
        /// result table gives a null DataTable. The helper then throws, and this catch wraps the
        /// error.
        /// </summary>
        protected ResourceItem MergeResourceItem(ResourceItem resourceItem, DataSet batchResourceDetails)
        {
            try
            {
                MergeResourceName(resourceItem, batchResourceDetails.Tables["Table"]);
                MergeDataClassFieldValues(resourceItem, batchResourceDetails.Tables["Table2"]);
                // Table names follow DataSet fill order: "Table" is the first result set, "Table2"
                // the third and "Table4" the fifth of spGARRERIXGetBatchResourceDetail.
                MergeAssociationValues(resourceItem, batchResourceDetails.Tables["Table4"]);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not merge item data for this resource.", ex);
            }

            return resourceItem;
        }

        /// <summary>
        /// Only a non-empty staged name replaces the item's name. A DBNull or empty Name keeps the
        /// stored one.
        /// </summary>
        private static void MergeResourceName(IItem resourceItem, DataTable batchResource)
        {
            if (batchResource.Rows.Count > 0)
            {
                var name = batchResource.Rows[0]["Name"] as string;

                if (!string.IsNullOrEmpty(name))
                {
                    resourceItem.Name = name;
                }
            }
        }

        /// <summary>
        /// Expects rows grouped by DataClassGuid and, within a group, by RowId. Each new group
        /// clears that table's stored rows. One DataRow is then built per RowId and filled by
        /// column, mapping short names to long names. For example, rows (A,1,x), (A,1,y), (A,2,z),
        /// (B,1,w) give table A two rows, then table B one row. If a guid comes back later, its
        /// table is cleared again.
        /// </summary>
        private static void MergeDataClassFieldValues(ResourceItem resourceItem, DataTable batchDataclasses)
        {
            DataTable table = null;
            DataRow newRow = null;
            Guid dataClassGuid = Guid.Empty;
            long rowId = 0;

            foreach (DataRow row in batchDataclasses.Rows)
            {
                if (dataClassGuid != (Guid)row["DataClassGuid"])
                {
                    dataClassGuid = (Guid)row["DataClassGuid"];
                    rowId = 0;

                    //Add in last row if there is one...
                    if (newRow != null)
                    {
                        // Flushes the pending row before the switch, using the same
                        // received-line-items check applied elsewhere.
                        if (newRow.Table.TableName != "Inv_Received_Line_Items" || newRow[2] != DBNull.Value) // RefQTY = 2
                            table.Rows.Add(newRow);
                        newRow = null;
                    }

                    // Each finished table is accepted before moving to the next, just as the last
                    // table is after the loop.
                    if (table != null)
                        table.AcceptChanges();

                    // The stored rows of this data class are fully replaced by the staged ones,
                    // not matched against them.
                    table = resourceItem.Data.Tables[dataClassGuid];
                    //Delete any existing rows
                    //for now delete all rows as matching is not built....
                    table.Rows.Clear();
                }

                // Rows marked Deleted add nothing. Because the table was already cleared, their
                // data simply disappears from the merged item.
                if ((byte)row["Action"] != (byte)Action.Deleted)
                {
                    // A change in RowId flushes the row built so far and starts a new one. Further
                    // values with the same RowId keep filling the same DataRow.
                    if (rowId != (long)row["RowId"])
                    {
                        //new row (that's not the first row)....

                        rowId = (long)row["RowId"];

                        //Add in last row if there is one...
                        if (newRow != null)
                        {
                            // For received line items, a row with DBNull in column index 2 (marked
                            // RefQTY in the code) is dropped instead of added. The same check is
                            // made when a row is flushed at a class switch or after the loop.
                            if (newRow.Table.TableName == "Inv_Received_Line_Items")
                            {
                                if (newRow[2] != DBNull.Value) // RefQTY = 2
                                {
                                    table.Rows.Add(newRow);
                                }
                            }
                            else
                            {
                                table.Rows.Add(newRow);
                            }
                        }

                        //Create new row...
                        newRow = table.NewRow();
                    }

                    // The short name is resolved to the column's long name through the data class
                    // definition, because the DataTable columns use long names.
                    var dataClass = resourceItem.Data.ResourceDataClasses[dataClassGuid] as DataClass;

                    var shortName = row["ShortName"].ToString();
                    var longName = "";
                    if (!String.IsNullOrEmpty(shortName))
                        longName = dataClass.GetColumnLongName(shortName);
                    else
                        longName = "";

                    // The "as string" cast turns DBNull into null. Null or empty values are
                    // skipped, leaving that column at its default in the new row.
                    var value = row["Value"] as string;

                    if (!string.IsNullOrEmpty(value))
                    {
                        newRow[longName] = value;
                    }
                        
                }
            }

            //Add last new row...
            if (newRow != null && (newRow.Table.TableName != "Inv_Received_Line_Items" || newRow[2] != DBNull.Value)) // RefQTY = 2
            {
                table.Rows.Add(newRow);
            }

            //Make sure in progress doesn't count as modified data class...
            if (table != null)
            {
                table.AcceptChanges();
            }

            // Brareza tables in Resource Item are not fully initialized.
            // Database insert will fail if the table is not available and the database insert will fail.
            EnsureAccountingInformationDataTableIsNotEmpty(resourceItem);
        }

        /// <summary>
        /// If the resource has an accounting information table with no rows, a blank row is added.
        /// A null table is tolerated. This runs after every data class merge, whatever classes were
        /// merged.
        /// </summary>
        private static void EnsureAccountingInformationDataTableIsNotEmpty(IResource resourceItem)
        {
            var accountingInfoTable = resourceItem.Data.Tables[Guids.DataClass.AccountingInformation];

            if (accountingInfoTable != null && accountingInfoTable.Rows.Count == 0)
            {
                var newAccountingInfoRow = accountingInfoTable.NewRow();
                accountingInfoTable.Rows.Add(newAccountingInfoRow);
            }
        }

        /// <summary>
        /// Expects rows grouped by AssociationGuid. At each new guid, the item's existing children
        /// for that association are cleared, and each non-null ChildResourceGuid is added. For
        /// example, a single row with a DBNull child leaves that association empty. An association
        /// absent from the rows keeps its stored children.
        /// </summary>
        private static void MergeAssociationValues(ResourceItem resourceItem, DataTable batchAssociations)
        {
            Guid associationGuid = Guid.Empty;
            ResourceAssociations resourceAssociations = null;

            foreach (DataRow row in batchAssociations.Rows)
            {
                if (associationGuid != (Guid)row["AssociationGuid"])
                {
                    associationGuid = (Guid)row["AssociationGuid"];
                    resourceAssociations = resourceItem.Data.ParentResourceAssociations[associationGuid] as ResourceAssociations;
                    resourceAssociations.Resources.Clear();
                }

                if (row["ChildResourceGuid"] != DBNull.Value)
                {
                    resourceAssociations.Resources.Add((Guid)row["ChildResourceGuid"]);
                }
            }
        }

        /// <summary>
        /// Inserts the batch header row only if none with this id exists, and saves either way.
        /// DateUploaded is local time, and the userName argument is stored as UserId.
        /// </summary>
        protected void AddBatchEntryToTable(Guid batchId, String userName, String deviceId, String deviceName, Guid? profileId)
        {
            try
            {
                using (var dbContext = Database.NewUOW())
                {
                    if (dbContext.BarcodeBatch_InProgress.Where(x => x.Guid == batchId).Count() == 0)
                    {
                        dbContext.AddToBarcodeBatch_InProgress(new BarcodeBatch_InProgress
                                                               {
                                                                   Guid = batchId,
                                                                   DeviceId = deviceId,
                                                                   DeviceName = deviceName,
                                                                   UserId = userName,
                                                                   DateUploaded = DateTime.Now,
                                                                   ProfileGuid = profileId
                                                               });
                    }

                    dbContext.SaveChanges();
                }

            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to create new batch entry in data", ex);
                throw new Exception("Failed to create new batch entry in data", ex);
            }
        }

        /// <summary>
        /// Delegates the insert to the DAL. The action byte is the resource's serialized state.
        /// </summary>
        protected void AddResourceToBatchTable(Guid batchId, Guid resourceGuid, Guid resourceTypeGuid, String name, byte action, DatabaseContext context)
        {
            try
            {
                BatchConflictManagerDAL.AddResourceToInProgressBatchTable(batchId, resourceGuid, resourceTypeGuid, name, action);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to create new batch resource entry for in database", ex);
                throw new Exception("Failed to create new batch resource entry for in database", ex);
            }
        }

        /// <summary>
        /// Inserts one data class row and returns its InstanceId as read after SaveChanges.
        /// ProcessDataClass passes that id as rowId to the column inserts, which is what links the
        /// column values to this row.
        /// </summary>
        protected long AddDataClassRow(Guid batchId, Guid resourceGuid, Guid dataClassGuid, byte action)
        {
            try
            {
                using (var dbContext = Database.NewUOW())
                {
                    var dataClassInstance = new BarcodeDataClass_InProgress
                                            {
                                                BatchGuid = batchId,
                                                ResourceGuid = resourceGuid,
                                                DataClassGuid = dataClassGuid,
                                                Action = action
                                            };

                    dbContext.AddToBarcodeDataClass_InProgress(dataClassInstance);
                    dbContext.SaveChanges();

                    return dataClassInstance.InstanceId;
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to create new batch DataClass row entry in database", ex);
                throw new Exception("Failed to create new batch DataClass row entry in database", ex);
            }
        }

        /// <summary>
        /// Each column value row is tied to its data class row through DataClassInstanceId = rowId.
        /// The hash is supplied by the caller, computed from the stored value.
        /// </summary>
        protected void AddDataClassColumnValue(Guid batchId, Guid resourceGuid, Guid dataClassGuid, long rowId, string shortName, string columnValue, int columnValueHash)
        {
            try
            {
                using (var dbContext = Database.NewUOW())
                {
                    dbContext.AddToBarcodeDataClassColumnValue_InProgress(new BarcodeDataClassColumnValue_InProgress
                                                                          {
                                                                              DataClassInstanceId = rowId,
                                                                              ShortName = shortName,
                                                                              Value = columnValue,
                                                                              Hash = columnValueHash
                                                                          });

                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to create new batch DataClass column entry in database", ex);
                throw new Exception("Failed to create new batch DataClass column entry in database", ex);
            }
        }

        /// <summary>
        /// The int action is narrowed with Convert.ToByte, which throws OverflowException for
        /// values outside 0 to 255.
        /// </summary>
        protected void AddAssociation(Guid batchId, Guid resourceGuid, Guid associationGuid, int action)
        {
            try
            {
                using (var dbContext = Database.NewUOW())
                {
                    var association = new BarcodeAssociation_InProgress
                                      {
                                          BatchGuid = batchId,
                                          Action = Convert.ToByte(action),
                                          AssociationGuid = associationGuid,
                                          ResourceGuid = resourceGuid
                                      };

                    dbContext.AddToBarcodeAssociation_InProgress(association);
                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to create new batch association entry in database", ex);
                throw new Exception("Failed to create new batch association entry in database", ex);
            }

        }

        /// <summary>
        /// Finds the association row for this batch, resource and association guid, and hangs the
        /// child value off its InstanceId. AddAssociation must have run first. With no match, First
        /// throws InvalidOperationException, which is logged and wrapped.
        /// </summary>
        protected void AddAssociationValueToDb(Guid batchId, Guid resourceGuid, Guid associationGuid, Guid childResourceGuid)
        {
            try
            {
                using (var dbContext = Database.NewUOW())
                {
                    long associationInstanceId = dbContext.BarcodeAssociation_InProgress.Where(x => x.BatchGuid == batchId && x.ResourceGuid == resourceGuid && x.AssociationGuid == associationGuid).First().InstanceId;
                    dbContext.AddToBarcodeAssociationValue_InProgress(new BarcodeAssociationValue_InProgress
                                                                      {
                                                                          AssociationInstanceId = associationInstanceId,
                                                                          ChildResourceGuid = childResourceGuid
                                                                      });
                    dbContext.SaveChanges();
                }

            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to create new batch association value entry in database", ex);
                throw new Exception("Failed to create new batch association value entry in database", ex);
            }
        }

        /// <summary>
        /// Wraps DAL failures in a plain Exception without logging them.
        /// </summary>
        public void DeleteAllEmptyBatches()
        {
            try
            {
                BatchConflictManagerDAL.DeleteAllEmptyBatches();
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete empty batches from batch conflict tables.", ex);
            }
        }

        /// <summary>
        /// Loads the upload details for the given resources, passing them to the procedure as one
        /// string built by CommonUtilities.SetGuidToString. With a positive limit, the resource
        /// rows are split into total / limit + 1 chunks by integer division. For example, 7
        /// resources with a limit of 5 give two chunks of 5 and 2. With a limit of 0 or less,
        /// everything goes out as a single DataSet.
        /// </summary>
        private static IEnumerable<DataSet> GetBatchUploadDetailsByResources(Guid batchId, IEnumerable<Guid> resources, int maxResourcesPerNSE)
        {
            var batchUploadDetails = new List<DataSet>();
            var allUploadDetails = new DataSet("BatchUploadDetails");

            using (var context = DatabaseContext.GetContext())
            {
                try
                {
                    var command = (SqlCommand)context.CreateCommand("spGARRERIXGetBatchUploadDetailsByResource");
                    command.CommandType = CommandType.StoredProcedure;
                    SqlParameter parameter = new SqlParameter("@BatchGuid", SqlDbType.UniqueIdentifier);
                    parameter.Value = batchId;
                    command.Parameters.Add(parameter);
                    parameter = new SqlParameter("@Resources", SqlDbType.NVarChar);
                    parameter.Value = CommonUtilities.SetGuidToString(resources);
                    command.Parameters.Add(parameter);
                    var adapter = new SqlDataAdapter(command);
                    adapter.Fill(allUploadDetails);
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not get the upload details for all resources in the batch.", ex);
                }
            }

            if (maxResourcesPerNSE > 0)
            {
                #region Split the given <resources> into some <NSE> and Upload.

                var totalResourceCount = allUploadDetails.Tables[0].Rows.Count;
                // The chunk count always gets one extra. When the total is an exact multiple of
                // the limit, the last chunk is empty and the caller drops it.
                for (var i = 0; i < totalResourceCount / maxResourcesPerNSE + 1; i++)
                {
                    // Clone the same structure of the Table
                    // Table Structure: 
                    // Table 0 down to Table 6
                    // Table 0 BarcodeResource_InProgress
                    // Table 1 BarcodeDataClassColumnValue_InProgress
                    // Table 2 BarcodeAssociation_InProgress
                    // Table 3 BarcodeDataClass_InProgress
                    // Table 4 BarcodeBatch_InProgress
                    // Table 5 BarcodeDataClassColumnValueHash_InProgress
                    // Table 6 BarcodeAssociationValue_InProgress

                    var subDataSet = allUploadDetails.Clone();
                    var workingDataClasses = new Set<Guid>();
                    var workingDataClassInstance = new List<KeyValuePair<Guid, int>>();

                    // Chunk i takes resource rows i*limit up to (i+1)*limit - 1, stopping at the
                    // total.
                    for (var j = maxResourcesPerNSE * i; j < maxResourcesPerNSE * (i + 1) && j < totalResourceCount; j++ )
                    {
                        var batchResourcesInProgress = allUploadDetails.Tables[0].Rows[j];
                        subDataSet.Tables[0].ImportRow(batchResourcesInProgress);

                        // Import BarcodeDataClassColumnValue_InProgress and BarcodeDataClassColumnValueHash_InProgress
                        foreach (var batchDataClassColumnValueInProgress in
                            allUploadDetails.Tables[1].Select("ResourceGuid = '" + batchResourcesInProgress["ResourceGuid"] + "'"))
                        {
                            var currentDataClassGuid = new Guid(batchDataClassColumnValueInProgress["DataClassGuid"].ToString());
                            var currentRowId = Convert.ToInt32(batchDataClassColumnValueInProgress["RowId"].ToString());

                            // The indexer is used as a membership test, so each data class guid is
                            // recorded once per chunk.
                            if (!workingDataClasses[currentDataClassGuid])
                            {
                                workingDataClasses.Add(currentDataClassGuid);
                            }
                            workingDataClassInstance.Add(new KeyValuePair<Guid, int>(currentDataClassGuid, currentRowId));

                            subDataSet.Tables[1].ImportRow(batchDataClassColumnValueInProgress);
                        }

                        // BarcodeAssociation_InProgress
                        foreach (var batchAssociationInProgress in
                            allUploadDetails.Tables[2].Select("ResourceGuid = '" + batchResourcesInProgress["ResourceGuid"] + "'"))
                        {
                            subDataSet.Tables[2].ImportRow(batchAssociationInProgress);
                        }

                        // BarcodeAssociationValue_InProgress
                        foreach (var batchAssociationValue in
                            allUploadDetails.Tables[6].Select("ResourceGuid = '" + batchResourcesInProgress["ResourceGuid"] + "'"))
                        {
                            subDataSet.Tables[6].ImportRow(batchAssociationValue);
                        }

                    }
                    // Fill in Table[3] BarcodeDataClass_InProgress
                    foreach (var workingDataClass in workingDataClasses)
                    {
                        // Only the first column, the data class guid, is filled. This is enough
                        // for GetNSEFromBatchUploadDetailsDataSet, which reads only DataClassGuid.
                        subDataSet.Tables[3].Rows.Add(new object[] {workingDataClass});
                    }

                    // Fill in Table[4] BarcodeBatch_InProgress
                    foreach (DataRow batchInProgress in allUploadDetails.Tables[4].Rows)
                    {
                        // The batch header rows are copied whole into every chunk, because each
                        // message reads its device, user and profile from row 0.
                        subDataSet.Tables[4].ImportRow(batchInProgress);
                    }

                    // Fill in Table[5] BarcodeDataClassColumnValueHash_InProgress
                    foreach (var workingDataClassInstanceSet in workingDataClassInstance)
                    {
                        // A row with three column values records the same pair three times. The
                        // Select check keeps only one Tables[5] row per pair.
                        if (subDataSet.Tables[5].Select("DataClassGuid = '" + workingDataClassInstanceSet.Key +
                                                        "' AND RowId = " + workingDataClassInstanceSet.Value).Length == 0)
                            subDataSet.Tables[5].Rows.Add(new object[] {workingDataClassInstanceSet.Key, workingDataClassInstanceSet.Value});
                    }

                    batchUploadDetails.Add(subDataSet);
                }
                #endregion
            }
            else
            {
                batchUploadDetails.Add(allUploadDetails);
            }
            return batchUploadDetails;
        }

        /// <summary>
        /// Turns one upload DataSet into an NSE message. The header comes from Tables[4] row 0,
        /// resources from Tables[0] with refs 1..n, associations from Tables[2], and data classes
        /// from Tables[3]. Their rows come from Tables[5] and their column values from Tables[1].
        /// An association or value whose resource is not in Tables[0] makes the resourceRef lookup
        /// throw KeyNotFoundException.
        /// </summary>
        private static XmlDocument GetNSEFromBatchUploadDetailsDataSet(DataSet batchUploadDetails)
        {
            var resourceRef = new SortedList<Guid, int>();
            var refNumber = 1;

            var nseDoc = new XmlDocument();
            var messageElem = nseDoc.CreateElement("message");
            nseDoc.AppendChild(messageElem);

            var toElem = nseDoc.CreateElement("to");
            toElem.InnerText = Guids.BarcodeSolution.BarcodeInventoryHandler.ToString();
            messageElem.AppendChild(toElem);

            var priorityElem = nseDoc.CreateElement("priority");
            priorityElem.InnerText = "0";
            messageElem.AppendChild(priorityElem);

            var msgIdElem = nseDoc.CreateElement("msgId");
            msgIdElem.InnerText = Guid.NewGuid().ToString();
            messageElem.AppendChild(msgIdElem);

            var bodyElem = nseDoc.CreateElement("body");
            var inventoryElem = nseDoc.CreateElement("inventory");
            // An empty Tables[4] makes Rows[0] throw. A DBNull value such as a missing ProfileGuid
            // becomes an empty attribute through ToString.
            inventoryElem.SetAttribute("deviceid", batchUploadDetails.Tables[4].Rows[0]["DeviceId"].ToString());
            inventoryElem.SetAttribute("devicename", batchUploadDetails.Tables[4].Rows[0]["DeviceName"].ToString());
            inventoryElem.SetAttribute("userid", batchUploadDetails.Tables[4].Rows[0]["UserId"].ToString());
            inventoryElem.SetAttribute("profileid", batchUploadDetails.Tables[4].Rows[0]["ProfileGuid"].ToString());
            var resourcesElem = nseDoc.CreateElement("resources");

            foreach (DataRow resource in batchUploadDetails.Tables[0].Rows)
            {
                var resourceGuid = new Guid(resource["ResourceGuid"].ToString());
                var resourceElem = nseDoc.CreateElement("resource");
                resourceElem.SetAttribute("typeGuid", resource["ResourceTypeGuid"].ToString());
                resourceElem.SetAttribute("guid", resourceGuid.ToString());
                resourceElem.SetAttribute("name", resource["Name"].ToString());
                resourceElem.SetAttribute("ref", refNumber.ToString());
                resourceElem.SetAttribute("ownerNSGuid", resource["OwnerNS"].ToString());

                resourceRef.Add(resourceGuid, refNumber);
                refNumber++;

                resourcesElem.AppendChild(resourceElem);
            }
            
            inventoryElem.AppendChild(resourcesElem);

            // Create Associations === Associations table (2)
            var associationElems = nseDoc.CreateElement("resourceAssociations");
            foreach (DataRow associations in batchUploadDetails.Tables[2].Rows)
            {
                var associationGuid = new Guid(associations["AssociationGuid"].ToString());
                var parentResourceRef = resourceRef[new Guid(associations["ResourceGuid"].ToString())];
                var associationElem = nseDoc.CreateElement("resourceAssociation");
                associationElem.SetAttribute("typeGuid", associationGuid.ToString());
                associationElem.SetAttribute("parentResourceRef", parentResourceRef.ToString());
                // A DBNull or blank ChildResourceGuid produces a Delete for that association on
                // the parent. Any other value produces a Replace.
                if (associations["ChildResourceGuid"].ToString().Trim().Length > 0)
                {
                    associationElem.SetAttribute("childResourceGuid", associations["ChildResourceGuid"].ToString());
                    associationElem.SetAttribute("operationType", "Replace");
                }
                else
                {
                    associationElem.SetAttribute("operationType", "Delete");
                }
                associationElems.AppendChild(associationElem);
            }
            inventoryElem.AppendChild(associationElems);

            // Create DataClasses & Data === dataclass table (3) & column value table(5)
            foreach (DataRow dataClass in batchUploadDetails.Tables[3].Rows)
            {
                var dataClassGuid = new Guid(dataClass["DataClassGuid"].ToString());
                var dataClassElem = nseDoc.CreateElement("dataClass");
                dataClassElem.SetAttribute("guid", dataClassGuid.ToString());
                
                // Create Data
                var dataElem = nseDoc.CreateElement("data");
                foreach (DataRow dataClassrow in batchUploadDetails.Tables[5].Select("DataClassGuid = '" + dataClassGuid + "'"))
                {
                    var resourceGuid = Guid.Empty;
                    var rRowElem = nseDoc.CreateElement("rRow");
                    // Column values are looked up by RowId alone, not by data class. The
                    // ignoreMissingResources attribute is overwritten for each row, so the last
                    // row decides it: "false" if that row had no values.
                    DataRow[] dataClassColumnValues = batchUploadDetails.Tables[1].Select("RowId = '" + dataClassrow["RowId"] + "'");
                    dataClassElem.SetAttribute("ignoreMissingResources", dataClassColumnValues.Length > 0 ? "true" : "false");
                    foreach (DataRow dataClassColumnValue in dataClassColumnValues)
                    {
                        // The resource is taken from the first column value of the row. All values
                        // of one row are expected to share it.
                        if (resourceGuid.Equals(Guid.Empty))
                            resourceGuid = new Guid(dataClassColumnValue["ResourceGuid"].ToString());
                        rRowElem.SetAttribute(dataClassColumnValue["ShortName"].ToString(), dataClassColumnValue["Value"].ToString());
                    }
                    // A row with no column values leaves resourceGuid empty, so no resource
                    // element is added for it.
                    if (resourceGuid != Guid.Empty)
                    {
                        var resourceElem = nseDoc.CreateElement("resource");
                        resourceElem.SetAttribute("resourceRef", resourceRef[resourceGuid].ToString());
                        resourceElem.AppendChild(rRowElem);
                        dataElem.AppendChild(resourceElem);
                    }
                }
                dataClassElem.AppendChild(dataElem);
                inventoryElem.AppendChild(dataClassElem);
            }

            bodyElem.AppendChild(inventoryElem);
            messageElem.AppendChild(bodyElem);

            return nseDoc;
        }

        /// <summary>
        /// Saves the document into the NSCap\EvtInBox folder under the install path. The name is
        /// "barcode", then the current tick count, then a dashless guid, then ".nse". The guid
        /// makes collisions between messages written in the same tick unlikely. Save overwrites a
        /// file of the same name.
        /// </summary>
        protected void UploadResourcesBySendingNSEToBrarezaEventQueue(XmlDocument xmlDocument)
        {

            //Obtain the upload directory...
            var randomfilename = String.Format("barcode{0}{1}.nse", DateTime.Now.Ticks, Guid.NewGuid().ToString("N"));
            var uploadDir = Path.Combine(InstallationHelper.InstallPath, "NSCap");
            uploadDir = Path.Combine(uploadDir, "EvtInBox");
            uploadDir = Path.Combine(uploadDir, randomfilename);
            xmlDocument.Save(uploadDir);
            
        }
        #endregion

        #region "Private Pre-processing Routines."
        /// <summary>
        /// Validates the resource guid, the parent &lt;rs&gt; type and the resource state, throwing
        /// a plain Exception with the node path on the first failure. The state text becomes a byte
        /// through ResourceStateSerializer. A missing &lt;name&gt; child throws when InnerText is
        /// read. The resource row is written first, then its data classes, then its associations,
        /// in document order.
        /// </summary>
        private void ProcessResource(Guid batchId, XmlNode resourceNode, DatabaseContext context)
        {
            string msg;

            // <r> = resource
            //Validate Guid...
            msg = BarcodeXml.IsAttributeValid(resourceNode, "guid", BarcodeXmlAttributeType.Guid);
            if (!String.IsNullOrEmpty(msg))
            {
                throw new Exception("XmlNode [rs/r], " + msg);
            }
            Guid resourceGuid = new Guid(((XmlElement)resourceNode).GetAttribute("guid"));

            //Validate Type...
            msg = BarcodeXml.IsAttributeValid(resourceNode.ParentNode, "type", BarcodeXmlAttributeType.Guid);
            if (!String.IsNullOrEmpty(msg))
            {
                throw new Exception("XmlNode [rs/r], " + msg);
            }
            Guid resourceType = new Guid(((XmlElement)resourceNode.ParentNode).GetAttribute("type"));

            //Validate State...
            msg = BarcodeXml.IsAttributeValid(resourceNode, "state", BarcodeXmlAttributeType.None);
            if (!String.IsNullOrEmpty(msg))
            {
                throw new Exception("XmlNode [rs/r], " + msg);
            }
            String unConvertedStatus = ((XmlElement)resourceNode).GetAttribute("state");
            byte state = ResourceStateSerializer.StringToByte(unConvertedStatus);

            String name = resourceNode.SelectSingleNode("name").InnerText;

            //Add to database...
            AddResourceToBatchTable(batchId, resourceGuid, resourceType, name, state, context);

            // Process <dcs> dataclass
            var dataClassNodes = resourceNode.SelectNodes("dcs/dc");
            foreach (XmlNode dataClassNode in dataClassNodes)
            {
                ProcessDataClass(batchId, resourceGuid, dataClassNode, context);
            }

            // Process <as> associations
            var associationsNodes = resourceNode.SelectNodes("as/a");
            foreach (XmlNode associationNode in associationsNodes)
            {
                ProcessAssocationAndChildResources(batchId, resourceGuid, associationNode, context);
            }
        }

        /// <summary>
        /// A dc with no rows is staged as a single Deleted row, so the merge and upload treat that
        /// data class as cleared. Otherwise each &lt;r&gt; becomes one data class row carrying its
        /// own state. Rows whose state maps to Deleted get no column values.
        /// </summary>
        private void ProcessDataClass(Guid batchId, Guid resourceGuid, XmlNode dataClassNode, DatabaseContext context)
        {
            //Validate Guid...
            string msg = BarcodeXml.IsAttributeValid(dataClassNode, "guid", BarcodeXmlAttributeType.Guid);
            if (!String.IsNullOrEmpty(msg))
            {
                throw new Exception("XmlNode [rs/r/dcs/dc], " + msg);
            }
            Guid dataClassGuid = new Guid(((XmlElement)dataClassNode).GetAttribute("guid"));

            //Validate Rows dsc/dc/r...
            var rowNodesResource = dataClassNode.SelectNodes("r");

            if (rowNodesResource.Count == 0)
            {
                //this is a no data dataclass so we need to delete anything that might already exist...
                AddDataClassRow(batchId, resourceGuid, dataClassGuid, (byte)Action.Deleted);
            }
            else
            {
                //Validate state...
                foreach (XmlNode dataClassRow in rowNodesResource)
                {
                    var state = ((XmlElement)dataClassRow).GetAttribute("state");
                    //if it's empty we need to change it so that it's a modified state...
                    var value = ResourceStateSerializer.StringToByte(state == string.Empty ? "m" : state);
                    var rowInstanceId = AddDataClassRow(batchId, resourceGuid, dataClassGuid, value);

                    //If we are deleting we need to make sure there isn't any data...
                    if (value != (byte)Action.Deleted)
                    {
                        ProcessDataClassColumn(batchId, resourceGuid, dataClassGuid, rowInstanceId, dataClassRow, context);
                    }
                }
            }
        }

        /// <summary>
        /// For each c element, the value is normalized against the data class definition before it
        /// is stored. The data class is reloaded for every column. Matching the column by short
        /// name is case-sensitive, and only the first match is used. An unknown column id, or a
        /// data class that cannot be loaded, stores the raw value.
        /// </summary>
        private void ProcessDataClassColumn(Guid batchId, Guid resourceGuid, Guid dataClassGuid, long rowId, XmlNode dataClassRowNode, DatabaseContext context)
        {
            //Process a specific column value...
            var columnNodes = dataClassRowNode.SelectNodes("c");
            foreach (XmlNode columnNode in columnNodes)
            {
                //Validate Id...
                string msg = BarcodeXml.IsAttributeValid(columnNode, "id", BarcodeXmlAttributeType.None);
                if (!String.IsNullOrEmpty(msg))
                {
                    throw new Exception("XmlNode [rs/r/dcs/dc/r/c], " + msg);
                }
                String columnId = ((XmlElement)columnNode).GetAttribute("id");
                var columnValue = columnNode.InnerText;
                var columnValueWrite = columnValue;

                var isThisColumnIgnored = false;
                var dataClass = (DataClass)Item.GetItem(dataClassGuid);
                if (dataClass != null)
                {
                    for (var i = 0; i < dataClass.Attributes.Count; i++)
                    {
                        if (dataClass.Attributes[i].shortName == columnId)
                        {
                            // Check if Guid is parsed / nullified successfully.
                            if (dataClass.Attributes[i].IsGuid && columnValueWrite == "")
                            {
                                if (!dataClass.Attributes[i].isNullable)
                                {
                                    columnValueWrite = Guid.Empty.ToString();
                                    break;
                                }
                                else
                                {
                                    isThisColumnIgnored = true;
                                    break;
                                }
                            }

                            // Format datetime string
                            if (dataClass.Attributes[i].sqlType.ToLower() == "datetime" && columnValueWrite != "")
                            {
                                // Format datetime string
                                try
                                {
                                    // Parsing uses the current culture, and the value is written
                                    // in invariant culture with a 24-hour clock. If parsing fails,
                                    // the error is logged and the unformatted value is stored.
                                    var dt = Convert.ToDateTime(columnValueWrite);
                                    const string DATEFORMATFORDB = "yyyy-MM-dd HH:mm:ss";
                                    columnValueWrite = dt.ToString(DATEFORMATFORDB, CultureInfo.InvariantCulture);
                                }
                                catch (Exception ex)
                                {
                                    EventLog.ReportException("Unable to format value '" + columnValueWrite + "' to sqlDateTime", ex);
                                }
                            }
                            break;
                        }
                    }
                }
                

                // Include only the columns needed.
                if (!isThisColumnIgnored)
                    AddDataClassColumnValue(batchId, resourceGuid, dataClassGuid, rowId, columnId, columnValueWrite, columnValueWrite.GetHashCode());
            }
        }

        /// <summary>
        /// Throws a plain Exception combining the path and message when msg is non-empty. An empty
        /// or null msg means validation passed.
        /// </summary>
        private void ThrowErrorIfValidationFailed(string msg, string path)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                throw new Exception(string.Format("XmlNode {0}), {1}", path, msg));
            }
        }

        /// <summary>
        /// Validates and stores the association row before any child value. AddAssociationValueToDb
        /// looks that row up, so this order is required. An association with no &lt;r&gt; children
        /// stores only its row with its state.
        /// </summary>
        private void ProcessAssocationAndChildResources(Guid batchId, Guid resourceGuid, XmlNode associationNode, DatabaseContext context)
        {
            //Validate guid...
            var msg = BarcodeXml.IsAttributeValid(associationNode, "guid", BarcodeXmlAttributeType.Guid);
            ThrowErrorIfValidationFailed(msg, "[rs/r/as/a]");
            Guid associationGuid = new Guid(((XmlElement)associationNode).GetAttribute("guid"));

            //Validate state...
            msg = BarcodeXml.IsAttributeValid(associationNode, "state", BarcodeXmlAttributeType.None);
            ThrowErrorIfValidationFailed(msg, "[rs/r/as/a]");
            String state = ((XmlElement)associationNode).GetAttribute("state");

            byte associationState = ResourceStateSerializer.StringToByte(state);
            AddAssociation(batchId, resourceGuid, associationGuid, associationState);

            //Process child resources
            XmlNodeList childResourceNodes = associationNode.SelectNodes("r");
            foreach (XmlNode childResourceNode in childResourceNodes)
            {
                //Validate guid...
                msg = BarcodeXml.IsAttributeValid(childResourceNode, "guid", BarcodeXmlAttributeType.Guid);
                ThrowErrorIfValidationFailed(msg, "[rs/r/as/a/r]");

                Guid childResourceGuid = new Guid(((XmlElement)childResourceNode).GetAttribute("guid"));
                AddAssociationValueToDb(batchId, resourceGuid, associationGuid, childResourceGuid);
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposing commits any open batch through CommitBatch. If that commit fails, Dispose
        /// throws ApplicationException, for example at the end of a using block.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Destruct();
        }

        /// <summary>
        /// Disposing an instance with an open batch commits that batch instead of
        /// discarding it.
        /// </summary>
        void Destruct()
        {
            if (this.IsInProgress)
            {
                this.CommitBatch();
            }
        }

        ~BatchConflictManager()
        {
            // No database work runs here. An open batch stays in the in-progress tables.
        }
        #endregion
        

    }
}

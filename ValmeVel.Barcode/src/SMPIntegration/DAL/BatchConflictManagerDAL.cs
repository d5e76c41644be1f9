/*
 * Moves barcode batch data from staging tables (the "_InProgress" sets) into the main tables, and
 * deletes resources and batches from either set, through Entity Framework contexts. Most entry
 * methods open their own unit of work with Database.NewUOW, pass that context to private helpers
 * that only queue adds and deletes, and call SaveChanges once at the end, so a helper's work is
 * written only by its caller's save. Cascading deletes run child-first: association values,
 * associations, data-class column values, data classes, the resource, and last the batch. Deleting
 * a line item can also remove its parent receiving slip once every sibling line item's column
 * values are pending deletion in the same context. Conflict lists come from a typed table adapter
 * on a separate context connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brareza.NS.ContextManagement;
using ValmeVel.Barcode.SMPIntegration.DAL.BatchConflictManagerDataSetTableAdapters;
using Brareza.Diagnostics.Logging;
using System.Data.Entity;
using Brareza.NS.ItemManagement;
using Brareza.Common.Collections.Generic;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    public partial class BatchConflictManagerDAL
    {
        /// <summary>
        /// Replaces any staged row for this batch and resource with a new one. The cascade delete
        /// and the add are written by the single SaveChanges, so the database never holds the old
        /// and new rows at once.
        /// </summary>
        internal static void AddResourceToInProgressBatchTable(Guid batchId, Guid resourceGuid, Guid resourceTypeGuid, string name, byte action)
        {
            using (var db = Database.NewUOW())
            {
                // Only the batch and resource pair is matched, so the same resource staged in
                // another batch is left alone.
                bool exists = db.BarcodeResource_InProgress.Where(x => x.BatchGuid == batchId && x.ResourceGuid == resourceGuid).Count() > 0;
                if (exists)
                {
                    CascadeDeletesAllEntriesForResourceFromInProgressBatchTables(db, batchId, resourceGuid); //try to delete the item before adding it.
                }

                // OwnerNS starts as null here and is carried unchanged into BarcodeResource when
                // the batch is committed.
                var inProgressResource = new BarcodeResource_InProgress() { BatchGuid = batchId, ResourceGuid = resourceGuid, ResourceTypeGuid = resourceTypeGuid, Name = name, Action = action, OwnerNS = null };
                db.AddToBarcodeResource_InProgress(inProgressResource);

                db.SaveChanges();
            }
        }

        /// <summary>
        /// Queues deletion of every staged row for one resource in one batch, without saving. Child
        /// rows go before their parents so the save does not break foreign keys.
        /// </summary>
        private static void CascadeDeletesAllEntriesForResourceFromInProgressBatchTables(BCESSMPDBEntities db, Guid batchGuid, Guid resourceGuid)
        {
            IQueryable<BarcodeAssociation_InProgress> BarcodeAssociation_InProgressTemp = db.BarcodeAssociation_InProgress.Where(x => x.BatchGuid == batchGuid && x.ResourceGuid == resourceGuid);
            // Association instance ids link the association rows to their values. They are read
            // now, before any deletes are queued.
            List<Int64> assocsGuids = BarcodeAssociation_InProgressTemp.Select(x => x.InstanceId).ToList();
            // The whole staged value table is loaded and then filtered in memory by the collected
            // ids.
            var bavs = db.BarcodeAssociationValue_InProgress
                .ToList()
                .Where(x => assocsGuids.Contains(x.AssociationInstanceId));

            IQueryable<BarcodeDataClass_InProgress> BarcodeDataClass_InProgressTemp1 = db.BarcodeDataClass_InProgress.Where(x => x.BatchGuid == batchGuid && x.ResourceGuid == resourceGuid);
            IQueryable<BarcodeDataClass_InProgress> BarcodeDataClass_InProgressTemp = db.BarcodeDataClass_InProgress.Where(x => x.BatchGuid == batchGuid && x.ResourceGuid == resourceGuid);
            List<Int64> dcsGuids = BarcodeDataClass_InProgressTemp.Select(x => x.InstanceId).ToList();
            var bdccs = db.BarcodeDataClassColumnValue_InProgress.ToList().Where(x => dcsGuids.Contains(x.DataClassInstanceId));

            var BarcodeResource_InProgressTemp = db.BarcodeResource_InProgress.Where(x => x.BatchGuid == batchGuid && x.ResourceGuid == resourceGuid);

            // Deletion order matters: values before associations, column values before data
            // classes, and the resource row last.
            bavs.ToList().ForEach(item => db.DeleteObject(item));
            BarcodeAssociation_InProgressTemp.ToList().ForEach(item => db.DeleteObject(item));
            bdccs.ToList().ForEach(item => db.DeleteObject(item));
            BarcodeDataClass_InProgressTemp.ToList().ForEach(item => db.DeleteObject(item));
            BarcodeResource_InProgressTemp.ToList().ForEach(item => db.DeleteObject(item));
        }

        /// <summary>
        /// Deletes every listed resource from the main tables in one context with one save, so
        /// either all of them are written or none are. With deleteLineItemDetail true, line items
        /// may also pull in their parent receiving slips, as the loop builds up pending deletions.
        /// </summary>
        internal static void DeleteAllResourcesInBatch(Guid batchId, IEnumerable<Guid> resourceGuids, Boolean deleteLineItemDetail)
        {
            using (var db = Database.NewUOW())
            {
                // An empty sequence still reaches SaveChanges, which then has nothing to write.
                foreach (Guid it in resourceGuids)
                {
                    CascadeDeletesAllEntriesForResourceFromMainTables(db, batchId, it, deleteLineItemDetail);
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Finds the receiving slip that holds a line item. It looks for the batch line-item row
        /// whose Value equals the line item's Guid text and returns that row's ResourceGuid. It
        /// returns Guid.Empty when no row matches.
        /// </summary>
        public static Guid GetReceivingSlipFromLineItem(Guid batchGuid, Guid resourceGuid)
        {
            using (var db = Database.NewUOW())
            {
                var dbRecSlip_LineItems = GetBatchRelatedLineItems(db, batchGuid);                
                // The comparison is an exact string match against Guid.ToString(), so the stored
                // Value must use the same lowercase hyphenated form.
                var selectedLineItem = dbRecSlip_LineItems.ToList().FirstOrDefault(x => x.Value.Equals(resourceGuid.ToString()));
                if(selectedLineItem != null)
                {
                    return selectedLineItem.ResourceGuid;
                }
                return Guid.Empty;
            }
        }
        /// <summary>
        /// Only for a resource whose type is not ReceivingSlip. It queues deletion of that line
        /// item's column values under its parent slip, then lets FindandDeleteParentReceivingSlip
        /// decide whether the parent slip goes too.
        /// </summary>
        private static void DeleteDetailOfLineItemFromRecordingSlip(BCESSMPDBEntities db, Guid batchGuid, Guid resourceGuid)
        {
            string resourceGuidStr = resourceGuid.ToString();
            // The lookup is by ResourceGuid alone, in any batch. A missing resource means nothing
            // is removed.
            BarcodeResource barcodeResource = db.BarcodeResource.FirstOrDefault(x => x.ResourceGuid == resourceGuid);
            Boolean removeDetail = barcodeResource != null && barcodeResource.ResourceTypeGuid != Base.SharedData.Guids.ResourceType.ReceivingSlip;
            if (removeDetail)
            {
                var dbRecSlip_LineItems = GetBatchRelatedLineItems(db, batchGuid);
                List<RecSlip_LineItemsDetail> récSlip_LineItemsDetail = dbRecSlip_LineItems.ToList();
                int result = récSlip_LineItemsDetail.Count;
                Guid parentReceivingSlipGuid = Guid.Empty;
                if (récSlip_LineItemsDetail != null && récSlip_LineItemsDetail.Count > 0)
                {
                    // The matching row's InstanceID names the data-class instance holding this
                    // line item's column values. Its ResourceGuid is the parent receiving slip.
                    var selectedLineItem = récSlip_LineItemsDetail.FirstOrDefault(x => x.Value.Equals(resourceGuidStr));
                    if (selectedLineItem != null)
                    {
                        parentReceivingSlipGuid = selectedLineItem.ResourceGuid;
                        var retRecSlip_LineItemsDetail = dbRecSlip_LineItems.Where(x => x.ResourceGuid == parentReceivingSlipGuid);
                        var lineItemColumnValues = db.BarcodeDataClassColumnValue.Where(x => x.DataClassInstanceId == selectedLineItem.InstanceID);
                        // These deletions must be queued before the parent check, because that
                        // check reads the context's Deleted entries to see which line items are
                        // already gone.
                        foreach (var item in lineItemColumnValues.ToList())
                        {
                            db.DeleteObject(item);
                        }
                        // The query is run again to count and list every line item of the same
                        // parent slip. They become the children checked against pending deletions.
                        if (retRecSlip_LineItemsDetail != null && retRecSlip_LineItemsDetail.Count() > 0)
                        {
                            var récSlip_LineItemsDetail_Parent = retRecSlip_LineItemsDetail.ToList();
                            FindandDeleteParentReceivingSlip(db, batchGuid, parentReceivingSlipGuid, récSlip_LineItemsDetail_Parent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one line item of the receiving slip, as listed by GetLineItems,
        /// still exists as an Item. An empty set returns false.
        /// </summary>
        private static Boolean ReceivingSlipHasAnAcceptedLineItem(BCESSMPDBEntities db, Guid batchGuid, Guid receivingSlipGuid)
        {
            Set<Guid> lineItems = GetLineItems(receivingSlipGuid);
            foreach (Guid lineItem in lineItems)
            {
                if (Item.ItemExists(lineItem))
                {
                    return true;
                }
            }            
            return false;
        }

        /// <summary>
        /// Deletes the parent receiving slip only when all of its child line items are already
        /// pending deletion in this context. This includes deletions queued by earlier resources in
        /// the same DeleteAllResourcesInBatch loop, because nothing is saved until that loop ends.
        /// </summary>
        private static void FindandDeleteParentReceivingSlip(BCESSMPDBEntities db, Guid batchGuid, Guid parentReceivingSlipGuid, List<RecSlip_LineItemsDetail> listChilds)
        {
            // The ObjectStateManager holds entities marked deleted but not yet saved. Only
            // BarcodeDataClassColumnValue entries are kept.
            var deletedBarcodeDataClassColumnValues = from x in db.ObjectStateManager.GetObjectStateEntries(System.Data.Entity.EntityState.Deleted) where x.Entity is BarcodeDataClassColumnValue select x.Entity;
            if (deletedBarcodeDataClassColumnValues.Count() > 0)
            {
                // Only deleted column values with short name "c9" and a non-empty Value are
                // compared with the children's Value strings.
                var result = (from i in deletedBarcodeDataClassColumnValues.Cast<BarcodeDataClassColumnValue>() where i.ShortName == "c9" && i.Value.Length > 0 select i.Value);
                int match = 0;

                foreach (RecSlip_LineItemsDetail itItem in listChilds)
                {
                    if (result.Contains(itItem.Value))
                    {
                        match++;
                    }
                }
                // Example: a slip with three line items whose three Values are all among the
                // deleted "c9" values gives match 3 and the slip is deleted. With two of three,
                // the slip is kept.
                if (listChilds.Count() == match)
                {
                    //delete parent rec slip:
                    CascadeDeletesAllEntriesForResourceFromMainTables(db, batchGuid, parentReceivingSlipGuid, false);
                }
            }
        }

        /// <summary>
        /// Main-table counterpart of the staged cascade delete, with the same child-first order.
        /// When deleteLineItemDetail is true, the line-item detail and a possible parent slip are
        /// queued first. Nothing is saved here.
        /// </summary>
        private static void CascadeDeletesAllEntriesForResourceFromMainTables(BCESSMPDBEntities db, Guid batchGuid, Guid resourceGuid, Boolean deleteLineItemDetail)
        {
            if (deleteLineItemDetail)
            {
                DeleteDetailOfLineItemFromRecordingSlip(db, batchGuid, resourceGuid);
            }

            IQueryable<BarcodeAssociation> BarcodeAssociationTemp = db.BarcodeAssociation.Where(x => x.BatchGuid == batchGuid && x.ResourceGuid == resourceGuid);
            List<Int64> assocsGuids = BarcodeAssociationTemp.Select(x => x.InstanceId).ToList();
            var bavs = db.BarcodeAssociationValue
                .ToList()
                .Where(x => assocsGuids.Contains(x.AssociationInstanceId));

            db.BarcodeDataClass.Where(x => x.BatchGuid == batchGuid && x.ResourceGuid == resourceGuid);
            IQueryable<BarcodeDataClass> BarcodeDataClassTemp = db.BarcodeDataClass.Where(x => x.BatchGuid == batchGuid && x.ResourceGuid == resourceGuid);
            List<Int64> dcsGuids = BarcodeDataClassTemp.Select(x => x.InstanceId).ToList();
            var bdccs = db.BarcodeDataClassColumnValue.ToList().Where(x => dcsGuids.Contains(x.DataClassInstanceId));

            var BarcodeResourceTemp = db.BarcodeResource.Where(x => x.BatchGuid == batchGuid && x.ResourceGuid == resourceGuid);

            bavs.ToList().ForEach(item => db.DeleteObject(item));
            BarcodeAssociationTemp.ToList().ForEach(item => db.DeleteObject(item));
            bdccs.ToList().ForEach(item => db.DeleteObject(item));
            BarcodeDataClassTemp.ToList().ForEach(item => db.DeleteObject(item));
            BarcodeResourceTemp.ToList().ForEach(item => db.DeleteObject(item)); //must be at the end as the other tables have foreign keys constraints on it.
        }

        /// <summary>
        /// Deletes every BarcodeBatch with no BarcodeResource row pointing at it, in one save.
        /// </summary>
        internal static void DeleteAllEmptyBatches()
        {
            using (var db = Database.NewUOW())
            {
                // Reads are done at read-uncommitted isolation, so resource rows from transactions
                // not yet committed also count as keeping a batch in use.
                SMPDBModelExtensions.SetIsolationLevelReadUncomitted(db);
                List<Guid> batchGuidsInUse = db.BarcodeResource.Select(x => x.BatchGuid).Distinct().ToList();
                // All batches are loaded and filtered in memory against the distinct batch Guids
                // in use.
                var emptyBatches = db.BarcodeBatch.ToList().Where(x => !batchGuidsInUse.Contains(x.Guid));
                emptyBatches.ToList().ForEach(item => db.DeleteObject(item));
                db.SaveChanges();
            }
        }
        /// <summary>
        /// Commits every staged batch into the main tables within one context. The single
        /// SaveChanges comes after the loop, so an exception from any batch, such as one that
        /// already exists, stops the method before anything is written.
        /// </summary>
        internal static void CommitAllBatchesFromInProgressToMainTables()
        {
            using (var db = Database.NewUOW())
            {
                SMPDBModelExtensions.SetIsolationLevelReadUncomitted(db);

                List<Guid> batchGuidsInUse = db.BarcodeBatch_InProgress.Select(x => x.Guid).Distinct().ToList();

                foreach (Guid batchguid in batchGuidsInUse)
                {
                    //Let mechanism to handle doing the sanity/validation test (since that needs to do all the processing from main tables anyway)
                    CommitSingleBatchFromInProgressToMainTables(db, batchguid);
                }
                db.SaveChanges();
            }
        }
        /// <summary>
        /// Looks at the first BarcodeResource with this Guid in any batch. It returns true only
        /// when that row's type is ReceivingSlip, and false when no row is found.
        /// </summary>
        public static Boolean IsReceivingSlipRecord(Guid ResourceGuid)
        {
            using (BCESSMPDBEntities db = Database.NewUOW())
            {
                var barcodeResource = db.BarcodeResource.FirstOrDefault(x => x.ResourceGuid == ResourceGuid);
                if (barcodeResource != null)
                {
                    if (barcodeResource.ResourceTypeGuid == Base.SharedData.Guids.ResourceType.ReceivingSlip)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Copies one staged batch and all its rows into the main tables, then queues the staged
        /// rows for deletion. It only adds to the given context, so the caller must call
        /// SaveChanges. Committed rows start with Accepted false, Conflicts null, Conflict 0 and
        /// Exists false.
        /// </summary>
        public static void CommitSingleBatchFromInProgressToMainTables(BCESSMPDBEntities db, Guid batchGuid)
        {
            // This check reads the database, not the context, so a batch added earlier in the same
            // context but not yet saved is not detected here.
            if (db.BarcodeBatch.Where(x => x.Guid == batchGuid).Count() > 0)
            {
                throw new ApplicationException(string.Format("CommitSingleBatchFromInProgressToMainTables, Batch already exists Guid: {0}", batchGuid));
            }

            try
            {
                // First throws when the staged batch row is missing, so no partial copy is queued.
                var inProgressBatch = db.BarcodeBatch_InProgress.First(x => x.Guid == batchGuid);
                var batch = new BarcodeBatch()
                {
                    Guid = inProgressBatch.Guid,
                    DeviceId = inProgressBatch.DeviceId,
                    DeviceName = inProgressBatch.DeviceName,
                    UserId = inProgressBatch.UserId,
                    DateUploaded = inProgressBatch.DateUploaded,
                    Accepted = false,
                    Conflicts = null,
                    ProfileGuid = inProgressBatch.ProfileGuid
                };
                db.AddToBarcodeBatch(batch);

                foreach (var r in db.BarcodeResource_InProgress.Where(x => x.BatchGuid == batchGuid))
                {
                    var resource = new BarcodeResource
                        {
                            BatchGuid = batchGuid,
                            ResourceGuid = r.ResourceGuid,
                            ResourceTypeGuid = r.ResourceTypeGuid,
                            OwnerNS = r.OwnerNS,
                            Name = r.Name,
                            Action = r.Action,
                            Conflict = 0,
                            Exists = false
                        };

                    db.AddToBarcodeResource(resource);
                }

                foreach (var tmp in db.BarcodeDataClass_InProgress.Where(x => x.BatchGuid == batchGuid))
                {
                    var dataClass = new BarcodeDataClass()
                    {
                        InstanceId = tmp.InstanceId,
                        BatchGuid = tmp.BatchGuid,
                        ResourceGuid = tmp.ResourceGuid,
                        DataClassGuid = tmp.DataClassGuid,
                        Action = tmp.Action,
                        Conflict = 0,
                        Exists = false
                    };

                    db.AddToBarcodeDataClass(dataClass);

                    foreach (var tmpColVal in db.BarcodeDataClassColumnValue_InProgress.Where(y => y.DataClassInstanceId == tmp.InstanceId))
                    {

                        var dataClassColVal = new BarcodeDataClassColumnValue
                        {
                            DataClassInstanceId = tmpColVal.DataClassInstanceId,
                            ShortName = tmpColVal.ShortName,
                            Value = tmpColVal.Value,
                            Hash = tmpColVal.Hash
                        };
                        db.AddToBarcodeDataClassColumnValue(dataClassColVal);
                    }
                }

                foreach (var tmp in db.BarcodeAssociation_InProgress.Where(x => x.BatchGuid == batchGuid))
                {

                    var association = new BarcodeAssociation()
                    {
                        InstanceId = tmp.InstanceId,
                        BatchGuid = tmp.BatchGuid,
                        ResourceGuid = tmp.ResourceGuid,
                        AssociationGuid = tmp.AssociationGuid,
                        Action = tmp.Action,
                        Conflict = 0
                    };
                    db.AddToBarcodeAssociation(association);

                    foreach (var tmpAssoc in db.BarcodeAssociationValue_InProgress.Where(y => y.AssociationInstanceId == tmp.InstanceId))
                    {
                        var associationVal = new BarcodeAssociationValue
                        {
                            AssociationInstanceId = tmpAssoc.AssociationInstanceId,
                            ChildResourceGuid = tmpAssoc.ChildResourceGuid
                        };
                        db.AddToBarcodeAssociationValue(associationVal);
                    }
                }


                // The staged rows are only marked deleted here. The copies and the deletions are
                // written together by the caller's save.
                DeleteBatchFromInProgressTables(db, batchGuid);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Queues deletion of every staged row of a batch, with children before parents and the
        /// batch row last. Nothing is saved here.
        /// </summary>
        private static void DeleteBatchFromInProgressTables(BCESSMPDBEntities db, Guid batchGuid)
        {
            try
            {
                IQueryable<BarcodeAssociation_InProgress> BarcodeAssociation_InProgressTemp = db.BarcodeAssociation_InProgress.Where(x => x.BatchGuid == batchGuid);
                List<Int64> assocsGuids = BarcodeAssociation_InProgressTemp.Select(x => x.InstanceId).ToList();
                var bavs = db.BarcodeAssociationValue_InProgress
                    .ToList()
                    .Where(x => assocsGuids.Contains(x.AssociationInstanceId));

                db.BarcodeDataClass_InProgress.Where(x => x.BatchGuid == batchGuid);
                IQueryable<BarcodeDataClass_InProgress> BarcodeDataClass_InProgressTemp = db.BarcodeDataClass_InProgress.Where(x => x.BatchGuid == batchGuid);
                List<Int64> dcsGuids = BarcodeDataClass_InProgressTemp.Select(x => x.InstanceId).ToList();
                var bdccs = db.BarcodeDataClassColumnValue_InProgress.ToList().Where(x => dcsGuids.Contains(x.DataClassInstanceId));


                var BarcodeResource_InProgressTemp = db.BarcodeResource_InProgress.Where(x => x.BatchGuid == batchGuid);
                var BarcodeBatch_InProgressTemp = db.BarcodeBatch_InProgress.Where(x => x.Guid == batchGuid);

                bavs.ToList().ForEach(item => db.DeleteObject(item));
                BarcodeAssociation_InProgressTemp.ToList().ForEach(item => db.DeleteObject(item));
                bdccs.ToList().ForEach(item => db.DeleteObject(item));
                BarcodeDataClass_InProgressTemp.ToList().ForEach(item => db.DeleteObject(item));
                BarcodeResource_InProgressTemp.ToList().ForEach(item => db.DeleteObject(item));
                BarcodeBatch_InProgressTemp.ToList().ForEach(item => db.DeleteObject(item));
            }
            catch (Exception excp)
            {
                throw excp;
            }
        }
        /// <summary>
        /// Fills the typed ConflictingBatchesForResource table for one resource, using the
        /// connection of the current DatabaseContext. The table is filled before the context is
        /// disposed.
        /// </summary>
        public static BatchConflictManagerDataSet.ConflictingBatchesForResourceDataTable GetConflictingBatchesForResource(Guid resourceId)
        {
            try
            {
                using (Brareza.NS.ContextManagement.DatabaseContext context = Brareza.NS.ContextManagement.DatabaseContext.GetContext())
                {
                    var adapter = new ConflictingBatchesForResourceTableAdapter();
                    // The adapter needs a SqlConnection, so the context's connection is cast. A
                    // connection of another type throws here and is then logged.
                    adapter.Connection = (System.Data.SqlClient.SqlConnection)context.Connection;
                    return adapter.GetData(resourceId);
                }
            }
            catch (Exception exc)
            {
                EventLog.ReportException("Could not calculate the list of all conflicting batches for the specified resource from the batch conflict tables.", exc);
                // Bare throw rethrows the original exception with its stack trace after it has
                // been logged.
                throw;
            }
        }
        /// <summary>
        /// One line-item row from GetBatchRelatedLineItems. InstanceID is the data-class instance
        /// whose column values get deleted, Value holds the line item's Guid text, and ResourceGuid
        /// is the owning receiving slip.
        /// </summary>
        internal class RecSlip_LineItemsDetail
        {
            public long InstanceID { get; set; }
            public string Value { get; set; }
            public Guid ResourceGuid { get; set; }
            public string ShortName { get; set;  }
        }
    }
}

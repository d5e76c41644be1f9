using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.Resource;
using ValmeVel.Barcode.SMPIntegration.DAL;
using ValmeVel.Barcode.Sync.Actions;
using ValmeVel.Barcode.SyncConflicts;
using System;
using System.Data;
using System.Linq;

namespace ValmeVel.GridProviders
{
    public class ResourceDetailsGridDataProvider : SimpleGridProvider
    {
        private readonly BatchConflictManager _batchConflictManager;
        private readonly Guid _resourceGuid = Guid.Empty;

        /// <summary>
        /// A list of Batch Guids (the BatchIDs used here in Solution)
        /// that are associated with the specified resource.
        /// </summary>
        public Brareza.Common.Collections.Generic.Set<Guid> BatchIDs { get; private set; }

        /// <summary>
        /// Constructs a ResourceDetailsGridDataProvider for the specified resource
        /// </summary>
        /// <param name="batchConflictManager">Batch conflict manager</param>
        /// <param name="resourceGuid">Guid of the Resource whose historical record should put into the resulting datatable</param>
        public ResourceDetailsGridDataProvider(BatchConflictManager batchConflictManager, Guid resourceGuid)
        {
            _batchConflictManager = batchConflictManager;
            _resourceGuid = resourceGuid;
        }

        /// <summary>
        /// Adds all batches uploaded for the resource to a DataTable
        /// </summary>
        public override DataTable GetDataTable()
        {
            BatchConflictManagerDataSet.ConflictingBatchesForResourceDataTable conflictingBatchesTable =
                BatchConflictManagerDAL.GetConflictingBatchesForResource(_resourceGuid);

            BatchConflictManagerDataSet.ResourceDetailsGridEntryDataTable returnedTable =
                new BatchConflictManagerDataSet.ResourceDetailsGridEntryDataTable();

            foreach (BatchConflictManagerDataSet.ConflictingBatchesForResourceRow row in conflictingBatchesTable)
            {
                // These are resource string keys, looked up under an empty Guid, not literal
                // values for the cell.
                string conflict = row.Conflicts > 0 ? "truestring" : "falsestring";
                string conflictString = StringManager.GetString(Guid.Empty, conflict);

                returnedTable.AddResourceDetailsGridEntryRow(row.BatchGuid, row.DateUploaded,
                                                             row.UserId, row.DeviceName, conflictString);
            }

            // A row with an empty batch Guid and the item's modified date stands for the server's
            // own record. It is added only when the item loads as a ResourceItem.
            ResourceItem ri = Item.GetItem(_resourceGuid) as ResourceItem;
            if (ri != null)
            {   
                returnedTable.AddResourceDetailsGridEntryRow(Guid.Empty, ri.ModifiedDate,
                                                             "Notification Server", "", "");
            }
            // BatchIDs also holds Guid.Empty whenever the server row was added.
            ResetListOfBatchIds(returnedTable);
            return returnedTable;
        }

        private void ResetListOfBatchIds(BatchConflictManagerDataSet.ResourceDetailsGridEntryDataTable newBatchIDsTable)
        {
            Brareza.Common.Collections.Generic.Set<Guid> batchIDs = new Brareza.Common.Collections.Generic.Set<Guid>();
            batchIDs.AddRange(newBatchIDsTable.Select(x => x._BatchGuid));
            BatchIDs = batchIDs;
        }
    }
}

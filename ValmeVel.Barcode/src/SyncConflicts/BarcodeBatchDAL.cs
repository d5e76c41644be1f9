/*
 * Finds every other batch that shares at least one barcode resource with a given batch. It runs
 * one database query through a short-lived unit of work.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using Brareza.NS;
using Brareza.NS.ResourceManagement;


using Brareza.Resource;
using ValmeVel.Barcode.SMPIntegration;
using Brareza.Common.Collections;
using Brareza.Common.Collections.Generic;

namespace ValmeVel.Barcode.SyncConflicts
{
    public class BarcodeBatchDAL
    {
        public static ISet<Guid> GetRelatedBatches(Guid primaryBatchId)
        {
            using (BCESSMPDBEntities dataContext = Database.NewUOW())
            {
                Set<Guid> relatedBatchesSet = new Set<Guid>();
                // This query is not run here. It is built into the next query as a subquery.
                var resGuidsOfRelatedBatches = dataContext.BarcodeResource.Where(x => x.BatchGuid == primaryBatchId).Select(x => x.ResourceGuid);
                // Distinct runs on whole rows before the batch id is taken, so the list can still
                // hold repeated ids. The set removes them.
                var relatedBatches = dataContext.BarcodeResource.Where(x => (from y in resGuidsOfRelatedBatches where y.Equals(x.ResourceGuid) select y).Count() > 0).Distinct().Select(x => x.BatchGuid).ToList();
                // The given batch always shares its own resources, so it is removed from the
                // result.
                relatedBatches.RemoveAll(x => x == primaryBatchId);
                relatedBatchesSet.AddRange(relatedBatches);
                return relatedBatchesSet;
            }
        }
    }
}

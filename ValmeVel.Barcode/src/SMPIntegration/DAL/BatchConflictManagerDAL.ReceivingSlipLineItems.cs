/*
 * The receiving slip side of the batch tables: the line items a slip was uploaded with.
 */
using System;
using System.Linq;
using Brareza.Common.Collections.Generic;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    public partial class BatchConflictManagerDAL
    {
        /// <summary>
        /// Short name of the received line items column that holds the line item's resource Guid.
        /// </summary>
        private const string LineItemResourceColumn = "c9";

        /// <summary>
        /// The received line item rows of the batch: each row's data-class instance, the line item
        /// resource Guid it holds and the receiving slip it belongs to.
        /// </summary>
        private static IQueryable<RecSlip_LineItemsDetail> GetBatchRelatedLineItems(BCESSMPDBEntities db, Guid batchGuid)
        {
            return from dc in db.BarcodeDataClass
                   join v in db.BarcodeDataClassColumnValue on dc.InstanceId equals v.DataClassInstanceId
                   where dc.BatchGuid == batchGuid && dc.DataClassGuid == Base.SharedData.Guids.DataClass.ReceivedLineItems && v.ShortName == LineItemResourceColumn
                   select new RecSlip_LineItemsDetail { InstanceID = dc.InstanceId, Value = v.Value, ResourceGuid = dc.ResourceGuid, ShortName = v.ShortName };
        }

        /// <summary>
        /// The line item resources uploaded under the receiving slip, from any batch.
        /// </summary>
        public static Set<Guid> GetLineItems(Guid receivingSlipResourceGuid)
        {
            using (var db = Database.NewUOW())
            {
                var values = (from dc in db.BarcodeDataClass
                              join v in db.BarcodeDataClassColumnValue on dc.InstanceId equals v.DataClassInstanceId
                              where dc.ResourceGuid == receivingSlipResourceGuid && dc.DataClassGuid == Base.SharedData.Guids.DataClass.ReceivedLineItems && v.ShortName == LineItemResourceColumn
                              select v.Value).ToList();
                return new Set<Guid>(values.Where(x => !string.IsNullOrEmpty(x)).Select(x => new Guid(x)));
            }
        }
    }
}

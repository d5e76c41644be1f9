/*
 * Deletes rows from the BarcodeDeviceManifest table, either those of one process or all of them,
 * each with a SQL statement run through Database.ExecuteSQL inside a fresh database context.
 */
using System;
using Brareza.NS.ContextManagement;
using ValmeVel.Barcode.SMPIntegration;

namespace ValmeVel.Barcode.SyncProfiles
{
    public class BarcodeDeviceManifestDAL
    {
        public static void RemoveBarcodeDeviceManifestRowsForProcessId(Guid processId)
        {
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                // The Guid is formatted into the statement text as a quoted literal, e.g.
                // ProcessGuid = '<guid>'.
                var sql = string.Format("Delete from {0} where {1} = '{2}'", "BarcodeDeviceManifest", "ProcessGuid", processId);
                Database.ExecuteSQL(sql, context, false);
            }
        }

        public static void ResetBarcodeDeviceManifestTable()
        {
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                // Has no WHERE clause, so every row is removed.
                var sql = string.Format("Delete from {0}", "BarcodeDeviceManifest");
                Database.ExecuteSQL(sql, context, false);
            }
        }
    }
}

using System;
using Brareza.NS.Logging;
using System.Data.SqlClient;
using Brareza.Database;

using ValmeVel.Barcode.Common;
using ValmeVel.Barcode.Synchronization.Command;
using ValmeVel.Barcode.SMPIntegration;

namespace ValmeVel.Barcode.Synchronization.SyncDAL
{
    internal class UploadUnknownBarcodesDAL
    {
        /// <summary>
        /// Sends an unknown barcode scan to the database.
        /// </summary>
        /// <param name="userName">The user that scanned the barcode.</param>
        /// <param name="scanId">The barcode that was scanned.</param>
        /// <param name="lastScanDate">The date the barcode was scanned.</param>
        public static void AddAuditToDB(string userName, string scanId, DateTime lastScanDate)
        {
            try
            {
                // Uses a separate unit of work, so this row does not take part in any caller's
                // transaction.
                using (BCESSMPDBEntities conn = ValmeVel.Barcode.SMPIntegration.Database.NewUOW())
                {
                    conn.SetIsolationLevelReadUncomitted();
                    var resource = new Inv_Barcode_Audit_Unknown
                    {
                        C_ResourceGuid = Guid.Empty,
                        Username = userName,
                        Barcode = scanId,
                        ScanDate = lastScanDate,
                    };
                    conn.AddToInv_Barcode_Audit_Unknown(resource);
                    conn.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Every failure is wrapped in one localized message, with the original kept as the
                // inner exception.
                throw new Exception(Resource.UploadUnknownBarcodesExceptionFailedToAddUnknownAudit, ex);
            }
        }
    }
}

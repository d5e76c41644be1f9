/*
 * Stores RFID audit scans. For each item handed over by UploadAuditSynchronization, it reads
 * optional res and loc Guids from the item node. It then writes one audit detail row with the base
 * class's user name, val and date, and commits that row in its own database transaction.
 */
using System;
using System.Xml;

using Brareza.Database;
using Brareza.NS.ContextManagement;

using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.SMPIntegration.DAL;
using ValmeVel.Barcode.Base.Utilities;

namespace ValmeVel.Barcode.Synchronization.Command
{
    /// <summary>
    /// Upload RFID Audit  
    /// </summary>
    public class UploadRFIDAudit : UploadAuditSynchronization
    {
        /// <summary>
        /// Hold the Guids parsed from the current item. They are reassigned on every item and are
        /// Guid.Empty when the attribute is empty or absent.
        /// </summary>
        private Guid m_res = Guid.Empty;
        private Guid m_loc = Guid.Empty;

        protected override string CommandName
        {
            get { return "UploadRFIDAudit"; }
        }
        protected override string CommandDescription
        {
            get { return "Upload RFID audit data"; }
        }
        protected override string AuditType
        {
            get { return "rfid"; }
        }

        protected override void ExecuteAuditCommand()
        {
            string isValid;
            using (DatabaseContext context = DatabaseContext.GetContext(true, System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    string resValue = ((XmlElement)m_itemNode).GetAttribute("res");
                    Guid guidRes = Guid.Empty;
                    // GetAttribute returns an empty string for a missing attribute, so res="" and
                    // no res at all both become Guid.Empty. Any other text must parse as a Guid,
                    // or the item fails.
                    if (resValue == string.Empty || GuidHelper.TryParse(resValue, out guidRes))
                    {
                        m_res = guidRes;
                    }
                    else
                    {
                        throw new ApplicationException("XmlNode [sync/data/audit], Xml Attribute 'res' is an invalid Guid type");
                    }

                    // Unlike UploadLocationAudit, which requires loc, this command accepts an
                    // empty or missing loc and stores it as Guid.Empty.
                    resValue = ((XmlElement)m_itemNode).GetAttribute("loc");
                    guidRes = Guid.Empty;
                    if (resValue == string.Empty || GuidHelper.TryParse(resValue, out guidRes))
                    {
                        m_loc = guidRes;
                    }
                    else
                    {
                        throw new ApplicationException("XmlNode [sync/data/audit], Xml Attribute 'loc' is an invalid Guid type");
                    }

                    AddRFIDAuditToDB(m_res, m_userName, m_val, m_date, m_loc, context);
                    // Each item commits separately, so when a later item throws, the rows from
                    // earlier items stay in the database.
                    context.Commit();
                    isValid = "true";
                }
                catch
                {
                    // Any failure, including an invalid Guid or a false result from the DAL, rolls
                    // back this item's transaction before the exception propagates.
                    context.Rollback();
                    throw;
                }
            }


            // This is set once per item, so after the loop the response is the "true" from the
            // last item.
            ResponseXml = isValid;
        }

        #region Database Calls

        /// <summary>
        /// Sends an RFID audit to the database.
        /// </summary>
        /// <param name="resourceId">The scanned resource.</param>
        /// <param name="userName">The user that soft scanned the resource.</param>
        /// <param name="sScanId">The method or tool used to scan the resource.</param>
        /// <param name="lastScanDate">The date the resource was scanned.</param>
        /// <param name="locationId">The location where the resource was scanned.</param>
        /// <param name="context">The IDatabaseContext to use for this transaction.</param>
        private void AddRFIDAuditToDB(Guid resourceId, string userName, string sScanId, DateTime lastScanDate, Guid locationId, IDatabaseContext context)
        {
            bool bAdded = AuditUploadDAL.AddAuditDetailRow(context, resourceId, locationId, lastScanDate, userName, sScanId);
            if (!bAdded)
            {
                throw new Exception(Resource.UploadRFIDAuditExceptionFailedToAddRFIDAudit);
            }
        }

        #endregion
    }
}

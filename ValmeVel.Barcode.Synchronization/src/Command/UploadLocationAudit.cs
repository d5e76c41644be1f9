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
    /// Summary description for UploadLocationAudit.
    /// </summary>
    public class UploadLocationAudit: UploadAuditSynchronization
    {
        /// <summary>
        /// Handles items of type "location", storing one audit row per item in its own transaction.
        /// </summary>
        private Guid m_res = Guid.Empty;
        private Guid m_loc = Guid.Empty;

        protected override string CommandName
        {
            get { return "UploadLocationAudit"; }
        }
        protected override string CommandDescription
        {
            get { return "Upload location audit data"; }
        }
        protected override string AuditType
        {
            get { return "location"; }
        }

        protected override void ExecuteAuditCommand()
        {
            string isValid;
            // Each item opens its own transaction, so a failure rolls back only that item.
            using (DatabaseContext context = DatabaseContext.GetContext(true, System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // NOTE the following equality check checks for = String.Empty
                    // The is following code we know that the res attr is either a valid guid or an empty string, which is validated later
                    string resValue = ((XmlElement)m_itemNode).GetAttribute("res");
                    Guid guidRes = Guid.Empty;
                    // An empty 'res' is accepted and stored as Guid.Empty; any other text must
                    // parse as a Guid.
                    if (resValue == string.Empty || GuidHelper.TryParse(resValue, out guidRes))
                    {
                        m_res = guidRes;
                    }
                    else
                    {
                        throw new ApplicationException("XmlNode [sync/data/audit], Xml Attribute 'res' is an invalid Guid type");
                    }

                    isValid = BarcodeXml.IsAttributeValid(m_itemNode, "loc", BarcodeXmlAttributeType.String);
                    if (!String.IsNullOrEmpty(isValid))
                    {
                        throw new ApplicationException("XmlNode [sync/data/audit], " + isValid);
                    }
                    // Unlike 'res', 'loc' must be a parseable Guid; an empty value makes the Guid
                    // constructor throw, and the row is rolled back.
                    m_loc = new Guid(((XmlElement)m_itemNode).GetAttribute("loc"));

                    AddLocationAuditToDB(m_res, m_userName, m_val, m_date, m_loc, context);
                    context.Commit();
                    isValid = "true";
                }
                catch
                {
                    // The exception is rethrown after rollback so the caller sees the failure.
                    context.Rollback();
                    throw;
                }
            }


            // Only the last item's result remains as the response.
            ResponseXml = isValid;
        }

        #region Database Calls

        /// <summary>
        /// Sends a location audit to the database.
        /// </summary>
        /// <param name="resourceId">The scanned resource.</param>
        /// <param name="userName">The user that soft scanned the resource.</param>
        /// <param name="sScanId">The method or tool used to scan the resource.</param>
        /// <param name="lastScanDate">The date the resource was scanned.</param>
        /// <param name="locationId">The location where the resource was scanned.</param>
        /// <param name="context">The IDatabaseContext to use for this transaction.</param>
        private void AddLocationAuditToDB(Guid resourceId, string userName, string sScanId, DateTime lastScanDate, Guid locationId, IDatabaseContext context)
        {
            // A false return is turned into an exception so the transaction is rolled back.
            bool bAdded = AuditUploadDAL.AddAuditDetailRow(context, resourceId, locationId, lastScanDate, userName, sScanId);
            if (!bAdded)
            {
                throw new Exception(Resource.UploadLocationAuditExceptionFailedToAddLocationAudit);
            }
        }

        #endregion
    }
}

/*
 * Records scans of barcodes that could not be matched. For each audit item of type "unknown", it
 * stores the user, the item's val as the barcode and the item's date through
 * UploadUnknownBarcodesDAL, which saves a row with an empty resource Guid.
 */
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.Synchronization.SyncDAL;
using ValmeVel.Barcode.Base.CodeQuality;


namespace ValmeVel.Barcode.Synchronization.Command
{
    /// <summary>
    /// Summary description for UploadUnknownBarcodes.
    /// </summary>
    public class UploadUnknownBarcodes : UploadAuditSynchronization
    {
        protected override string CommandName
        {
            get { return "UploadUnknownBarcodes"; }
        }
        protected override string CommandDescription
        {
            get { return "Upload unknown barcode scanned data"; }
        }
        protected override string AuditType
        {
            get { return "unknown"; }
        }
        #region Command call

        protected override void ExecuteAuditCommand()
        {
            // Each item is saved in its own unit of work, so items before a failing one stay
            // saved. A DAL failure surfaces as an Exception that wraps the original one.
            UploadUnknownBarcodesDAL.AddAuditToDB(m_userName, m_val, m_date);

            ResponseXml = "true";
        }
        #endregion
    }
}

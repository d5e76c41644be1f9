/*
 * Closes an upload session. It commits the batch that UploadResources chunks built up in the
 * session's BatchConflictManager, if one is in progress, and removes that manager from the
 * session. It answers "true" either way.
 */
namespace ValmeVel.Barcode.Synchronization.Command
{
    /// <summary>
    /// Summary description for UploadComplete.
    /// </summary>
    public class UploadComplete: UploadSynchronization
    {
        protected override string CommandName
        {
            get { return "UploadComplete"; }
        }
        protected override string CommandDescription
        {
            get { return "Commits uploaded resources to the Notification server"; }
        }
        #region Command call

        protected override void ExecuteCommand()
        {
            CommitUploadBatch();

            ResponseXml = "true";
        }
        #endregion
    }
}

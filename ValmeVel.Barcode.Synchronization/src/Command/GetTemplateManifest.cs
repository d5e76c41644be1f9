/*
 * Answers a download-synchronization request with the templates selected in the requested profile:
 * one t per standard template, then one per custom template, under a ts root, encoded as a single
 * chunk. The work runs in a read-uncommitted database context that is committed on success and
 * rolled back before the exception is rethrown.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;
using Brareza.NS.ContextManagement;

namespace ValmeVel.Barcode.Synchronization.Command
{
	/// <summary>
	/// This class gets Template manifests to create XPDs from.
	/// </summary>
    public class GetTemplateManifest : DownloadSynchronization
    {
        # region Properties

        /// <summary>
        /// The Name of the Command: GetTemplateManifest."/>.
        /// </summary>
        protected override string CommandName
        {
            get
            {
                return "GetTemplateManifest";
            }
        }

        /// <summary>
        /// Gets the command description.
        /// </summary>
        /// <value>The command description.</value>
        /// <returns>Returns the Command Description.</returns>
        protected override string CommandDescription
        {
            get { return "Get Template Manifest"; }
        }
        #endregion


        #region Overrides
        /// <summary>
        /// Executes the GetTemplateManifest synchronization command.
        /// </summary>
        protected override void ExecuteCommand()
        {
            string xmlResponse = "";

            using (DatabaseContext dbContext = DatabaseContext.GetContext(true, System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    //Build the xml for the sync profile

                    BarcodeSyncProfile profile = RequestedProfile;

                    XmlDocument xmlDoc = new XmlDocument();
                    XmlElement xmlTemplateNode = xmlDoc.CreateElement("ts");
                    xmlDoc.AppendChild(xmlTemplateNode);

                    // Standard templates come before custom ones; a guid in both lists yields two
                    // t elements.
                    foreach ( Guid templateGuid in profile.Model.SelectedStandardTemplates )
                    {
                        // Don't export RFID audit template to handheld - they don't have RFIDScanner2 module
                        if( ( templateGuid == SyncProfileHelper.RFID_AUDIT_TEMPLATE ) && ( ( ClientPlatform == ClientPlatform.HTC_WM6 ) || ( ClientPlatform == ClientPlatform.Motorola_WM6 ) ) )
                        {
                            continue;
                        }
                        XmlElement t = xmlDoc.CreateElement("t");
                        t.SetAttribute("guid", templateGuid.ToString());
                        xmlTemplateNode.AppendChild(t);
                    }

                    foreach (Guid templateGuid in profile.Model.SelectedCustomTemplates)
                    {
                        XmlElement t = xmlDoc.CreateElement("t");
                        t.SetAttribute("guid", templateGuid.ToString());
                        xmlTemplateNode.AppendChild(t);
                    }

                    xmlResponse = Chunk.Encode(xmlDoc.OuterXml);
                    // Commits only after the response has been encoded, so a failure in building
                    // or encoding it goes to the rollback.
                    dbContext.Commit();
                }
                catch
                {
                    dbContext.Rollback();
                    throw;
                }
                // Reached only without an exception, so ResponseXml is left untouched when the
                // command fails.
                ResponseXml = xmlResponse;
            }
        }

        #endregion
    }
}

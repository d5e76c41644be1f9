/*
 * Runs a step-by-step wizard that uploads a license file, checks it, shows its contents for
 * confirmation and then imports it. When Next is pressed on the upload step, the file is read as
 * UTF-8 and checked by LicenseFileManager. A valid file has its raw text saved in ViewState and
 * its parsed DTO in Session, and the wizard moves to the confirm step unless a license with the
 * same ID is already stored. The confirm step checks the ViewState text again before importing it
 * and moving to the finish step. A failed check leads to the invalid step, whose Previous button
 * returns to upload, and Cancel is passed to the host through BackButtonClicked.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using ValmeVel.BLL;
using ValmeVel.Properties;
using ValmeVel.Common;
using ValmeVel.DAL;

namespace ValmeVel.Controls
{
    public partial class ImportWizardControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// The control is rebuilt on every request, so each request uses a new manager.
        /// </summary>
        private LicenseFileManager fileManager = new LicenseFileManager();

        /// <summary>
        /// These are the keys for ViewState and Session and the suffix for local resource lookups.
        /// For example, "ServerIDLabel" + Resource1Text gives the resource key
        /// "ServerIDLabelResource1.Text".
        /// </summary>
        private static class Constants
        {
            public static string FileContent { get { return "FileContent"; } }

            public static string LicenseFileDTO { get { return "LicenseFileDTO"; } }

            public static string Resource1Text { get { return "Resource1.Text"; } }
        }

        public event EventHandler BackButtonClicked;

        /// <summary>
        /// Both accessors go through the start step's navigation template. If FindControl returns
        /// null, reading or setting Visible throws.
        /// </summary>
        public bool StartBackButtonVisible
        {
            get
            {
                return GetStartStepBackButton().Visible;
            }
            set
            {
                GetStartStepBackButton().Visible = value;
            }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The wizard is forced to the first step only on the first request; postbacks keep the
            // step the wizard already holds.
            if (!Page.IsPostBack)
            {
                ImportLicenseFileWizard.ActiveStepIndex = 0;
            }
        }

        /// <summary>
        /// The invalid step can be reached from either the upload or the confirm step. From it,
        /// Previous always jumps back to upload so another file can be chosen.
        /// </summary>
        protected void ImportLicenseFileWizard_PreviousButtonClick(object sender, WizardNavigationEventArgs e)
        {
            if (ImportLicenseFileWizard.ActiveStep == InvalidLicenseFileStep)
            {
                ImportLicenseFileWizard.ActiveStepIndex = ImportLicenseFileWizard.WizardSteps.IndexOf(UploadFileStep);
            }
        }

        /// <summary>
        /// Holds the raw text of the last valid upload across postbacks so the confirm step can
        /// import it. validateFile resets it to "" at the start of every upload check.
        /// </summary>
        public string FileContent
        {
            get 
            {
                var result = ViewState.LoadFromViewState<string>(Constants.FileContent);

                return result;
            }
            set
            {
                ViewState.SaveToViewState(Constants.FileContent, value);
            }
        }
             
        /// <summary>
        /// Looks the button up by a '$'-separated path inside the start navigation template
        /// container.
        /// </summary>
        private Button GetStartStepBackButton()
        {
            var result = (Button)ImportLicenseFileWizard.FindControl("StartNavigationTemplateContainerID$StartBackButton");

            return result;
        }

        /// <summary>
        /// Finds the step navigation container first, then its Next button; if the container is
        /// missing, the second FindControl throws.
        /// </summary>
        private Button GetNextButton()
        {
            var result = (Button)ImportLicenseFileWizard.FindControl("StepNavigationTemplateContainerID").FindControl("StepNextButton");

            return result;
        }

        /// <summary>
        /// On the upload step, the server signature is formatted into the label's resource text. On
        /// the confirm step, Next is relabelled as Import and made visible again, because the
        /// invalid step hides it.
        /// </summary>
        protected void ImportLicenseFileWizard_ActiveStepChanged(object sender, System.EventArgs e)
        {
            if (ImportLicenseFileWizard.ActiveStep == UploadFileStep)
            {
                string serverIDSignature = ServerIDGenerator.GetSignature();

                UploadFileStepServerIDLabel.Text = string.Format(GetLocalResourceObject(UploadFileStepServerIDLabel.ID + Constants.Resource1Text).ToString(), serverIDSignature);
            }
            else if (ImportLicenseFileWizard.ActiveStep == ConfirmLicenseFileContentStep)
            {
                GetNextButton().Text = Resources.String_Import;
                GetNextButton().Visible = true;
            }
            else if (ImportLicenseFileWizard.ActiveStep == InvalidLicenseFileStep)
            {
                GetNextButton().Visible = false;
            }
        }

        /// <summary>
        /// Cancel does not move the wizard. It only raises BackButtonClicked, and only when a
        /// handler is attached.
        /// </summary>
        protected void ImportLicenseFileWizard_CancelButtonClick(object sender, System.EventArgs e)
        {
            if (this.BackButtonClicked != null)
            {
                this.BackButtonClicked.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Every outcome sets ActiveStepIndex explicitly, so the target step depends on the result
        /// rather than on the wizard's step order.
        /// </summary>
        protected void ImportLicenseFileWizard_NextButtonClick(object sender, WizardNavigationEventArgs e)
        {
            if (ImportLicenseFileWizard.ActiveStep == UploadFileStep)
            {
                string error;
                // On success, validateFile has already stored FileContent and the parsed DTO in
                // Session, and the next line reads that DTO back.
                if (validateFile(out error))
                {
                    var licenseFile = (LicenseFileDTO)Session[Constants.LicenseFileDTO];

                    // Checks for duplicates by license file ID against the stored licenses.
                    if (fileManager.GetLicenseFileByLicenseFileID(licenseFile.LicenseFileId) == null)
                    {
                        ServerIDLabel.Text = string.Format(GetLocalResourceObject(ServerIDLabel.ID + Constants.Resource1Text).ToString(), licenseFile.ServerId);
                        ClientIDLabel.Text = string.Format(GetLocalResourceObject(ClientIDLabel.ID + Constants.Resource1Text).ToString(), licenseFile.CustomerId);
                        TotlaDeviceLicensesLabel.Text = string.Format(GetLocalResourceObject(TotlaDeviceLicensesLabel.ID + Constants.Resource1Text).ToString(), licenseFile.MaxClientNumber);
                        ImportLicenseFileWizard.ActiveStepIndex = ImportLicenseFileWizard.WizardSteps.IndexOf(ConfirmLicenseFileContentStep);
                    }
                    else // License File id already exist in system!
                    {
                        ImportLicenseFileWizard.ActiveStepIndex = ImportLicenseFileWizard.WizardSteps.IndexOf(InvalidLicenseFileStep);
                        InvalidLicenseFileLabel.Text = String.Format(GetLocalResourceObject(InvalidLicenseFileLabel.ID + Constants.Resource1Text).ToString(), Resources.LicenseFileAlreadyImported);
                    }
                }
                else
                {
                    ImportLicenseFileWizard.ActiveStepIndex = ImportLicenseFileWizard.WizardSteps.IndexOf(InvalidLicenseFileStep);
                    InvalidLicenseFileLabel.Text = String.Format(GetLocalResourceObject(InvalidLicenseFileLabel.ID + Constants.Resource1Text).ToString(), error);
                }
            }
            else if (ImportLicenseFileWizard.ActiveStep == ConfirmLicenseFileContentStep)
            {
                // Stays empty when the import succeeds, so the label is then formatted with an
                // empty string.
                var errorString = "";

                try
                {
                    // The ViewState text is checked again here rather than trusting the earlier
                    // upload check.
                    var validateResult = fileManager.ValidateLicenseFileContent(FileContent);

                    if (validateResult == LicenseFileValidationResult.OK)
                    {
                        fileManager.ImportLicenseFromFileContent(FileContent);

                        ImportLicenseFileWizard.ActiveStepIndex = ImportLicenseFileWizard.WizardSteps.IndexOf(FinishStep);
                    }
                    else
                    {
                        ImportLicenseFileWizard.ActiveStepIndex = ImportLicenseFileWizard.WizardSteps.IndexOf(InvalidLicenseFileStep);
                        errorString = fileManager.GetErrorString(validateResult);
                    }
                }
                catch (KnownAppException ex)
                {
                    // A KnownAppException leaves the active step as it was and shows only its
                    // message in the invalid-file label.
                    errorString = ex.Message;
                }

                InvalidLicenseFileLabel.Text = String.Format(GetLocalResourceObject(InvalidLicenseFileLabel.ID + Constants.Resource1Text).ToString(), errorString);
            }
        }

        /// <summary>
        /// Returns false with a resource message when the posted file has zero length. Otherwise it
        /// clears FileContent and the Session DTO before validating, so a rejected upload cannot
        /// leave an earlier file's data for the confirm step.
        /// </summary>
        private bool validateFile(out string error)
        {
            if (LicenseFileUpload.PostedFile.ContentLength > 0)
            {
                var fileContent = this.GetFileContent(LicenseFileUpload.PostedFile);

                var validateResult = fileManager.ValidateLicenseFileContent(fileContent);

                bool isValid = false;
                error = null;
                FileContent = "";
                Session[Constants.LicenseFileDTO] = null;

                if (validateResult == LicenseFileValidationResult.OK)
                {
                    error = null;
                    isValid = true;
                    FileContent = fileContent;
                    // The DTO is stored only when the result is OK, which is the object the upload
                    // step then uses for its duplicate check.
                    Session[Constants.LicenseFileDTO] = fileManager.GetLicenseFileObjectFromFileContent(fileContent);
                }
                else
                {
                    error = fileManager.GetErrorString(validateResult);
                }

                return isValid;
            }
            else
            {
                error = Resources.InvalidLicenseFileFormat;

                return false;
            }
        }

        /// <summary>
        /// Reads exactly ContentLength bytes from the upload control's posted file stream and
        /// decodes them as UTF-8. Disposing the BinaryReader also closes that input stream.
        /// </summary>
        private string GetFileContent(HttpPostedFile file)
        {
            Byte[] binaryContent = null;
            using (BinaryReader binaryReader = new BinaryReader(LicenseFileUpload.PostedFile.InputStream))
            {
                binaryContent = binaryReader.ReadBytes(LicenseFileUpload.PostedFile.ContentLength);
            }
            var result = Encoding.UTF8.GetString(binaryContent);

            return result;
        }
    }
}

namespace ValmeVel.Controls
{
    public partial class ImportWizardControl
    {
        protected global::System.Web.UI.WebControls.Wizard ImportLicenseFileWizard;

        protected global::System.Web.UI.WebControls.WizardStep UploadFileStep;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.Label UploadFileStepServerIDLabel;

        protected global::System.Web.UI.WebControls.Label Label3;

        protected global::System.Web.UI.WebControls.FileUpload LicenseFileUpload;

        protected global::System.Web.UI.WebControls.WizardStep ConfirmLicenseFileContentStep;

        protected global::System.Web.UI.WebControls.Label Label4;

        protected global::System.Web.UI.WebControls.Image Image1;

        protected global::System.Web.UI.WebControls.Label Label5;

        protected global::System.Web.UI.WebControls.Label ServerIDLabel;

        protected global::System.Web.UI.WebControls.Label ClientIDLabel;

        protected global::System.Web.UI.WebControls.Label TotlaDeviceLicensesLabel;

        protected global::System.Web.UI.WebControls.WizardStep InvalidLicenseFileStep;

        protected global::System.Web.UI.WebControls.Label Label8;

        protected global::System.Web.UI.WebControls.Label Label9;

        protected global::System.Web.UI.WebControls.Label InvalidLicenseFileLabel;

        protected global::System.Web.UI.WebControls.Label Label11;

        protected global::System.Web.UI.WebControls.WizardStep FinishStep;

        protected global::System.Web.UI.WebControls.Image tickImage;

        protected global::System.Web.UI.WebControls.Label Label13;
    }
}

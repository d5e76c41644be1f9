namespace ValmeVel.Controls
{
    public partial class RedeemWizardControl
    {
        protected global::System.Web.UI.WebControls.HiddenField ImportedLicenseFileIDHiddenField;

        protected global::System.Web.UI.WebControls.Wizard RedeemWizard;

        protected global::System.Web.UI.WebControls.WizardStep EnterRedeemCodeStep;

        protected global::System.Web.UI.WebControls.Label Label2;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.TextBox RedeemTextBox;

        protected global::System.Web.UI.WebControls.Image RedemptionCodeValidationImage;

        protected global::System.Web.UI.WebControls.Label Label3;

        protected global::System.Web.UI.WebControls.WizardStep SelectMethodStep;

        protected global::System.Web.UI.WebControls.RadioButton AutomaticRadioButton;

        protected global::System.Web.UI.WebControls.RadioButton ManualRadioButton;

        protected global::System.Web.UI.WebControls.WizardStep AutomaticAttemptStep;

        protected global::System.Web.UI.WebControls.WizardStep AttemptFailedStep;

        protected global::System.Web.UI.WebControls.Label AutomaticAttemptFailedLable;

        protected global::System.Web.UI.WebControls.WizardStep CompletedStep;

        protected global::System.Web.UI.WebControls.Image tickImage;

        protected global::System.Web.UI.WebControls.Label ServerIDLable;

        protected global::System.Web.UI.WebControls.Label ClientIDLable;

        protected global::System.Web.UI.WebControls.Label TotalLicenseLable;

        protected global::System.Web.UI.WebControls.WizardStep ManualAttemptStep;

        protected global::System.Web.UI.WebControls.Label ManualAttemptRedemptionCodeLabel;

        protected global::System.Web.UI.WebControls.Label ManualAttemptServerIDLabel;

        protected global::System.Web.UI.WebControls.WizardStep EulaStep;

        protected global::System.Web.UI.WebControls.CheckBox EulaAgreedCheckBox;
    }
}

/*
 * Runs a license redemption wizard inside a web user control. The user enters a redemption code
 * and picks an automatic or manual method; the automatic path passes through the EULA step to a
 * step whose startup script receives the cleaned code and server ID. When a later postback carries
 * an __EVENTARGUMENT value, Page_Load hands it to ExecuteCommand, which jumps to the completed or
 * failed step and fills that step's labels. The Next and Previous handlers reroute navigation
 * between steps, ActiveStepChanged adjusts each step's Next button, and the manual path raises
 * ManualMethodSelected for the hosting page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using ValmeVel.Common;

namespace ValmeVel.Controls
{
    public partial class RedeemWizardControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Raised by LoadCompleted, and only when at least one handler is attached.
        /// </summary>
        public event EventHandler LicenseFileInstalled;
        /// <summary>
        /// Raised when Next is pressed on the manual step; this control does not change the step
        /// itself in that case.
        /// </summary>
        public event EventHandler ManualMethodSelected;
        
        /// <summary>
        /// Trims, upper-cases, then applies the RemoveNoiseCharsFromCodes string extension; a null
        /// or empty input is returned as it came, so callers may pass either one through.
        /// </summary>
        protected string RemoveNoiseCharacters(string serverID)
        {
            if (!String.IsNullOrEmpty(serverID))
            {
                serverID = serverID.Trim().ToUpper().RemoveNoiseCharsFromCodes();
                return serverID;
            }
            return serverID;
        }
        
        #region properties

        /// <summary>
        /// Holds the control names, session key and command tokens used by the FindControl lookups,
        /// ImportedLicenseGUID and ExecuteCommand.
        /// </summary>
        private static class Constants
        {
            public static string RedeemTextBoxControlName
            {
                // A '$'-separated naming path that FindControl follows through naming containers
                // to reach the start step's back button.
                get { return "StartNavigationTemplateContainerID$StartBackButton"; }
            }

            public static string ImportedLicenseGUID
            {
                get { return "ILG"; }
            }

            public static string RequestEventArgument
            {
                get { return "__EVENTARGUMENT"; }
            }

            public static string CommandPrefix
            {
                // Removed from the whole command string by ExecuteCommand before the command name
                // is matched.
                get { return "CMD_X_"; }
            }

            public static string CompletedCommand
            {
                // Parsed as "Completed_<guid>": after the prefix is removed, splitting on "_"
                // gives ["Completed", "<guid>"], and element 1 is the license file ID.
                get { return "Completed"; }
            }

            public static string ErrorCommand
            {
                get { return "Error"; }
            }

            public static string UnknownCommand
            {
                get { return "Unknown"; }
            }

            public static string CommandArraySeparator
            {
                // Splits Error and Unknown commands: "CMD_X_Error*_*Timeout" becomes
                // "Error*_*Timeout", then ["Error", "Timeout"], and "Timeout" is shown.
                get { return "*_*"; }
            }

            public static string ServerIDLabelControlName
            {
                get { return "ServerIDLable"; }
            }

            public static string ClientIDLabelControlName
            {
                get { return "ClientIDLable"; }
            }

            public static string TotalLicenseLabelControlName
            {
                get { return "TotalLicenseLable"; }
            }

            public static string AutomaticAttemptFailedLabelControlName
            {
                get { return "AutomaticAttemptFailedLable"; }
            }
        }

        /// <summary>
        /// Resolves the button again on every call, so each StartBackButtonVisible access does a
        /// fresh lookup.
        /// </summary>
        private Button GetStartStepBackButton()
        {
            Button backButton =
                (Button)RedeemTextBox.FindControl(Constants.RedeemTextBoxControlName);
            return backButton;
        }

        /// <summary>
        /// Lets the hosting page show or hide the back button on the start step.
        /// </summary>
        public bool StartBackButtonVisible
        {
            get { return GetStartStepBackButton().Visible; }
            set { GetStartStepBackButton().Visible = value; }
        }

        /// <summary>
        /// Passes straight through to the inner Wizard, so hosts can move to a step by its index.
        /// </summary>
        public int ActiveStepIndex
        {
            get { return RedeemWizard.ActiveStepIndex; }
            set { RedeemWizard.ActiveStepIndex = value; }
        }

        public Guid ImportedLicenseGUID
        {
            get
            {
                if (Session[Constants.ImportedLicenseGUID] != null || !String.IsNullOrEmpty(ImportedLicenseFileIDHiddenField.Value))
                {
                    return new Guid(Session[Constants.ImportedLicenseGUID].ToString());
                }
                else
                {
                    return Guid.Empty;
                }
            }
            // Stores the Guid in session state as its string form under the "ILG" key, so it lasts
            // across postbacks; the getter parses it back with new Guid.
            set
            {
                Session[Constants.ImportedLicenseGUID] = value.ToString();
            }
        }

        #endregion

        #region Event Handling and Methods

        protected override void OnPreRender(EventArgs e)
        {
            // The returned reference is discarded; the call makes the page emit the client
            // postback function, which lets a postback carry an event argument back to Page_Load.
            this.Page.ClientScript.GetPostBackEventReference(this, String.Empty);
            base.OnPreRender(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The first request always opens at step 0; later requests keep the step the Wizard
            // restored.
            if (!IsPostBack)
            {
                RedeemWizard.ActiveStepIndex = 0;
            }
            else
            {
                // A non-empty event argument on any postback is treated as a wizard command.
                if (!String.IsNullOrEmpty(Request[Constants.RequestEventArgument]))
                {
                    string command = Request[Constants.RequestEventArgument];
                    ExecuteCommand(command);
                }
            }
        }

        /// <summary>
        /// Matches case-insensitively in the order Completed, Error, Unknown; a command that
        /// matches none of the three changes nothing.
        /// </summary>
        private void ExecuteCommand(string command)
        {
            string originalCommand = command.Replace(Constants.CommandPrefix, "");
            if (originalCommand.StartsWith(Constants.CompletedCommand, StringComparison.InvariantCultureIgnoreCase))
            {
                string licenseFileID = originalCommand.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries)[1];
                // Finds the step by its position in WizardSteps instead of a fixed index, so
                // reordering steps in the markup does not change this target.
                RedeemWizard.ActiveStepIndex = RedeemWizard.WizardSteps.IndexOf(CompletedStep);
                Label serverIDLabel = (Label)CompletedStep.FindControl(Constants.ServerIDLabelControlName);
                Label clientIDLabel = (Label)CompletedStep.FindControl(Constants.ClientIDLabelControlName);
                Label totalLicenseLabel = (Label)CompletedStep.FindControl(Constants.TotalLicenseLabelControlName);
                ValmeVel.BLL.LicenseFileManager licenseFileManager = new ValmeVel.BLL.LicenseFileManager();
                // Loads the license file through the business layer by the Guid taken from the
                // command, then copies its server ID, customer ID and maximum client count into
                // the completed step's labels.
                DAL.LicenseFileDTO licenseFile = licenseFileManager.GetLicenseFileByLicenseFileID(new Guid(licenseFileID));
                serverIDLabel.Text = licenseFile.ServerId;
                clientIDLabel.Text = licenseFile.CustomerId.ToString();
                totalLicenseLabel.Text = licenseFile.MaxClientNumber.ToString();
            }
            else if (originalCommand.StartsWith(Constants.ErrorCommand, StringComparison.InvariantCultureIgnoreCase))
            {
                // StringSplitOptions.None keeps empty parts, so index 1 is always the text between
                // the first and second separators.
                string[] commandArr = originalCommand.Split(new string[] { Constants.CommandArraySeparator }, StringSplitOptions.None);
                RedeemWizard.ActiveStepIndex = RedeemWizard.WizardSteps.IndexOf(AttemptFailedStep);
                Label automaticAttemptFailedLable = (Label)AttemptFailedStep.FindControl(Constants.AutomaticAttemptFailedLabelControlName);
                // The message comes from request data, and a Label renders its Text without
                // encoding, so it is HTML-encoded here.
                automaticAttemptFailedLable.Text = Server.HtmlEncode(commandArr[1]);
            }
            else if (originalCommand.StartsWith(Constants.UnknownCommand, StringComparison.InvariantCultureIgnoreCase))
            {
                // Handled the same way as Error: the failed step shows the text after the
                // separator.
                string[] commandArr = originalCommand.Split(new string[] { Constants.CommandArraySeparator }, StringSplitOptions.None);
                RedeemWizard.ActiveStepIndex = RedeemWizard.WizardSteps.IndexOf(AttemptFailedStep);
                Label automaticAttemptFailedLable = (Label)AttemptFailedStep.FindControl(Constants.AutomaticAttemptFailedLabelControlName);
                automaticAttemptFailedLable.Text = Server.HtmlEncode(commandArr[1]);
            }
        }

        /// <summary>
        /// Any exception during the lookup, such as a missing navigation container or a control
        /// that is not a Button, gives null.
        /// </summary>
        private Button GetNextButton(WizardStepBase step)
        {
            try
            {
                var btnStepNext = (Button)step.FindControl("StepNavigationTemplateContainerID")
                            .FindControl("StepNextButton");

                return btnStepNext;
            }
            catch (Exception)
            {
                return null;
            }
        }
        delegate bool ImportLicenseFileFromWebCallDelegate(string redemptionCode, string serverID);
        /// <summary>
        /// Assigning ActiveStepIndex here picks the destination step. SelectMethodStep leads to
        /// EulaStep when Automatic is checked and to ManualAttemptStep otherwise, and EulaStep
        /// leads to AutomaticAttemptStep.
        /// </summary>
        protected void RedeemWizard_NextButtonClick(object sender, WizardNavigationEventArgs e)
        {
            if (RedeemWizard.ActiveStep == SelectMethodStep)
            {
                if (AutomaticRadioButton.Checked)
                {
                    RedeemWizard.ActiveStepIndex = RedeemWizard.WizardSteps.IndexOf(EulaStep);
                }
                else
                {
                    RedeemWizard.ActiveStepIndex = RedeemWizard.WizardSteps.IndexOf(ManualAttemptStep);
                }
            }
            else if (RedeemWizard.ActiveStep == ManualAttemptStep)
            {
                if (ManualMethodSelected != null)
                {
                    ManualMethodSelected(this, new EventArgs());
                }
            }
            else if (RedeemWizard.ActiveStep == EulaStep)
            {
                RedeemWizard.ActiveStepIndex = RedeemWizard.WizardSteps.IndexOf(AutomaticAttemptStep);
            }
        }

        /// <summary>
        /// Shows the Next button again first, then hides or relabels it according to the new step.
        /// </summary>
        protected void RedeemWizard_ActiveStepChanged(object sender, EventArgs e)
        {
            Button nextButton = GetNextButton(RedeemWizard.ActiveStep);

            if (nextButton != null)
            {
                nextButton.Visible = true;
            }

            if (RedeemWizard.ActiveStep == AutomaticAttemptStep)
            {
                nextButton.Visible = false;
                
                // The text is cleaned the same way as the server ID so that the client script gets
                // both values in the same normalized form.
                string redemptionCode = RemoveNoiseCharacters(RedeemTextBox.Text.Trim());

                string serverID = RemoveNoiseCharacters(ServerIDGenerator.GetSignature().Trim());
                
                // JavaScriptStringEncode escapes quotes and control characters, so the values stay
                // inside their single-quoted literals.
                string jsCode = "var redemptionCode='" + HttpUtility.JavaScriptStringEncode(redemptionCode) + "';" + "serverID = '" + HttpUtility.JavaScriptStringEncode(serverID) + "';";
                // Keyed by this control's type and ClientID, so the script is registered once per
                // page render; the final true wraps it in script tags.
                this.Page.ClientScript.RegisterStartupScript(GetType(), this.ClientID, jsCode, true);
            }
            else if (RedeemWizard.ActiveStep == AttemptFailedStep)
            {
                nextButton.Visible = false;
            }
            else if (RedeemWizard.ActiveStep == ManualAttemptStep)
            {
                // Previous on this step sets the text back to "Next".
                nextButton.Text = "Proceed with License File Import";
                ManualAttemptServerIDLabel.Text = ServerIDGenerator.GetSignature();
                // The code is shown upper-cased and HTML-encoded, while the server ID label gets
                // the raw signature.
                ManualAttemptRedemptionCodeLabel.Text = Server.HtmlEncode(RedeemTextBox.Text.ToUpper());
            }
        }

        /// <summary>
        /// Has the AsyncCallback signature and ignores the result; its only job is to raise
        /// LicenseFileInstalled.
        /// </summary>
        private void LoadCompleted(IAsyncResult ar)
        {
            if (LicenseFileInstalled != null)
            {
                LicenseFileInstalled(this, new EventArgs());
            }
        }

        /// <summary>
        /// Failed goes back to method selection, method selection goes back to code entry, and
        /// manual goes back to method selection after the Next text is restored; other steps keep
        /// the Wizard's default Previous behaviour.
        /// </summary>
        protected void RedeemWizard_PreviousButtonClick(object sender, WizardNavigationEventArgs e)
        {
            if (RedeemWizard.ActiveStep == AttemptFailedStep)
            {
                RedeemWizard.ActiveStepIndex = RedeemWizard.WizardSteps.IndexOf(SelectMethodStep);
            }
            else if (RedeemWizard.ActiveStep == SelectMethodStep)
            {
                RedeemWizard.ActiveStepIndex = RedeemWizard.WizardSteps.IndexOf(EnterRedeemCodeStep);
            }

            else if (RedeemWizard.ActiveStep == ManualAttemptStep)
            {
                Button nextButton = GetNextButton(RedeemWizard.ActiveStep);
                nextButton.Text = "Next";
                RedeemWizard.ActiveStepIndex = RedeemWizard.WizardSteps.IndexOf(SelectMethodStep);
            }
        }

        protected void RedeemWizard_CancelButtonClick(object sender, EventArgs e)
        {
            // Leaves the wizard completely instead of stepping back through it.
            Response.Redirect("~/ImportLicenseFileOption.aspx");
        }

        /// <summary>
        /// Builds the URL from the manual step's labels, so it reflects the values set when that
        /// step became active; both values go through RemoveNoiseCharacters, and only the code is
        /// URL-encoded.
        /// </summary>
        protected string GetManualRedemptionUrl()
        {
            return
                Utility.LicenseManagerManualRedemptionUrl
                + "?RCode="
                + HttpUtility.UrlEncode(RemoveNoiseCharacters(ManualAttemptRedemptionCodeLabel.Text))
                + "&ServerId="
                + RemoveNoiseCharacters(ManualAttemptServerIDLabel.Text);
        }
        #endregion
    }
}

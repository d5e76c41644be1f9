/*
 * Switches the redeem page between two wizards: choosing the manual method hides the redeem wizard
 * and shows the import wizard with a back button, and back returns to the redeem step that was
 * active.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace ValmeVel
{
    public partial class RedeemProcess : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Only the first load hides the import wizard; after that, the Visible values set
                // by the handlers persist through view state.
                ImportWizard.Visible = false;
            }
            ImportWizard.BackButtonClicked += new EventHandler(ImportWizard_BackButtonClicked);
            RedeemWizard.ManualMethodSelected += new EventHandler(RedeemWizard_ManualMethodSelected);
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
        }

        private static class Constants
        {
            public static string RedeemWizardStepIndex { get { return "RedeemWizardStepIndex"; } }
        }        

        private void ImportWizard_BackButtonClicked(object sender, EventArgs e)
        {
            ImportWizard.Visible = false;
            // The cast needs the index saved by RedeemWizard_ManualMethodSelected, so this handler
            // only works after that one has run on an earlier request.
            RedeemWizard.ActiveStepIndex = (int) ViewState[Constants.RedeemWizardStepIndex];
            RedeemWizard.Visible = true;
        }

        private void RedeemWizard_ManualMethodSelected(object sender, EventArgs e)
        {
            ImportWizard.StartBackButtonVisible = true;
            ImportWizard.Visible = true;
            RedeemWizard.Visible = false;
            ViewState[Constants.RedeemWizardStepIndex] = RedeemWizard.ActiveStepIndex;
        }        
    }
}

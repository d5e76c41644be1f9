/*
 * Code-behind for the license import page: it wires the wizard's back button, remembers on first
 * load where back should lead, and shows or hides that button from the query string.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;

namespace ValmeVel
{
    public partial class ImportLicenseFile : System.Web.UI.Page
    {        
        protected void Page_Load(object sender, EventArgs e)
        {
            // The handler is attached on every request, postbacks included, because each request
            // builds a new page instance.
            ImportWizardControl.BackButtonClicked += new EventHandler(ImportWizardControl_BackButtonClicked);
            if (!this.Page.IsPostBack)
            {
                Uri referrer = Request.UrlReferrer;
                // Stored once in ViewState, so postbacks keep it; a referrer on another scheme,
                // host or port, or no referrer at all, falls back to this page's own URL.
                this.ViewState[Constants.CancelPageUrl] = IsSameOrigin(referrer) ? referrer.ToString() : Request.Url.AbsoluteUri;
            }

            if (!string.IsNullOrEmpty(Request.QueryString[Constants.WithBackButton]))
            {
                // Only the value 1 shows the back button; any other non-empty value hides it, and
                // an absent parameter leaves the control's setting unchanged.
                if (Request.QueryString[Constants.WithBackButton] == "1")
                {
                    ImportWizardControl.StartBackButtonVisible = true;
                }
                else
                {
                    ImportWizardControl.StartBackButtonVisible = false;
                }
            }
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
        }

        private static class Constants
        {
            public static string CancelPageUrl { get { return "CancelPageUrl"; } }
            public static string WithBackButton { get { return "WithBackButton"; } }
        }

        private bool IsSameOrigin(Uri url)
        {
            return url != null
                && url.IsAbsoluteUri
                && Uri.Compare(url, Request.Url, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private void ImportWizardControl_BackButtonClicked(object sender, EventArgs e)
        {
            Response.Redirect(this.ViewState[Constants.CancelPageUrl].ToString());
        }
    }
}

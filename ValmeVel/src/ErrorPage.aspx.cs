/*
 * Shows an uncached error page with a fixed title and a message chosen from the last unhandled
 * server error. Page_Load stores that error in lastError before calling SetErrorMessage, and
 * IsTamperDetected reads the same field, so the capture must come first.
 */
using Brareza.NS;
using Brareza.WebControls;
using ValmeVel.Properties;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace ValmeVel
{
    public class ErrorPage : System.Web.UI.Page
    {
        private Exception lastError;

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected BreadCrumbControl BreadCrumbControl1;
        protected PageTitleControl PageTitleControl1;
        protected VirtualWindowManagerControl virtualWindowManager;
        protected ExpandableSectionControl ExpandableSectionControl1;
        protected Label ErrorMessage;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Turning off caching means a browser fetches the error page fresh each time instead
            // of reusing a stored copy.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            PageTitleControl1.DataProvider = new ValmeVel.Common.CustomPageTitleProvider()
            {
                Title = "An Error Has Occured",
                Description = "An unexpected error occurred in Barcode Essentials Solution.",
                IconUrl = "/Brareza/Images/icn20Tasks.gif"
            };

            lastError = Server.GetLastError();
            SetErrorMessage();
        }

        protected bool IsTamperDetected()
        {
            // Tampering is recognised only when the inner exception's message exactly equals the
            // resource text. A null error, a missing inner exception, or that text on the outer
            // exception all give false.
            return lastError != null && lastError.InnerException != null && lastError.InnerException.Message == Resources.TamperDetectedMessage;
        }

        protected void SetErrorMessage()
        {
            // The span with id cntr holds the starting count of 10 for a client-side countdown.
            // The tamper case replaces the whole paragraph, so it shows no countdown or link.
            var message = "<p class=\"style1\">You will be redirected to the main page in "
            + "<span class=\"counter style2\" id=\"cntr\">10</span><span class=\"style2\"> second(s)</span>, "
            + "or <a href=\"Default.aspx\">click here</a> to go directly there.</p>";

            if (IsTamperDetected())
            {
                message = string.Format("<p class=\"style1\">{0}</p>",
                    lastError.InnerException.Message);
            }

            ErrorMessage.Text = Server.HtmlDecode(message);
        }
    }
}

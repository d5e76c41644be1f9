/*
 * Guards the default page by disabling response caching and checking all table signatures before
 * the page renders.
 */
#region

using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Brareza.NS.UI.SessionState;
using Brareza.NS.UI.SessionState.EntityManagement;
using ValmeVel.Common.TamperDetection;
#endregion

namespace ValmeVel
{
    public partial class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Cache.SetCacheability(HttpCacheability.NoCache);

            //perform tampering validation
            if (!TableSignature.ValidateAll())
            {
                // A failed check is journaled as a tamper incursion before the exception stops the
                // page.
                EventJournalManager.Instance.AddIncursion(IncursionType.TamperDetected);
                throw new Common.KnownAppException(Properties.Resources.TamperDetectedMessage);
            }
        }
    }
}

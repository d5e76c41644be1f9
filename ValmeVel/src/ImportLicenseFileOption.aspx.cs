/*
 * Fills the server-ID label with the signature returned by ServerIDGenerator on every load,
 * postbacks included. It also turns off response caching for the page.
 */
using Brareza.NS;
using Brareza.WebControls;
using ValmeVel.Common;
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
    public class ImportLicenseFileOption : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected VirtualWindowManagerControl virtualWindowManager;
        protected Label ServerIdLabel;
        protected Label ImportDescription;
        protected Label RedeemDescription;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            ServerIdLabel.Text = ServerIDGenerator.GetSignature();
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
        }        
    }
}

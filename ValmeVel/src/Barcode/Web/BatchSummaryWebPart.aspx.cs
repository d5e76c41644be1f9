/*
 * Code-behind for a page whose load step connects its help control to a help provider, using the
 * barcode solution's product ID and a fixed page ID.
 */
using Brareza.Console.WebControls;
using Brareza.WebControls;

using ValmeVel.Barcode.Base.SharedData;

using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ValmeVel.Barcode.Web
{
    [Guid("28147318-E606-3559-8E30-E28FD0477680")]
    public class BatchSummaryWebPart : BarcodeSolutionPage
    {
        protected HtmlForm form1;
        protected HelpControl helpControl;

        /// <summary>
        /// Runs on every request, postbacks included, so the help control is set up again each
        /// time.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            this.helpControl.DataProvider = new HelpProvider();
            this.helpControl.ProductID = Guids.BarcodeSolution.Product.ToString();
            this.helpControl.PageID = "batchsummarywebpart_aspx";
        }
    }
}

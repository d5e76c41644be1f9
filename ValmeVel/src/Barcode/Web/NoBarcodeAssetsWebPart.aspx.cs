/*
 * Binds a grid of assets from NoBarcodeAssetsGridDataProvider, sets localized headings and puts a
 * record count in the grid toolbar. All work happens in Page_Load on every request: first help,
 * the resource manager and the info label are set up, and then the grid is built inside a try
 * block. When the bound grid holds exactly 1000 records, a link to a fuller list is added. Any
 * failure is logged and its escaped message replaces the info text.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.NS.Utilities;
using Brareza.WebControls;

using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.GridProviders;

namespace ValmeVel.Barcode.Web
{
    [Guid("005AE8A7-6DCF-36A0-A73A-9679363FB057")]
    public class NoBarcodeAssetsWebPart : BarcodeSolutionPage
    {
        protected BrarezaResourceManager mResMgr;
        protected HtmlForm form1;
        protected HelpControl helpControl;
        protected Label lblInfo;
        protected Literal lblSeeAllItems;
        protected GridControl NSGridControl1;

        /// <summary>
        /// Lists assets without a barcode, grouped by type, with a total count in the toolbar.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            HelpControlExtensionHelper.SetupHelp(helpControl, "nobarcodeassetswebpart_aspx");
            this.mResMgr = new BrarezaResourceManager(typeof(NoBarcodeAssetsWebPart));
            this.lblInfo.Text = mResMgr.GetString("webPartInfo");

            try
            {

                this.NSGridControl1.ClearGridDataCache();

                NoBarcodeAssetsGridDataProvider dataProvider = new NoBarcodeAssetsGridDataProvider();

                this.NSGridControl1.DataProvider = dataProvider;
                this.NSGridControl1.DataKeyField = "_ResourceGuid";
                // The grid groups on the bare column name "Type", the same name whose heading is
                // set below.
                this.NSGridControl1.GroupBy = "Type";

                this.NSGridControl1.DataBind();
                // A count of exactly 1000 is taken as a capped result, so a link to the full list
                // is shown.
                if (this.NSGridControl1.RecordCount == 1000)
                    this.lblSeeAllItems.Text = string.Format("<br/><a href=\"{0}\">{1}</a>", "javascript:gotoAssetsWithoutBarcodePage();", mResMgr.GetString("seeAllItems"));

                this.NSGridControl1.GridControlColumns["Type"].HeadingText = mResMgr.GetString("colType");
                this.NSGridControl1.GridControlColumns["Name"].HeadingText = mResMgr.GetString("colName");
                this.NSGridControl1.GridControlColumns["Status"].HeadingText = mResMgr.GetString("colStatus");
                this.NSGridControl1.GridControlColumns["Serial Number"].HeadingText = mResMgr.GetString("colSerialNo");

                // The total shown is the grid's RecordCount after binding. When the link above is
                // shown, the total therefore reads 1000.
                this.NSGridControl1.Toolbar.LeftControls.Add(
                    new LiteralControl(
                        "<nobr>" + this.mResMgr.GetString("gridHeaderTotalAsset") + ": " + this.NSGridControl1.RecordCount+ "</nobr>"));
            }
            catch (Exception exc)
            {
                // Failures are logged with a generic message. The toolbar count is not added when
                // binding throws.
                Logger.LogExceptionToBrarezaLog("error", exc);
                this.lblInfo.Text = Brareza.Common.Escaping.Escape(exc.Message);
            }
        }
    }
}

/*
 * Shows a grid of assets with their last barcode scan, filtered by location and a range of days
 * and optionally grouped by one column. OnInit sets all label texts and fills the three drop-down
 * lists on every request, so the lists exist before posted selections are applied. Page_Load then
 * reads the chosen values, turns the day range into two integers and the location into a Guid, and
 * hands them to UpdateSummaryGrid. UpdateSummaryGrid sets up a new data provider, binds the grid
 * and sets the localized column headings. If binding fails, the error is logged and its escaped
 * message is shown in the info label.
 */
using System.Data;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.WebControls;

using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.GridProviders;
using System;

namespace ValmeVel.Barcode.Web
{
    [Guid("E5B472CA-71A2-389E-8CB3-4E46041BA4C6")]
    public class AssetScannedSummaryWebPart : BarcodeSolutionPage 
    {
        protected BrarezaResourceManager mResMgr;
        protected HtmlForm form1;
        protected HelpControl helpControl;
        protected Label lblInfo;
        protected SectionHeadingControl FilterBySectionHeading;
        protected Label lblLocation;
        protected DropDownList ddlLocation;
        protected Label lblDays;
        protected DropDownList ddlDays;
        protected SectionHeadingControl GroupBySectionHeading;
        protected Label lblGroupby;
        protected DropDownList ddlGroupBy;
        protected SectionHeadingControl ResultsSectionHeading;
        protected GridControl NSGridControl1;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            HelpControlExtensionHelper.SetupHelp(helpControl, "assetscannedsummarywebpart_aspx");

            this.mResMgr = new BrarezaResourceManager(typeof(AssetScannedSummaryWebPart));

            this.lblInfo.Text = mResMgr.GetString("webPartInfo");
            this.FilterBySectionHeading.Text = mResMgr.GetString("filterBy");
            this.lblLocation.Text = mResMgr.GetString("location");
            this.lblDays.Text = mResMgr.GetString("period");
            this.GroupBySectionHeading.Text = mResMgr.GetString("groupBy");
            this.lblGroupby.Text = mResMgr.GetString("field");

            // List field on which user can perform group by
            this.ddlGroupBy.Items.Add(new ListItem(mResMgr.GetString("none"), string.Empty));
            // Values are grid column names in brackets and go straight to the grid's GroupBy; an
            // empty value means no grouping.
            this.ddlGroupBy.Items.Add(new ListItem(mResMgr.GetString("assetType"), "[Asset Type]"));
            this.ddlGroupBy.Items.Add(new ListItem(mResMgr.GetString("locationName"), "[Location Name]"));

            // List field on which user can perform filter by
            this.ddlDays.Items.Add(new ListItem(mResMgr.GetString("LessThan") + " " + mResMgr.GetString("Thirty"), "0:30"));
            this.ddlDays.Items.Add(new ListItem(mResMgr.GetString("Thirty") + " " + mResMgr.GetString("Hiphen") + " " + mResMgr.GetString("Ninety"), "30:90"));
            this.ddlDays.Items.Add(new ListItem(mResMgr.GetString("Ninety") + " " + mResMgr.GetString("Hiphen") + " " + mResMgr.GetString("OneEighty"), "90:180"));
            // Each value is "from:to" in days and both parts are converted to ints in Page_Load.
            // This last option puts 0 in the "to" part, so it gives 180 and 0.
            this.ddlDays.Items.Add(new ListItem(mResMgr.GetString("GreaterThan") + " " + mResMgr.GetString("OneEighty"), "180:0"));

            // The location items come after the day and group-by lists are built. Page_Load parses
            // each location's value with new Guid.
            Utils.GetLocationListItems(this.ddlLocation.Items, true, false);
            // The first location item is relabelled as "none"; its value must still parse as a
            // Guid in Page_Load.
            ddlLocation.Items[0].Text = mResMgr.GetString("none");

            this.ResultsSectionHeading.Text = mResMgr.GetString("results");
            this.NSGridControl1.EmptyGridText = mResMgr.GetString("noData");
        }

        /// <summary>
        /// Page_Load runs on every request, including the first one. On the first request each
        /// list's first item is selected, so the grid starts with "0:30", the first location and no
        /// grouping.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Split with a limit of 2 keeps anything after the second colon in the "to" part, e.g.
            // "30:90" gives 30 and 90.
            string[] days = ddlDays.SelectedValue.Split(new char[] { ':' }, 2);
            // new Guid throws FormatException for a value that is not a guid. This happens before
            // UpdateSummaryGrid is called, so its catch does not cover it.
            Guid location = new Guid(ddlLocation.SelectedValue);

            // For example, choosing the thirty-to-ninety option passes 30 and 90, along with the
            // location guid and the bracketed column name or an empty string.
            UpdateSummaryGrid(Convert.ToInt32(days[0]), Convert.ToInt32(days[1]), location, ddlGroupBy.SelectedValue);
        }

        /// <summary>
        /// The data cache is cleared first so the grid is not served rows from an earlier filter.
        /// </summary>
        private void UpdateSummaryGrid(int fromDays, int toDays, Guid location, string groupByField)
        {
            try
            {
                this.NSGridControl1.ClearGridDataCache();

                AssetScanSummaryGridDataProvider dataProvider = new AssetScanSummaryGridDataProvider();

                // The filter values go on the provider before it is given to the grid and bound.
                dataProvider.FromDays = fromDays;
                dataProvider.ToDays = toDays;
                dataProvider.Location = location;

                this.NSGridControl1.DataProvider = dataProvider;
                // "_ResourceGuid" must be a column in the provider's data, because the grid uses
                // it as the row key.
                this.NSGridControl1.DataKeyField = "_ResourceGuid";
                this.NSGridControl1.GroupBy = groupByField;

                // Headings are set only after DataBind. The names used below must match the column
                // names in the provider's data.
                this.NSGridControl1.DataBind();

                //Set Grid Header Text
                this.NSGridControl1.GridControlColumns["Asset Type"].HeadingText = mResMgr.GetString("assetType");
                this.NSGridControl1.GridControlColumns["Location Name"].HeadingText = mResMgr.GetString("locationName");
              
                this.NSGridControl1.GridControlColumns["Asset Name"].HeadingText = mResMgr.GetString("assetName");
                this.NSGridControl1.GridControlColumns["Last Barcode Scan"].HeadingText = mResMgr.GetString("lastScan");
            }
            catch (Exception exc)
            {
                Logger.LogExceptionToBrarezaLog("Failed to bind the asset scanned summary grid", exc);
                // The escaped exception message replaces the web part info text, so the user sees
                // the error where the description was.
                this.lblInfo.Text = Brareza.Common.Escaping.Escape(exc.Message);
            }
        }
    }
}

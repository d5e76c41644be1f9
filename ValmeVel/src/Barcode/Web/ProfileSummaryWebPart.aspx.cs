/*
 * Page_Load either answers an AJAX request or renders the profile summary grid. When the query
 * string has ajaxCommand=getProfileGuidToResourceCountMap, it writes the array built by
 * GetProfileToResourceCountMap as the whole response and ends it. Otherwise it sets up help,
 * labels and a grid bound to ProfileSummaryGridDataProvider, then shows the record count as the
 * number of profiles. Failures during binding are logged and shown in the info label.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.Console.WebControls;
using Brareza.NS.Utilities;
using Brareza.WebControls;

using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.GridProviders;

namespace ValmeVel.Barcode.Web
{
    [Guid("0EF2EFE4-8146-32FF-9587-A6BDCA96934B")]
    public class ProfileSummaryWebPart : BarcodeSolutionPage
    {
        protected BrarezaResourceManager mResMgr;
        protected HtmlForm form1;
        protected HelpControl helpControl;
        protected Label lblInfo;
        protected Label lblNumProfiles;
        protected GridControl NSGridControl1;
        protected GridControlServerTemplate ProfileNameLinkTemplate;


        protected void Page_Load(object sender, EventArgs e)
        {
            //AJAX Handler
            if (Request.QueryString["ajaxCommand"] != null && Request.QueryString["ajaxCommand"] == "getProfileGuidToResourceCountMap")
            {
                Response.Clear();
                Response.Write(this.GetProfileToResourceCountMap());
                // Response.End stops page processing here, so the AJAX reply contains only the
                // array and none of the page markup.
                Response.End();

            }

            // Help is configured here with a data provider, product ID and page ID rather than
            // through the helper used in OnInit elsewhere.
            this.helpControl.DataProvider = new HelpProvider();
            this.helpControl.ProductID = Guids.BarcodeSolution.Product.ToString();
            this.helpControl.PageID = "profilesummarywebpart_aspx";

            this.mResMgr = new BrarezaResourceManager(typeof(ProfileSummaryWebPart));
            this.lblInfo.Text = mResMgr.GetString("webPartInfo");
            this.NSGridControl1.EmptyGridText = mResMgr.GetString("noData");
            try
            {
                this.NSGridControl1.ClearGridDataCache();
                ProfileSummaryGridDataProvider dataProvider = new ProfileSummaryGridDataProvider();

                this.NSGridControl1.DataProvider = dataProvider;
                this.NSGridControl1.DataKeyField = "_ResourceGuid";
                this.NSGridControl1.DataBind();

                this.NSGridControl1.GridControlColumns["Name"].HeadingText = this.mResMgr.GetString("colName");
                this.NSGridControl1.GridControlColumns["TotalResources"].HeadingText = this.mResMgr.GetString("colRes");
                // The "numProfiles" resource is a format string whose {0} receives RecordCount.
                // For example, 3 profiles fill in 3.
                this.lblNumProfiles.Text = string.Format(mResMgr.GetString("numProfiles"), NSGridControl1.RecordCount);

            }
            catch (Exception exc)
            {
                Logger.LogExceptionToBrarezaLog("error", exc);
                this.lblInfo.Text = Brareza.Common.Escaping.Escape(exc.Message);
            }
        }

        /// <summary>
        /// Builds a JavaScript array literal, e.g. "[ { guid:'…', resourceCount:'5'} ]"; counts are
        /// written as quoted strings and a null map gives "[  ]".
        /// </summary>
        protected string GetProfileToResourceCountMap()
        {
            // This is a separate provider instance from the grid's. It is used only to get the
            // guid-to-count map.
            ProfileSummaryGridDataProvider dataProvider = new ProfileSummaryGridDataProvider();
            var profileToResourceCountMap = dataProvider.GetProfileToResourceCountMap();

            List<string> items = new List<string>();
            if (profileToResourceCountMap != null)
            {
                foreach (var kvp in profileToResourceCountMap)
                {
                    items.Add(
                        string.Format("{{ guid:'{0}', resourceCount:'{1}'}}", kvp.Key, kvp.Value)
                        );
                }
            }

            // For example, two entries give "[ {…}, {…} ]", with entries joined by ", ".
            return "[ " + string.Join(", ", items.ToArray()) + " ]";
        }

    }
}

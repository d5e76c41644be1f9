/*
 * Shows the barcode product's license type and usage counts, plus two grids of licenses: one for
 * collection devices and one for consoles. Selected or all device licenses can be reclaimed from
 * here. OnInit builds the localized section headers and adds two toolbar buttons to the device
 * grid. These buttons do not post back themselves; they call a client-side ProcessAction with an
 * action name that the server-side ProcessAction matches. Each request, Page_Load fetches the
 * licensing policy before dispatching the action, because both delete paths use it.
 * RefreshLicenseGrids is the one place the grids and status labels are rebuilt, and both delete
 * paths end by calling it.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Principal;
using System.Diagnostics;
using ComponentArt.Web.UI;
using System.Security.Cryptography;
using System.Xml.Xsl;
using System.Runtime.InteropServices;
using Brareza;
using Brareza.NS;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.NS.ConnectionSettings;
using Brareza.NS.Utilities;
using Brareza.Resource;
using System.Linq;
using Brareza.NS.IdentityManagement;
using ValmeVel.Barcode.Base;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.Base.Utils;
using Brareza.Localization;
using Brareza.NS.Logging;
using Brareza.NS.BusinessRuleServices;
using ValmeVel.Barcode.Web.Reports.Util;
using ValmeVel.BarcodeSync.SMP.DataProviders;
using Brareza.NS.Licensing;
using ValmeVel;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.GridProviders;
using Brareza.WebControls;

namespace ValmeVel.Barcode.Web
{
	/// <summary>
	/// Shows the license status and the device and console licenses.
	/// </summary>
	[Guid("b422de6d-36e6-4eec-aaf9-05e949b4e8a9")]
	public class LicenseView : BarcodeSolutionPage
    {
        /// <summary>
        /// Created in OnInit after base.OnInit. Every localized string on the page is read through
        /// it, so it is null before OnInit runs.
        /// </summary>
        protected BrarezaResourceManager mResMgr = null;

        /// <summary>
        /// Licensing policy that handles license count and availability.
        /// </summary>
        private BarcodeLicensingPolicy _barcodeLicensingPolicy;

        #region Protected Controls

        protected HtmlForm form1;
        protected Brareza.WebControls.HelpControl helpControl;
        protected Brareza.WebControls.BreadCrumbControl BreadCrumbControl1;
        protected Brareza.WebControls.PageTitleControl PageTitleControl1;
        protected Brareza.WebControls.ExpandableSectionControl sectionLicenseStatus;
        protected Label licenseType;
        protected Label statusInfo;
        protected Brareza.WebControls.ExpandableSectionControl sectionDeviceLicenses;
        protected Label deviceInfo;
        protected Brareza.WebControls.GridControl deviceLicensesGridControl;
        protected Brareza.WebControls.StatusPanelControl statusPanel;
        protected Brareza.WebControls.ExpandableSectionControl sectionConsoleLicenses;
        protected Label consoleInfo;
        protected Brareza.WebControls.GridControl consoleLicensesGridControl;
        /// <summary>
        /// Hidden field whose rendered ClientID is written into the SetHidAction startup script, so
        /// client script can store an action name in it.
        /// </summary>
        protected HiddenField hidRequestAction;

        #endregion Protected Controls

        /// <summary>
        /// Initializes the page.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            HelpControlExtensionHelper.SetupHelp(helpControl, "licenseview_aspx");
            // The breadcrumb and title providers are keyed by the Guid attribute on this page
            // class, read through typeof(LicenseView).GUID.
            BreadCrumbControl1.DataProvider = new Brareza.NS.UI.DataProviders.NSBreadCrumbProvider(typeof(LicenseView).GUID);
            PageTitleControl1.DataProvider = new Brareza.NS.UI.DataProviders.NSPageTitleProvider(typeof(LicenseView).GUID);

            base.OnInit(e);

            // Built after base.OnInit; every GetString call below depends on it.
            mResMgr = new BrarezaResourceManager(typeof(LicenseView));

            // With EnablePostBack false, clicking only runs the client-side ProcessAction call.
            // The 'deleteDeviceLicense' name must match the case in the server-side ProcessAction
            // switch.
            ToolbarButtonControl buttonDelete = new ToolbarButtonControl
            {
                ID = "Delete",
                Text = mResMgr.GetString("delete"),
                LeftIconUrl = "/Brareza/Images/icn20Delete.gif",
                LeftIconHoverUrl = "/Brareza/Images/icn20Delete.gif",
                EnablePostBack = false,
                ClientSideOnClick = "ProcessAction('deleteDeviceLicense');"
            };

            // Same pattern as Delete, but its name 'deleteAllDeviceLicenses' selects the
            // reclaim-all case on the server.
            ToolbarButtonControl buttonDeleteAll = new ToolbarButtonControl
            {
                ID = "DeleteAll",
                Text = mResMgr.GetString("deleteAll"),
                LeftIconUrl = "/Brareza/Images/icn20DeleteAll.gif",
                LeftIconHoverUrl = "/Brareza/Images/icn20DeleteAll.gif",
                EnablePostBack = false,
                ClientSideOnClick = "ProcessAction('deleteAllDeviceLicenses');"
            };
            // Both buttons sit only on the device grid's toolbar. The console grid gets no delete
            // buttons, and RefreshToolbarButtons enables these by the device grid's row count.
            deviceLicensesGridControl.Toolbar.ToolbarButtons.Add(buttonDelete);
            deviceLicensesGridControl.Toolbar.ToolbarButtons.Add(buttonDeleteAll);

            sectionDeviceLicenses.HeaderText = mResMgr.GetString("deviceLicenses");
            sectionConsoleLicenses.HeaderText = mResMgr.GetString("consoleLicenses");
            sectionLicenseStatus.HeaderText = mResMgr.GetString("lic_status_header");

            consoleInfo.Text = mResMgr.GetString("consoleSectionInfo");
            // The label is hidden when the resource string is empty or only whitespace; for
            // example, "  " trims to "" and gives Visible false.
            consoleInfo.Visible = !string.Equals(consoleInfo.Text.Trim(), string.Empty);

            deviceInfo.Text = mResMgr.GetString("deviceSectionInfo");
            deviceInfo.Visible = !string.Equals(deviceInfo.Text.Trim(), string.Empty);

            deviceLicensesGridControl.EnableDataSourceResetOnCallback = true;
        }

        /// <summary>
        /// Page_Load method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Fetched on every request, postbacks included, and before ProcessAction, which calls
            // ReclaimAllBarcodeLicenses or ReclaimLicense on it.
            _barcodeLicensingPolicy = LicensingPolicy.GetInstance(Base.SharedData.Guids.BarcodeSolution.Product, Base.SharedData.Guids.BarcodeSolution.Product) as BarcodeLicensingPolicy;

            // Remove all messages from the status panel to prevent thenm from
            // persisting for more than one request.
            statusPanel.RemoveAllMessages();

            // Process action.
            ProcessAction();

            // On the first load the grids are bound here. On postbacks they are rebound only when
            // a delete action ran.
            if (!IsPostBack)
            {
                RefreshLicenseGrids();
            }

            // Registered once per request under the "SetHidAction" key. SetHidAction('x') sets the
            // hidden field's value to "x".
            if (!Page.ClientScript.IsStartupScriptRegistered("SetHidAction"))
            {
                string script = String.Format("function SetHidAction(action) {{document.getElementById(\"{0}\").value = action;}}", hidRequestAction.ClientID);
                Page.ClientScript.RegisterStartupScript(GetType(), "SetHidAction", script, true);

            }

            // Runs after any action and refresh, so the buttons reflect the device row count left
            // after a delete.
            RefreshToolbarButtons();
        }

        /// <summary>
        /// Processes an action.
        /// </summary>
        private void ProcessAction()
        {
            // Ignore callback. Dynamic callback (page method) handling is triggered
            // outside the Page_Load event handler.
            if (!IsCallback)
            {
                // __EVENTARGUMENT if hidden when __Page_Callback() is used for
                // page Callback instead of __doPostback. This means we would read
                // a null or empty string. This makes __EVENTARGUMENT not reliable
                // when doing page callback unless the hidden __EVENTARGUMENT
                // won't update its value according to actual __doPostBack() call
                // (which is not possible) when JS is loaded, so on actual button
                // click, __EVENTARGUMENT will still be null or empty.
                if (IsPostBack)
                {
                    // The action name comes from the posted __EVENTARGUMENT value. Empty values
                    // and names other than the two cases below do nothing.
                    string argument = Request["__EVENTARGUMENT"];

                    if (!string.IsNullOrEmpty(argument))
                    {
                        switch (argument)
                        {
                            case "deleteDeviceLicense":
                                DeleteLicenses();
                                break;
                            case "deleteAllDeviceLicenses":
                                // Reclaims every device license through the policy, then rebuilds
                                // both grids so the removed rows disappear.
                                _barcodeLicensingPolicy.ReclaimAllBarcodeLicenses();
                                RefreshLicenseGrids();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables the device toolbar and its buttons only when the device grid has at least one
        /// record. With zero records both Delete and DeleteAll are disabled, since there is nothing
        /// to reclaim.
        /// </summary>
        private void RefreshToolbarButtons()
        {
            bool isLicenseGridControlDataAvailable = (deviceLicensesGridControl.RecordCount > 0);
            deviceLicensesGridControl.Toolbar.Enabled = isLicenseGridControlDataAvailable;

            // Null entries are dropped by the Where filter after the cast, so only real buttons
            // are toggled.
            foreach (ToolbarButtonControl toolbarButton in deviceLicensesGridControl.Toolbar.ToolbarButtons.Cast<ToolbarButtonControl>().Where(toolbarButton => toolbarButton != null))
            {
                toolbarButton.Enabled = isLicenseGridControlDataAvailable;
            }
        }

        /// <summary>
        /// Refreshes license grids.
        /// </summary>
        private void RefreshLicenseGrids()
        {
            // Status types.
            var deviceStatusTypes = new Dictionary<string, string>
            {
                {"BarcodeLicensingPolicy.OK", mResMgr.GetString("BarcodeLicensingPolicy.OK")},
                {"BarcodeLicensingPolicy.Deleted", mResMgr.GetString("BarcodeLicensingPolicy.Deleted")},
                {"BarcodeLicensingPolicy.Active", mResMgr.GetString("BarcodeLicensingPolicy.Active")},
                {"BarcodeLicensingPolicy.Inactive", mResMgr.GetString("BarcodeLicensingPolicy.Inactive")}
            };

            // Reload license grid data
            deviceLicensesGridControl.ClearGridColumns();
            // Columns and cached data are cleared before the new provider is set, so a rebind
            // after a delete shows current policy data. The same map from status keys to localized
            // text is handed to both providers.
            deviceLicensesGridControl.ClearGridDataCache();
            // The device grid lists CollectionDevice licenses; the console grid below uses
            // DeviceType.Console.
            deviceLicensesGridControl.DataProvider = new LicenseViewGridDataProvider(BarcodeLicensingPolicy.DeviceType.CollectionDevice, deviceStatusTypes);
            deviceLicensesGridControl.DataBind();

            // Headings are applied after DataBind because ClearGridColumns removed the columns
            // beforehand. The Guid column is bound but kept hidden.
            deviceLicensesGridControl.GridControlColumns["Guid"].Visible = false;
            deviceLicensesGridControl.GridControlColumns["DeviceId"].HeadingText = mResMgr.GetString("colDeviceID");
            deviceLicensesGridControl.GridControlColumns["DeviceName"].HeadingText = mResMgr.GetString("colDeviceName");
            deviceLicensesGridControl.GridControlColumns["LastUserId"].HeadingText = mResMgr.GetString("colLastUserId");
            deviceLicensesGridControl.GridControlColumns["CreatedDate"].HeadingText = mResMgr.GetString("colCreatedDate");
            deviceLicensesGridControl.GridControlColumns["LastAccessedDate"].HeadingText = mResMgr.GetString("colLastAccessedDate");
            deviceLicensesGridControl.GridControlColumns["Status"].HeadingText = mResMgr.GetString("colStatus");

            deviceLicensesGridControl.EmptyGridText = mResMgr.GetString("deviceLicensesGridControl.EmptyGridText");

            // Same clear, bind and heading steps as the device grid, so both grids show identical
            // columns.
            consoleLicensesGridControl.ClearGridColumns();
            consoleLicensesGridControl.ClearGridDataCache();
            consoleLicensesGridControl.DataProvider = new LicenseViewGridDataProvider(BarcodeLicensingPolicy.DeviceType.Console, deviceStatusTypes);
            consoleLicensesGridControl.DataBind();

            consoleLicensesGridControl.GridControlColumns["Guid"].Visible = false;
            consoleLicensesGridControl.GridControlColumns["DeviceId"].HeadingText = mResMgr.GetString("colDeviceID");
            consoleLicensesGridControl.GridControlColumns["DeviceName"].HeadingText = mResMgr.GetString("colDeviceName");
            consoleLicensesGridControl.GridControlColumns["LastUserId"].HeadingText = mResMgr.GetString("colLastUserId");
            consoleLicensesGridControl.GridControlColumns["CreatedDate"].HeadingText = mResMgr.GetString("colCreatedDate");
            consoleLicensesGridControl.GridControlColumns["LastAccessedDate"].HeadingText = mResMgr.GetString("colLastAccessedDate");
            consoleLicensesGridControl.GridControlColumns["Status"].HeadingText = mResMgr.GetString("colStatus");

            consoleLicensesGridControl.EmptyGridText = mResMgr.GetString("consoleLicensesGridControl.EmptyGridText");

            #region License Status

            // A failure reading the license or its counts is logged and hides the whole status
            // section instead of failing the page.
            try
            {
                string ltStr = "";
                // A license type other than Trial, ExpiredTrial or Full leaves ltStr empty, so the
                // label shows nothing.
                switch(_barcodeLicensingPolicy.License.LicenseType)
                {
                    case LicenseType.Trial:
                        ltStr = string.Format("{0}: {1}", mResMgr.GetString("lic_type"), mResMgr.GetString("type_Trial"));
                        break;
                    case LicenseType.ExpiredTrial:
                        ltStr = string.Format("{0}: {1}", mResMgr.GetString("lic_type"), mResMgr.GetString("type_ExTrial"));
                        break;
                    case LicenseType.Full:
                        ltStr = string.Format("{0}: {1}", mResMgr.GetString("lic_type"), mResMgr.GetString("type_Full"));
                        break;
                }
                licenseType.Text = ltStr;

                // License.Count fills {0} and ProductInUseCount fills {1}. With a format "{0}
                // total, {1} used", 10 and 3 would give "10 total, 3 used".
                statusInfo.Text = string.Format(mResMgr.GetString("lic_usage_format"), _barcodeLicensingPolicy.License.Count, _barcodeLicensingPolicy.ProductInUseCount);
            }
            catch (Exception ex)
            {
                Logger.LogExceptionToBrarezaLog("Error occured while trying to get License Status.", ex);

                sectionLicenseStatus.Visible = false;
            }

            #endregion
        }

        /// <summary>
        /// Deletes the selected licenses from the license grids.
        /// </summary>
        private void DeleteLicenses()
        {
            try
            {
                // Each selected row's DeviceId is reclaimed in turn. If one reclaim throws, the
                // rest of the selection is skipped, and an error message is shown and logged.
                foreach (GridItem gridItem in deviceLicensesGridControl.SelectedItems)
                {
                    _barcodeLicensingPolicy.ReclaimLicense(gridItem["DeviceId"].ToString());
                }
            }
            catch (Exception exception)
            {
                string msg = mResMgr.GetString("licDeleteFail");
                statusPanel.AddMessage(msg, StatusType.Error);
                Logger.LogExceptionToBrarezaLog(msg, exception);
            }
            finally
            {
                // Runs in finally, so the grids are rebuilt whether all, some or none of the
                // selected licenses were reclaimed.
                RefreshLicenseGrids();
            }
        }
    }
}

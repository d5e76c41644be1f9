/*
 * Shows device licenses in a grid with counts of used, available and total licenses, and lets the
 * user recycle licensed devices from a toolbar. During the page lifecycle, OnInit adds an empty
 * Recycle button to the grid toolbar. OnLoad then fills that button in and adds Recycle Selected
 * and Recycle All subbuttons, whose client-side click scripts come from ViewState-backed
 * properties. OnPreRender enables Recycle Selected only while grid rows are selected. DataBind
 * builds rows from stored licenses plus one placeholder row per available license. The recycle
 * methods collect device ids and hand them to DeviceLicenseManager.RecycleDevices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Brareza.NS.Logging;
using Brareza.WebControls;
using ValmeVel.BLL;
using ValmeVel.Common;
using ValmeVel.DAL;
using ValmeVel.Properties;
using ComponentArt.Web.UI;
using System.Reflection;
using ValmeVel.Common.TamperDetection;
using System.Web.Hosting;

namespace ValmeVel.Controls
{
    public partial class DeviceLicenseGrid : System.Web.UI.UserControl
    {
        /// <summary>
        /// Created in OnInit and configured in OnLoad, so its text, ID and icons are unset before
        /// OnLoad runs.
        /// </summary>
        protected ToolbarButtonControl recycleToolbarButton;
        /// <summary>
        /// Stays null until CreateRecycleToolBarButton runs in OnLoad, and OnPreRender dereferences
        /// it.
        /// </summary>
        protected ToolbarButtonControl recycleSelectedToolbarButton;

        /// <summary>
        /// One manager per control instance, shared by DataBind, the recycle methods and the header
        /// method.
        /// </summary>
        private DeviceLicenseManager deviceLicenseManager = new DeviceLicenseManager();

        /// <summary>
        /// Holds the ViewState keys for the client-side scripts and the fixed toolbar captions.
        /// </summary>
        private static class Constants
        {
            public static string ClientSideOnRecycleSelectedClick { get { return "CSORSC"; } }
            public static string ClientSideOnRecycleAllClick { get { return "CSORAC"; } }
            public static string RecycleToolbarButtonText { get { return "Recycle"; } }
            public static string RecycleToolbarButtonTooltip { get { return "Recycle Device License"; } }
            /// <summary>
            /// Derived by removing spaces from the tooltip, so "Recycle Device License" becomes
            /// "RecycleDeviceLicense".
            /// </summary>
            public static string RecycleToolbarButtonID { get { return RecycleToolbarButtonTooltip.Replace(" ", ""); } }
            public static string RecycleSelectedToolbarButtonText { get { return "Recycle Selected"; } }
            public static string RecycleAllToolbarButtonText { get { return "Recycle All"; } }
        }

        /// <summary>
        /// Recomputes the license counts, builds the row list and binds it, then fills the six
        /// count labels.
        /// </summary>
        public override void DataBind()
        {
            LicenseFileManager licenseFileManager = new LicenseFileManager();
            int numberOfValidLicenseFiles = licenseFileManager.NumberOfValidLicenseFiles();
            int numberOfAvailableDeviceLicense = licenseFileManager.NumberOfAvailableDeviceLicense();
            // A negative available count is clamped to 0, so no placeholder rows are added and the
            // total is not reduced.
            numberOfAvailableDeviceLicense = numberOfAvailableDeviceLicense < 0 ? 0 : numberOfAvailableDeviceLicense;

            List<DeviceLicense> deviceLicenses = deviceLicenseManager.GetAllDeviceLicenses();

            // Counts rows whose display string equals the localized Licensed resource, not the
            // enum name.
            int usedLicenseCount = deviceLicenses.FindAll(deviceLicense => deviceLicense.StatusString == Resources.String_Status_Licensed).Count();
            // For example, 3 available and 5 licensed gives a total of 8.
            int totalDeviceLicenseCount = numberOfAvailableDeviceLicense + usedLicenseCount;

            // Sorts by numeric Status ascending, then by RecycleBy newest first, then by
            // AccessedDate newest first.
            List<DeviceLicense> allLicenses = new List<DeviceLicense>(
                deviceLicenses.OrderBy(i => i.Status).ThenByDescending(i => i.RecycleBy).ThenByDescending(i => i.AccessedDate)
            );

            #region Available Devices grid data
            if(numberOfAvailableDeviceLicense > 0)
            {
                // Appends one empty license per available slot, with ids "dlug-1" to "dlug-n",
                // after all stored licenses.
                Array.ForEach((Enumerable.Range(0, numberOfAvailableDeviceLicense)).ToArray(), i =>
                {
                    var dg = new DeviceLicense();
                    dg.DeviceId = string.Format("dlug-{0}",(i+1));
                    allLicenses.Add(dg);
                });
            }
            #endregion

            #region Move Insufficiently, Not Licensed and Expired last
            // Each of the three passes removes its matching rows and re-appends them in their
            // existing order. The final order is therefore: everything else, then insufficiently
            // licensed, then not licensed but valid, then expired.
            var i_licenses = allLicenses.FindAll(deviceLicense => deviceLicense.StatusString == Resources.String_Status_Insufficiently_Licensed);
            if(i_licenses.Count>0)
            {
                i_licenses.ForEach(deviceLicense => allLicenses.Remove(deviceLicense));
                allLicenses.AddRange(i_licenses);
            }

            var n_licenses = allLicenses.FindAll(deviceLicense => deviceLicense.Status == Convert.ToByte(DeviceLicenseStatus.Not_Licensed_But_Valid));
            if (n_licenses.Count > 0)
            {
                n_licenses.ForEach(deviceLicense => allLicenses.Remove(deviceLicense));
                allLicenses.AddRange(n_licenses);
            }

            var e_licenses = allLicenses.FindAll(deviceLicense => deviceLicense.Status == Convert.ToByte(DeviceLicenseStatus.Expired));
            if (e_licenses.Count > 0)
            {
                e_licenses.ForEach(deviceLicense => allLicenses.Remove(deviceLicense));
                allLicenses.AddRange(e_licenses);
            }
            #endregion

            // The list is converted to a DataTable before binding.
            GridControl.DataSource = allLicenses.ToDataTable<DeviceLicense>();
            GridControl.DataBind();

            UsedDeviceLicenseCountLabel.Text = Resources.String_UsedDeviceLicenseCount;
            UsedDeviceLicenseCount.Text = usedLicenseCount.ToString();

            AvailableDeviceLicenseCountLabel.Text = Resources.String_AvailableDeviceLicenseCount;
            // Shows "0" whenever there are no valid license files, even if the license manager
            // reported available licenses.
            AvailableDeviceLicenseCount.Text = (numberOfValidLicenseFiles == 0 || numberOfAvailableDeviceLicense < 0 ? "0" : numberOfAvailableDeviceLicense.ToString());

            TotalDeviceLicenseCountLabel.Text = Resources.String_TotalDeviceLicenseCount;
            // The total also drops to "0" with no valid license files, even when licensed devices
            // exist.
            TotalDeviceLicenseCount.Text = (numberOfValidLicenseFiles == 0 ? "0" : totalDeviceLicenseCount.ToString());
        }

        /// <summary>
        /// Runs on grid callbacks and reapplies the user's chosen sort. For example, SortBy
        /// "AccessedDate" with descending order becomes "AccessedDate DESC".
        /// </summary>
        protected void GridControl_OnPreGridCallback(object sender, CallBackEventArgs args)
        {
            if (!string.IsNullOrEmpty(GridControl.SortBy))
            {
                string sortExpression = string.Format("{0} {1}", GridControl.SortBy, (GridControl.SortOrder == Brareza.WebControls.GridControl.SortOrderEnum.Ascending ? "ASC" : "DESC"));

                //Reassigning Default sort order to grid
                FieldInfo gridFieldInfo = GridControl.GetType().GetField(("Grid"), BindingFlags.NonPublic | BindingFlags.Instance);
                // Reads the private field named Grid from GridControl's runtime type through
                // reflection. If that field is renamed or removed, GetField returns null and this
                // line throws.
                Grid gridData = (Grid)gridFieldInfo.GetValue(GridControl);
                // The same sort expression is set on both the inner grid and the first table's
                // default view so that they agree.
                gridData.Sort = sortExpression;

                ((DataSet)GridControl.DataSource).Tables[0].DefaultView.Sort = sortExpression;
            }
        }

        /// <summary>
        /// Some runtime elements of the UI needs to be modified when the page is loading.
        /// Please avoid modifying non-runtime controls in this method, otherwise you'll
        /// get a Invalid ViewState error due to difference in the ViewState as the control
        /// has been registered during the OnBeforeRender method.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            //Enable/Disable RecycleSelected button
            if (GridControl.SelectedItems.Count > 0)
            {
                // Checked at prerender so the button state reflects the selection after this
                // request's events have run.
                recycleSelectedToolbarButton.Enabled = true;
            }
            else
            {
                recycleSelectedToolbarButton.Enabled = false;
            }
            // The base call comes after the toggle so the enabled state is in place before
            // rendering.
            base.OnPreRender(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Configures the toolbar button before base.OnLoad raises the Load event, so Load
            // handlers see a complete button.
            CreateRecycleToolBarButton();
            base.OnLoad(e);
        }

        /// <summary>
        /// Splits on commas and drops empty entries, so "a,,b," becomes ["a","b"]. A null idList
        /// throws on Split.
        /// </summary>
        public void RecycleSelectedDeviceLicenses(string idList)
        {
            string[] pieces = idList.Split(new string[] { "," },StringSplitOptions.RemoveEmptyEntries);
            RecycleSelectedDeviceLicenses(pieces);
        }

        /// <summary>
        /// Recycles only while the recycle warning status reports incursions left. Otherwise it
        /// returns without recycling or throwing.
        /// </summary>
        public void RecycleSelectedDeviceLicenses(string[] deviceIds)
        {
            // ensure safe recycle on tamper
            RecycleWarningStatus recycleWarningStatus = EventJournalManager.GetRecycleWarningStatus();
            if (recycleWarningStatus.IncursionsLeft > 0)
            {
                int itemsCount = 0;
                // A null array gives an expected count of 0.
                if (deviceIds != null)
                {
                    itemsCount = deviceIds.Count();
                }
                // Matches requested ids against licenses whose StatusString equals the enum name
                // "Licensed".
                List<DeviceLicense> devicesToRecycle = deviceLicenseManager.GetAllDeviceLicenses(d => deviceIds.Contains ( d.DeviceId) && d.StatusString == DeviceLicenseStatus.Licensed.ToString());
                bool delete = devicesToRecycle.Count > 0;
                if (delete)
                {
                    // Passes only the matched ids, so ids that are not currently licensed are
                    // never sent to RecycleDevices.
                    deviceLicenseManager.RecycleDevices(Array.ConvertAll(devicesToRecycle.ToArray(), d => d.DeviceId));
                }

                // Compares the matched count with the requested count. For example, if 3 ids are
                // requested and 2 are still licensed, those 2 are recycled and the exception below
                // is still thrown. Duplicate ids also raise the requested count and trigger the
                // exception.
                bool allItemsRecycled = devicesToRecycle.Count() == itemsCount;

                if (!allItemsRecycled)
                {
                    // Raised after any recycling has already happened, so a caller catching it
                    // should expect a partial change.
                    throw new KnownAppException(Resources.Warning_RefreshBeforeRecycle);
                }
            }
        }

        /// <summary>
        /// Selects licenses by numeric Status equal to Licensed and recycles them through the same
        /// tamper-guarded path.
        /// </summary>
        public void RecycleAllDeviceLicenses()
        {
            List<DeviceLicense> allDevices = deviceLicenseManager.GetAllDeviceLicenses(deviceLicense => deviceLicense.Status == Convert.ToByte(DeviceLicenseStatus.Licensed));
            // When no licensed devices are found, it throws the same refresh warning rather than
            // doing nothing.
            if (allDevices != null && allDevices.Count()>0)
            {
                string[] ai = allDevices.Select(i => i.DeviceId).ToArray();
                RecycleSelectedDeviceLicenses(ai);
            }
            else
            {
                throw new KnownAppException(Resources.Warning_RefreshBeforeRecycle);
            }
        }

        /// <summary>
        /// Changes the status of every DeviceLicense in the specified <paramref name="gridItems"/> collection
        /// to Recycled. Grid items with a status other than Licensed will be ignored.
        /// </summary>
        /// <param name="gridItems">A set of <see cref="GridItem"/> instances representing <see cref="DeviceLicense"/> instances</param>
        private void RecycleDeviceLicenseFromList(GridItemCollection gridItems)
        {
            // Collects device ids from grid rows and recycles them in one call.
            List<string> listOfDeviceIds = new List<string>();
            foreach (GridItem row in gridItems)
            {
                // Skips a row only when its status is present and differs from "Licensed". Rows
                // with a null status are kept and recycled.
                if (row[DeviceLicense.Fields.StatusString] != null &&
                    row[DeviceLicense.Fields.StatusString].ToString() != DeviceLicenseStatus.Licensed.ToString())
                {
                    // cannot recycle the license not licensed
                    continue;
                }

                // A row without a DeviceId value throws here.
                string deviceId = row[DeviceLicense.Fields.DeviceId].ToString();
                listOfDeviceIds.Add(deviceId);
            }

            // RecycleDevices is called only when at least one id was collected.
            if (listOfDeviceIds.Count > 0)
            {
                deviceLicenseManager.RecycleDevices(listOfDeviceIds.ToArray());
            }
        }
        
        /// <summary>
        /// Adds the bare button during Init, after base.OnInit, so it is already in the toolbar by
        /// the time OnLoad configures it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Create the Recycle Toolbarbutton
            ToolbarControl toolbar = GridControl.Toolbar;

            recycleToolbarButton = new ToolbarButtonControl();

            toolbar.ToolbarButtons.Add(recycleToolbarButton);
        }

        #region Transaction Control

        /// <summary>
        /// Get ot sets the ClientSideOnRecycleSelectedClick client side js code to recycle DeviceLicense
        /// </summary>
        public string ClientSideOnRecycleSelectedClick
        {
            get
            {
                // Reads the script from ViewState under a short key, with an empty-string default.
                return ViewState.LoadFromViewState<string>(Constants.ClientSideOnRecycleSelectedClick, "");
            }
            set
            {
                // CreateRecycleToolBarButton copies this value into the subbutton during OnLoad,
                // so setting it later in the same request does not change that subbutton.
                ViewState.SaveToViewState(Constants.ClientSideOnRecycleSelectedClick, value);
            }
        }

        /// <summary>
        /// Get ot sets the ClientSideOnRecycleAllClick client side js code to recycle all the DeviceLicenses
        /// </summary>
        public string ClientSideOnRecycleAllClick
        {
            get
            {
                return ViewState.LoadFromViewState<string>(Constants.ClientSideOnRecycleAllClick, "");
            }
            set
            {
                ViewState.SaveToViewState(Constants.ClientSideOnRecycleAllClick, value);
            }
        }

        /// <summary>
        /// Must run after OnInit has created recycleToolbarButton, because it dereferences that
        /// field.
        /// </summary>
        private void CreateRecycleToolBarButton()
        {
            recycleToolbarButton.Text = Constants.RecycleToolbarButtonText;
            recycleToolbarButton.ToolTip = Constants.RecycleToolbarButtonTooltip;
            recycleToolbarButton.ID = Constants.RecycleToolbarButtonID;
            recycleToolbarButton.IconUrl = @"/Brareza/Images/icn20Delete.gif";
            recycleToolbarButton.DisabledIconUrl = @"/Brareza/Images/icn20Delete-disabled.gif";
            recycleToolbarButton.RightIconUrl = @"/Brareza/BarcodeEssentials/Images/desce_small.gif";

            //Create RecycleSelected subbutton
            recycleSelectedToolbarButton = new ToolbarButtonControl()
            {
                Text = Constants.RecycleSelectedToolbarButtonText,
                EnablePostBack = false,
                ClientSideOnClick = ClientSideOnRecycleSelectedClick
            };
            // Recycle Selected is kept in a field so OnPreRender can toggle it. Recycle All, added
            // next, is not stored and stays enabled. Both subbuttons have postback disabled, so
            // clicks run only their client-side script.
            recycleToolbarButton.ToolbarButtons.Add(recycleSelectedToolbarButton);

            //Create RecycleAll subbutton
            recycleToolbarButton.ToolbarButtons.Add(new ToolbarButtonControl()
            {
                Text = Constants.RecycleAllToolbarButtonText,
                EnablePostBack = false,
                ClientSideOnClick = ClientSideOnRecycleAllClick
            });
        }


        #endregion

        #region loading Gridheadercontent usingAjax

        /// <summary>
        /// Get Header Content of the Grid from Ajax
        /// </summary>
        /// <returns>Dictionary of Header content</returns>
        public Dictionary<string, string> GetTableHeaderContentFromAjax()
        {
            // Repeats DataBind's counting so the header counts can be refreshed through Ajax
            // without rebinding the grid.
            LicenseFileManager licenseFileManager = new LicenseFileManager();
            int numberOfValidLicenseFiles = licenseFileManager.NumberOfValidLicenseFiles();
            int numberOfAvailableDeviceLicense = licenseFileManager.NumberOfAvailableDeviceLicense();
            numberOfAvailableDeviceLicense = numberOfAvailableDeviceLicense < 0 ? 0 : numberOfAvailableDeviceLicense;

            List<DeviceLicense> deviceLicenses = deviceLicenseManager.GetAllDeviceLicenses();

            int usedLicenseCount = deviceLicenses.FindAll(deviceLicense => deviceLicense.StatusString == Resources.String_Status_Licensed).Count();
            int totalDeviceLicenseCount = numberOfAvailableDeviceLicense + usedLicenseCount;

            //Intitializing the count list
            List<DeviceLicense> allLicenses = new List<DeviceLicense>(
                deviceLicenses.OrderBy(i => i.Status).ThenByDescending(i => i.RecycleBy).ThenByDescending(i => i.AccessedDate)
            );
            

            #region Available Devices grid data

            // Here, not-licensed-but-valid rows are moved after the placeholder rows, and the
            // placeholders get no DeviceId.
            if (numberOfAvailableDeviceLicense > 0)
            {
                var i_licenses = allLicenses.FindAll(deviceLicense => deviceLicense.Status == Convert.ToByte(DeviceLicenseStatus.Not_Licensed_But_Valid));
                i_licenses.ForEach(deviceLicense => allLicenses.Remove(deviceLicense));

                Array.ForEach((Enumerable.Range(0, numberOfAvailableDeviceLicense)).ToArray(), i =>
                {
                    DeviceLicense dg = new DeviceLicense();
                    //Add Available License as DeviceLicense Objects
                    allLicenses.Add(dg);
                });

                allLicenses.AddRange(i_licenses);
            }
            #endregion

            // Uses the same "0" rules as the labels in DataBind: available and total show "0" when
            // there are no valid license files.
            var headerContent = new Dictionary<string, string>
            {
                {"usedLicenseCount", usedLicenseCount.ToString()},
                {"availableDeviceLicenseCount", numberOfValidLicenseFiles == 0 || numberOfAvailableDeviceLicense < 0 ? "0" : numberOfAvailableDeviceLicense.ToString()},
                 {"totalDeviceLicenseCount", numberOfValidLicenseFiles == 0 ? "0" : totalDeviceLicenseCount.ToString()}
            };

            return headerContent;
        }

        /// <summary>
        /// Avilable Status string for displaying in the grid
        /// </summary>
        /// <returns></returns>
        protected string AvailableStatusAsString()
        {
            // Protected so the control's markup can show the localized Available status text.
            return Resources.String_Status_Available; 
        }

        #endregion
    }
}

/*
 * Wraps a Brareza GridControl that lists license files, with toolbar buttons for Add, Delete
 * (holding Delete Selected and Delete All) and Download. Each button runs client-side script that
 * the host supplies through ViewState-backed string properties. The buttons are created and
 * attached in OnInit, configured in OnLoad once ViewState has restored those scripts, and enabled
 * or disabled in OnPreRender according to how many rows are selected. DataBind loads all licenses
 * newest first and fills the count labels, and GetTableHeaderContentFromAjax returns the same
 * counts for client refreshes. Deletion and download go through LicenseFileManager by license file
 * GUID.
 */
using System;
using ComponentArt.Web.UI;
using Brareza.NS;
using ValmeVel.BLL;
using System.Data;
using ValmeVel.Common;
using System.Linq;
using System.Collections.Generic;
using ValmeVel.DAL;

namespace ValmeVel.Controls
{
    public partial class LicenseFileGridControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// These buttons are built in code rather than markup. OnInit creates three of them, and
        /// deleteSelectedToolBarButton is created in CreateDeleteToolBarButton.
        /// </summary>
        protected Brareza.WebControls.ToolbarButtonControl importToolbarButton;
        protected Brareza.WebControls.ToolbarButtonControl deleteToolbarButton;
        protected Brareza.WebControls.ToolbarButtonControl downloadToolbarButton;
        protected Brareza.WebControls.ToolbarButtonControl deleteSelectedToolBarButton;

        private LicenseFileManager licenseFileManager = new LicenseFileManager();

        /// <summary>
        /// Client script for Delete Selected, returned as "" when never set. OnLoad also hands it
        /// to the grid's own delete button.
        /// </summary>
        public string ClientSideOnDeleteSelectedClick
        {
            get
            {
                var result = ViewState.LoadFromViewState<string>(Constants.ClientSideOnDeleteSelectedClick, "");

                return result;
            }
            set
            {
                ViewState.SaveToViewState(Constants.ClientSideOnDeleteSelectedClick, value);
            }
        }

        /// <summary>
        /// Client script for Delete All, returned as "" when never set.
        /// </summary>
        public string ClientSideOnDeleteAllClick
        {
            get
            {
                var result = ViewState.LoadFromViewState<string>(Constants.ClientSideOnDeleteAllClick, "");

                return result;
            }
            set
            {
                ViewState.SaveToViewState(Constants.ClientSideOnDeleteAllClick, value);
            }
        }

        /// <summary>
        /// Client script run by the Add button, returned as "" when never set.
        /// </summary>
        public string ClientSideOnImportClick
        {
            get
            {
                var result = ViewState.LoadFromViewState<string>(Constants.ClientSideOnImportClick, "");

                return result;
            }
            set
            {
                ViewState.SaveToViewState(Constants.ClientSideOnImportClick, value);
            }
        }

        /// <summary>
        /// Client script run by the Download button, returned as "" when never set.
        /// </summary>
        public string ClientSideOnDownloadClick
        {
            get
            {
                var result = ViewState.LoadFromViewState<string>(Constants.ClientSideOnDownloadClick, "");

                return result;
            }
            set
            {
                ViewState.SaveToViewState(Constants.ClientSideOnDownloadClick, value);
            }
        }

        /// <summary>
        /// Holds short ViewState keys and toolbar texts. Button IDs are the tooltips with spaces
        /// removed, so "Delete License File" becomes "DeleteLicenseFile".
        /// </summary>
        private static class Constants
        {
            public static string ClientSideOnDeleteSelectedClick { get { return "CSODSC"; } }

            public static string ClientSideOnDeleteAllClick { get { return "CSODAC"; } }

            public static string ClientSideOnImportClick { get { return "CSOIC"; } }

            public static string ClientSideOnDownloadClick { get { return "CSODC"; } }

            public static string DeleteToolbarButtonText { get { return "Delete"; } }

            public static string DeleteToolbarButtonTooltip { get { return "Delete License File"; } }

            public static string DeleteToolbarButtonID { get { return DeleteToolbarButtonTooltip.Replace(" ", ""); } }

            public static string DeleteSelectedToolBarButtonText { get { return "Delete Selected"; } }

            public static string DeleteAllToolbarButtonText { get { return "Delete All"; } }

            public static string ImportToolbarButtonText { get { return "Add"; } }

            public static string ImportToolbarButtonTooltip { get { return "Import License File"; } }

            public static string ImportToolbarButtonID { get { return ImportToolbarButtonTooltip.Replace(" ", ""); } }

            public static string DownloadToolbarButtonText { get { return "Download"; } }

            public static string DownloadToolbarButtonTooltip { get { return "Download License File"; } }

            public static string DownloadToolbarButtonID { get { return DownloadToolbarButtonTooltip.Replace(" ", ""); } }
        }

        /// <summary>
        /// Adding the buttons in OnInit puts them in the control tree on every request before view
        /// state loads. Their properties are filled in later, in OnLoad.
        /// </summary>
        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);

            var toolbar = GridControl.Toolbar;

            importToolbarButton = new Brareza.WebControls.ToolbarButtonControl();
            toolbar.ToolbarButtons.Add(importToolbarButton);

            deleteToolbarButton = new Brareza.WebControls.ToolbarButtonControl();
            toolbar.ToolbarButtons.Add(deleteToolbarButton);

            downloadToolbarButton = new Brareza.WebControls.ToolbarButtonControl();
            toolbar.ToolbarButtons.Add(downloadToolbarButton);
        }

        /// <summary>
        /// Delete acts as a parent holding two child buttons that do not post back and only run
        /// host script. Only Delete Selected is kept in a field, because OnPreRender toggles it.
        /// </summary>
        private void CreateDeleteToolBarButton()
        {
            deleteToolbarButton.Text = Constants.DeleteToolbarButtonText;
            deleteToolbarButton.ToolTip = Constants.DeleteToolbarButtonTooltip;
            deleteToolbarButton.ID = Constants.DeleteToolbarButtonID;
            deleteToolbarButton.IconUrl = "/Brareza/Images/icn20Delete.gif";
            deleteToolbarButton.DisabledIconUrl = "/Brareza/Images/icn20Delete-disabled.gif";
            deleteToolbarButton.RightIconUrl = "/Brareza/BarcodeEssentials/Images/desce_small.gif";

            // This child button is recreated on every OnLoad, so its script always reflects the
            // current property value.
            deleteSelectedToolBarButton = new Brareza.WebControls.ToolbarButtonControl 
            { 
                Text = Constants.DeleteSelectedToolBarButtonText,
                EnablePostBack = false,
                ClientSideOnClick = ClientSideOnDeleteSelectedClick,
            };
            deleteToolbarButton.ToolbarButtons.Add(deleteSelectedToolBarButton);

            deleteToolbarButton.ToolbarButtons.Add(new Brareza.WebControls.ToolbarButtonControl
            {
                Text = Constants.DeleteAllToolbarButtonText,                
                EnablePostBack = false,
                ClientSideOnClick = ClientSideOnDeleteAllClick,
            });
        }

        /// <summary>
        /// Returns the grid's current selection to the host page.
        /// </summary>
        public ComponentArt.Web.UI.GridItemCollection SelectedItems()
        {
            return GridControl.SelectedItems;
        }

        /// <summary>
        /// The button does not post back and has view state turned off, so these values are
        /// reapplied on every OnLoad.
        /// </summary>
        private void CreateDownLoadToolBarButton()
        {
            downloadToolbarButton.Text = Constants.DownloadToolbarButtonText;
            downloadToolbarButton.ToolTip = Constants.DownloadToolbarButtonTooltip;
            downloadToolbarButton.ID = Constants.DownloadToolbarButtonID;
            downloadToolbarButton.IconUrl = "/Brareza/Images/icn20Download.gif";
            downloadToolbarButton.DisabledIconUrl = "/Brareza/Images/icn20Download-disabled.gif";
            downloadToolbarButton.EnablePostBack = false;
            downloadToolbarButton.ClientSideOnClick = ClientSideOnDownloadClick;
            downloadToolbarButton.EnableViewState = false;
        }

        /// <summary>
        /// Like Download, this button does not post back and has view state off, so its script
        /// comes from ClientSideOnImportClick on each load.
        /// </summary>
        private void CreateImportToolBarButton()
        {
            importToolbarButton.Text = Constants.ImportToolbarButtonText;
            importToolbarButton.ToolTip = Constants.ImportToolbarButtonTooltip;
            importToolbarButton.ID = Constants.ImportToolbarButtonID;
            importToolbarButton.IconUrl = "/Brareza/Images/icn20add.gif";
            importToolbarButton.DisabledIconUrl = "/Brareza/Images/icn20Add-disabled.gif";
            importToolbarButton.EnablePostBack = false;
            importToolbarButton.ClientSideOnClick = ClientSideOnImportClick;
            importToolbarButton.EnableViewState = false;
        }

        /// <summary>
        /// Licenses are sorted by InstalledDate, newest first, before being turned into a
        /// DataTable. The total shows "0" whenever no license file is valid. For example, 0 valid
        /// files with 3 available and 2 active gives "0", while 1 valid file with the same counts
        /// gives "5".
        /// </summary>
        public override void DataBind()
        {
            var licenseFiles = licenseFileManager.GetAllLicenses();
            GridControl.DataSource = licenseFiles.OrderByDescending(i => i.InstalledDate).ToList().ToDataTable();

            GridControl.DataBind();

            var validLicensesCount = licenseFileManager.NumberOfValidLicenseFiles();
            var totalCount = licenseFileManager.NumberOfAvailableDeviceLicense() + licenseFileManager.NumberOfActiveDeviceLicense();


            LicenseFileCountLabel.Text = Properties.Resources.String_LicenseFileCount;
            LicenseFileCount.Text = licenseFiles.Count().ToString();

            TotalLicenseCountLabel.Text = Properties.Resources.String_AvailableLicenseCount;
            TotalLicenseCount.Text = validLicensesCount == 0 ? "0" : totalCount.ToString();

            base.DataBind();
        }

        /// <summary>
        /// Sorts on the server when a grid callback carries SortBy. For example, SortBy
        /// "InstalledDate" ascending becomes "InstalledDate ASC", which is set on the inner grid
        /// and on the first table's DefaultView.
        /// </summary>
        protected void GridControl_OnPreGridCallback(object sender, ComponentArt.Web.UI.CallBackEventArgs args)
        {
            if (!string.IsNullOrEmpty(GridControl.SortBy)) // if grid sort by by client side, then sort on server
            {
                string sortExpression = string.Format("{0} {1}", GridControl.SortBy, GridControl.SortOrder == Brareza.WebControls.GridControl.SortOrderEnum.Ascending ? "ASC" : "DESC");

                // The inner ComponentArt Grid is only reachable through the private field "Grid"
                // on the Brareza GridControl; if that field is renamed the lookup returns null.
                var gridField = GridControl.GetType().GetField("Grid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                var gridValue = (Grid)gridField.GetValue(GridControl);
                gridValue.Sort = sortExpression;
                
                var dataSet = (DataSet)GridControl.DataSource;
                dataSet.Tables[0].DefaultView.Sort = sortExpression;
            }
        }

        /// <summary>
        /// The buttons are configured before base.OnLoad, using script values that the host may
        /// have set.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            this.CreateImportToolBarButton();
            this.CreateDeleteToolBarButton();
            this.CreateDownLoadToolBarButton();

            // Assigned in OnLoad, after ViewState is loaded and the host page has applied its value.
            GridControl.ClientSideOnDeleteButtonClick = ClientSideOnDeleteSelectedClick;

            base.OnLoad(e);
        }

        /// <summary>
        /// Download is enabled only when exactly one row is selected, while Delete Selected is
        /// enabled for one or more. With 0 rows both are off, with 1 both are on, and with 3 only
        /// Delete Selected is on.
        /// </summary>
        protected override void OnPreRender(System.EventArgs e)
        {
            if (GridControl.SelectedItems.Count == 0)
            {
                this.downloadToolbarButton.Enabled = false;
                this.deleteSelectedToolBarButton.Enabled = false;
            }
            else if(GridControl.SelectedItems.Count == 1)
            {
                this.downloadToolbarButton.Enabled = true;
                this.deleteSelectedToolBarButton.Enabled = true;
            }
            else if (GridControl.SelectedItems.Count > 1)
            {
                this.downloadToolbarButton.Enabled = false;
                this.deleteSelectedToolBarButton.Enabled = true;
            }

            base.OnPreRender(e);
        }

        /// <summary>
        /// Takes a comma-separated list of GUIDs, dropping empty entries so "a,,b" yields two.
        /// Every entry is converted before any removal, so a malformed GUID throws FormatException
        /// and nothing is deleted.
        /// </summary>
        public void DeleteSelectedFiles(string guids)
        {
            string[] strGuids = guids.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            Guid[] items = Array.ConvertAll(strGuids, s => new Guid(s));
            Array.ForEach(items, g => licenseFileManager.RemoveLicenseFile(g));
        }

        /// <summary>
        /// Fetches every license and removes each one by its license file ID, one call per file.
        /// </summary>
        public void DeleteAllFiles()
        {
            var licenseFiles = licenseFileManager.GetAllLicenses();
            foreach (var licenseFile in licenseFiles)
            {
                licenseFileManager.RemoveLicenseFile(licenseFile.LicenseFileId);
            }
        }

        /// <summary>
        /// Uses only the first selected row's LicenseFileId and returns null when nothing is
        /// selected.
        /// </summary>
        public byte[] DownloadLicensefile()
        {
            if (GridControl.SelectedItems.Count>0)
            {
                Guid guid = new Guid(GridControl.SelectedItems[0][LicenseFile.Fields.LicenseFileId].ToString());
                return licenseFileManager.DownloadLicenseFile(guid);
            }
            else 
            {
                return null;
            }
        }

        /// <summary>
        /// Computes the same two counts as DataBind, using the same zero-valid rule, keyed for
        /// client-side header refreshes.
        /// </summary>
        public Dictionary<string, string> GetTableHeaderContentFromAjax()
        {
            var licenseFiles = licenseFileManager.GetAllLicenses();

            var validLicensesCount = licenseFileManager.NumberOfValidLicenseFiles();
            var totalCount = licenseFileManager.NumberOfAvailableDeviceLicense() + licenseFileManager.NumberOfActiveDeviceLicense();

            return new Dictionary<string, string> 
            {
                { "licenseFileCount", licenseFiles.Count().ToString() },
                { "totalLicenseCount", validLicensesCount == 0 ? "0" : totalCount.ToString() }
            };
        }

    }
}

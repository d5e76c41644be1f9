/*
 * Shows the details of a scanned asset. Scanner input from the barcode control goes to the
 * auto-scan adapter, which calls one of three handlers: the code matched an asset, another
 * resource type, or nothing. Each handler stores a ScannedItemSummary and the loaded resource in
 * shared fields. It then redraws the header labels, fills or clears the detail panel, and turns
 * the Edit and View menu items on or off. The scanner event is attached in UIInstantiated and
 * detached in Leave. On return from an external state, the held asset is reloaded so that changes
 * saved elsewhere are shown.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using FenriNor.Application;
using FenriNor.Forms;
using FenriNor.Scanning;
using Brareza.Barcoder.Controls;
using Brareza.Barcoder.Properties;
using Label=FenriNor.Forms.Label;
using Panel=System.Windows.Forms.Panel;
using CheckBox=FenriNor.Forms.CheckBox;

namespace Brareza.Barcoder
{
    /// <summary>
    /// Represents a state that allows the user to perform actions on a particular asset.
    /// </summary>
    internal class QuickViewState : ScanningState
    {
        /// <summary>
        /// The asset scanned
        /// </summary>
        private Resource m_asset;
        /// <summary>
        /// Summary of the most recent scan, null until the first scan. It outlives a rebuild of the
        /// UI, so UIInstantiated can redraw the header from it without another scan.
        /// </summary>
        private ScannedItemSummary m_scannedItem;
        /// <summary>
        /// True when m_asset was loaded from a scan of the target (asset) type.
        /// </summary>
        private bool m_assetIsTarget = false;
        private ScanControl txtBarcode;
        private Label lblResourceNameValue;
        private Panel pnlAssetDetails;
        private Label lblResourceTypeValue;
        /// <summary>
        /// Set by Enter only when the state is re-entered with ReturnByExternal. UILayoutCompleted
        /// uses it to reload the asset instead of showing the copy held here.
        /// </summary>
        private bool isReturning = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickViewState"/> class.
        /// </summary>
        public QuickViewState()
            : base()
        {
            // Scans that resolve to an asset go to AutoScanAdapter_TargetResourceDataReceived, and
            // any other resource type goes to AutoScanAdapter_NonTargetResourceDataReceived.
            AutoScanAdapter.TargetBaseResourceType = ResourceType.Asset;
            // A scan is matched against barcode, serial and system number at once. With these
            // flags the Barcode test in AutoScanAdapter_UnknownDataReceived succeeds, so the
            // new-resource handoff gets the b: prefix.
            AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.Barcode | ResourceSearchFields.SerialNumber | ResourceSearchFields.SystemNumber;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [create on unknown].
        /// </summary>
        /// <value><c>true</c> if [create on unknown]; otherwise, <c>false</c>.</value>
        public bool CreateOnUnknown { get; set; }

        /// <summary>
        /// Called after the UI has been created.
        /// </summary>
        protected override void UIInstantiated()
        {
            base.UIInstantiated();
            
            // The control fields are assigned only here, so this must run before any line below
            // touches txtBarcode or the labels.
            GetControls();

            // initialize the last scan date checkbox with the current setting
            object tmp;
            // Both checkboxes are optional in the layout, so TryGetValue is used and a missing box
            // is skipped. Each box is set from the current property, so it shows the value chosen
            // on an earlier visit.
            if (Resources.TryGetValue("chkUpdateLastScanDate", out tmp))
                ((CheckBox)tmp).Checked = UpdateLastScannedDate;

            if (Resources.TryGetValue("chkCreateOnUnknown", out tmp))
                ((CheckBox)tmp).Checked = CreateOnUnknown;

            // Redraws the header from the last scan after the UI is rebuilt. If a resource is also
            // held, its details are filled in and Edit and View are enabled.
            if (m_scannedItem != null)
            {
                ShowScannedItemSummary();

                if (m_asset != null && m_assetIsTarget)
                {
                    SetAssetDetails();
                    SetEnableOnEditAndView(true);
                }
            }

            txtBarcode.Focus();

            // Raw scanner events are forwarded to the adapter, which classifies the code and calls
            // one of the three handlers below. Leave detaches the same event by name.
            m_eventManager.Attach(txtBarcode, "ScannerDataReceived", (ScanDataReceivedEventHandler)AutoScanAdapter.OnScanDataReceived);
        }


        /// <summary>
        /// Called before the state is left.
        /// </summary>
        /// <param name="args"></param>
        protected override void Leave(StateLeaveArgs args)
        {
            // Detached before base.Leave runs, so no scan reaches the handlers while the state is
            // being left.
            m_eventManager.Detach(txtBarcode, "ScannerDataReceived");
            base.Leave(args);
        }

        protected override void Enter(StateEnterArgs args)
        {
            // Reset on every entry, so a normal entry after an earlier return does not take the
            // reload path.
            isReturning = false;

            if (args.Reason == StateTransitionReason.ReturnByExternal)
                isReturning = true;

            base.Enter(args);
        }

        protected override void UILayoutCompleted()
        {
            base.UILayoutCompleted();

            // On return the header first falls back to the placeholder text. If an asset is held,
            // it is then reloaded by Id and the header and detail panel are filled from the fresh
            // copy.
            if (isReturning)
            {
                txtBarcode.Text = "";
                lblResourceTypeValue.Text = Properties.Resources.AssetScan_Value_Name;
                lblResourceNameValue.Text = Properties.Resources.AssetScan_Value_Name;
                if (m_asset != null)
                {
                    using (new WaitCursor())
                    {
                        // The reloaded copy replaces m_asset, so later Edit and View calls work on
                        // current data.
                        m_asset = Program.DataManager.LoadResource(m_asset.Id);
                        txtBarcode.Text = m_asset.GetBarcode();
                        lblResourceNameValue.Text = m_asset.Name.Value;
                        lblResourceTypeValue.Text = m_asset.TypeName;

                        if (m_assetIsTarget)
                            SetAssetDetails();
                    }
                }
            }

        }


        /// <summary>
        /// Called when a target resource is scanned.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void AutoScanAdapter_TargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
        {
            // The summary copies the scan's Id, Type and TimeStamp and adds a display name and
            // type. That lets the header be redrawn later without the event args.
            m_scannedItem = new ScannedItemSummary(e.Data);
            m_scannedItem.Name = e.Resource.Name;
            m_scannedItem.TypeName = e.Resource.TypeName;

            // The full record is loaded by Id because the detail panel reads template field values
            // from it.
            m_asset = Program.DataManager.LoadResource(e.Resource.Id);
            m_assetIsTarget = true;
            
            ShowScannedItemSummary();
            SetAssetDetails();
            SetEnableOnEditAndView(true);
        }

        /// <summary>
        /// Called when a non target resource is scanned.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void AutoScanAdapter_NonTargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
        {
            m_scannedItem = new ScannedItemSummary(e.Data);
            m_scannedItem.Name = e.Resource.Name;
            // The type name goes through the QuickView_Caption_NonAssetType format, so non-asset
            // resources are labelled differently from assets.
            m_scannedItem.TypeName = string.Format(Properties.Resources.QuickView_Caption_NonAssetType, e.Resource.TypeName);

            // The resource is still loaded and held. The detail panel is cleared and Edit and View
            // are disabled, because the panel shows asset fields.
            m_asset = Program.DataManager.LoadResource(e.Resource.Id);
            m_assetIsTarget = false;
            
            ShowScannedItemSummary();
            ClearAssetDetails();
            SetEnableOnEditAndView(false);
        }

        /// <summary>
        /// Called when unknown data is scanned.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void AutoScanAdapter_UnknownDataReceived(object sender, AutoScanUnknownDataReceivedEventArgs e)
        {
            m_scannedItem = new ScannedItemSummary(e.Data);
            m_scannedItem.Name = Properties.Resources.Scanning_Value_UnknownResourceName;
            m_scannedItem.TypeName = Properties.Resources.Scanning_Value_UnknownResourceName;

            // Clearing the asset makes Edit_Click do nothing and keeps an earlier asset from
            // reappearing when the UI is rebuilt.
            m_asset = null;

            ShowScannedItemSummary();
            ClearAssetDetails();
            SetEnableOnEditAndView(false);

            // enter the new state if set to do so
            if (CreateOnUnknown)
            {
                // The prefix depends on the search fields: b: when Barcode is among them,
                // otherwise s:. With the flags set in the constructor, scanning 12345 enters the
                // new state with "b:12345".
                string data = "s:";
                if ((AutoScanAdapter.DefaultSearchFields & ResourceSearchFields.Barcode) == ResourceSearchFields.Barcode)
                {
                    data = "b:";
                }
                Manager.Enter(STATE_NEW, data + e.Data.Id);
            }
        }

        #region Helper Methods

        private void GetControls()
        {
            // Controls are looked up by their layout name. The casts throw if a named control has
            // a different type.
            this.txtBarcode = (ScanControl)this["txtBarcode"];
            this.lblResourceNameValue = (Label)this["lblResourceNameValue"];
            this.pnlAssetDetails = (Panel)this["pnlAssetDetails"];
            this.lblResourceTypeValue = (Label)this["lblResourceTypeValue"];
        }


        /// <summary>
        /// Sets the asset details in the UI.
        /// </summary>
        private void SetAssetDetails()
        {
            // Each child Panel of pnlAssetDetails is one field row, named after a template field,
            // whose value control is its second child. A list view is refilled with one item per
            // member of an Association, or with a single ItemProxy. Any other control gets the
            // value as text in the current UI culture.
            Control valueControl;
            BindableListView valueList;
            Association list;
            ItemProxy item;

            // get the list of controls in the panel
            Control.ControlCollection col = pnlAssetDetails.Controls;

            // loop through the controls and find just the panel controls
            foreach (Control c in col)
            {
                if (c is Panel)
                {
                    // Relies on every row panel having its value control at index 1. A row with
                    // fewer children throws here.
                    valueControl = c.Controls[1];

                    valueList = valueControl as BindableListView;
                    if (valueList != null)
                    {
                        valueList.Items.Clear();

                        // Association is tried first because such a field holds several items. If
                        // it is not one, a single linked item fills one list row.
                        list = GetTemplateFieldValue(m_asset, c.Name) as Association;
                        if (list != null)
                        {
                            foreach (ItemProxy i in list)
                            {
                                valueList.AddItem(i.Name);
                            }
                        }
                        else
                        {
                            item = GetTemplateFieldValue(m_asset, c.Name) as ItemProxy;
                            if (item != null)
                            {
                                valueList.AddItem(item.Name);
                            }
                        }
                    }
                    else
                    {
                        // Convert.ToString returns an empty string for null, so a field with no
                        // value blanks its control.
                        valueControl.Text = Convert.ToString(GetTemplateFieldValue(m_asset, c.Name), CultureInfo.CurrentUICulture);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the asset details on the UI.
        /// </summary>
        private void ClearAssetDetails()
        {
            // Walks the same row layout as SetAssetDetails and blanks each value control. It
            // leaves m_asset untouched.
            Control valueControl;
            // get the list of controls in the panel
            Control.ControlCollection col = pnlAssetDetails.Controls;

            // loop through the controls and find just the panel controls
            foreach (Control c in col)
            {
                if (c is Panel)
                {
                    valueControl = c.Controls[1];
                    var valueList = valueControl as BindableListView;
                    if (valueList != null)
                    {
                        valueList.ClearItems();
                    }
                    else
                    {
                        valueControl.Text = String.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Needs m_scannedItem to be set. UIInstantiated and every scan handler assign it before
        /// calling here.
        /// </summary>
        private void ShowScannedItemSummary()
        {
            txtBarcode.Text = m_scannedItem.Id;
            lblResourceNameValue.Text = m_scannedItem.Name;
            lblResourceTypeValue.Text = m_scannedItem.TypeName;
        }

        /// <summary>
        /// Edit and View both depend on an asset being shown, so they are switched together.
        /// </summary>
        private void SetEnableOnEditAndView(bool value)
        {
            EnableMenuItem("mnuEdit", value);
            EnableMenuItem("mnuView", value);
        }
        #endregion

        #region Click Events

        protected void New_Click(object sender, EventArgs e)
        {
            // Null data opens the new-resource state with no code filled in.
            Manager.Enter(STATE_NEW, null);
        }

        protected void Edit_Click(object sender, EventArgs e)
        {
            if (m_asset != null)
            {
                // A clone is edited, so the held asset stays as it is until UILayoutCompleted
                // reloads it on return.
                EditResource(m_asset.Clone());
            }
        }

        protected void View_Click(object sender, EventArgs e)
        {
            ViewResource(m_asset);
        }

        /// <summary>
        /// Handles the Click event of the ForeignKeyItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void ForeignKeyItem_Click(object sender, EventArgs e)
        {
            // The clicked control's Name is the template field name, so the linked item is read
            // from the held asset. Unavailable items and links back to the asset itself are
            // ignored.
            Control control = sender as Control;
            if (control is Label || control is BindableListView)
            {
                ItemProxy valueItem = GetTemplateFieldValue(m_asset, control.Name) as ItemProxy;

                if (valueItem != null && (!(valueItem is UnavailableResource)) && valueItem.Id != m_asset.Id)
                {
                    ViewResource(valueItem.Id);
                }
            }
        }
        protected void AssociationItem_Click(object sender, EventArgs e)
        {
            var associationList = sender as BindableListView;
            if (associationList != null && associationList.SelectedIndices.Count > 0)
            {
                // Only the first selected row is used. Its index maps straight into the
                // association because SetAssetDetails added the items in association order.
                int index = associationList.SelectedIndices[0];
                if (index > -1)
                {
                    Association association = GetTemplateFieldValue(m_asset, associationList.Name) as Association;
                    if (association != null)
                    {
                        ItemProxy valueItem = association[index];
                        if (valueItem != null && !(valueItem is UnavailableResource) && valueItem.Id != m_asset.Id)
                        {
                            ViewResource(valueItem.Id);
                        }
                    }
                }
            }
        }

        protected void CreateOnUnknown_CheckStateChanged(object sender, EventArgs e)
        {
            // UIInstantiated restores the checkbox from this property each time the UI is built.
            CreateOnUnknown = ((CheckBox)sender).Checked;
        }

        protected void UpdateLastScanDate_CheckStateChanged(object sender, EventArgs e)
        {
            // Same pattern for the last-scan-date setting, which lives on the base state.
            UpdateLastScannedDate = ((CheckBox)sender).Checked;
        }

        #endregion

        #region Helper Classes

        /// <summary>
        /// Data class that summarizes information about the scanned item.
        /// </summary>
        protected class ScannedItemSummary : ScanData
        {
            public ScannedItemSummary()
            {
            }
            
            /// <summary>
            /// Copies the scan's Id, Type and TimeStamp. The handlers fill in Name and TypeName
            /// afterwards.
            /// </summary>
            public ScannedItemSummary(ScanData data): base(data.Id, data.Type, data.TimeStamp) {}

            public string Name { get;  set; }
            public string TypeName { get;  set; }
        }


        #endregion
    }
}

/*
 * Lets a user choose which resource type keys are used for automatic merging, stored as Guids on
 * the barcode SMP config item. On each request OnInit builds one auto-postback checkbox per key,
 * indexed by Guid in _keyCheckBoxes. It then loads the config item and works out canWrite.
 * Checkbox states are filled from the item only on the first load; after that they keep their
 * posted values. A change marks the page dirty and enables Apply and Cancel. Apply writes the
 * checked Guids back and saves, while Cancel reloads the states from the item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.WebControls;
using System.Linq;
using Brareza.NS;
using Brareza.NS.Utilities;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SMPIntegration.DAL;
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel.Barcode.Web
{
	[Guid("8e15f4cb-cecf-4652-8256-4c99dba5ffc8")]
    public class MergeSettings : BarcodeSolutionPage
    {
        /// <summary>
        /// True only when the config item loaded, can be modified, and the page item grants Write.
        /// It gates both checkbox enabling and dirty marking.
        /// </summary>
        private bool canWrite = false;

        protected BrarezaResourceManager mResMgr;

        /// <summary>
        /// The Barcode config item.
        /// </summary>
        protected BarcodeSmpConfigItem barcodeConfigItem;


        #region Protected Controls

        protected HtmlForm form1;
        protected Brareza.WebControls.HelpControl helpControl;
        protected Brareza.WebControls.BreadCrumbControl BreadCrumbControl1;
        protected Brareza.WebControls.PageTitleControl PageTitleControl1;
        protected Brareza.WebControls.PageDirtyControl pageDirtyCtrl;
        protected Brareza.WebControls.ExpandableSectionControl topSection;
        protected Label lblMergeDescription;
        protected Panel panelMergeKeys;
        protected Brareza.WebControls.PageConfirmationControl ButtonsStatusCtrl;
        protected Brareza.WebControls.StatusPanelControl statusPanel;           

        #endregion Protected Controls

        /// <summary>
        /// Maps each resource type key Guid to its checkbox and is rebuilt in OnInit on every
        /// request. If a Guid repeats, the last checkbox wins in the map, but both still appear in
        /// the panel.
        /// </summary>
        readonly Dictionary<Guid, CheckBox> _keyCheckBoxes = new Dictionary<Guid, CheckBox>();

        /// <summary>
        /// Initializes the page.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Setup the Help control.
            HelpControlExtensionHelper.SetupHelp(helpControl, "mergesettings_aspx");
            // Setup Breadcrumb and page title.
            BreadCrumbControl1.DataProvider = new Brareza.NS.UI.DataProviders.NSBreadCrumbProvider(typeof(MergeSettings).GUID);
            PageTitleControl1.DataProvider = new Brareza.NS.UI.DataProviders.NSPageTitleProvider(typeof(MergeSettings).GUID);

            base.OnInit(e);

            // Create the resource manager.
            mResMgr = new BrarezaResourceManager(typeof(MergeSettings));

            // Set localized labels.
            lblMergeDescription.Text = mResMgr.GetString("MERGETEXT");
            // Keys are fetched for the current UI culture name, for example "en-US".
            ResourceTypeDataSet.ResourceTypeKeysListDataTable tableKeys = ResourceTypeDAL.GetResourceTypeKeysList(Thread.CurrentThread.CurrentUICulture.ToString());
            foreach (var item in tableKeys)
            {
                // The name is HTML-encoded as checkbox text. AutoPostBack makes each change post
                // back and raise cb_CheckedChanged.
                var cb = new CheckBox
                {
                    Text = HttpUtility.HtmlEncode(item.Name),
                    ToolTip = item.Types,
                    AutoPostBack = true
                };
                cb.CheckedChanged += cb_CheckedChanged;
                panelMergeKeys.Controls.Add(cb);
                _keyCheckBoxes[item.Guid] = cb;
                panelMergeKeys.Controls.Add(new LiteralControl("<br />"));
            }
            // Removes the last control added, which is the "<br />" after the final checkbox, so
            // no trailing break is rendered.
            panelMergeKeys.Controls.RemoveAt(panelMergeKeys.Controls.Count - 1);

            // Create the config item.
            try
            {
                // On failure barcodeConfigItem stays null and only an info entry is logged.
                // canWrite then becomes false and LoadSettingsValues returns early.
                barcodeConfigItem = BarcodeSmpConfigItem.GetItemFromSMP(ItemLoadFlags.WriteableIgnoreAll);
            }
            catch (Exception ex)
            {
                Logger.LogInfoToBrarezaLog(string.Format("SUPPRESSED: Unable to load barcode config item. {0}", ex.Message));
            }

            // Are you allowed to write to the barcode config item?
            Item pageItem = Item.GetItem(typeof(MergeSettings).GUID) as Item;
            // The && short-circuits, so CanModify and the permission check are skipped when the
            // item is null.
            canWrite = (barcodeConfigItem != null && barcodeConfigItem.CanModify() && pageItem.CheckPermission(SecurityPermissionConstant.Write));
            foreach (var keyCheckBox in _keyCheckBoxes.Values)
            {
                keyCheckBox.Enabled = canWrite;
            }

            // Disable status control.
            ButtonsStatusCtrl.Enabled = false;
            ButtonsStatusCtrl.ButtonApply.Enabled = false;
            ButtonsStatusCtrl.ButtonCancel.Enabled = false;
        }

        /// <summary>
        /// Page_Load method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // First load only; on postbacks the checkboxes keep their posted values.
            if (!IsPostBack)
            {
                LoadSettingsValues();
            }
        }

        // Loads the settings values into the controls
        private void LoadSettingsValues()
        {
            EnsureChildControls();
            if (barcodeConfigItem == null)
            {
                return;
            }
            foreach (var rtkeyGuid in _keyCheckBoxes.Keys)
            {
                // A box is checked exactly when its Guid is in SelectedRTAutoMergeKeys.
                _keyCheckBoxes[rtkeyGuid].Checked = barcodeConfigItem.SelectedRTAutoMergeKeys.Contains(rtkeyGuid);
            }
        }

        // A Control which can cause data change and which has
        // it's AutoPostBack property set to true was used.
        // Set the Dirty flag and enable status control.
        private void cb_CheckedChanged(object sender, EventArgs e)
        {
            // Without write access a change leaves the page clean and the buttons disabled.
            if (canWrite)
            {
                pageDirtyCtrl.Dirty = true;
                ButtonsStatusCtrl.Enabled = true;
                ButtonsStatusCtrl.ButtonApply.Enabled = true;
                ButtonsStatusCtrl.ButtonCancel.Enabled = true;
            }
        }

        // Saves the settings values
        protected void ButtonsStatusCtrl_ClickApply(object sender, EventArgs e)
        {
            try
            {
                // Save the current settings to the config item.
                SaveSettingsValues();

                // Report to the customer that the save was successful.
                statusPanel.RemoveAllMessages();
                statusPanel.AddMessage(mResMgr.GetString("MsgSave"), StatusType.Success);

                // Disable status control.
                pageDirtyCtrl.Dirty = false;
                ButtonsStatusCtrl.Enabled = false;
                ButtonsStatusCtrl.ButtonApply.Enabled = false;
                ButtonsStatusCtrl.ButtonCancel.Enabled = false;
            }
            catch (Exception exception)
            {
                Logger.LogExceptionToBrarezaLog("Config Item Not Saved", exception);
                // Report error to the customer
                statusPanel.AddMessage(mResMgr.GetString("MsgNoSave") + " " + mResMgr.GetString("ERROR_OCCURRED"), StatusType.Error);
                // Success messages are removed after the error is added, so only the error
                // remains.
                statusPanel.RemoveAllMessages(StatusType.Success);
            }
        }

        // Reverts back to original config item settings
        protected void ButtonsStatusCtrl_ClickCancel(object sender, EventArgs e)
        {
            statusPanel.RemoveAllMessages();

            // Disable status control.
            pageDirtyCtrl.Dirty = false;
            ButtonsStatusCtrl.Enabled = false;
            ButtonsStatusCtrl.ButtonApply.Enabled = false;
            ButtonsStatusCtrl.ButtonCancel.Enabled = false;

            // Reloads from the item loaded in this request's OnInit, discarding unsaved checkbox
            // changes.
            LoadSettingsValues();
        }

        // save settings
        private void SaveSettingsValues()
        {
            EnsureChildControls();
            // The list is cleared and refilled so the saved list equals the checked boxes exactly.
            // For example, with A and C checked it becomes [A, C] whatever it held before.
            barcodeConfigItem.SelectedRTAutoMergeKeys.Clear();
            foreach (var guid in _keyCheckBoxes.Keys.Where(guid => _keyCheckBoxes[guid].Checked))
            {
                barcodeConfigItem.SelectedRTAutoMergeKeys.Add(guid);
            }
            // Any exception here reaches the catch in ButtonsStatusCtrl_ClickApply, which keeps
            // the page dirty.
            barcodeConfigItem.Save();
        }

    }
}

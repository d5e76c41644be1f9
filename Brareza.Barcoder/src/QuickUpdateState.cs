/*
 * Applies a preset template to each scanned asset and saves it. Enter loads the template whose
 * Guid is the state's name. Checkboxes whose names encode a field select what is copied, and a
 * one-row data table feeds the typed serial or barcode into the template. On each asset scan,
 * serial, barcode and system numbers are checked against other resources and one may be copied
 * into another. The selected template values are then copied onto the asset and it is stored.
 * Scans of associated resource types update template references instead, and unknown codes can
 * open the new-resource state.
 */
using System;
using System.Data;
using Brareza.Barcoder;
using FenriNor.Application;
using FenriNor.Forms;
using FenriNor.Scanning;
using System.Windows.Forms;
using Brareza.Barcoder.Properties;
using TextBox = System.Windows.Forms.TextBox;
using Label = FenriNor.Forms.Label;
using CheckBox = FenriNor.Forms.CheckBox;
using Brareza.Barcoder.Controls;

namespace Brareza.Barcoder
{
    /// <summary>
    /// Represents a state that allows a user to populate a resource.
    /// </summary>
    internal class QuickUpdateState : ScanningState
    {
        /// <summary>
        /// The asset scanned.
        /// </summary>
        protected Resource m_asset;

        /// <summary>
        /// The scanned id.
        /// </summary>
        protected string m_scanID;

        /// <summary>
        /// Loaded only on a SendToExternal entry and kept across returns, so selections and typed
        /// values survive a trip to another state.
        /// </summary>
        private ResourceTemplate m_template;

        /// <summary>
        /// When true, a freshly loaded template starts with every data class and association
        /// selected, Name selected and Description not. It is also the fallback selection in
        /// SetActiveScanField when the side control is not a CheckBox.
        /// </summary>
        private bool m_initialSelection;

        private bool m_createOnUnknown;

        /// <summary>
        /// Passed to CopyValuesTo when the template is applied to a scanned asset.
        /// </summary>
        private ResourceCopyValueFlags m_applyToFlags = ResourceCopyValueFlags.Replace;

        private Label lblName;

        private Label lblResourceTypeValue;

        private ScanControl txtBarcode;

        private CheckBox chkCreateOnUnknown;

        private DirectScanTextBox txtSerialBarcode;

        /// <summary>
        /// Set when the state is entered with ReturnByExternal. It chooses the restore path in
        /// UIInstantiated and UILayoutCompleted.
        /// </summary>
        private bool isReturning = false;

        /// <summary>
        /// Holds the value typed into the serial/barcode field. It is created on first use by
        /// SerialBarcode.
        /// </summary>
        private DataTable m_dtSerialBarcode;

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickUpdateState"/> class.
        /// </summary>
        public QuickUpdateState()
            : base()
        {
            AutoScanAdapter.TargetBaseResourceType = ResourceType.Asset;
        }

        /// <summary>
        /// Creates a table to hold the serial/barcode values.
        /// </summary>
        public DataTable SerialBarcode
        {
            get
            {
                // Built once with one column and one empty row. ColumnChanged then carries every
                // edit of that row into the template. The column name c1 matches the template
                // column written by SerialBarcode_ColumnChanged.
                if (m_dtSerialBarcode == null)
                {
                    m_dtSerialBarcode = new DataTable();
                    m_dtSerialBarcode.Columns.Add("c1", typeof(string));
                    m_dtSerialBarcode.Rows.Add(new object[] { "" });
                    m_eventManager.Attach(m_dtSerialBarcode, "ColumnChanged", (System.Data.DataColumnChangeEventHandler)this.SerialBarcode_ColumnChanged);
                }
                return m_dtSerialBarcode;
            }
        }

        /// <summary>
        /// Gets or sets the apply to flags.
        /// </summary>
        /// <value>The apply to flags.</value>
        public ResourceCopyValueFlags ApplyToFlags
        {
            get { return m_applyToFlags; }
            set { m_applyToFlags = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [initial selection].
        /// </summary>
        /// <value><c>true</c> if [initial selection]; otherwise, <c>false</c>.</value>
        public bool InitialSelection
        {
            get { return m_initialSelection; }
            set { m_initialSelection = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [create on unknown].
        /// </summary>
        /// <value><c>true</c> if [create on unknown]; otherwise, <c>false</c>.</value>
        public bool CreateOnUnknown
        {
            get { return m_createOnUnknown; }
            set { m_createOnUnknown = value; }
        }

        /// <summary>
        /// Gets the template.
        /// </summary>
        /// <value>The template.</value>
        public ResourceTemplate Template
        {
            get { return m_template; }
        }


        #region State Event Handlers

        /// <summary>
        /// Called when the state is entered.
        /// </summary>
        /// <param name="args"></param>
        protected override void Enter(StateEnterArgs args)
        {
            // The template is loaded only on a fresh entry; on other reasons the existing one is
            // kept. UIInstantiated dereferences m_template, so an earlier SendToExternal entry
            // must have loaded it.
            if (args.Reason == StateTransitionReason.SendToExternal)
            {
                // The state's Name is parsed as the template's Guid. A name that is not a Guid
                // throws FormatException here.
                m_template = Program.DataManager.LoadTemplate(new Guid(Name));
                if (m_initialSelection)
                {
                    // With InitialSelection, every data class and association is marked for
                    // copying, Name is included and Description is left out.
                    m_template.SelectAllDataClassesAndAssociations();
                    m_template.Name.Selected = true;
                    m_template.Description.Selected = false;
                }
            }

            if (args.Reason == StateTransitionReason.ReturnByExternal)
                isReturning = true;

            base.Enter(args);
        }

        /// <summary>
        /// Called after the UI has been created.
        /// </summary>
        protected override void UIInstantiated()
        {
            base.UIInstantiated();

            // On a fresh entry the template's Name value is blanked. On return, whatever was
            // entered earlier is kept.
            if (!isReturning)
                m_template.Name.Value = "";

            if(isReturning)
                SetCheckBoxOnReturn(isBarcodeRadioSelected(), Template);
            
            GetControls();
            txtBarcode.Focus();

            // Raw scans are forwarded to the adapter, which calls one of the three scan handlers
            // below. Leave detaches the event by name.
            m_eventManager.Attach(txtBarcode, "ScannerDataReceived", (ScanDataReceivedEventHandler)AutoScanAdapter.OnScanDataReceived);
        }

        /// <summary>
        /// Called before the state is left.
        /// </summary>
        /// <param name="args"></param>
        protected override void Leave(StateLeaveArgs args)
        {
            // Detached before base.Leave, so no scan is applied while the state is being left.
            m_eventManager.Detach(txtBarcode, "ScannerDataReceived");
            base.Leave(args);
        }

        protected override void UILayoutCompleted()
        {
            base.UILayoutCompleted();

            if (isReturning)
            {
                // On return the scanned code is cleared and the name label falls back to its none
                // placeholder.
                txtBarcode.Text = "";
                lblName.Text = Properties.Resources.Scanning_Value_ResourceNameNone;
            }
        }

        #endregion // State Event Handlers

        #region Button Click Event Handlers

        private void New_Click(object sender, EventArgs e)
        {
            try
            {
                // Passes the template so the new resource can start from its values. Failures are
                // logged and shown as a general error.
                Manager.Enter(STATE_NEW, m_template);
            }
            catch (Exception ex)
            {
                LogFile.Write("QuickUpdateState", ex);
                Program.ShowErrorDialog(Properties.Resources.Error_General);
            }
        }


        private void Edit_Click(object sender, EventArgs e)
        {
            if (m_asset != null)
            {
                // A clone is edited, so the held asset is not changed by the edit screen itself.
                EditResource(m_asset.Clone());
            }
        }

        private void View_Click(object sender, EventArgs e)
        {
            ViewResource(m_asset);
        }
        #endregion

        #region "Scanner" Event Handlers

        /// <summary>
        /// On user selecting a radio button change the text of the processing textbox field accordingly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScanField_Changed(object sender, EventArgs e)
        {
            // Both radio buttons share this handler, and CheckedChanged fires for the one being
            // unchecked too. Only the button turning checked acts, so each switch runs once.
            try
            {
                RadioButton rb = (RadioButton)sender;
                if (rb != null && rb.Checked)
                {
                    // Choosing Serial makes scans search serial numbers, so the typed side value
                    // is treated as a barcode. The typed value moves to the barcode field and the
                    // serial field is cleared. Choosing Barcode does the reverse.
                    if (rb.Name.EndsWith("Serial"))
                    {
                        SetActiveScanField(DataClass.ID_BARCODE, DataClass.ID_SERIALNUMBER, Properties.Resources.Receiving_Caption_BarcodeWithColon);
                        AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.SerialNumber;
                    }
                    else
                    {
                        SetActiveScanField(DataClass.ID_SERIALNUMBER, DataClass.ID_BARCODE, Properties.Resources.Receiving_Caption_SerialNumberWithColon);
                        AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.Barcode;
                    }
                }
            }
            catch (Exception ex)
            {

                // Errors are shown and logged instead of thrown, so a failed switch leaves the
                // screen usable.
                Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
                LogFile.Write(this.Text, ex, "Error Occured in ScanField_Changed");
            }
        }

        /// <summary>
        /// Determines if the Barcode Radio Button for the scanned field is checked.
        /// </summary>
        /// <returns></returns>
        private bool isBarcodeRadioSelected()
        {
            // Returns the Barcode radio's state when that radio exists. Without it, a layout that
            // still has lblSerial reports false, which is serial mode. Any other layout reports
            // true, so barcode scanning is the default.
            object tmp;
            if (this.Resources.TryGetValue("rBtnBarcode", out tmp))
                return ((RadioButton)tmp).Checked;
            else 
            {
                //if we do not have a label serial it means that there should be no check box on this screen
                if (this.Resources.ContainsKey("lblSerial"))
                    return false;
                
                return true;
            }
                
        }

        /// <summary>
        /// Change active scan field on detection of scan field change by operator
        /// </summary>
        /// <param name="fromDataClassId"></param>
        /// <param name="toDataClassId"></param>
        /// <param name="alternateFieldLabel"></param>
        private void SetActiveScanField(Guid fromDataClassId, Guid toDataClassId, string alternateFieldLabel)
        {
            // When the side checkbox exists, its caption is changed to name the other field. Its
            // checked state, or InitialSelection if it is not a WinForms CheckBox, goes to the
            // from field, together with the trimmed typed text. The to field is always deselected
            // and emptied, so only one of barcode and serial carries the typed value.
            if (this.Resources.ContainsKey("BS_chkSerialBarcode"))
            {
                Control chkSerial = (Control)this["BS_chkSerialBarcode"];
                chkSerial.Text = alternateFieldLabel;

                //Determine if the manually typed field should display a checked state on the template field from its serial/barcode checkbox
                bool isSelected = chkSerial is System.Windows.Forms.CheckBox ? ((System.Windows.Forms.CheckBox)chkSerial).Checked : InitialSelection;

                Template.SelectDataClassField(fromDataClassId, "c1", isSelected);
                Template.SetDataClassValue<string>(fromDataClassId, "c1", ((TextBox)this["txtSerialBarcode"]).Text.Trim());
            }
            else
            {//handle unsolicited button clicks that should only be possible through UI automation
                Template.SelectDataClassField(fromDataClassId, "c1", false);
                Template.SetDataClassValue<string>(fromDataClassId, "c1", String.Empty);
            }

            //clear values if it has been populated.
            Template.SelectDataClassField(toDataClassId, "c1", false);
            Template.SetDataClassValue<string>(toDataClassId, "c1", String.Empty);
        }

        /// <summary>
        /// Triggered when the data table above gets modified. Stores its value on a template field
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialBarcode_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            try
            {
                // With the Barcode radio selected, scans are by barcode, so the typed text is
                // stored as the serial number; otherwise it is stored as the barcode. A DBNull
                // proposal becomes an empty string through ToString.
                Guid fieldDataClassId = isBarcodeRadioSelected() ? DataClass.ID_SERIALNUMBER : DataClass.ID_BARCODE;
                Template.SetDataClassValue<string>(fieldDataClassId, "c1", e.ProposedValue.ToString());
            }
            catch (Exception ex)
            {
                Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
                LogFile.Write(this.Text, ex, "Error Occured in SerialBarcode_ColumnChanged");
            }
        }

        /// <summary>
        /// This event handler sets the template to be used from the child scan states. The selected state
        /// of the template is read when the checkbox is checked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_CheckStateChanged(object sender, EventArgs e)
        {
            try
            {
                // Checkbox names encode their target, split on underscores. DC_<guid>_<column>
                // selects a data class and one of its columns, A_<guid> an association, and N the
                // name. BS selects column c1 of serial in barcode mode or of barcode otherwise,
                // and OR the owners. Unknown prefixes do nothing. A malformed Guid or missing
                // token throws and is reported below.
                CheckBox cb = (CheckBox)sender;
                if (cb != null)
                {
                    String controlName = cb.Name;

                    String[] tokens = controlName.Split(new char[] { '_' });

                    switch (tokens[0])
                    {
                        case "DC":
                            {
                                DataClass dc = Template.DataClasses[new Guid(tokens[1])];
                                dc.Selected = cb.Checked;
                                DataClassColumn column = (DataClassColumn)dc.Columns[tokens[2]];
                                column.Selected = cb.Checked;
                                break;
                            }
                        case "A":
                            {
                                Association association = Template.Associations[new Guid(tokens[1])];
                                association.Selected = cb.Checked;
                                break;
                            }
                        case "N":
                            {
                                Template.Name.Selected = cb.Checked;
                                break;
                            }
                        case "BS"://serial/barcode
                            {
                                Guid serialBarcodeDataClassId = DataClass.ID_SERIALNUMBER;
                                if (!isBarcodeRadioSelected())
                                    serialBarcodeDataClassId = DataClass.ID_BARCODE;

                                DataClassColumn column = (DataClassColumn)Template.DataClasses[serialBarcodeDataClassId].Columns["c1"];
                                column.Selected = cb.Checked;
                                break;
                            }
                        case "OR":
                            {
                                Template.Owners.Selected = cb.Checked;
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
                LogFile.Write(this.Text, ex, "Error Occured in Control_CheckStateChanged");
            }
        }

        /// <summary>
        /// This function will validate the location and owner scan fields.  It will fail
        /// the validation if the current template does not have a Location or Owners
        /// value, resp.
        /// </summary>
        /// <returns></returns>
        private bool ValidateLocationAndOwnerScanFields()
        {
            // Returns true when validation fails, and the caller then stops. That happens in the
            // location-scan state when the template has no Location entries, or in the owner-scan
            // state when it has no owners. The error is shown before returning. Every other state
            // returns false.
            if (Name == STATE_LOCATIONSCAN)
            {
                if (m_template.Associations[Association.Location].Count == 0)
                {
                    Program.ShowErrorDialog(Properties.Resources.QuickUpdate_Error_Location);
                    return true;
                }
            }
            else if (Name == STATE_OWNERSCAN)
            {
                if (m_template.Owners.Association.Count == 0)
                {
                    Program.ShowErrorDialog(Properties.Resources.QuickUpdate_Error_Owner);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called when a target resource is scanned.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void AutoScanAdapter_TargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
        {
            m_scanID = e.Data.Id;
            m_asset = Program.DataManager.LoadResource(e.Resource.Id);
            try
            {
                // Checked before anything is shown or changed on screen, so a failing location or
                // owner state leaves the header as it was.
                if (ValidateLocationAndOwnerScanFields())
                    return;

                lblName.Text = m_asset.Name.Value;

                // The type label is optional in some layouts and is null when absent.
                if (lblResourceTypeValue != null)
                {
                    lblResourceTypeValue.Text = e.Resource.TypeName;
                }

                txtBarcode.Text = m_scanID;

                //if the serial/barcode radio buttons exist, validate that no barcode/serial number
                //of the same data exists on the same resource.
                //plus: the barcode field should be empty if the serial/barcode text box is empty,
                //since this template is based of the scan type and not the templates content
                string barcodeToApply = String.Empty;
                FenriNor.Forms.TextBox TemplateBarcodeValue;
                // Decides barcodeToApply, a barcode that may also become the system number. In
                // barcode mode the typed text is a serial and is only checked for duplicates. In
                // serial mode the typed text is a barcode. It is checked for duplicates and kept,
                // unless HasCheckedSystemNoFieldValueFromProperties is true. Without radios, a
                // checked barcode property field supplies it when HasBarcodeForScanTarget is false
                // and that same check is false.
                if (HasBarcodeSerialRadioButtons())
                {
                    if (isBarcodeRadioSelected())
                    {

                        // A duplicate is reported only when the typed serial differs from this
                        // asset's own serial and another resource already has it. For example,
                        // asset serial A1, typed B2, B2 found elsewhere gives an error and nothing
                        // is saved.
                        if (HasBarcodeValueOrEmptyValueWithCheckedInAlternateField() && m_asset.GetSerialNumber() != txtSerialBarcode.Text && Program.DataManager.GetSingleResourceBySearchFields(txtSerialBarcode.Text, ResourceSearchFields.SerialNumber) != null)
                        {
                            Program.ShowErrorDialog(String.Format(Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format, Properties.Resources.POReceiving_LBL_Serial, txtSerialBarcode.Text));
                            return;
                        }
                    }
                    else if(HasBarcodeValueOrEmptyValueWithCheckedInAlternateField())
                    {
                        if (m_asset.GetBarcode() != txtSerialBarcode.Text && Program.DataManager.GetSingleResourceByBarcode(txtSerialBarcode.Text) != null)
                        {
                            Program.ShowErrorDialog(String.Format(Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format, Properties.Resources.POReceiving_LBL_Barcode, txtSerialBarcode.Text));
                            return;
                        }
                        else //if the barcode has changed, and not overwritten by system no
                        {
                            // When HasCheckedSystemNoFieldValueFromProperties is true, no barcode
                            // is queued, because a system-number field is handled below.
                            if (!HasCheckedSystemNoFieldValueFromProperties())
                                barcodeToApply = txtSerialBarcode.Text;
                        }
                    }
                }
                else if(!HasBarcodeForScanTarget())
                {//User has entered its own barcode on a separate field. this takes priority if the system number is emtpy
                    TemplateBarcodeValue = GetCheckedBarcodeFieldFromProperties();
                    if (TemplateBarcodeValue != null && !String.IsNullOrEmpty(TemplateBarcodeValue.Text) && !HasCheckedSystemNoFieldValueFromProperties())
                    {
                         barcodeToApply = TemplateBarcodeValue.Text;
                    }
                }

                //Auto populate serial number for barcodeId/system id/assetid scan target
                if (Program.Profile.HasPermission(Profile.AutoPopulateSystemNumberFromBarcodeId) && m_asset.DataClasses.ContainsKey(DataClass.ID_IDENTITY) && !String.IsNullOrEmpty(barcodeToApply))
                {
                    ResourceProxy resourceAlreadyHasDuplicateBarcode = Program.DataManager.GetSingleResourceBySearchFields(barcodeToApply, ResourceSearchFields.SystemNumber, m_asset.Id);
                    if (resourceAlreadyHasDuplicateBarcode != null)
                    {
                        Program.ShowErrorDialog(String.Format(Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format, Properties.Resources.POReceiving_LBL_SysNum, barcodeToApply));
                        return;
                    }

                    m_asset.SetSystemNumber(barcodeToApply);
                }

                // Decides systemNumberToApply from a checked, filled system-number property field.
                // In barcode mode it is always taken. In serial mode it is taken only when
                // HasBarcodeValueInAlternateField is false. Without radios, it is taken only when
                // no barcode property field has text, unless HasBarcodeForScanTarget is true.
                string systemNumberToApply = String.Empty;
                FenriNor.Forms.TextBox TemplateSystemNumberValue = GetCheckedSystemNoFieldFromProperties();
                if (TemplateSystemNumberValue != null && !String.IsNullOrEmpty(TemplateSystemNumberValue.Text))
                {
                    // A duplicate system number stops the whole scan before anything is saved.
                    if (Program.DataManager.GetSingleResourceBySearchFields(TemplateSystemNumberValue.Text, ResourceSearchFields.SystemNumber, m_asset.Id) != null)
                    {
                        Program.ShowErrorDialog(String.Format(Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format, Properties.Resources.POReceiving_LBL_SysNum, TemplateSystemNumberValue.Text));
                        return;
                    }

                    if (HasBarcodeSerialRadioButtons())
                    {
                        if (!isBarcodeRadioSelected())
                        {
                            if (!HasBarcodeValueInAlternateField())
                            {//we are processing a systemno/id scan target, who barcode dta is seated on the serial/barcode textbox field, but that textbox contains the system number value, not the barcode 
                                systemNumberToApply = TemplateSystemNumberValue.Text;
                            }
                        }
                        else
                            systemNumberToApply = TemplateSystemNumberValue.Text;
                    }
                    else if (!HasBarcodeForScanTarget())
                    {
                        FenriNor.Forms.TextBox TemplateBarcodeFieldValue = GetCheckedBarcodeFieldFromProperties();
                        if (TemplateBarcodeFieldValue == null || (TemplateBarcodeFieldValue != null && String.IsNullOrEmpty(TemplateBarcodeFieldValue.Text)))
                        {
                            systemNumberToApply = TemplateSystemNumberValue.Text;
                        }
                    }
                    else
                    {
                        systemNumberToApply = TemplateSystemNumberValue.Text;
                    }
                }

                // With the AutoPopulateBarcodeFromSystemNumberId permission and a barcode data
                // class on the asset, the chosen system number is also written as the barcode. A
                // barcode lookup that finds an existing resource stops the scan instead.
                if (!String.IsNullOrEmpty(systemNumberToApply) && Program.Profile.HasPermission(Profile.AutoPopulateBarcodeFromSystemNumberId) && m_asset.DataClasses.ContainsKey(DataClass.ID_BARCODE))
                {
                    if(Program.DataManager.GetSingleResourceByBarcode(systemNumberToApply) != null)
                    {
                        Program.ShowErrorDialog(String.Format(Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format, Properties.Resources.POReceiving_LBL_Barcode, systemNumberToApply));
                        return;
                    }
                    
                    m_asset.SetBarcode(systemNumberToApply);
                }

                // apply the template to the resource
                m_template.CopyValuesTo(m_asset, m_applyToFlags);

                // The template is copied after the number edits above have been made on the asset.
                // Saving has its own try block, so a store failure gets a save-specific message,
                // and Edit and View are enabled only after a successful save.
                try
                {
                    // save the resource
                    Program.DataManager.StoreResource(m_asset);

                    // enable the view mode
                    EnableMenuItem("mnuEdit", true);
                    EnableMenuItem("mnuView", true);
                }
                catch (ApplicationException ex)
                {
                    // Only ApplicationException is handled here. Any other failure reaches the
                    // outer catch and shows the apply-failed message.
                    Program.ShowErrorDialog(Properties.Resources.General_Error_SaveResourceFailed);
                    LogFile.Write(this.Text, ex, "Error Occured in AutoScanAdapter_TargetResourceDataReceived while saving resource.");
                }
            }
            catch (Exception ex)
            {
                Program.ShowErrorDialog(Properties.Resources.QuickUpdate_Error_ApplyPropertiesFailed);
                LogFile.Write(this.Text, ex, "Error Occured in AutoScanAdapter_TargetResourceDataReceived");
            }
        }

        /// <summary>
        /// Called when a non target resource is scanned.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void AutoScanAdapter_NonTargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
        {
            // Every template association whose TypeId equals the scanned resource's base type is
            // set to that resource through UpdateReference. The match is exact, with no inherited
            // types. Only when nothing matches is the scan treated as display-only: the resource
            // is loaded and shown as a non-asset.
            bool updated = false;

            // see if any of the associations match this type exactly
            // We are intentionally not retrieving the type in an inherited fashion.
            foreach (var pair in m_template.Associations)
            {
                if (pair.Value.TypeId == e.BaseTypeId)
                {
                    updated = true;
                    UpdateReference(pair.Value, e.Resource);
                }
            }

            // if we haven't updated based on an association, then update the summary info
            if (!updated)
            {
                m_asset = Program.DataManager.LoadResource(e.Resource.Id);
                txtBarcode.Text = e.Data.Id;

                // If the layout has no type label, the name label shows the unknown placeholder
                // instead of the resource name.
                if (lblResourceTypeValue != null)
                {
                    lblName.Text = e.Resource.Name;
                    lblResourceTypeValue.Text = string.Format(Properties.Resources.QuickView_Caption_NonAssetType, e.Resource.TypeName);
                }
                else
                {
                    lblName.Text = Properties.Resources.Scanning_Value_UnknownResourceName;
                }
            }
        }

        /// <summary>
        /// Called when unknown data is scanned.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void AutoScanAdapter_UnknownDataReceived(object sender, AutoScanUnknownDataReceivedEventArgs e)
        {
            // Clearing the asset makes Edit_Click do nothing for this scan.
            m_scanID = e.Data.Id;
            m_asset = null;

            // In location or owner scan states an incomplete template stops even unknown scans,
            // before the display changes.
            if (ValidateLocationAndOwnerScanFields())
                return;

            lblName.Text = Properties.Resources.Scanning_Value_UnknownResourceName;

            if (lblResourceTypeValue != null)
            {
                lblResourceTypeValue.Text = Properties.Resources.Scanning_Value_UnknownResourceName;
            }

            txtBarcode.Text = m_scanID;

            // enter the new state if set to do so
            if (m_createOnUnknown)
            {
                // The new state gets the template and the code, prefixed b: when Barcode is in the
                // current search fields and s: otherwise. ScanField_Changed sets exactly one
                // field, so scanning 998 in serial mode passes "s:998".
                string data = "s:";
                if ((AutoScanAdapter.DefaultSearchFields & ResourceSearchFields.Barcode) == ResourceSearchFields.Barcode)
                {
                    data = "b:";
                }
                Manager.Enter(STATE_NEW, new object[] { m_template, data + e.Data.Id });
            }
        }
        #endregion

        #region Private Helper Methods

        /// <summary>
        /// lblNameValue, lblName and txtBarcode are required and cast directly. The type label, the
        /// create-on-unknown checkbox, the serial/barcode box and its checkbox are optional, and
        /// their fields stay null when the layout lacks them.
        /// </summary>
        private void GetControls()
        {
            object tempHolder = null;
            
            this.lblName = (Label)this["lblNameValue"];

            //Name the Value Label as Original name if it has an auxiliary label named Name
            Label nameLabel = (Label)this["lblName"];
            // When the layout contains N_ResourceName_label, lblName is recaptioned with
            // QuickUpdate_Caption_OriginalName, so the value label reads as the asset's current
            // name.
            bool hasNameAuxLabel = this.Resources.ContainsKey("N_ResourceName_label");
            if(hasNameAuxLabel)
                nameLabel.Text = Properties.Resources.QuickUpdate_Caption_OriginalName;
            
            this.txtBarcode = (ScanControl)this["txtBarcode"];

            if (this.Resources.ContainsKey("lblResourceTypeValue"))
            {
                this.lblResourceTypeValue = (Label)this["lblResourceTypeValue"];
            }

            chkCreateOnUnknown = (this.Resources.TryGetValue("chkCreateOnUnknown", out tempHolder)) ? (CheckBox)tempHolder : null;
            this.txtSerialBarcode = (this.Resources.TryGetValue("txtSerialBarcode", out tempHolder)) ? (DirectScanTextBox)tempHolder : null;
            this.m_alternateDirectScanTextBox = (this.Resources.TryGetValue("BS_chkSerialBarcode", out tempHolder)) ? (Control)tempHolder : null;
        }

        #endregion
    }
}

/*
 * Creates a new asset from a scanned value. On a Primary entry it loads the creatable asset types
 * and a resource template. When a scan matches nothing, it checks barcode, serial and system
 * numbers for duplicates, copies the template into a resource of the type picked in the combo box,
 * stores it and enables Edit and View. A scan that matches an existing asset is reported as a
 * duplicate, and a scan of another resource type is applied to the template's matching
 * associations. The barcode/serial radio buttons decide which data class the scan fills and which
 * one the second text box fills. A round trip through the edit screen keeps the scan text, which
 * Leave caches, and the radio choice, which Edit_Click saves; both are restored when Enter reports
 * a Return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Brareza.Barcoder;
using Resource = Brareza.Barcoder.Resource;
using FenriNor.Application;
using FenriNor.Forms;
using FenriNor.Forms.Validation;
using Brareza.Barcoder.Properties;
using FenriNor.Scanning;
using CheckBox = FenriNor.Forms.CheckBox;
using ComboBox = System.Windows.Forms.ComboBox;
using Control = System.Windows.Forms.Control;
using RadioButton = System.Windows.Forms.RadioButton;
using TextBox = FenriNor.Forms.TextBox;

namespace Brareza.Barcoder
{
	/// <summary>
	/// This is the Receiving New screen
	/// </summary>
	internal class QuickCreateState : ScanningState
	{
		#region fields

		/// <summary>
		/// Type id of the asset being created, read from the combo box on each unknown scan; an
		/// empty id stops creation.
		/// </summary>
		private Guid m_resourceTypeId = Guid.Empty;
		private const String BarcodeRadioButtonName = "rBtnBarcode";
		private const String SerialRadioButtonName = "rBtnSerial";
		/// <summary>
		/// Scan text saved in Leave and written back in UILayoutCompleted when the state is
		/// re-entered by a Return.
		/// </summary>
		private string m_cachedScanValue = "";
		/// <summary>
		/// Loaded on Primary entry. Its selected data classes, associations and name are copied
		/// into each created resource, and the check box, radio and text handlers write their
		/// selections and values into it.
		/// </summary>
		private ResourceTemplate m_template;
		/// <summary>
		/// Creatable asset types loaded on Primary entry. An empty table cancels entry, and the
		/// unknown-scan handler also refuses to create while it has no rows.
		/// </summary>
		private DataTable m_dataTable;
		private ResourceCopyValueFlags m_applyToFlags = ResourceCopyValueFlags.Replace;
		private Brareza.Barcoder.Controls.ScanControl txtScan;
		private Brareza.Barcoder.Controls.DirectScanTextBox txtSerialBarcode;
		/// <summary>
		/// Last stored resource, which Edit and View open. It keeps its value after a later
		/// rejected scan, but the menu items are disabled then.
		/// </summary>
		private Resource m_createdResource;
		private ComboBox cbAssetType;
		/// <summary>
		/// When true, Validate runs the barcode validator before an unknown scan is processed. It
		/// is set only while the serial radio button is checked.
		/// </summary>
		private Boolean EnableBarcodeValidator = false;
		/// <summary>
		/// True when the last Enter was a Return transition. UIInstantiated and UILayoutCompleted
		/// then restore the earlier state instead of resetting the name.
		/// </summary>
		private bool isReturning;
		/// <summary>
		/// Backing table for SerialBarcode, created on first read with one row and one column.
		/// </summary>
		private DataTable m_dtSerialBarcode;
		/// <summary>
		/// Radio choice saved by Edit_Click so that UIInstantiated can restore it after the edit
		/// screen returns.
		/// </summary>
		private bool BarcodeRadioBottonWasSelected = true;
		/// <summary>
		/// When true, a Primary entry selects every data class and association of the template,
		/// plus the name but not the description.
		/// </summary>
		private bool m_initialSelection;
		#endregion

		#region constructor
		public QuickCreateState()
		{
			try
			{
				// Setting some AutoScanAdapter Properties
				AutoScanAdapter.SkipAuditingUnknown = true;
				AutoScanAdapter.UpdateLastScannedDate = false;
				// Only assets count as target resources; a scan that finds any other type goes to
				// the non-target handler, which feeds the template's associations.
				AutoScanAdapter.TargetBaseResourceType = ResourceType.Asset;
				// Barcode is the starting search field, matching the barcode radio default;
				// ScanField_Changed switches it, and the duplicate messages read it to name the
				// field.
				AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.Barcode;
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_Initialize);
				LogFile.Write(Text, ex, "Error Occured in Constructor");
			}
		}
		#endregion

		/// <summary>
		/// Points the scan box at one data class and the second text box at the other, by selecting
		/// column c1 in each and copying the control text into row 0. With a BS_chkSerialBarcode
		/// control, the secondary class is selected only if that check box is checked; any
		/// non-check-box control counts as selected. Without that control, the secondary class is
		/// deselected and emptied. Example: checking the serial radio passes from = barcode and to
		/// = serial number, so the scan text lands in serial number.
		/// </summary>
		private void SetActiveScanField(Guid fromDataClassId, Guid toDataClassId, String checkBoxLabel)
		{
			if (Resources.ContainsKey("BS_chkSerialBarcode"))
			{
				Control serialControl = (Control)this["BS_chkSerialBarcode"];
				serialControl.Text = checkBoxLabel;
				((DataClassColumn)Template.DataClasses[fromDataClassId].Columns["c1"]).Selected = serialControl is CheckBox ? ((CheckBox)serialControl).Checked : true;
				Template.DataClasses[fromDataClassId].Rows[0]["c1"] = ((System.Windows.Forms.TextBox)this["txtSerialBarcode"]).Text;

				((DataClassColumn)Template.DataClasses[toDataClassId].Columns["c1"]).Selected = true;
				Template.DataClasses[toDataClassId].Rows[0]["c1"] = ((Brareza.Barcoder.Controls.ScanControl)this["txtScan"]).Text;
			}
			else
			{
				((DataClassColumn)Template.DataClasses[fromDataClassId].Columns["c1"]).Selected = false;
				Template.DataClasses[fromDataClassId].Rows[0]["c1"] = "";

				((DataClassColumn)Template.DataClasses[toDataClassId].Columns["c1"]).Selected = true;
				Template.DataClasses[toDataClassId].Rows[0]["c1"] = ((Brareza.Barcoder.Controls.ScanControl)this["txtScan"]).Text;
			}
		}

		/// <summary>
		/// Derives the scan mode from the controls the screen defines. A barcode radio button gives
		/// its Checked state, a screen with only a serial label means serial mode, and any other
		/// screen means barcode mode.
		/// </summary>
		private bool isBarcodeRadioSelected()
		{
			if (Resources.ContainsKey(BarcodeRadioButtonName))
			{
				return ((RadioButton)this[BarcodeRadioButtonName]).Checked;
			}
			else if (Resources.ContainsKey("lblSerial"))
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		protected override void Enter(StateEnterArgs args)
		{
			Boolean proceed = true;
			try
			{
				isReturning = args.Reason == StateTransitionReason.Return;
				// Only a Primary entry reloads the asset types and the template; a Return keeps
				// the template the user already edited.
				if (args.Reason == StateTransitionReason.Primary)
				{
					m_dataTable = Program.DataManager.GetCreateableAssetTypes();
					if (m_dataTable.Rows.Count > 0)
					{
						// The template id is the state's Name parsed as a Guid; a name that is not
						// a Guid throws and is reported by the catch below.
						m_template = Program.DataManager.LoadTemplate(new Guid(base.Name));
						
						//Initial selection of the template
						if (m_initialSelection)
						{
							m_template.SelectAllDataClassesAndAssociations();
							m_template.Name.Selected = true;
							m_template.Description.Selected = false;
						}
					}
					else
					{
						Program.ShowMessageDialog(Properties.Resources.Receiving_Message_NoAssetTypesAvailable);
						// Cancelling and skipping base.Enter keeps the screen from opening when no
						// asset type can be created.
						args.Cancel = true;
						proceed = false;
					}
				}

				if (proceed)
				{
					base.Enter(args);
				}
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(Text, ex, "Error Occured in Enter");
			}
		}

		protected override void UIInstantiated()
		{
			try
			{
				// Call the base first. Make sure everything got setup correctly.
				base.UIInstantiated();

				this.txtScan = (Brareza.Barcoder.Controls.ScanControl)this["txtScan"];
				this.txtScan.Focus();

				// Scanner data from the scan control goes to the adapter, which raises the Target,
				// NonTarget, Ambiguous and Unknown handlers below; Leave detaches it.
				m_eventManager.Attach(txtScan, "ScannerDataReceived", new ScanDataReceivedEventHandler(AutoScanAdapter.OnScanDataReceived));
				this.cbAssetType = (ComboBox)this["cbAssetType"];

				// initialize serial barcode text box 
				// and its corresponding label
				Object temp;
				// Both optional controls resolve to null when the screen layout lacks them.
				txtSerialBarcode = Resources.TryGetValue("txtSerialBarcode", out temp) ? (Brareza.Barcoder.Controls.DirectScanTextBox)temp : null;
				m_alternateDirectScanTextBox = Resources.TryGetValue("BS_chkSerialBarcode", out temp) ? (Control)temp : null;

				m_eventManager.Attach(cbAssetType, "SelectedIndexChanged", new EventHandler(cbAssetType_SelectedIndexChanged));

				// A fresh entry resets the default name and, if types exist, formats it with the
				// combo text; a Return keeps whatever name is in the template.
				if (!isReturning)
				{
					this.m_template.Name.Value = "";
					if (cbAssetType.Items.Count > 0)
					{
						this.m_template.Name.Value = String.Format(Properties.Resources.Resource_NewAssetResourceName, cbAssetType.Text);
					}
				}

				if (isReturning)
				{
					// Restores the radio choice that Edit_Click saved before leaving.
					SetCheckBoxOnReturn(isBarcodeRadioSelected(), this.Template);
					if(BarcodeRadioButton != null)
					{
						if (BarcodeRadioBottonWasSelected)
						{
							BarcodeRadioButton.Checked = true;
						}
						else
						{
							SerialRadioButton.Checked = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_Render);
				LogFile.Write(Text, ex, "Error Occured in POReceivingState_Rendered");
			}
		}
		
		/// <summary>
		/// Null when the layout has no barcode radio button.
		/// </summary>
		private RadioButton BarcodeRadioButton
		{
			get
			{
				if (Resources.ContainsKey(BarcodeRadioButtonName))
				{
					return (RadioButton)this[BarcodeRadioButtonName];
				}
				else
				{
					return null;
				}
			}
		}

		private RadioButton SerialRadioButton
		{
			get
			{
				if (Resources.ContainsKey(SerialRadioButtonName))
				{
					return (RadioButton)this[SerialRadioButtonName];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Keeps the template's default name in step with the chosen asset type.
		/// </summary>
		private void cbAssetType_SelectedIndexChanged(Object sender, EventArgs e)
		{
			this.m_template.Name.Value = String.Format(Properties.Resources.Resource_NewAssetResourceName, cbAssetType.Text);
		}

		protected override void Leave(StateLeaveArgs args)
		{
			try
			{
				// Detaching stops scans from reaching this state while another screen is active;
				// the text is cached afterwards for a later Return.
				m_eventManager.Detach(txtScan, "ScannerDataReceived");

				//Keep in case they go to eith the validatior etc to fix elsewhere and return
				m_cachedScanValue = txtScan != null ? txtScan.Text : "";

				base.Leave(args);
			}
			catch (ObjectDisposedException)
			{
				//ignore object disposed exception because we are leaving the form and not this ignore will not cause problems in the future
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(Text, ex, "Error Occured in Leave");
			}
		}

		/// <summary>
		/// Turns the barcode validator on or off and, when the secondary control is a check box,
		/// ties it to the same state. Enabling forces the box checked and locks it; disabling
		/// unchecks and unlocks it. Nothing changes when the screen has no barcode validator, even
		/// if the check box exists.
		/// </summary>
		private void SetEnableDisableValidation(bool enable)
		{
			ValidatorProxy barcodeValidatorProxy = GetBarcodeValidatorProxy();
			CheckBox chkSerialBarcode = null;
			if (m_alternateDirectScanTextBox is CheckBox)
			{
				chkSerialBarcode = m_alternateDirectScanTextBox as CheckBox;
			}
			if (barcodeValidatorProxy != null)
			{
				barcodeValidatorProxy.Enabled = enable;
				if (chkSerialBarcode != null)
				{
					if (enable)
					{
						chkSerialBarcode.Checked = true;
						chkSerialBarcode.Enabled = false;
					}
					else
					{
						chkSerialBarcode.Checked = false;
						chkSerialBarcode.Enabled = true;
					}
				}
			}
		}

		protected override void UILayoutCompleted()
		{
			// Runs after layout so that the restored scan text is not overwritten. Validation then
			// always starts switched off, whatever the earlier steps set.
			base.UILayoutCompleted();
			if (isReturning)
			{
				txtScan.Text = m_cachedScanValue;
			}

			//default shouldn't be needed right now because it is always barcode
			SetEnableDisableValidation(false);
		}

		#region AutoScanAdatapter events
		/// <summary>
		/// Names the first matching resource and reports how many others exist. For example, three
		/// matches show the first name and a count of 2. The field label follows the current search
		/// field.
		/// </summary>
		public override void AutoScanAdapter_AmbiguousResourceDataReceived(Object sender, AutoScanAmbiguousDataReceivedEventArgs e)
		{
			//take first asset from the resources collection to avoid a misleading report from people where the
			//ambiguous data would contradict with the inventory
			String existingassetname = e.Resources[0].Name;
			String errormessage = String.Format(Properties.Resources.AssignBarcode_Message_UniqueFieldValueInUseErrorWithCount, 
				AutoScanAdapter.DefaultSearchFields == ResourceSearchFields.Barcode ? Properties.Resources.POReceiving_LBL_Barcode : Properties.Resources.POReceiving_LBL_Serial, e.Data.Id,
				existingassetname, (e.Resources.Count - 1));//The count -1 is because we used one if the resources count for the msg so we don't display that one
			Program.ShowErrorDialog(errormessage);
		}

		/// <summary>
		/// A scan that finds a resource of another type is passed to UpdateReference for every
		/// template association whose TypeId equals the found resource's base type. This sets that
		/// reference for the next asset created from the template.
		/// </summary>
		public override void AutoScanAdapter_NonTargetResourceDataReceived(Object sender, AutoScanResourceDataReceivedEventArgs e)
		{
			try
			{
				//If non target resource type found, update the appropriate relationship if possible
				foreach (KeyValuePair<Guid, Brareza.Barcoder.Association> association in m_template.Associations)
				{
					if (association.Value.TypeId == e.BaseTypeId)
					{
						UpdateReference(association.Value, e.Resource);
					}
				}
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
				SetEnabledEditView(false);
				LogFile.Write(Text, ex, "Error Occured in AutoScanAdapter_NonTargetResourceDataReceived");
			}
		}

		/// <summary>
		/// A scan that matches an existing asset is a duplicate. The scan text is shown, an error
		/// names the existing resource, Edit and View are disabled and focus returns to the scan
		/// box.
		/// </summary>
		public override void AutoScanAdapter_TargetResourceDataReceived(Object sender, AutoScanResourceDataReceivedEventArgs e)
		{
			try
			{
				txtScan.Text = e.Data.Id;

				string errormessage = string.Format(Properties.Resources.AssignBarcode_Message_UniqueFieldValueInUseError, 
					AutoScanAdapter.DefaultSearchFields == ResourceSearchFields.Barcode ? Properties.Resources.POReceiving_LBL_Barcode : Properties.Resources.POReceiving_LBL_Serial,
					e.Data.Id, e.Resource.Name);
				Program.ShowErrorDialog(errormessage);
				SetEnabledEditView(false);
				txtScan.Focus();
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
				SetEnabledEditView(false);
				LogFile.Write(Text, ex, "Error Occured in AutoScanAdapter_TargetResourceDataReceived");
			}
		}

		/// <summary>
		/// Expects the sender to be a ValidatorProxy; it shows the proxy's message and moves focus
		/// to the control it checks.
		/// </summary>
		protected void ShowValidationErrors(object sender, EventArgs e)
		{
			ValidatorProxy validatorProxy = (ValidatorProxy)sender;
			Program.ShowErrorDialog(validatorProxy.ErrorMessage);
			validatorProxy.ControlToValidate.Focus();
		}

		private ValidatorProxy GetBarcodeValidatorProxy()
		{
			if (this.Resources.ContainsKey("Barcode_ValidatorProxy"))
			{
				return (ValidatorProxy)this["Barcode_ValidatorProxy"];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns true when there is no barcode validator or it is disabled; in the disabled case
		/// the indicator is also cleared. The validator's result decides only while
		/// EnableBarcodeValidator is set.
		/// </summary>
		public override bool Validate()
		{
			//based on whether EnableBarcodeValidator is true or false validate or update the indicators
			Boolean isValid = true;
			ValidatorProxy barcodeValidatorProxy = GetBarcodeValidatorProxy();
			if (barcodeValidatorProxy != null)
			{
				if (EnableBarcodeValidator)
				{
					barcodeValidatorProxy.Validate();
					isValid = isValid && barcodeValidatorProxy.IsValid;
				}
				else
				{
					barcodeValidatorProxy.UpdateIndicator(false);
				}
			}
			return isValid;
		}

		/// <summary>
		/// Creates and stores a new asset for a scanned value that matches nothing. The steps run
		/// in this order: validate, check types, choose a system-number candidate (barcode), choose
		/// a barcode candidate from the system-number field (autopopulate), reject duplicates, copy
		/// the template, set the scanned value, recalculate ownership and store. Any early return
		/// leaves nothing stored.
		/// </summary>
		public override void AutoScanAdapter_UnknownDataReceived(Object sender, AutoScanUnknownDataReceivedEventArgs e)
		{
			try
			{
				if (!Validate())
				{
					return;
				}
				// The scan text is shown before the later checks, so it stays visible after a
				// rejection.
				txtScan.Text = e.Data.Id;
				if (CreateableResourceTypes.Rows.Count == 0)
				{
					Program.ShowErrorDialog(Properties.Resources.Receiving_Error_NoCreateableAssetsFound);
					SetEnabledEditView(false);
					return;
				}

				string barcode = String.Empty;
				TextBox activeScanField;

				if (HasBarcodeSerialRadioButtons())
				{
					if (isBarcodeRadioSelected())
					{
						//if anything with barcode has been enter and the other field is checked
						if(HasBarcodeValueOrEmptyValueWithCheckedInAlternateField())
						{
							// In barcode mode the second text box holds a serial number, so it is
							// checked against existing serial numbers.
							ResourceProxy resource = Program.DataManager.GetSingleResourceBySearchFields(txtSerialBarcode.Text, ResourceSearchFields.SerialNumber);
							if(resource != null)
							{
								Program.ShowErrorDialog(
									String.Format(Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format, Properties.Resources.POReceiving_LBL_Serial, txtSerialBarcode.Text));
								return;
							}
						}

						// The scanned barcode becomes the system-number candidate only when no
						// checked system-number field has a value.
						if (!HasCheckedSystemNoFieldValueFromProperties())
						{
							barcode = e.Data.Id;
						}
					}
					else
					{
						//if anything with serial has been enter and the other field is checked
						if(HasBarcodeValueOrEmptyValueWithCheckedInAlternateField())
						{
							// In serial mode the second text box holds a barcode. It is checked
							// against existing barcodes and becomes the system-number candidate.
							ResourceProxy resource = Program.DataManager.GetSingleResourceByBarcode(txtSerialBarcode.Text);
							if(resource != null)
							{
								Program.ShowErrorDialog(
									String.Format(Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format, Properties.Resources.POReceiving_LBL_Barcode, txtSerialBarcode.Text));
								SetEnabledEditView(false);
								return;
							}
				
							if (!HasCheckedSystemNoFieldValueFromProperties())
							{
								barcode = txtSerialBarcode.Text;
							}
						}
					}
				}
				else if (HasBarcodeForScanTarget())  //if not SerialBarcodeScreen 
				{
					// Without radio buttons, when HasBarcodeForScanTarget is true, the scan itself
					// is the candidate.
					if (!HasCheckedSystemNoFieldValueFromProperties())
					{
						barcode = e.Data.Id;
					}
				}
				else     
				{
					// Otherwise the candidate is the text of the checked barcode field, if that
					// field exists and has text.
					activeScanField = GetCheckedBarcodeFieldFromProperties();	//if not SerialBarcodeScreen 
					if (activeScanField != null && !String.IsNullOrEmpty(activeScanField.Text) && !HasCheckedSystemNoFieldValueFromProperties())
					{
						barcode = activeScanField.Text;
					}
				}

				//The variables sysnum will hold the ID/Barcode value where as the Variable autopopuplate will hold
				//the value that will be input into the other field; this only applies to Super Cool Mode where users
				//can input ID and/or Barcode; Algorithms below will determine the scenarios
				string autopopulate = String.Empty;
				// A filled, checked system-number field must not already exist as a system number.
				// It then becomes the barcode candidate when no barcode value is given: there is
				// no checked barcode field or it is empty, or in serial mode the alternate field
				// is empty.
				TextBox sysnum = GetCheckedSystemNoFieldFromProperties();
				if (sysnum != null && !String.IsNullOrEmpty(sysnum.Text))
				{
					if(Program.DataManager.GetSingleResourceBySearchFields(sysnum.Text, ResourceSearchFields.SystemNumber) != null)
					{
						Program.ShowErrorDialog(
							String.Format(Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format, Properties.Resources.POReceiving_LBL_SysNum, sysnum.Text));
						return;
					}

					if (!HasBarcodeSerialRadioButtons())
					{
						if (!HasBarcodeForScanTarget())
						{
							activeScanField = GetCheckedBarcodeFieldFromProperties();
							if(activeScanField == null || (activeScanField != null && String.IsNullOrEmpty(activeScanField.Text)))
							{
								autopopulate = sysnum.Text;
							}
						}
					}
					else if(!isBarcodeRadioSelected() && !HasBarcodeValueInAlternateField())
					{
						autopopulate = sysnum.Text;
					}
				}

				//Construct Foundation resource with a resource template
				m_resourceTypeId = (Guid)cbAssetType.SelectedValue;
				if (m_resourceTypeId == Guid.Empty)
				{
					return;
				}

				Resource createdResource = Program.DataManager.CreateResource(m_resourceTypeId);
				// The template's values are copied per ApplyToFlags before the identifiers below
				// overwrite them.
				m_template.CopyValuesTo(createdResource, m_applyToFlags);

				//The scenarios of possible insertions are as follow:
				//NOTE: "H" (Has) represents only the checked field whereas "H.Value" (Has Value) represents the checked field and its value
				//H(Reg) and H.Value(Sysnum-ON)
				//H.Value(Reg) and H(Sysnum-ON)
				//H.Value(Reg) and H.Value(Sysnum-ON)
				//^
				//The only possiblity NOT considered above is : ~H(Reg) and ~H(Sysnum-ON)  {NOT means it is unchecked and it has no value}
				//Between the two that is considered above, one will have data attached to it and the other won't and one will be
				//checked and the other won't. The case that is only covered these are
				//  1. When only Reg barcode is checked and Sys Num barcode has text into it then insert only into Reg barcode
				//  2. When only Sys Num barcode is checked and Reg barcode has text into it then insert only into Sys Num barcode
				//  3. When both check and both have text the configuration remains unchanged (insert barcode
				//  into proper field based on what the user tells us to do.

				// update templated resource
				if (!String.IsNullOrEmpty(barcode))
				{
					// The system number is set only with the profile permission and when the type
					// has the identity data class; a candidate already used as a system number
					// aborts creation.
					if (Program.Profile.HasPermission(Profile.AutoPopulateSystemNumberFromBarcodeId) && createdResource.DataClasses.ContainsKey(DataClass.ID_IDENTITY))
					{
						ResourceProxy resource = Program.DataManager.GetSingleResourceBySearchFields(barcode, ResourceSearchFields.SystemNumber);
						if (resource != null)
						{
							Program.ShowErrorDialog(
								String.Format(Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format, Properties.Resources.POReceiving_LBL_SysNum, barcode));
							SetEnabledEditView(false);
							return;
						}

						createdResource.SetSystemNumber(barcode);
					}
				}

				if (!String.IsNullOrEmpty(autopopulate))
				{
					// The barcode is autopopulated only with the matching permission and when the
					// type has a barcode data class; a candidate already used as a barcode aborts
					// creation.
					if (Program.Profile.HasPermission(Profile.AutoPopulateBarcodeFromSystemNumberId) && createdResource.DataClasses.ContainsKey(DataClass.ID_BARCODE))
					{
						ResourceProxy resource = Program.DataManager.GetSingleResourceByBarcode(autopopulate);
						if (resource != null)
						{
							Program.ShowErrorDialog(
								String.Format(Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format, Properties.Resources.POReceiving_LBL_Barcode, autopopulate));
							return;
						}

						createdResource.SetBarcode(autopopulate);
					}
				}

				// The scanned value is set last, so in barcode mode it replaces any autopopulated
				// barcode.
				if (isBarcodeRadioSelected())
				{
					createdResource.SetBarcode(e.Data.Id);
				}
				else
				{
					createdResource.SetSerialNumber(e.Data.Id);
				}

				// Ownership percentages for cost center and user owners are recalculated before
				// storing.
				createdResource.Associations[Association.CostCenter].CalculateOwnership();
				createdResource.Associations[Association.UserOwners].CalculateOwnership();

				Program.DataManager.StoreResource(createdResource);
				// Only a stored resource is remembered, and only then are Edit and View unlocked.
				m_createdResource = createdResource;
				SetEnabledEditView(true);
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
				SetEnabledEditView(false);
				LogFile.Write(Text, ex, "Error Occured in AutoScanAdapter_UnknownDataReceived");
			}
		}

		/// <summary>
		/// Edit and View both act on m_createdResource, so they are enabled only after a successful
		/// store.
		/// </summary>
		private void SetEnabledEditView(Boolean value)
		{
			EnableMenuItem("mnuEdit", value);
			EnableMenuItem("mnuView", value);
		}
		#endregion

		#region events attached to controls on the form
		
		/// <summary>
		/// Acts only on the radio button that became checked; the event from the unchecked button
		/// is ignored. Barcode mode is the default. A button whose name ends in Serial swaps the
		/// modes: the scan fills the serial number, the second box fills the barcode, the adapter
		/// searches serial numbers and the barcode validator turns on. The caption names the second
		/// box's field, so in barcode mode it reads as serial number.
		/// </summary>
		private void ScanField_Changed(Object sender, EventArgs e)
		{
			try
			{
				RadioButton controlRadio = (RadioButton)sender;
				if (controlRadio != null && controlRadio.Checked)
				{
					String scanFieldCaption = Properties.Resources.Receiving_Caption_SerialNumberWithColon;

					Guid fromControlDataClass = DataClass.ID_SERIALNUMBER;
					Guid toControlDataClass = DataClass.ID_BARCODE;

					AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.Barcode;

					//if the field the user checked is not serial exchange them else continue
					if (controlRadio.Name.EndsWith("Serial"))
					{
						EnableBarcodeValidator = true;
						scanFieldCaption = Properties.Resources.Receiving_Caption_BarcodeWithColon;
						fromControlDataClass = DataClass.ID_BARCODE;
						toControlDataClass = DataClass.ID_SERIALNUMBER;

						AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.SerialNumber;
						SetEnableDisableValidation(true);
					}
					else
					{
						EnableBarcodeValidator = false;
						SetEnableDisableValidation(false);
					}

					//sets the template where the data is coming from and the text of a label that says where the scan field is
					SetActiveScanField(fromControlDataClass, toControlDataClass, scanFieldCaption);
				}
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(Text, ex, "Error Occured in ScanField_Changed");
			}
		}

		private void Edit_Click(Object sender, EventArgs e)
		{
			if(BarcodeRadioButton != null)
			{
				// Saves the radio choice before leaving so that UIInstantiated can restore it on
				// return.
				BarcodeRadioBottonWasSelected = BarcodeRadioButton.Checked;
			}
			EditResource(m_createdResource);
		}

		private void View_Click(Object sender, EventArgs e)
		{
			ViewResource(m_createdResource);
		}

		private void New_Click(Object sender, EventArgs e)
		{
			try
			{
				// Hands the current template, with its selections and values, to the STATE_NEW
				// state.
				Manager.Enter(STATE_NEW, m_template);
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(Text, ex, "Error Occured in New_Click");
			}
		}

		/// <summary>
		/// Writes each edit of the SerialBarcode table into the template's secondary data class:
		/// serial number in barcode mode, barcode in serial mode.
		/// </summary>
		void SerialBarcode_ColumnChanged(Object sender, DataColumnChangeEventArgs e)
		{
			try
			{
				// update template
				Guid dataclassid = DataClass.ID_SERIALNUMBER;
				if (!isBarcodeRadioSelected())
				{
					dataclassid = DataClass.ID_BARCODE;
				}
				Template.DataClasses[dataclassid].Rows[0]["c1"] = e.ProposedValue;
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(Text, ex, "Error Occured in SerialBarcode_ColumnChanged");
			}
		}

		/// <summary>
		/// Maps a check box to a template selection by its name split on underscores.
		/// DC_guid_column selects a data class and one column, A_guid selects an association, N the
		/// name, BS the secondary scan field's c1 column and OR the owners. Other prefixes are
		/// ignored. Example: DC_guid_c1 sets both the data class and its c1 column to the box's
		/// state.
		/// </summary>
		private void Control_CheckStateChanged(Object sender, EventArgs e)
		{
			try
			{
				CheckBox checkbox = (CheckBox)sender;
				if (checkbox != null)
				{
					String controlName = checkbox.Name;
					String[] controlAttribs = controlName.Split('_');
					switch (controlAttribs[0])
					{
						case "DC":
							DataClass dataClass = Template.DataClasses[new Guid(controlAttribs[1])];
							dataClass.Selected = checkbox.Checked;
							((DataClassColumn)dataClass.Columns[controlAttribs[2]]).Selected = checkbox.Checked;
							break;
						case "A":
							Template.Associations[new Guid(controlAttribs[1])].Selected = checkbox.Checked;
							break;
						case "N":
							Template.Name.Selected = checkbox.Checked;
							break;
						case "BS":
							Guid dataClassGuid = DataClass.ID_SERIALNUMBER;
							if (!isBarcodeRadioSelected())
							{
								dataClassGuid = DataClass.ID_BARCODE;
							}
							((DataClassColumn)Template.DataClasses[dataClassGuid].Columns["c1"]).Selected = checkbox.Checked;
							break;
						case "OR":
							Template.Owners.Selected = checkbox.Checked;
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(Text, ex, "Error Occured in Control_CheckStateChanged");
			}
		}

		#endregion

		#region properties
		/// <summary>
		/// Read by Enter only on a Primary entry, so it must be set before then to take effect.
		/// </summary>
		public bool InitialSelection
		{
			get
			{
				return m_initialSelection;
			}
			set
			{
				m_initialSelection = value;
			}
		}

		/// <summary>
		/// Passed to CopyValuesTo for every created resource.
		/// </summary>
		public ResourceCopyValueFlags ApplyToFlags
		{
			get
			{
				return m_applyToFlags;
			}
			set
			{
				m_applyToFlags = value;
			}
		}

		/// <summary>
		/// Created on first read with one row holding an empty string in column c1, and its
		/// ColumnChanged handler is wired at that point. A table assigned through the setter gets
		/// no handler.
		/// </summary>
		public DataTable SerialBarcode
		{
			get
			{
				if (m_dtSerialBarcode == null)
				{
					m_dtSerialBarcode = new DataTable();
					m_dtSerialBarcode.Columns.Add("c1", typeof(String));
					m_dtSerialBarcode.Rows.Add(new Object[] { "" });
					m_eventManager.Attach(m_dtSerialBarcode, "ColumnChanged", new DataColumnChangeEventHandler(SerialBarcode_ColumnChanged));
				}
				return m_dtSerialBarcode;
			}
			set
			{
				m_dtSerialBarcode = value;
			}
		}
		/// <summary>
		/// Null until the first Primary entry.
		/// </summary>
		public DataTable CreateableResourceTypes
		{
			get
			{
				return this.m_dataTable;
			}
		}
		public ResourceTemplate Template
		{
			get
			{
				return this.m_template;
			}
		}
		#endregion
	}
}

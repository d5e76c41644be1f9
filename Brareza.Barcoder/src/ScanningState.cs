/*
 * Base class for barcode screens that receive scans. Raw scanner data flows from the scan manager
 * into a direct-scan adapter. That adapter forwards it to an auto-scan adapter, which sorts each
 * scan into target, non-target, ambiguous, unknown or error events. Each event goes to an
 * overridable handler. Enter connects the scan manager, UIInstantiated starts it, and Leave stops
 * and disconnects it unless the leave is cancelled. The picker, owner-picker and foreign-key
 * handlers open child states inside a scanning scope and write the result back into bound data,
 * while helpers keep template selection flags and form checkboxes in step.
 */
using System;
using System.Collections.Generic;
using FenriNor.Application;
using FenriNor.Scanning;
using Brareza.Barcoder.Controls;
using System.Windows.Forms;
using FenriNor.Forms;
using System.Data;

namespace Brareza.Barcoder
{
	abstract class ScanningState : BarcodeState
	{
		/// <summary>
		/// Receives raw scanner data only after Enter attaches the scan manager to it; everything
		/// it receives is passed on to m_autoScanAdapter.
		/// </summary>
		private readonly DirectScanAdapter m_directScanAdapter;
		private readonly AutoScanAdapter m_autoScanAdapter;
		/// <summary>
		/// Re-entry guards: a click that arrives while the matching dialog is already open is
		/// ignored.
		/// </summary>
		private bool m_pickerDialogOpen;
		private bool m_ownerPickerDialogOpen;

		/// <summary>
		/// Stored on the auto-scan adapter, not in this class.
		/// </summary>
		public bool UpdateLastScannedDate
		{
			get { return m_autoScanAdapter.UpdateLastScannedDate; }
			set { m_autoScanAdapter.UpdateLastScannedDate = value; }
		} //UpdateLastScannedDate

		public string SearchFields
		{
			get { return m_autoScanAdapter.DefaultSearchFields.ToString(); }
			// Parses the text into ResourceSearchFields for the adapter; the getter returns the
			// enum's string form.
			set { m_autoScanAdapter.DefaultSearchFields = Enum<ResourceSearchFields>.Parse(value); }
		}

        protected DirectScanTextBox m_barcodeTextBox;
        /// <summary>
        /// Typed as a general Control; the Has... helpers below treat it only as a FenriNor
        /// CheckBox or Label and give false for any other type.
        /// </summary>
        protected System.Windows.Forms.Control m_alternateDirectScanTextBox;

        /// <summary>
        /// Copies each template Selected flag back onto the matching form checkbox, the reverse of
        /// SelectDataClassAssociation, and runs only in the three listed states. Checkbox names are
        /// underscore-separated: the first part picks the kind, for DC and A the second part is
        /// parsed as a Guid, and for DC the third part names the column.
        /// </summary>
        protected void SetCheckBoxOnReturn(bool isBarcodeRadioSelected, Resource Template)
        {
            if (this is QuickCreateState || this is QuickUpdateState|| this is POReceivingState)
            {
                foreach (KeyValuePair<string, object> Control in Resources)
                {
                    if (Control.Value is System.Windows.Forms.CheckBox)
                    {
                        System.Windows.Forms.CheckBox Checkbox = (System.Windows.Forms.CheckBox)Control.Value;
                        // A name whose first part matches no case leaves its checkbox unchanged.
                        string[] ControlName = Checkbox.Name.Split('_');

                        switch (ControlName[0])
                        {
                            case "DC": // DataClass
                                DataClass DataClassFromControl = Template.DataClasses[new Guid(ControlName[1])];
                                Checkbox.Checked = ((DataClassColumn)DataClassFromControl.Columns[ControlName[2]]).Selected;
                                break;

                            case "A":
                                Checkbox.Checked = Template.Associations[new Guid(ControlName[1])].Selected;
                                break;

                            case "N":
                                Checkbox.Checked = Template.Name.Selected;
                                break;

                            case "BS":
                                // BS mirrors column c1 of either the serial-number or the barcode
                                // data class, chosen by isBarcodeRadioSelected.
                                Guid Key = DataClass.ID_SERIALNUMBER;

                                if (!isBarcodeRadioSelected)
                                    Key = DataClass.ID_BARCODE;
                                Checkbox.Checked = ((DataClassColumn)Template.DataClasses[Key].Columns["c1"]).Selected;
                                break;

                            case "OR":
                                Checkbox.Checked = Template.Owners.Selected;
                                break;
                        }
                    }
                    else if (Control.Value is FenriNor.Forms.CheckBox)
                    {
                        // Same name mapping as above, applied to FenriNor checkboxes.
                        FenriNor.Forms.CheckBox Checkbox = (FenriNor.Forms.CheckBox)Control.Value;
                        string[] ControlName = Checkbox.Name.Split('_');

                        switch (ControlName[0])
                        {
                            case "DC": // DataClass
                                DataClass DataClassFromControl = Template.DataClasses[new Guid(ControlName[1])];
                                Checkbox.Checked = ((DataClassColumn)DataClassFromControl.Columns[ControlName[2]]).Selected;
                                break;

                            case "A":
                                Checkbox.Checked = Template.Associations[new Guid(ControlName[1])].Selected;
                                break;

                            case "N":
                                Checkbox.Checked = Template.Name.Selected;
                                break;

                            case "BS":
                                Guid Key = DataClass.ID_SERIALNUMBER;

                                if (!isBarcodeRadioSelected)
                                    Key = DataClass.ID_BARCODE;
                                Checkbox.Checked = ((DataClassColumn)Template.DataClasses[Key].Columns["c1"]).Selected;
                                break;

                            case "OR":
                                Checkbox.Checked = Template.Owners.Selected;
                                break;
                        }
                    }
                }
            }
        }

		#region Properties
		public DirectScanAdapter DirectScanAdapter
		{
			get { return m_directScanAdapter; } //
		} //DirectScanAdapter

		public AutoScanAdapter AutoScanAdapter
		{
			get { return m_autoScanAdapter; } //
		} //AutoScanAdapter
		#endregion

		#region Constructors
		/// <summary>
		/// Wires the chain once per instance: direct-adapter output feeds the auto adapter, and
		/// each classified event goes to the virtual handler of the same name. The scan manager
		/// itself is connected separately in Enter and cut off in Leave.
		/// </summary>
		public ScanningState() : base()
		{
			// Auto scan events are handled by the derived classes.
			m_directScanAdapter = new DirectScanAdapter();
			m_autoScanAdapter = new AutoScanAdapter();
			m_eventManager.Attach(m_directScanAdapter, "ScannerDataReceived", new ScanDataReceivedEventHandler(m_autoScanAdapter.OnScanDataReceived));
			m_eventManager.Attach(m_autoScanAdapter, "UnknownDataReceived", new AutoScanUnknownDataReceivedEventHandler(AutoScanAdapter_UnknownDataReceived));
			m_eventManager.Attach(m_autoScanAdapter, "AmbiguousResourceDataReceived", new AutoScanAmbiguousDataReceivedEventHandler(AutoScanAdapter_AmbiguousResourceDataReceived));
			m_eventManager.Attach(m_autoScanAdapter, "NonTargetResourceDataReceived", new AutoScanResourceDataReceivedEventHandler(AutoScanAdapter_NonTargetResourceDataReceived));
			m_eventManager.Attach(m_autoScanAdapter, "TargetResourceDataReceived", new AutoScanResourceDataReceivedEventHandler(AutoScanAdapter_TargetResourceDataReceived));
			m_eventManager.Attach(m_autoScanAdapter, "ErrorDataReceived", new AutoScanErrorReceivedEventHandler(AutoScanAdapter_ErrorDataReceived));
		} //ScanningState
		#endregion

		#region Overridden Methods
		protected override void Enter(StateEnterArgs args)
		{
			// Runs on every entry, including returns; Leave detaches the same event, so each visit
			// holds one attachment.
			m_eventManager.Attach(Program.ScanManager, "ScannerDataReceived", new ScanDataReceivedEventHandler(m_directScanAdapter.OnScanDataReceived));
			base.Enter(args);
		} //Enter

		protected override void UIInstantiated()
		{
			base.UIInstantiated();

			// Users without create rights get the New command disabled, whether it is a control or
			// a menu item, and the create-on-unknown checkbox cleared and locked.
			if (!Program.Profile.CanCreate)
			{
				// Disable NEW button if user cannot create.
				object control;
				if (Resources.TryGetValue("mnuNew", out control))
				{
					if (control is System.Windows.Forms.Control)
						((System.Windows.Forms.Control)control).Enabled = false;
					else if (control is ToolStripMenuItem)
						((ToolStripMenuItem)control).Enabled = false;
				}

				if (Resources.TryGetValue("chkCreateOnUnknown", out control))
				{
					((FenriNor.Forms.CheckBox)control).Checked = false;
					((FenriNor.Forms.CheckBox)control).Enabled = false;
				} // if
			} //if
			//Start scanning on the way in.
			Program.ScanManager.Start();
		} //UIInstantiated

		protected override void Leave(StateLeaveArgs args)
		{
			try
			{
				// A cancelled leave keeps this state active, so scanning and the event link stay
				// in place.
				if (!args.Cancel)
				{
					// The active control is cleared and the scanner stopped before the event is
					// detached; objects already disposed during shutdown are absorbed by the
					// catch.
					if (m_directScanAdapter != null)
						m_directScanAdapter.ActiveControl = null;
					if (Program.ScanManager != null)
						Program.ScanManager.Stop();
					m_eventManager.Detach(Program.ScanManager, "ScannerDataReceived");
				} 
			} catch (ObjectDisposedException) { /* We're closing so who cares? */ }
		} //Leave
		#endregion

		private void DirectScanAdapter_ScannerDataReceived(object sender, ScanDataReceivedEventArgs e)
		{
		} //DirectScanAdapter_ScannerDataReceived
		public virtual void AutoScanAdapter_TargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
		{
			// Not here.
		} //AutoScanAdapter_TargetResourceDataReceived

		public virtual void AutoScanAdapter_NonTargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
		{
			// Not here.
		} //AutoScanAdapter_NonTargetResourceDataReceived

		/// <summary>
		/// Ambiguous scans open DisambiguationState with the event args as its data unless a
		/// derived state overrides this.
		/// </summary>
		public virtual void AutoScanAdapter_AmbiguousResourceDataReceived(object sender, AutoScanAmbiguousDataReceivedEventArgs e)
		{
			// Disambiguate.
			Program.ApplicationManager.Run("DisambiguationState", e);
		} //AutoScanAdapter_AmbiguousResourceDataReceived

		public virtual void AutoScanAdapter_UnknownDataReceived(object sender, AutoScanUnknownDataReceivedEventArgs e)
		{
			// Not here.
		} //AutoScanAdapter_UnknownDataReceived

		public virtual void AutoScanAdapter_ErrorDataReceived(object sender, AutoScanErrorReceivedEventArgs e)
		{
			// Not here.
		} //AutoScanAdapter_ErrorDataReceived

		protected override void Preferences_Click(object sender, EventArgs e)
		{
			// Wraps the base preferences dialog in a ScanningScope built from the scan manager and
			// the direct adapter's handler, as the picker dialogs below do.
			using (new ScanningScope(Program.ScanManager, new ScanDataReceivedEventHandler(m_directScanAdapter.OnScanDataReceived)))
			{
				base.Preferences_Click(sender, e);
			} // using
		} //Preferences_Click

		/// <summary>
		/// Opens the picker state for the Reference bound to the clicked picker; senders that are
		/// not Pickers are ignored. The flag is reset in finally even if the dialog throws, and it
		/// makes a second click during the dialog do nothing.
		/// </summary>
		protected virtual void Picker_Click(object sender, EventArgs e)
		{
			FenriNor.Forms.Picker picker = sender as FenriNor.Forms.Picker;
			if (picker != null)
			{
				if (!m_pickerDialogOpen)
				{
					try
					{
						m_pickerDialogOpen = true;

						ShowPickerDialog(picker.DataSource as Reference, String.Format(Properties.Resources.Error_UpdateUnknownAssociationItems, ""));
						m_pickerDialogOpen = false;
					}
					finally
					{
						m_pickerDialogOpen = false;
					}
				}
			}
		}
		/// <summary>
		/// A null reference, such as one from a picker whose data source is not a Reference, opens
		/// nothing.
		/// </summary>
		protected virtual void ShowPickerDialog(Reference reference, string unknownItemsErrorMessage)
		{
			if (reference != null)
			{
				using (new ScanningScope(Program.ScanManager, new ScanDataReceivedEventHandler(m_directScanAdapter.OnScanDataReceived)))
				{
					Program.ApplicationManager.Run("PickerState", reference);
				} // using
			}
		}

		/// <summary>
		/// Same guard pattern as Picker_Click, for pickers bound to OwnerReferences.
		/// </summary>
		protected virtual void OwnerPicker_Click(object sender, EventArgs e)
		{
			FenriNor.Forms.Picker picker = sender as FenriNor.Forms.Picker;
			if (picker != null)
			{
				OwnerReferences owners = picker.DataSource as OwnerReferences;
				if (!m_ownerPickerDialogOpen)
				{
					try
					{
						m_ownerPickerDialogOpen = true;

						ShowOwnerPickerDialog(owners, Properties.Resources.Error_UpdateUnknownOwners);
						m_ownerPickerDialogOpen = false;
						// In case we are coming back and owners have been modified.
						if (owners.Association.Modified)
						{
							// A new BindingContext makes the picker rebind and show the owners
							// changed in the child state.
							picker.BindingContext = new BindingContext();
						} //if
					}
					finally
					{
						m_ownerPickerDialogOpen = false;
					}
				}
			}
		}

		protected virtual void ShowOwnerPickerDialog(OwnerReferences owners, string unknownItemsErrorMessage)
		{
			if (owners != null)
			{
				using (new ScanningScope(Program.ScanManager, new ScanDataReceivedEventHandler(m_directScanAdapter.OnScanDataReceived)))
				{
					Program.ApplicationManager.Run("OwnerPickerState", owners);
				} // using
			} // if
		}


		/// <summary>
		/// Edits one foreign-key value through the generic picker. The picker's data source must be
		/// a BindingSource whose DataMember names the column and whose own DataSource is a
		/// BindingSource over a DataClass. If any link in that chain is missing, the click is
		/// ignored.
		/// </summary>
		protected virtual void ForeignKeyPicker_Click(object sender, EventArgs e)
		{
			FenriNor.Forms.Picker picker = sender as FenriNor.Forms.Picker;

			if (picker != null)
			{
				BindingSource dataMemberBindingSource = picker.DataSource as BindingSource;
				if (dataMemberBindingSource == null) return;
				BindingSource dataSourceBindingSource = dataMemberBindingSource.DataSource as BindingSource;
				if (dataSourceBindingSource == null) return;
				DataClass dataClass = dataSourceBindingSource.DataSource as DataClass;
				if (dataClass == null) return;
				// The cast expects the named column to be a ForeignKeyDataColumn; its referenced
				// type, strictness and caption shape the temporary Reference.
				ForeignKeyDataColumn column = (ForeignKeyDataColumn)dataClass.Columns[dataMemberBindingSource.DataMember];

				Reference reference = new Reference();
				reference.TypeId = column.ReferencedTypeId;
				reference.Strict = column.Strict;
				// A limit of one item keeps the picker to a single choice, matching one column
				// value.
				reference.MaxItems = 1;
				reference.Caption = column.Caption;
				if (dataMemberBindingSource.Count > 0)
				{
					object value = dataMemberBindingSource[0];
					// DBNull and null both mean no current value, so the Reference starts empty.
					if ((value != System.DBNull.Value) && (value != null))
						reference.Add((ItemProxy)value);
				}
				// Reset after preloading, so that Modified afterwards reflects only changes made
				// in the picker.
				reference.Modified = false;

				ShowPickerDialog(reference, Properties.Resources.Error_UpdateUnknownDataClassColumnItems);

				if (reference.Modified)
				{
					// Binding is suspended while the list and the row are rewritten, so bound
					// controls do not react to the cleared intermediate state.
					dataMemberBindingSource.SuspendBinding();
					dataMemberBindingSource.Clear();
					// A kept choice is written to the current row and added to the list if absent,
					// so the picker can display it. An emptied Reference writes an ItemProxy with
					// Guid.Empty and empty text, the same empty value that
					// ForeignKeyPicker_Cleared uses.
					if (reference.Count > 0)
					{
						if (dataSourceBindingSource.Position >= 0)
							((DataRowView)dataSourceBindingSource.Current).Row[dataMemberBindingSource.DataMember] = reference[0];
						// If reference is not found in master data source, populate it.
						if ((dataMemberBindingSource.List == null) || (!dataMemberBindingSource.List.Contains(reference[0])))
							dataMemberBindingSource.List.Add(reference[0]);
					}
					else if (dataSourceBindingSource.Position >= 0)
						((DataRowView)dataSourceBindingSource.Current).Row[dataMemberBindingSource.DataMember] = new ItemProxy(Guid.Empty, "");
					dataMemberBindingSource.ResumeBinding();
				}
			} // if
		} //ForeignKeyPicker_Click

		/// <summary>
		/// Clears the foreign-key value after the same data-source chain checks as
		/// ForeignKeyPicker_Click, without opening a picker.
		/// </summary>
		protected virtual void ForeignKeyPicker_Cleared(object sender, EventArgs e)
		{
			FenriNor.Forms.Picker picker = sender as FenriNor.Forms.Picker;
			if (picker != null)
			{
				BindingSource dataMemberBindingSource = picker.DataSource as BindingSource;
				if (dataMemberBindingSource == null) return;
				BindingSource dataSourceBindingSource = dataMemberBindingSource.DataSource as BindingSource;
				if (dataSourceBindingSource == null) return;
				DataClass dataClass = dataSourceBindingSource.DataSource as DataClass;
				if (dataClass == null) return;

				dataMemberBindingSource.Clear();
				// Position is negative when the row source has no current row; in that case only
				// the list is cleared.
				if (dataSourceBindingSource.Position >= 0)
					((DataRowView)dataSourceBindingSource.Current).Row[dataMemberBindingSource.DataMember] = new ItemProxy(Guid.Empty, "");
			} // if
		}

		/// <summary>
		/// Pushes one checkbox's state into the template's Selected flags, using the same name
		/// parts as SetCheckBoxOnReturn. For DC it sets both the data class and its column, so
		/// checking any column also selects the class, and unchecking one clears the class flag.
		/// Names starting with BS or any other unlisted prefix change nothing. Any failure, such as
		/// a malformed Guid part, is logged and shown as a general error.
		/// </summary>
		protected void SelectDataClassAssociation(ResourceTemplate template, System.Windows.Forms.CheckBox cbSource)
		{
			try
			{
				if (cbSource != null)
				{

					//get the control
					String ControlSrc = cbSource.Name;

					// break it up into the parts.
					string[] Part = ControlSrc.Split('_');

					// select the item based on the type
					switch (Part[0])
					{
						case "DC": // DataClass
							DataClass DataClassFromControl = template.DataClasses[new Guid(Part[1])];
							DataClassFromControl.Selected = cbSource.Checked;
							((DataClassColumn)DataClassFromControl.Columns[Part[2]]).Selected = cbSource.Checked;
							break;

						case "A":
							template.Associations[new Guid(Part[1])].Selected = cbSource.Checked;
							break;

						case "N":
							template.Name.Selected = cbSource.Checked;
							break;

						case "OR":
							template.Owners.Selected = cbSource.Checked;
							break;
					} // switch
				}
			} // try
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in Control_CheckStateChanged");
			} //catch
		} //SelectDataClassAssociation();

		/// <summary>
		/// Logic to add the resource to the supplied sassociation. Note that you might use this method to add a 
		/// resource that doesn't exist in the collection. In this case a proxy object might be passed. 
		/// </summary>
		/// <param name="reference">Reference to the will add the resource.</param>
		/// <param name="resourceId">Unique resource identifier.</param>
		protected void UpdateReference(Reference reference, Guid resourceId)
		{
			// If association is single item or associations are autoscanned
			// replace items. If item can be added, add it.
			if (Program.Preferences.PickerAutoScanMode == PickerScanMode.Replace || !reference.IsMultiItem)
			{
				reference.Clear();
			}
			// When adding is allowed, the resource is loaded by id; this overload adds it without
			// checking for a duplicate.
			if (reference.CanAddNew)
			{
				var resource = Program.DataManager.GetResource(resourceId);           
				// A full reference drops its oldest item first. Example: with MaxItems 3 holding
				// A, B and C in append mode, adding D leaves B, C, D. In replace mode, or for a
				// single-item reference, the Clear above has already emptied it.
				if (reference.Count == reference.MaxItems)
				{
					reference.RemoveAt(0);
				}
                    reference.Add(resource);
				// Special Case for Associations.
				SetOwnerReferenceMode(reference);
			}
		} //UpdateReference

		/// <summary>
		/// Adds the resource proxy to the supplied reference unless it is already there.
		/// </summary>
		/// <param name="reference">Reference that will receive the resource.</param>
		/// <param name="resource">Resource proxy to add.</param>
		protected void UpdateReference(Reference reference, ResourceProxy resource)
		{
			// If association is single item or associations are autoscanned
			// replace items. If item can be added, add it.
			if (Program.Preferences.PickerAutoScanMode == PickerScanMode.Replace || !reference.IsMultiItem)
			{
				reference.Clear();
			}

			// A resource already present is skipped, so rescanning the same item in append mode
			// leaves the list unchanged.
			if (reference.CanAddNew && !reference.Contains(resource))
			{
				if (reference.Count == reference.MaxItems)
				{
					reference.RemoveAt(0);
				}
				reference.Add(resource);

				// Special Case for Associations.
				SetOwnerReferenceMode(reference);
			}
		} //UpdateReference
		
		/// <summary>
		/// Adds the resource to the supplied reference unless it is already there.
		/// </summary>
		/// <param name="reference">Reference that will receive the resource.</param>
		/// <param name="resource">Resource to add.</param>
		protected void UpdateReference(Reference reference, Resource resource)
		{
			// If association is single item or associations are autoscanned
			// replace items. If item can be added, add it.
			if (Program.Preferences.PickerAutoScanMode == PickerScanMode.Replace || !reference.IsMultiItem)
			{
				reference.Clear();
			}

			if (reference.CanAddNew)
			{
				// The Resource is wrapped in a new ResourceProxy, and that proxy is both the one
				// checked with Contains and the one added.
				ResourceProxy proxy = new ResourceProxy(resource);
				if (!reference.Contains(proxy))
				{
					if (reference.Count == reference.MaxItems)
					{
						reference.RemoveAt(0);
					}
					reference.Add(proxy);

					// Special Case for Associations.
					SetOwnerReferenceMode(reference);
				}
			}
		} //UpdateReference

		/// <summary>
		/// Check to see if this reference instance is an association.
		/// If so and it owns a department and a user, switch the present 
		/// owner reference to the correct form for display. Otherwise do nothing.
		/// </summary>
		/// <param name="reference"></param>
		private void SetOwnerReferenceMode(Reference reference)
		{
			// Only Association instances are handled; any other reference is left alone.
			Association association = reference as Association;
			if (association != null)
			{
				Resource resource = association.Resource;
				// When department owners change and the resource also has user owners, the
				// combined owner view switches to department mode; the mirror case switches it to
				// user mode. A resource with only one of the two associations keeps its current
				// mode.
				if ((association.Id == Association.DepartmentOwners) &&
					(resource.Associations.ContainsKey(Association.UserOwners)))
				{
					OwnerReferences owners = resource.Owners;
					owners.Mode = OwnerReferencesMode.Department;
					// If called while in the middle of databinding, the child picker
					// might still try using the old binding context. Force refresh of binding context.
					owners.RefreshBindingContext();
				}
				else if ((association.Id == Association.UserOwners) &&
					(resource.Associations.ContainsKey(Association.DepartmentOwners)))
				{
					OwnerReferences owners = resource.Owners;
					owners.Mode = OwnerReferencesMode.User;
					// If called while in the middle of databinding, the child picker
					// might still try using the old binding context. Force refresh of binding context.
					owners.RefreshBindingContext();
				}
			}
		}
        /// <summary>
        /// Gives true when the alternate field is a checked FenriNor CheckBox, whatever the
        /// barcode text, or when it is a Label and the barcode box has text. Any other type, or no
        /// alternate field, gives false. m_barcodeTextBox is read only in the Label case.
        /// </summary>
        protected bool HasBarcodeValueOrEmptyValueWithCheckedInAlternateField()
        {
            if (m_alternateDirectScanTextBox != null)
            { 
                if ((m_alternateDirectScanTextBox is FenriNor.Forms.CheckBox && ((FenriNor.Forms.CheckBox)m_alternateDirectScanTextBox).Checked) ||(m_alternateDirectScanTextBox is FenriNor.Forms.Label && !string.IsNullOrEmpty(m_barcodeTextBox.Text)))    
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Stricter than the method above: the barcode box must hold text in both cases. Because
        /// &amp;&amp; binds tighter than ||, the checked CheckBox and the Label form the two
        /// alternatives that the text test follows.
        /// </summary>
        protected bool HasBarcodeValueInAlternateField()
        {
            if (m_alternateDirectScanTextBox != null)
                if (m_alternateDirectScanTextBox is FenriNor.Forms.CheckBox && ((FenriNor.Forms.CheckBox)m_alternateDirectScanTextBox).Checked
                    || m_alternateDirectScanTextBox is FenriNor.Forms.Label)
                    if (!string.IsNullOrEmpty(m_barcodeTextBox.Text))
                        return true;

            return false;
        }
        /// <summary>
        /// The only test is whether Resources has a lblBarcode entry; the control itself is not
        /// read.
        /// </summary>
        protected bool HasBarcodeForScanTarget()
        {
            if (Resources.ContainsKey("lblBarcode"))
                return true;

            return false;
        }

        /// <summary>
        /// Both radio buttons must be registered; either one alone gives false.
        /// </summary>
        protected bool HasBarcodeSerialRadioButtons()
        {
            if ((Resources.ContainsKey("rBtnBarcode")) && (Resources.ContainsKey("rBtnSerial")))
                return true;

            return false;
        }//HasBarcodeSerialRadioButtons

        /// <summary>
        /// Returns the barcode data class's text box, or null when its checkbox is unchecked; see
        /// GetCheckedFieldFromProperties.
        /// </summary>
        protected FenriNor.Forms.TextBox GetCheckedBarcodeFieldFromProperties()
        {
            return GetCheckedFieldFromProperties(DataClass.ID_BARCODE.ToString());  
        }

        protected FenriNor.Forms.TextBox GetCheckedSystemNoFieldFromProperties()
        {
            return GetCheckedFieldFromProperties(DataClass.ID_IDENTITY.ToString());
        }

        /// <summary>
        /// True only when the system-number box is available and holds text.
        /// </summary>
        protected bool HasCheckedSystemNoFieldValueFromProperties()
        {
            FenriNor.Forms.TextBox txtSystemNo = GetCheckedSystemNoFieldFromProperties();
            return ((txtSystemNo != null) && (!string.IsNullOrEmpty(txtSystemNo.Text)));
        }

        /// <summary>
        /// Finds the controls whose Resources key contains FieldID, ignoring case, and keeps the
        /// last CheckBox and the last TextBox found. It returns the text box when that checkbox is
        /// checked or when no checkbox matched. An unchecked checkbox, or no matching text box,
        /// gives null. Example: a checked box and a text box both keyed with the barcode id return
        /// that text box; unchecking the box makes the result null.
        /// </summary>
        private FenriNor.Forms.TextBox GetCheckedFieldFromProperties(string FieldID)
        {
            FenriNor.Forms.TextBox txtBarcode = null;
            FenriNor.Forms.CheckBox ChkBarcode = null;
            foreach (KeyValuePair<string, object> Control in Resources)
            {
                if ((Control.Key.IndexOf(FieldID, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    if(Control.Value is FenriNor.Forms.CheckBox)
                        ChkBarcode = Control.Value as FenriNor.Forms.CheckBox;
                    else if (Control.Value is FenriNor.Forms.TextBox)
                        txtBarcode = Control.Value as FenriNor.Forms.TextBox;
                }
            }

            if ((ChkBarcode != null && ChkBarcode.Checked == true) || (ChkBarcode == null))
                if (txtBarcode != null)
                    return txtBarcode;

            return null;
        }

    }
}

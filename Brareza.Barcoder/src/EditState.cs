/*
 * Runs the edit screen for one asset record, from loading it on entry to storing it on save or on
 * leaving. Enter finds the record from the transition data. UIInstantiated looks up the named
 * controls and reselects the remembered tab. Every tab after the first keeps a BindingSource in
 * its Tag, and each tab change rebuilds the current binding, data class and container validator
 * from it. Moving between tabs or rows, adding rows and saving all go through ValidateTab first.
 * Validate checks every tab by selecting each page in turn, with Tab_Selecting reporting failures
 * through m_hasError instead of showing a dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using System.Data;
using Brareza.Barcoder.Controls;
using FenriNor.Forms;
using FenriNor.Scanning;
using FenriNor.Forms.Validation;
using TabControl = FenriNor.Forms.TabControl;
using Panel = FenriNor.Forms.Panel;
namespace Brareza.Barcoder
{
    /// <summary>
    /// Carries one resource through an edit session. The m_current* fields always describe the
    /// selected tab and are reset by Tab_SelectedIndexChanged. m_currentTabIndex and m_data survive
    /// leaving and re-entering the state unless a new Resource or Guid is passed, so the same tab
    /// can be shown again on return.
    /// </summary>
    internal class EditState : ScanningState
    {
        /// <summary>
        /// The resource loaded from the database.
        /// </summary>
        private Resource m_resource;

        /// <summary>
        /// The data class for the currently selected tab.
        /// </summary>
        private DataClass m_currentDataClass;

        /// <summary>
        /// The data source for the currently selected tab.
        /// </summary>
        private BindingSource m_currentBinding;

        /// <summary>
        /// The container validator proxy for the currently selected tab.
        /// </summary>
        private ContainerValidatorProxy m_currentTabValidator;

        /// <summary>
        /// Tab navigation state data that needs to be kept across navigation events.
        /// </summary>
        private ViewState.Data m_data;

        /// <summary>
        /// The currently selected tab index. This value lasts for the current edit process, including navigation away
        /// from the EditState.
        /// </summary>
        /// <remarks>This value should be updated only after validation of any tab leaving occurs</remarks>
        private int m_currentTabIndex;

        /// <summary>
        /// Indicates if the resource is saved.
        /// </summary>
        private bool m_saved;

        /// <summary>
        /// Indicates whether or not invalid field errors are suppressed while data class rows are being added or removed.
        /// </summary>
        bool ignoreRowErrors = true;

        /// <summary>
        /// Indicates whether or not validation for the active tabs associated <see cref="ContainerValidatorProxy"/> is being processed.
        /// </summary>
        private bool m_ValidatingContainers = false;

        /// <summary>
        /// Indicates whether or no the active container validator proxy encountered any errors while validating.
        /// </summary>
        private bool m_hasError = false;

        #region Native Controls

        /// <summary>
        /// Resolved by name in UIInstantiated. The two owner pickers stay null unless the resource
        /// has both owner associations, and Leave nulls them again so each entry looks them up
        /// fresh.
        /// </summary>
        private TabControl tabDataClasses;
        private Picker pkrUserOwners;
        private Picker pkrDepartmentOwners;
        private DirectScanTextBox txtName;

        #endregion

        #region Properties

        /// <summary>
        /// The resource loaded from the database.
        /// </summary>
        protected Resource Resource
        {
            get { return m_resource; }
        }

        /// <summary>
        /// Always true for this state. UIInstantiated re-reads every control by name and reselects
        /// m_currentTabIndex each time it runs, so repeated calls rebuild the same view.
        /// </summary>
        public override bool InvokeUIInstantiatedOnSIPVisibilityChange
        {
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Called before transitioning into the state.
        /// </summary>
        /// <param name="args">An object containing the data passed to this state.</param>
        protected override void Enter(FenriNor.Application.StateEnterArgs args)
        {
            // The base entry runs first; the record and the window title are set only after it.
            base.Enter(args);

            // New transition.
            Resource resource = args.Data as Resource;
            // Data can be a ready Resource, a Guid to load through the data manager, or the
            // ViewState.Data from an earlier visit. Any other value leaves m_resource as the state
            // instance already had it.
            if (resource != null)
            {
                m_resource = resource;
                m_data = null;
                m_saved = false;
                m_currentTabIndex = 0;
            }
            else if (args.Data is Guid)
            {
                m_resource = Program.DataManager.LoadResource((Guid)args.Data);
                m_data = null;
                m_saved = false;
                m_currentTabIndex = 0;
            }
            else if (args.Data is ViewState.Data)
            {
                // On return from a view state, both the record and the tab that was active come
                // back, so UIInstantiated selects that tab again.
                m_data = (ViewState.Data)args.Data;
                m_resource = m_data.Resource;
                m_currentTabIndex = m_data.ActiveTabIndex;
            }

            // Oops.
            if (args.Reason == FenriNor.Application.StateTransitionReason.Forward && m_resource == null)
            {
                // Only a forward transition with no record is rejected: the transition is
                // cancelled first and then the exception is raised.
                args.Cancel = true;
                throw new NotSupportedException("StateEnterArgs.Data must be either a Resource object or a Guid.");
            }

            // Startup.
            Text = string.Format(Properties.Resources.Edit_Title, m_resource.Name);
        }

        /// <summary>
        /// Called after the UI has been instantiated.
        /// </summary>
        protected override void UIInstantiated()
        {
            // Controls exist only after the base has built the UI, so every lookup below must
            // follow this call.
            base.UIInstantiated();

            // Grab pointers to native controls.
            tabDataClasses = this["tabDataClasses"] as TabControl;
            // The name box lives outside the tabs; Leave compares its text with the stored name to
            // decide whether to write it back.
            txtName = this["txtName"] as DirectScanTextBox;
            // The owner pickers are wanted only when the resource has both department and user
            // owner associations. Otherwise both fields are nulled, which makes
            // UpdateOwnerAssociations return at once.
            if (m_resource.Associations.ContainsKey(Association.DepartmentOwners) && m_resource.Associations.ContainsKey(Association.UserOwners))
            {
                object resource;
                // The picker keys are built from A_, the association key and _value. A missing key
                // or an object of another type gives null.
                pkrUserOwners = Resources.TryGetValue("A_" + Association.UserOwners + "_value", out resource) ? resource as Picker : null;
                pkrDepartmentOwners = Resources.TryGetValue("A_" + Association.DepartmentOwners + "_value", out resource) ? resource as Picker : null;
            }
            else
            {
                pkrUserOwners = null;
                pkrDepartmentOwners = null;
            }

            // Show proper owner association.
            UpdateOwnerAssociations();

            // Validate fields that are bound to resource properties.
            if (Resources.ContainsKey("txtName_ValidatorProxy"))
            {
                // Running the name validator on entry flags an invalid stored name before the user
                // touches anything.
                ValidatorProxy validator = (ValidatorProxy)this["txtName_ValidatorProxy"];
                validator.Validate();
            }

            // Select the right tab.
            tabDataClasses.SelectedIndex = m_currentTabIndex;

            //If the barcode is autopopulated from system number then disable the barcode validator 
            if (Program.Profile.AutoPopulateBarcodeFromSystemNumber)
            {
                // When the profile fills the barcode from the system number, the barcode
                // uniqueness validator is switched off. GetBarcodeValidatorProxy returns null when
                // no such proxy was created, and then nothing changes.
                var validator = GetBarcodeValidatorProxy();
                if (validator != null)
                    validator.Enabled = false;
            }
        }

        /// <summary>
        /// Returns the barcode field's proxy only when Resources holds the key DC_ + barcode data
        /// class id + _c1_ValidatorProxy, and null otherwise.
        /// </summary>
        private ValidatorProxy GetBarcodeValidatorProxy()
        {
            string barcodeValidatorProxy = "DC_" + DataClass.ID_BARCODE + "_c1_ValidatorProxy";
            if (Resources.ContainsKey(barcodeValidatorProxy))
            {
                return (ValidatorProxy)this[barcodeValidatorProxy];
            }
            return null;
        }

        /// <summary>
        /// Show the proper owner association based on the resource's contents.
        /// </summary>
        /// <remarks>Only one association can be set at a time.</remarks>
        protected void UpdateOwnerAssociations()
        {
            // Oops.
            if (pkrUserOwners == null || pkrDepartmentOwners == null) return;

            // First tab is always the ownership tab.
            TabPage firstTabPage = tabDataClasses.TabPages[0];
            // Layout is suspended only after the null check, so every return path that suspended
            // also reaches the matching ResumeLayout below.
            firstTabPage.SuspendLayout();

            // If the profile allows it, hide both associations to show the all ownership list.
            if (Program.Profile.HasPermission(DataClass.ID_OWNERSHIP_DETAILS))
            {
                // With the ownership details permission, both single-owner pickers are hidden
                // through their parent containers.
                pkrUserOwners.Parent.Visible = false;
                pkrDepartmentOwners.Parent.Visible = false;
            }
            else
            {
                // The association is read by key. A null association is treated the same as an
                // empty one below.
                Association departmentOwners = m_resource.Associations[Association.DepartmentOwners];

                // Show department owners? Hide user owner.
                bool departmentOwnersHasValues = departmentOwners != null && departmentOwners.Count > 0;
                // Exactly one picker container is shown. For example, a department owners count of
                // 0 shows the user picker and hides the department picker. Each picker then gets a
                // new BindingContext so it binds again to the current association contents.
                pkrDepartmentOwners.Parent.Visible = departmentOwnersHasValues;
                pkrUserOwners.Parent.Visible = !departmentOwnersHasValues;

                // Clear binding context caches.
                pkrDepartmentOwners.BindingContext = new BindingContext();
                pkrUserOwners.BindingContext = new BindingContext();
            }

            firstTabPage.ResumeLayout();
        }

        #region Tab Events

        /// <summary>
        /// Called before transitioning out of the state.
        /// </summary>
        /// <param name="args">An object containing the data passed to this state.</param>
        protected override void Leave(FenriNor.Application.StateLeaveArgs args)
        {
            #region Save Handling

            // The order below matters. Name and tab bindings are written, grid edits are committed
            // and the binding source is flushed before IsModified is read, so values still sitting
            // in controls count as changes for the prompt.
            try
            {
                // Forced logout, no time for saving!
                // There is an argument to be made here to check for the current tab contents to be validated
                // and stored into the resource for validation.
                // However, previously if any given tabs data were valid, we actually attempted to save the resource
                // to the database which didn't guarantee the complete resource was intact.
                // This way should actually be more reliable, and that's how we're going to continue doing this.
                if (Program.IsForceExit)
                {
                    // A forced exit never prompts, never saves and never cancels the transition.
                    args.Cancel = false;
                    base.Leave(args);
                    return;
                }

                // Write the binding data, otherwise it can't be written when the state closes.
                if (!m_saved)
                {
                    // Update the name and serial numbers if needed.
                    if (m_resource != null && txtName.Text != m_resource.Name.Value)
                    {
                        // focusedOnly is true here, and the name is written only when the box text
                        // differs from the stored name value.
                        UpdateBinding(txtName, false, true);
                    }

                    // Update the current tab page, including nested controls.
                    UpdateBinding(tabDataClasses.TabPages[tabDataClasses.SelectedIndex], true, true);
                }

                // Commit any grid changes. This is needed because cancelling the leaving the EditState happens after
                // the call to EndEdit of the DataGridView. Executing it twice is harmless as long as there are no 
                // instance variables that are set in advance of the edit.
                DataGridView_EndEdit(tabDataClasses.SelectedTab);


                // Flush any unsaved values (bad data, unsaved data).
                if (m_currentBinding != null && !m_saved)
                {
                    // After a successful save this flush is skipped, since Save_Click already
                    // wrote and stored the data.
                    m_currentBinding.EndEdit();
                }

                // Prompt the user to save
                // Dicard unsaved data if selected
                // Subject to validation
                if ((m_resource != null && m_resource.IsModified) || (m_data != null && m_data.FromNewState && !m_saved))
                {
                    // The prompt appears when the record reports changes, or when the state came
                    // from creating a new record that has not been saved yet.
                    switch (Program.ShowConfirmationDialog(Properties.Resources.Edit_Message_ConfirmSaveResource, true))
                    {
                        // Declining sets Discard on the view data. The tab index below is then not
                        // written back, though the same m_data is still passed on.
                        case DialogResult.No:
                            if (m_data != null)
                            {
                                m_data.Discard = true;
                            }
                            break;

                        // Validate shows its own error dialog when a tab fails. A failed store is
                        // logged, reported and cancels leaving, so the user stays with their
                        // edits.
                        case DialogResult.Yes:
                            // Validate and save
                            if (Validate())
                            {
                                try
                                {
                                    Program.DataManager.StoreResource(m_resource);
                                }
                                catch (Exception e)
                                {
                                    LogFile.Write(Text, e);
                                    Program.ShowErrorDialog(Properties.Resources.Edit_Error_UnableToSaveResource);
                                    args.Cancel = true;
                                }
                            }
                            else
                            {
                                // Don't let user leave without valid data
                                args.Cancel = true;
                            }
                            break;
                        default:
                            // Stay in the edit state.
                            args.Cancel = true;
                            break;
                    }
                }


                #endregion

                // Store transition data.
                if (!args.Cancel)
                {
                    // Transition data is set only when leaving goes ahead. args.Data gets m_data
                    // even when it is null, such as after entry with a Resource or Guid.
                    if (m_data != null && !m_data.Discard)
                    {
                        m_data.ActiveTabIndex = m_currentTabIndex;
                    }
                    args.Data = m_data;
                }

                // Cleanup.
                pkrUserOwners = null;
                // Dropping the picker references makes the next UIInstantiated resolve them again
                // against the rebuilt UI.
                pkrDepartmentOwners = null;
                base.Leave(args);
            }
            catch (NullReferenceException)
            { }
            catch (ObjectDisposedException)
            { }
        }

        /// <summary>
        /// Called when a tab in TabControl is selecting.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">An object containing the event data.</param>
        protected void Tab_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // Only a real selecting action is checked. The tab that is still current is validated
            // before it loses selection, and a failure cancels the switch.
            if (e.Action == TabControlAction.Selecting)
            {
                if (!ValidateTab())
                {
                    e.Cancel = true;
                    // While Validate cycles through the pages, the failure is only recorded in
                    // m_hasError, which Validate reads after each selection, so one dialog is
                    // shown at the end instead of one per page.
                    if (m_ValidatingContainers)
                    {
                        // We want to make the error pop-up silent during initial data validation.
                        // This will not only prevent annoying behavior for the user, reduce garbage collection
                        // and that darn infinite loop.
                        m_hasError = true;
                        return;
                    }
                    Program.ShowErrorDialog(Properties.Resources.Edit_Error_InvalidFields);
                }
            }
        }

        /// <summary>
        /// Called when the selected TabControl tab has been changed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">An object containing the event data.</param>
        protected void Tab_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This runs after a switch that Tab_Selecting allowed, so the stored index only ever
            // points at a tab that was reached after the previous one passed.
            TabControl tabControl = (TabControl)sender;

            // Store the currently selected tab index.
            m_currentTabIndex = tabControl.SelectedIndex;

            // First Tab is directly bound
            if (m_currentTabIndex == 0)
            {
                // Tab 0 binds straight to the resource, so it has no binding source, data class or
                // container validator, and ValidateTab then returns true for it. An index of -1
                // matches neither branch and leaves the previous tab's fields in place.
                m_currentBinding = null;
                m_currentDataClass = null;
                m_currentTabValidator = null;
            }
            else if (m_currentTabIndex >= 0)
            {
                // Get the current tab page.
                TabPage tabPage = tabControl.TabPages[m_currentTabIndex];

                // Store the current binding.
                m_currentBinding = (BindingSource)tabPage.Tag;

                // Store the current data class.
                m_currentDataClass = (DataClass)(m_currentBinding.DataSource);

                // Do this for standard data classes.
                if (m_currentDataClass != null)
                {
                    // Store the validator for this tab.
                    object resource = null;
                    // The container validator key is DC_ + data class id + _Validator. If the key
                    // is missing, resource stays null, the cast gives null and ValidateTab treats
                    // the tab as valid.
                    Resources.TryGetValue("DC_" + m_currentDataClass.Id + "_Validator", out resource);
                    m_currentTabValidator = (ContainerValidatorProxy)resource;

                    // Update the toolbar
                    UpdateDataClassToolbar();

                    // Validate the tab (but hide error message on initial load).
                    ValidateTab(false);
                }
            }
        }

        /// <summary>
        /// Updates the datasource for grids within the specified userControl by invoking EndEdit on the display for the grid, also calls EndEdit on
        /// combo boxes that still have their focus. This method is recursive.
        /// </summary>
        /// <param name="control">The control to search for DataGridViews too, will be the scope of the recursion</param>
        /// <remarks>This method is called from <see cref="Leave"/>.</remarks>
        private void DataGridView_EndEdit(Control control)
        {
            // Searches the control tree depth first. A grid ends the descent, since the children
            // of a DataGridView are not visited.
            DataGridView dataGridView = control as DataGridView;
            if (dataGridView != null) //EndOf iteration marker 
            {
                // EndEdit returns false when the grid could not commit the current cell value.
                bool commitEdit = dataGridView.EndEdit();

                // Before we allow the cancel logic to continue, check validation of the container proxy to
                // make sure we really should cancel.  Revert back if we're good to go.
                bool validatorResult = false;
                // With no validator, or a disabled one, validatorResult stays false, which takes
                // the branch that cancels the binding source edit.
                if (m_currentTabValidator != null && m_currentTabValidator.Enabled)
                {
                    m_currentTabValidator.Validate();
                    validatorResult = m_currentTabValidator.IsValid();
                }

                // When the tab validator passes, the commit is tried once more after a fresh
                // ValidateTab. A commit that still reports false is cancelled at grid level, which
                // drops the uncommitted cell value.
                if (validatorResult)
                {
                    // Try a second time, revalidating the tab if the commit edit is for some reason still false.
                    if (!commitEdit && ValidateTab())
                        commitEdit = dataGridView.EndEdit();

                    // Cancel the edit if the target control's data edit wasn't committed, not handled with the validator proxy.
                    if (commitEdit == false)
                        dataGridView.CancelEdit();
                }
                else
                {
                    // For some reason "EndEdit" isn't working right now.
                    // If we hit the "back-button" immediately after launch, and go to the site screen, the host may hang.
                    // Whatever is different right now about the data seems to cause the host to have a difficult time releasing
                    // the edit thread.
                    m_currentBinding.CancelEdit();
                    // The validator is run again after the binding source dropped its pending
                    // edit, so its shown state matches the reverted row.
                    if (m_currentTabValidator != null && m_currentTabValidator.Enabled)
                    {
                        m_currentTabValidator.Validate();
                        validatorResult = m_currentTabValidator.IsValid();
                    }
                }
            }
            else
            {
                // For controls that are not grids, the same check runs on each child.
                foreach (Control child in control.Controls)
                {
                    DataGridView_EndEdit(child);
                }
            }
        }

        #endregion

        #region Save Event

        /// <summary>
        /// Called when the user clicks the save command button.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">An object containing the event data.</param>
        protected void Save_Click(object sender, EventArgs e)
        {
            // Grab the values on the current "page" before validating
            UpdateBinding(txtName, false, false);
            // Every tab page is written here, not just the selected one, and focusedOnly is false,
            // so each bound control whose text differs from its source pushes its value before
            // Validate runs.
            foreach (TabPage tabPage in tabDataClasses.TabPages)
            {
                UpdateBinding(tabPage, true, false);
            }

            // Only save if the resource is valid.
            if (Validate())
            {
                // Any exception from storing or returning is logged and reported, and the state
                // stays open with m_saved unchanged if the store itself failed.
                try
                {
                    // Save is the user may select Save but not modify any data
                    if(m_resource.State == PersistenceState.New || m_resource.IsModified)
                        Program.DataManager.StoreResource(m_resource);

                    // Mark the resource as saved.
                    m_saved = true;
                    // Setting m_saved and clearing IsModified together means the Leave triggered
                    // by the return finds nothing to prompt about and skips flushing the binding
                    // again.
                    m_resource.IsModified = false;

                    // Keep the active tab index around in case we need to revert back to this state in the future.
                    if (m_data != null)
                    {
                        m_data.ActiveTabIndex = m_currentTabIndex;

                        m_data.Discard = false;

                        // Get rid of view state after result state returns
                        if (m_data.FromNewState)
                        {
                            // A state reached from creating a new record calls Manager.Return once
                            // more before the call that carries m_data.
                            Manager.Return();
                        }
                    }

                    Manager.Return(m_data);

                    // The return inside the try skips the error path; failures only reach the
                    // catch below.
                    return;
                }
                catch (Exception ex)
                {
                    // This could happen anytime.
                    LogFile.Write(Text, ex);
                    Program.ShowErrorDialog(Properties.Resources.Edit_Error_UnableToSaveResource);
                }
            }
        }

        #endregion

        #region Data Class Tab Events

        /// <summary>
        /// Updates the data code row controls to reflect the associated binding.
        /// </summary>
        protected void UpdateDataClassToolbar()
        {
            // Does nothing on tab 0 or any tab whose binding has no data class, since
            // m_currentDataClass is null there.
            if (m_currentDataClass != null)
            {
                object resource = null;
                // The row selector and the fields panel are found by keys built from DC_, the data
                // class id and a fixed suffix. Tabs without a nudRows entry are left as they are.
                string prefix = "DC_" + m_currentDataClass.Id + "_";

                // Update the current/total row.
                if (Resources.TryGetValue(prefix + "nudRows", out resource))
                {
                    NumericUpDown nudRows = (NumericUpDown)resource;
                    Control pnlFields = (Control)this[prefix + "pnlFields"];

                    // With rows present, the selector runs from 1 to Count and shows Position + 1.
                    // For example, 3 rows at position 1 give the range 1 to 3 and the value 2.
                    // Minimum is raised to 1 before Maximum, so an old value of 0 is pulled up
                    // into range first.
                    if (m_currentBinding.Count > 0)
                    {
                        // The tab's container validator is on only when there are rows to
                        // validate.
                        m_currentTabValidator.Enabled = true;

                        // Panel containing the fields for the given dataclass.
                        // When set false, the whole panel will not be validatable, including ValidatorProxy's.
                        pnlFields.Enabled = true;
                        nudRows.Minimum = 1;
                        nudRows.Maximum = m_currentBinding.Count;
                        nudRows.Value = m_currentBinding.Position + 1;
                        nudRows.Enabled = true;
                    }
                    else
                    {
                        // Because dataclass panels are disabled, the tab should be a pass-through.
                        // When set false, the whole panel will not be validatable, including ValidatorProxy's.
                        m_currentTabValidator.Enabled = false;
                        pnlFields.Enabled = false;

                        // No rows, reset the UI
                        nudRows.Maximum = 1;
                        nudRows.Minimum = 0;
                        nudRows.Value = 0;
                        nudRows.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Called when the user selects a new data class row to view.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">An object containing the event data.</param>
        protected void DataClassRowSelector_ValueChanged(object sender, EventArgs e)
        {
            // Changes are ignored on tab 0, where there is no binding source to move.
            if (m_currentBinding != null)
            {
                NumericUpDown nudRow = (NumericUpDown)sender;

                // The current row must pass validation before another row can become current.
                if (ValidateTab())
                {
                    // If the tabs data is valid, check if it needs to be updated, and do it if it does.
                    int newRow = (int)(nudRow.Value - 1);
                    if (m_currentBinding.Position != newRow)
                    {
                        m_currentBinding.Position = newRow;
                    }
                }
                else
                {
                    // Otherwise if the tabs data isn't valid, revert back to the old row count, and show a validator proxy control.
                    if (nudRow.Value != m_currentBinding.Position + 1)
                    {
                        // Only display error if the originat action was to add a row (Which we don't want a prompt for because it's provided on the add-row button).
                        if (!ignoreRowErrors)
                            Program.ShowErrorDialog(Properties.Resources.Edit_Error_InvalidFields);
                        // Writing the old value back raises ValueChanged again. It then equals
                        // Position + 1, so the inner check stops any further change.
                        // ignoreRowErrors starts true, so no dialog appears here until an add or
                        // delete has reset it.
                        nudRow.Value = m_currentBinding.Position + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Called when the data class binding source has switched to a different "current" row.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">An object containing the event data.</param>
        protected void DataClassBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            // Keeps the row selector range and value in step whenever the binding moves, including
            // moves made by AddNew, MoveLast and RemoveCurrent.
            UpdateDataClassToolbar();
        }

        /// <summary>
        /// Called when the user clicks the data class add row command button.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">An object containing the event data.</param>
        protected void AddRow_Click(object sender, EventArgs e)
        {
            // Rows are added only on a data class tab, and only after the current row passes
            // validation.
            if (m_currentDataClass != null)
            {
                if (ValidateTab())
                {
                    // Row errors are suppressed while AddNew and MoveLast change the current row.
                    // The flag ends false, so from then on an invalid row change in
                    // DataClassRowSelector_ValueChanged shows the error dialog.
                    ignoreRowErrors = true;
                    m_currentBinding.AddNew();
                    m_currentBinding.MoveLast();
                    ignoreRowErrors = false;

                    // Need to reset the CostItem's Status combobox for the newly added row.
                    ResetCostItemStatusComboBoxForNewRecord();

                    // Because of a bug in Mobile 4 CF (Or because we're just doing something wrong), controls bound to DataSource don't properly refresh
                    // after added rows in the grid are deleted.  The datasource object just enumerates values, but the actual rendered objects within
                    // the grid are empty.  Re-Binding the datasource doesn't fix this, because the datasource is correct.
                    // SPECIFICALLY, COMBOBOXES bound to DataSource will retain the value of the first row,
                    //              and show blank when a new row is added (this is assuming the combobox is a valid item in the first row).
                    ResetComboBoxesForNewRecord(tabDataClasses.TabPages[tabDataClasses.SelectedIndex], true);
                }
                else
                {
                    // The existing row failed, so no new row is created and the user is told why.
                    Program.ShowErrorDialog(Properties.Resources.Edit_Error_InvalidFields);
                }
            }
        }

        /// <summary>
        /// Resets the selected value for a combobox that corresponds to the CostItem's Status, 
        /// even after adding a new record (Must be fired after doing add, but before change to the lastest record happens)
        /// <remarks>Only works when dataclass.cs is modified to not try and replicate status across cost item by default (On rows added).</remarks>
        /// </summary>
        private void ResetCostItemStatusComboBoxForNewRecord()
        {
            // Wrap in "try" in case the current dataclass isn't the CostItem class.
            try
            {
                // The key is DC_ + cost items id + _ + status id. On other tabs the lookup gives
                // null, and the exception from the next line is swallowed by the empty catch.
                ComboBox combo = this["DC_" + DataClass.ID_COST_ITEMS + "_" + DataClass.ID_CI_STATUS] as ComboBox;

                // Cleard's datasource so that it doesn't remember the last row's value when adding a new row.
                combo.SelectedIndex = -1;
            }
            catch { }
        }

        /// <summary>
        /// Called when the user clicks the data class delete row command button.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">An object containing the event data.</param>
        protected void DeleteRow_Click(object sender, EventArgs e)
        {
            // Needs a data class tab with at least one row to remove.
            if (m_currentBinding != null && m_currentBinding.Count > 0)
            {
                // The confirmation text is formatted with the data class caption.
                if (Program.ShowConfirmationDialog(string.Format(Properties.Resources.Edit_Message_ConfirmRowDelete, m_currentDataClass.Caption)) == DialogResult.Yes)
                {
                    // Row errors are suppressed while RemoveCurrent moves the current row, then
                    // enabled again.
                    ignoreRowErrors = true;
                    m_currentBinding.RemoveCurrent();
                    // After the last row is removed, the pickers in the fields panel are cleared
                    // and the panel is disabled, so values from the deleted row stay neither shown
                    // nor editable.
                    if (m_currentBinding.Count == 0)
                    {
                        Panel pnlFields = this[string.Concat("DC_", m_currentDataClass.Id, "_pnlFields")] as Panel;
                        ClearPickersRecursively(pnlFields);
                        pnlFields.Enabled = false;
                    }
                    ignoreRowErrors = false;
                }
            }
        }

        /// <summary>
        /// Clears every Picker in the panel tree. A child that is neither a Picker nor a Panel
        /// turns into null under the cast and ends that branch, and null input returns at once.
        /// </summary>
        private void ClearPickersRecursively(Panel panel)
        {
            if (panel != null)
            {
                Picker p = null;
                foreach (Control c in panel.Controls)
                {
                    p = c as Picker;
                    if (p != null)
                    {
                        p.Clear();
                    }
                    else
                    {
                        ClearPickersRecursively(c as Panel);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the user clicks the owner list add command button.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">An object containing the event data.</param>
        protected void AddOwnerRow_Click(object sender, EventArgs e)
        {
            // Owner rows are added only from an ownership tab whose current content passes
            // validation.
            if (m_currentDataClass != null)
            {
                if (ValidateTab())
                {
                    // The cost centre tab edits the resource's CostCenter association and the
                    // ownership details tab edits its Owners list. Both recalculate ownership
                    // after the dialog and reset the bindings with false, meaning values changed
                    // but not the schema, so the grid redraws its rows.
                    if (m_currentDataClass.Id == DataClass.ID_OWNERSHIP_COSTCENTER)
                    {
                        Association costCenter = m_resource.Associations[Association.CostCenter];
                        ShowPickerDialog(costCenter, string.Format(Properties.Resources.Error_UpdateUnknownAssociationItems, costCenter.Caption));
                        costCenter.CalculateOwnership();
                        m_currentBinding.ResetBindings(false);
                    }
                    else if (m_currentDataClass.Id == DataClass.ID_OWNERSHIP_DETAILS)
                    {
                        OwnerReferences owners = m_resource.Owners;
                        ShowOwnerPickerDialog(owners, string.Format(Properties.Resources.Error_UpdateUnknownAssociationItems, owners.Association.Caption));
                        owners.Association.CalculateOwnership();
                        m_currentBinding.ResetBindings(false);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the user clicks the owner list delete command button.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">An object containing the event data.</param>
        protected void DeleteOwnerRow_Click(object sender, EventArgs e)
        {
            // Deletion uses the selection column, which is read here only for ownership data
            // classes.
            if (m_currentBinding != null && m_currentDataClass.IsOwnershipDataClass)
            {
                List<DataRowView> selectedRows = new List<DataRowView>();
                // Selected rows are collected first and deleted afterwards, so the DefaultView is
                // not changed while it is being enumerated.
                foreach (DataRowView view in m_currentDataClass.DefaultView)
                {
                    if (view != null && ((bool)view[DataClass.SELECTION_COLUMN_NAME]))
                    {
                        selectedRows.Add(view);
                    }
                }

                // Deleting from the last collected row back to the first.
                for (int i = selectedRows.Count - 1; i >= 0; i--)
                {
                    m_currentDataClass.DeleteRow(selectedRows[i].Row);
                }

                // Shares are recalculated over the rows that remain, and then the grid is
                // refreshed.
                m_currentDataClass.CalculateOwnership();
                m_currentBinding.ResetBindings(false);
            }
            // The tab is revalidated even when nothing was deleted, so its error state always
            // reflects the current rows.
            ValidateTab();
        }

        /// <summary>
        /// Called when the user clicks the auto calculate ownership command button.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">An object containing the event data.</param>
        protected void AutoCalculateOwnership_Click(object sender, EventArgs e)
        {
            // Make sure this is an ownership dataclass.
            if (m_currentDataClass != null && m_currentDataClass.IsOwnershipDataClass)
            {
                // Redistributes ownership over the current rows, refreshes the grid and then
                // validates it, so a sum that now reaches 100 clears the error.
                m_currentDataClass.CalculateOwnership();
                m_currentBinding.ResetBindings(false);
                m_currentTabValidator.Validate();
            }
        }

        #endregion

        #region Picker Events
        /// <summary>
        /// The picker's DataSource decides which dialog opens: an OwnerReferences list gets the
        /// owner picker, and a single Reference gets the plain picker.
        /// </summary>
        protected override void OwnerPicker_Click(object sender, EventArgs e)
        {
            Picker control = sender as Picker;
            if (control != null)
            {
                OwnerReferences ownerReference = control.DataSource as OwnerReferences;
                Reference reference = control.DataSource as Reference;
                if (ownerReference != null)
                {
                    ShowOwnerPickerDialog(ownerReference, Properties.Resources.Error_UpdateUnknownOwners);
                    // Binding contexts are renewed and ownership is recalculated only when the
                    // dialog actually modified the association.
                    if (ownerReference.Association.Modified)
                    {
                        pkrDepartmentOwners.BindingContext = new BindingContext();
                        pkrUserOwners.BindingContext = new BindingContext();
                        ownerReference.Association.CalculateOwnership();
                    }
                }
                else if (reference != null)
                {
                    ShowPickerDialog(reference, Properties.Resources.Error_UpdateUnknownOwners);
                    if (reference.Modified)
                    {
                        control.BindingContext = new BindingContext();
                        // For a single reference, ownership is recalculated from the association
                        // into the cost centre data class.
                        m_resource.CalculateOwnership(MultiStoragePropertyMasterField.Association, m_resource.DataClasses[DataClass.ID_OWNERSHIP_COSTCENTER]);
                    }
                }
            }
            // Runs for every click, so picker visibility follows whichever owner list now holds
            // values.
            UpdateOwnerAssociations();
        }
        #endregion

        #region Validation Events

        /// <summary>
        /// Scanned resources are applied only while the first tab is shown. When the record has an
        /// associated assets association, the scanned resource is written into it through
        /// UpdateReference.
        /// </summary>
        public override void AutoScanAdapter_TargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
        {
            if (m_currentTabIndex == 0)
            {
                try
                {   // update associated resource
                    Association association;
                    if (m_resource.Associations.TryGetValue(Association.AssociatedAssets, out association))
                        UpdateReference((Reference)association, e.Resource);
                }
                catch (Exception ex)
                {
                    Program.ShowErrorDialog(Properties.Resources.Edit_Error_UnableToUpdateAssociation);
                    LogFile.Write(Name, ex, "Error Occured in AutoScanAdapter_NonTargetResourceDataReceived");
                }
            }
        }

        /// <summary>
        /// Applies the scanned resource to the first association whose TypeId equals the scanned
        /// base type. Department and user owners are kept exclusive: filling one clears the other
        /// before UpdateOwnerAssociations switches the visible picker.
        /// </summary>
        public override void AutoScanAdapter_NonTargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
        {
            if (m_currentTabIndex == 0)
            {
                try
                {   // update approriate association(s)
                    foreach (KeyValuePair<Guid, Association> kvp in m_resource.Associations)
                    {
                        if (kvp.Value.TypeId == e.BaseTypeId)
                        {
                            if (kvp.Key == Association.DepartmentOwners)
                            {	// update department owners
                                m_resource.Owners.User.Clear();
                                UpdateReference((Reference)kvp.Value, e.Resource);
                                UpdateOwnerAssociations();
                                // Only the first matching association is updated; the loop stops
                                // at once.
                                break;
                            }
                            else if (kvp.Key == Association.UserOwners)
                            {	// update user owners
                                m_resource.Owners.Department.Clear();
                                UpdateReference((Reference)kvp.Value, e.Resource);
                                UpdateOwnerAssociations();
                                break;
                            } //Cost Center is handled by the Arrival State (AutoScan_UnknownDataReceived).
                            else
                            {
                                // Any other association of the matching type just takes the
                                // scanned reference.
                                UpdateReference((Reference)kvp.Value, e.Resource);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Program.ShowErrorDialog(Properties.Resources.Edit_Error_UnableToUpdateAssociation);
                    LogFile.Write(Name, ex, "Error Occured in AutoScanAdapter_NonTargetResourceDataReceived");
                }
            }
        }

        public override void AutoScanAdapter_UnknownDataReceived(object sender, AutoScanUnknownDataReceivedEventArgs e)
        {
            // The message is a fixed English string rather than a resource text.
            Program.ShowMessageDialog("There is no match for the scanned Barcode");
        }

        /// <summary>
        /// This method is called when user action requires full validation of the resource.
        /// </summary>
        /// <returns>A value indicating whether or not the resource is valid.</returns>
        public override bool Validate()
        {
            // Flush any unsaved values (bad data, unsaved data).
            if (m_currentBinding != null)
            {
                // Pending edits on the current tab are committed before anything is checked.
                m_currentBinding.EndEdit();
            }

            // valid only ever moves from true to false below.
            bool valid = true;

            // Validate the default edit barcode value
            if (Resources.ContainsKey("txtName_ValidatorProxy"))
            {
                ValidatorProxy validator = (ValidatorProxy)this["txtName_ValidatorProxy"];
                validator.Validate();
                // A failing name check skips the tab checks, so only one error dialog is shown.
                valid = valid && validator.IsValid;
            }

            // We'll validate the parent and the rest below
            if (valid)
            {
                // Validate each dataclass
                TabControl tabDataClasses = this["tabDataClasses"] as TabControl;
                // Looked up again by name into a local that shadows the field.
                if (tabDataClasses != null)
                {
                    // The original page is remembered so it can be selected again when every tab
                    // passes.
                    TabPage originalPage = tabDataClasses.SelectedTab;
                    tabDataClasses.SuspendLayout();
                    // Switches Tab_Selecting to silent mode, and clears m_hasError so failures
                    // from earlier calls do not count.
                    m_ValidatingContainers = true;
                    m_hasError = false;

                    // Cycle through each tab page, selection each one, which will trigger the application of the validator proxy on the tab page.
                    // I encountered an infinite loop: Setting tab pages does a validation attempt, which triggers the pop-up.
                    // Until the pop-up is dismissed; we can't validate more because another outer iteration is waiting to complete.
                    // This has to be an across all pages solution, and I think CF has issues with anonymous methods ("TabSelect{.Selected(tab);}")
                    foreach (TabPage tabPage in tabDataClasses.TabPages)
                    {
                        // Selecting a page raises Tab_Selecting, which validates the page being
                        // left, so each assignment checks the previous page. For example, with
                        // pages 0, 1 and 2 and page 1 selected first: selecting 0 checks 1, page 1
                        // is skipped, and selecting 2 checks 0.
                        if (tabPage != originalPage) tabDataClasses.SelectedTab = tabPage;
                        if (m_hasError)
                        {
                            // A failed check cancels that selection, so the failing page stays
                            // selected for the user, since the original page is restored only when
                            // everything passes.
                            valid = false;
                            break;
                        }
                    }
                    // Selecting page 0 last validates the final page of the loop as it is left. In
                    // the example above this checks page 2.
                    if (!m_hasError)
                    {
                        // Finally we get to the "parent container validation".
                        tabDataClasses.SelectedTab = tabDataClasses.TabPages[0];
                        if (m_hasError) valid = false;
                    }

                    // If we've got valid fields, then set the tab to the original one.
                    if (valid) tabDataClasses.SelectedTab = originalPage;

                    // Layout resumes and the silent mode ends on every path once the tab control
                    // exists.
                    tabDataClasses.ResumeLayout();
                    m_ValidatingContainers = false;
                }
            }

            // Show error message if needed.
            if (!valid)
            {
                // A single dialog covers the name failure and any tab failure.
                Program.ShowErrorDialog(Properties.Resources.Edit_Error_InvalidFields);
            }

            return valid;
        }

        /// <summary>
        /// Called when the active tab is leaving its "tab page".  This ties directly to the active tab's "container" ValidatorProxy control.
        /// </summary>
        /// <returns>A value indicating whether or not the current tab page is valid.</returns>
        protected bool ValidateTab()
        {
            // The default overload always flushes pending edits before validating.
            return ValidateTab(true);
        }

        /// <summary>
        /// Called when the active tab is leaving its "tab page".  This ties directly to the active tab's "container" ValidatorProxy control.
        /// </summary>
        /// <param name="endEdit">A value indicating whether or not to flush unsaved data from its buffers before performing the validation.</param>
        /// <returns>A value indicating whether or not the current tab page is valid.</returns>
        protected bool ValidateTab(bool endEdit)
        {
            // Flush any unsaved values (bad data, unfinished edits).
            if (m_currentBinding != null)
            {
                // Tab_SelectedIndexChanged passes false, so a newly shown tab is checked as it is,
                // without committing pending edits first.
                if (endEdit) m_currentBinding.EndEdit();
            }

            // Validate the proxy that contains this tab page.  It will show an error message if there are any issues.
            if (m_currentTabValidator != null && m_currentTabValidator.Enabled)
            {
                // A missing or disabled validator, as on tab 0 or on a data class tab with no
                // rows, counts as valid.
                m_currentTabValidator.Validate();
                return m_currentTabValidator.IsValid();
            }

            return true;
        }

        /// <summary>
        /// Called when the barcode needs to be validated.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">An object containing the event data.</param>
        protected void BarcodeValidator_Validating(object sender, CustomValidator.ValidationCancelEventArgs e)
        {
            CustomValidator control = (CustomValidator)sender;
            // The text is trimmed, so surrounding spaces neither make the check fail nor hide a
            // duplicate.
            string value = e.ControlToValidate.Text.Trim();

            // The search fields are flags. With the system number permission, a barcode must also
            // not match any other record's system number, and the error message changes to match.
            ResourceSearchFields searchOptions = ResourceSearchFields.Barcode;
            string errorMessage = Properties.Resources.Error_BarcodeAlreadyInUse;

            //Add System Number lookup option if the barcodeid is autopopulating system number.
            if (Program.Profile.HasPermission(Profile.AutoPopulateSystemNumberFromBarcodeId))
            {
                searchOptions = searchOptions | ResourceSearchFields.SystemNumber;
                errorMessage = Properties.Resources.Error_BarcodeSystemNumberAlreadyInUse;
            }

            // An empty barcode is accepted without a lookup.
            if (!string.IsNullOrEmpty(value))
            {
                // The edited resource's Id is passed with the value and search fields, so the
                // lookup can leave the record being edited out of the match.
                ResourceProxy resourceWithSameBarcode = Program.DataManager.GetSingleResourceBySearchFields(value, searchOptions, m_resource.Id);
                if (resourceWithSameBarcode != null)
                {
                    // The message format gets the value, the other record's name and its type name
                    // as arguments 0, 1 and 2.
                    control.ErrorMessage = string.Format(errorMessage, value, resourceWithSameBarcode.Name, resourceWithSameBarcode.TypeName);
                    e.Valid = false;
                }
                else
                {
                    control.ErrorMessage = "";
                    e.Valid = true;
                }
            }
            else
            {
                control.ErrorMessage = "";
                e.Valid = true;
            }
        }

        /// <summary>
        /// After a barcode passes, the system number may be copied from it, the last scanned date
        /// is updated, and the current tab's bindings are reset so the copied values show.
        /// </summary>
        protected void Barcode_Validated(object sender, EventArgs e)
        {
            // Update the system number if autopopulated from barcode.
            if (Program.Profile.HasPermission(Profile.AutoPopulateSystemNumberFromBarcodeId))
            {
                // The trimmed text is used, the same value the uniqueness check looked up.
                m_resource.SetSystemNumber(((Control)sender).Text.Trim());
            }

            m_resource.UpdateLastScannedDate();

            // Must test for null datasource for cases when there are no data classes for the tab.
            if (m_currentBinding != null)
            {
                m_currentBinding.ResetBindings(false);
            }
        }

        /// <summary>
        /// Works like the barcode check with the roles swapped.
        /// </summary>
        protected void SystemNumberValidator_Validating(object sender, CustomValidator.ValidationCancelEventArgs e)
        {
            CustomValidator control = (CustomValidator)sender;
            string value = e.ControlToValidate.Text.Trim();

            ResourceSearchFields searchOptions = ResourceSearchFields.SystemNumber;
            string errorMessage = Properties.Resources.Error_SystemNumberAlreadyInUse;

            //Add Barcode lookup option if the systemnumberid is autopopulating barcode.
            if (Program.Profile.HasPermission(Profile.AutoPopulateBarcodeFromSystemNumberId))
            {
                searchOptions = searchOptions | ResourceSearchFields.Barcode;
                errorMessage = Properties.Resources.Error_BarcodeSystemNumberAlreadyInUse;
            }

            // The edited resource's Id goes with the search, as in the barcode check; an empty
            // value is accepted without a lookup.
            ResourceProxy resourceWithSameSystemNumber = string.IsNullOrEmpty(value) ? null : Program.DataManager.GetSingleResourceBySearchFields(value, searchOptions, m_resource.Id);
            if (resourceWithSameSystemNumber != null)
            {
                control.ErrorMessage = string.Format(errorMessage, value, resourceWithSameSystemNumber.Name, resourceWithSameSystemNumber.TypeName);
                e.Valid = false;
            }
            else
            {
                control.ErrorMessage = "";
                e.Valid = true;
            }
        }

        /// <summary>
        /// Copies the trimmed system number into the barcode only when the profile links them.
        /// </summary>
        protected void SystemNumber_Validated(object sender, EventArgs e)
        {
            //Update the barcode if autopopulated from system number.
            if (Program.Profile.HasPermission(Profile.AutoPopulateBarcodeFromSystemNumberId))
            {
                m_resource.SetBarcode(((Control)sender).Text.Trim());
            }
        }

        /// <summary>
        /// Shared by the validator proxies: it shows the proxy's message, then moves focus back to
        /// the control that failed.
        /// </summary>
        protected void ShowValidationErrors(object sender, EventArgs e)
        {
            ValidatorProxy proxyControl = (ValidatorProxy)sender;
            Program.ShowErrorDialog(proxyControl.ErrorMessage);
            // Must focus after getting off UI thread.
            proxyControl.ControlToValidate.Focus();
        }

        /// <summary>
        /// Sums column c2 over every row of the grid's BindingSource and accepts a total that
        /// rounds to exactly 100 at four decimals. For example, 33.33, 33.33 and 33.34 as floats
        /// add up to about 100.0000037, which rounds to 100.
        /// </summary>
        protected void OwnershipPercentage_Validating(object sender, CustomValidator.ValidationCancelEventArgs e)
        {
            BindingSource source = (BindingSource)((DataGridView)e.ControlToValidate).DataSource;
            double total = 0;

            // Make sure there's more than one row.
            // The empty percentage provides a nice "default" look to the datasource (which is what we want when adding a new row first).
            if (source.Count > 0)
            {
                foreach (DataRowView row in source)
                {
                    try
                    {
                        // A value that cannot be converted to a number, such as DBNull, raises
                        // InvalidCastException and makes the whole grid invalid at once.
                        total += Convert.ToSingle(row["c2"]);
                    }
                    catch (InvalidCastException)
                    {
                        e.Valid = false;
                        return;
                    }
                }

                // Rounding absorbs the float error that converting each value adds.
                e.Valid = Math.Round(total, 4) == 100;
            }
            else
            {
                e.Valid = true;
            }
        }

        /// <summary>
        /// Having a handler for the grid's DataError event, even an empty one, keeps the grid from
        /// showing its default error dialog.
        /// </summary>
        private void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            //This usually occurs on a "validator" control, when the "e.CurrentRow" is committed, and the value doesn't pass validation
            //I'm not actual sure this accomplished anything, but at least we don't hard crash the application this way.
        }

        /// <summary>
        /// Binding manager data errors reported here are ignored.
        /// </summary>
        private void DataClassBinding_DataError(object sender, BindingManagerDataErrorEventArgs e)
        {

        }

        private void DataClassBinding_BindingComplete(object sender, BindingCompleteEventArgs e)
        {
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Updates the binding data source of a control when necessarry.
        /// </summary>
        /// <param name="control">The control to check.</param>
        /// <param name="nested">A value inidcating whether to check nested controls.</param>
        /// <param name="focusedOnly">A value to indicate whether to constrain updates to the currently focused control.</param>
        private static void UpdateBinding(Control control, bool nested, bool focusedOnly)
        {
            // Breadth first. Check if there is a binding.
            if (control.DataBindings.Count > 0 && control.DataBindings[0].IsBinding)
            {
                // Assume the control requires an update.
                bool needsUpdate = true;

                // Check if the control's data source is a selectable dataclass property.
                BindingSource source = control.DataBindings[0].DataSource as BindingSource;
                // Only the first binding of each control is compared. With a BindingSource, the
                // bound column of the current row is converted to text with the UI culture and
                // compared with the control's Text; with a Selectable<string>, its Value is
                // compared; any other source is always written.
                if (source != null)
                {
                    // Check if the selected data source and the control disagree on the value.
                    needsUpdate = Convert.ToString(((DataRowView)source.Current)[control.DataBindings[0].BindingMemberInfo.BindingMember], CultureInfo.CurrentUICulture) != control.Text;
                }
                else
                {
                    // Check if the control's data source is the value.
                    Selectable<string> value = control.DataBindings[0].DataSource as Selectable<string>;
                    if (value != null)
                    {
                        // Check if the selected data source and the control disagree on the value.
                        needsUpdate = value.Value != control.Text;
                    }
                }

                // WriteValue pushes the control's text into its data source. Controls whose value
                // already matches are left untouched.
                if (needsUpdate)
                {
                    if (focusedOnly && control.Focused)
                    {
                        control.DataBindings[0].WriteValue();
                    }
                    else if (!focusedOnly)
                    {
                        control.DataBindings[0].WriteValue();
                    }
                }
            }

            // Extra credit, deal with nested controls if required.
            if (nested && control.Controls.Count > 0)
            {
                // Children are handled after their parent, with nested passed as true at every
                // level.
                foreach (Control child in control.Controls)
                {
                    UpdateBinding(child, true, focusedOnly);
                }
            }
        }

        /// <summary>
        /// Reset ComboboxBoxes would should re-bind their dataset when a row is added.
        /// </summary>
        /// <remarks>
        /// This function is required for the consistent display and behavior of ComboBox user controls on EditState.  The control will
        /// by default show the first value of the first row when a new row is added.  This is unexpected and inaccurate behavior.
        /// </remarks>
        private static void ResetComboBoxesForNewRecord(Control control, bool nested)
        {
            // Be new and clear our the combo box's data source, and reset the binding for it too, to re-count the available rows in the dataset.
            if (control is ComboBox)
            {
                ((ComboBox)control).SelectedIndex = -1;
            }
            // Extra credit, deal with nested controls if required.
            if (nested && control.Controls.Count > 0)
            {
                // Every ComboBox in the tree is cleared to no selection, so a new row does not
                // show the value carried over from an earlier row.
                foreach (Control child in control.Controls)
                {
                    ResetComboBoxesForNewRecord(child, true);
                }
            }
        }

        #endregion
    }
}

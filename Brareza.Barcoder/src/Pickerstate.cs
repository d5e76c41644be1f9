/*
 * Drives the picker screens for choosing records of one kind. The incoming Reference is bound in
 * BindData, which also sets the scan target type. UIInstantiated then looks up the controls, sets
 * the title, builds a DataSet of candidate rows and binds it through a BindingSource to the list
 * view, and UILayoutCompleted applies the stored selection. While the state is active, raw scan
 * data goes from the scan manager to the AutoScanAdapter, whose target and ambiguous events toggle
 * or choose the matching row. Confirming refills the same Reference object in place and returns.
 * The owner variant keeps a user table and a department table in one DataSet and switches between
 * them by changing the binding's DataMember.
 */
using System;
using System.Collections.Generic;
using FenriNor.Application;
using System.Windows.Forms;
using System.Data;
using FenriNor.Scanning;
using FenriNor.Forms;
using Brareza.Barcoder.Properties;
using Label = FenriNor.Forms.Label;

namespace Brareza.Barcoder
{
    /// <summary>
    /// State manager for handling pickers (such as item pickers). Defines common logic needed by the picker screens.
    /// </summary>
    class PickerState : BarcodeState
    {
        #region Variables
        /// <summary>
        /// The ListView for showing the picker's values 
        /// </summary>
        protected EnhancedListView m_enhancedListView;


        /// <summary>
        /// <see cref="LookupProvider"/>
        /// </summary>        
        protected DataSet m_dataSet;


        /// <summary>
        /// Used to manage autoscanning for pickers
        /// </summary>
        private readonly AutoScanAdapter m_autoScanAdapter;


        /// <summary>
        /// The selected picker item and received for the picker
        /// </summary>
        private Reference m_reference;


        /// <summary>
        /// Caption label for picker
        /// </summary>
        private Label m_lblTitle;


        /// <summary>
        /// The actual datatable behind the list control.
        /// </summary>
        protected DataTable m_dataTable;


        /// <summary>
        /// reference we are working with
        /// </summary>
        protected Reference m_selectedList;


        /// <summary>
        /// used to track setting the default selection
        /// </summary>
        protected bool m_setDefaultSelection = true;


        /// <summary>
        /// Binding source used to bind data to list view
        /// </summary>
        protected BindingSource binding = new BindingSource();
        #endregion Variables


        #region Constructors
        /// <summary>
        /// Instantiates a new picker and registers its autoscan events
        /// </summary>
        public PickerState()
        {
            // The adapter is created once per state instance and is readonly, so the three
            // handlers below are attached exactly once and stay tied to this adapter across every
            // Enter/Leave cycle.
            m_autoScanAdapter = new AutoScanAdapter();

            // Register autoscan events
            m_eventManager.Attach(m_autoScanAdapter, // publisher
                                  "AmbiguousResourceDataReceived",  // publisher's event
                                  new AutoScanAmbiguousDataReceivedEventHandler(AutoScanAdapter_AmbiguousResourceDataReceived)   // listener
                                );

            // The base handler for non-target scans is empty, so a scan of a valid but different
            // type changes nothing unless a subclass overrides it.
            m_eventManager.Attach(m_autoScanAdapter, // publisher
                                  "NonTargetResourceDataReceived",  // publisher's event
                                  new AutoScanResourceDataReceivedEventHandler(AutoScanAdapter_NonTargetResourceDataReceived)   // listener
                                );

            // Target scans toggle the matching list row; see
            // AutoScanAdapter_TargetResourceDataReceived.
            m_eventManager.Attach(m_autoScanAdapter, // publisher
                                  "TargetResourceDataReceived",  // publisher's event
                                  new AutoScanResourceDataReceivedEventHandler(AutoScanAdapter_TargetResourceDataReceived)   // listener
                                );
        }
        #endregion Constructors


        #region Properties
        /// <summary>
        /// Allows easier access to and interaction with the autoscan entity of a picker
        /// </summary>
        public AutoScanAdapter AutoScanAdapter
        {
            get { return m_autoScanAdapter; }
        }
        #endregion Properties


        #region Application State
        /// <summary>
        /// Transition triggered when the state is entered.
        /// </summary>
        /// <param name="args">Arguments for the enter state.</param>
        /// <remarks>This method bind the incoming data and then registers the pickers methods for scan data.
        /// The scanner subscription header for the event and sets the scan manager context.
        /// This method then tells the scan manager to start listening for scan data.
        /// </remarks>
        protected override void Enter(StateEnterArgs args)
        {
            //Call the base class to preserve the default functionality.
            base.Enter(args);

            //Validate the incoming data
            if (args.Data != null)
            {
                //Bind the event and other incoming data to the state.
                this.BindData(args.Data);

                // Subscribing and starting the scanner happen only when args.Data is non-null, the
                // same condition under which BindData runs. Raw scans are handed to the adapter
                // whose events were attached in the constructor.
                m_eventManager.Attach(Program.ScanManager, "ScannerDataReceived", new ScanDataReceivedEventHandler(this.AutoScanAdapter.OnScanDataReceived));

                //Start autoscanning.
                Program.ScanManager.Start();                                
            }
        }


        /// <summary>
        /// Transition triggered when the state is left.
        /// </summary>
        /// <param name="args">Arguments describing the trsansition.</param>
        /// <remarks>This method stops the scanner from listening for picker data and
        /// removes the scanner event subscription.</remarks>
        protected override void Leave(StateLeaveArgs args)
        {
            // The try also covers base.Leave, so if that call throws ObjectDisposedException, Stop
            // and Detach are skipped for this transition.
            try
            {
                //Call the base class to preserve the default functionality.
                base.Leave(args);

                //Stop the scanner from listenting for picker data.
                Program.ScanManager.Stop();

                //Remove the scanner event subscription.
                m_eventManager.Detach(Program.ScanManager, "ScannerDataReceived");
            }
            catch (ObjectDisposedException)
            {
                // There is no way to prevent this Leave method
                // being called after the UI has been disposed.
            }
        }
        #endregion Application State


        #region Functions
        /// <summary>
        /// Sets the title for a picker screen. 
        /// If there is a Reference (stored data in an association) stored, 
        /// the title is set using the resource type, else a generic owner title is displayed.
        /// </summary>
        protected void SetTitle()
        {
            // The title comes from the first of these that applies: a non-empty caption, then the
            // type name looked up by TypeId, then the generic owner title when no reference is
            // bound. OwnerPickerState never assigns m_reference because its BindData does not call
            // the base, so that screen always shows the owner title.
            if (m_reference != null && !string.IsNullOrEmpty(m_reference.Caption))
            {
                //Set the title equal to the caption
                m_lblTitle.Text = m_reference.Caption;
            }
            else
            {
                //Set title equal to the resource type name.
                if (m_reference != null)
                {
                    m_lblTitle.Text = Program.DataManager.GetResourceTypeName(m_reference.TypeId);
                }
                else
                {
                    m_lblTitle.Text = Properties.Resources.OwnerPicker_Title;
                }
            }
        }
        #endregion Functions


        #region UI Instantiation
        /// <summary>
        /// Called when the UI instatiated is completed and the controls are rendered.
        /// </summary>
        /// <remarks>
        /// This method calls methods to get the control's, the state's title, and state's data. 
        /// It finally calls to see if there is any stored multiselect value.
        /// </remarks>
        protected override void UIInstantiated()
        {
            // The order matters. GetControls must run first because SetTitle writes m_lblTitle and
            // GetData and SetMultiSelect use m_enhancedListView. GetData and SetMultiSelect also
            // dereference the reference bound by BindData.
            base.UIInstantiated();
            this.GetControls();

            this.SetTitle();

            this.GetData();

            // SetMultiSelect runs after GetData. In the owner picker both derive department mode
            // from m_deptRef.Count, so the radio buttons and the bound table agree.
            this.SetMultiSelect();
        }


        /// <summary>
        /// Called when the UI's layout has been completed depending on the device.
        /// </summary>
        /// <remarks>After the UI has been loaded, the listview populates with items
        /// and the stored selections are applied.</remarks>
        protected override void UILayoutCompleted()
        {
            base.UILayoutCompleted();

            // The stored selection is applied only after layout. PopulateList walks the list
            // view's Items, which come from the binding set up in GetData.
            this.PopulateList();
        }
        #endregion UI Instantiation


        #region Autoscan Event Handlers
        /// <summary>
        /// Only checked items are touched. An item that is selected but not checked keeps its
        /// selection.
        /// </summary>
        private void clearSelections()
        {
            foreach (ListViewItem lvi in m_enhancedListView.Items)
            {
                if (lvi.Checked)
                {
                    lvi.Selected = false;
                    lvi.Checked = false;
                }
            }
        }

        /// <summary>
        /// Handles a scan that returns a resource of the target type. If multiselect is turned on for the picker, the
        /// previous selections will not be cleared. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void AutoScanAdapter_TargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
        {
            // Both settings are read once per scan and combined below: clearing happens when the
            // list is single-select or the preference is Replace.
            bool allowMultiSelects = m_enhancedListView.MultiSelect;
            PickerScanMode scanMode = Program.Preferences.PickerAutoScanMode;

            // The table is re-read from the current binding on every scan because the owner picker
            // may have switched DataMember since the last read. m_dataTable is shared with
            // PopulateList and the owner Ok_Click.
            this.m_dataTable = ((DataView)((BindingSource)m_enhancedListView.DataSource).List).Table;

            //Find the resource of the received scan's type and select it
            Guid currentItemGuid = Guid.Empty;
            foreach (ListViewItem lvi in m_enhancedListView.Items)
            {
                // This assumes list item index N shows table row N and that the Id column holds a
                // Guid string; a value that is not a Guid makes the Guid constructor throw
                // FormatException.
                currentItemGuid = new Guid(m_dataTable.Rows[lvi.Index]["Id"].ToString());

                if (currentItemGuid == e.Resource.Id)
                {
                    // Example: with multi-select, Replace mode and A checked, scanning B unchecks
                    // A and then checks B. Scanning A again clears it and then toggles it back to
                    // checked. With multi-select in any other mode a second scan of A unchecks it.
                    if (!allowMultiSelects || scanMode == PickerScanMode.Replace)
                    {
                        clearSelections();
                    }
                    // Checked is toggled rather than set, so repeated scans of the same barcode
                    // alternate the check when no clearing happens. The item is always selected,
                    // focused and scrolled into view.
                    lvi.Checked = !lvi.Checked;
                    lvi.Selected = true;
                    lvi.Focused = true;
                    m_enhancedListView.EnsureVisible(lvi.Index);
                    // Only the first row with a matching Id is affected. If no row matches, the
                    // scan leaves the list unchanged.
                    break;
                }
            }

        }


        /// <summary>
        /// Handles a scan that returns a resource of a valid type, but a type that is not the target resource type. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void AutoScanAdapter_NonTargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
        {
        }


        /// <summary>
        /// Handles a barcode with more than one match. The first resource whose type or base type 
        /// matches the type of the current list is selected; otherwise the autoscan is cancelled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void AutoScanAdapter_AmbiguousResourceDataReceived(object sender, AutoScanAmbiguousDataReceivedEventArgs e)
        {
            // Resources are tried in the order the event supplies them, and an exact type match or
            // a base type match both qualify. With no list bound, or no match found, the autoscan
            // is cancelled.
            if (m_selectedList != null)
            {
                Guid target = m_selectedList.TypeId;
                foreach (ResourceProxy resource in e.Resources)
                {
                    if (resource.TypeId == target || resource.BaseTypeId == target)
                    {
                        e.SelectedResource = resource;
                        return;
                    }
                }
            }

            // Cancel the autoscan if selected resource isn't found
            e.Cancel = true;
        }
        #endregion Autoscan Event Handlers


        #region Event Handlers
        /// <summary>
        /// Called when the user clicks the save or 'Ok' button.
        /// It gets all of the items that are selected in the listview and moves to the 
        /// previous state(MDI) by calling Return.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void mnuOk_Click(object sender, EventArgs e)
        {
            // The Reference is cleared and refilled in place, so the caller that holds the same
            // object sees the new selection after Return. With nothing selected it is left empty.
            m_reference.Clear();

            // Iterate over the selectedIndices of the ListView
            ListView.SelectedIndexCollection selIndices = m_enhancedListView.SelectedIndices;

            // Get the list
            DataTable list = ((DataView)((BindingSource)m_enhancedListView.DataSource).List).Table;
            DataRow row;

            // Get the resource listed in the mapping list
            foreach (int i in selIndices)
            {
                // The selected index is used directly as a row index into the table, which relies
                // on the same item/row correspondence as the scan handler. Entries are added in
                // SelectedIndices order.
                row = list.Rows[i];

                // Create a resource reference
                m_reference.Add(new ItemProxy(new Guid(row["Id"].ToString()), row["Name"].ToString()));
            }

            // Return to the previous state
            Manager.Return();
        }


        /// <summary>
        /// Called when the user clicks the cancel or 'exit' button.
        /// It commands the manager to return to the A previous state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Cancel_Click(object sender, EventArgs e)
        {
            // Return to the previous state
            Manager.Return();           
        }

        /// <summary>
        /// Called when the user changes the type of resource to search (e.g. from department to owner)
        /// Resource list to display is changed and default selection is re-applied
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_enhancedListView_BindingContextChangeCompleted(object sender, EventArgs e)
        {
            // The flag is reset so PopulateList reapplies the stored selection for the newly bound
            // list instead of taking its deselect branch.
            m_setDefaultSelection = true;
            this.PopulateList();
        }
        #endregion Event Handlers


        #region Functions
        /// <summary>
        /// Binds the passed in data to the state.
        /// </summary>
        /// <param name="data">The data being put into the state.</param>
        /// <remarks>Stores the reference type and its ID in order to get the autoscan adapter 
        /// ID.</remarks>
        protected virtual void BindData(object data)
        {
            // A non-Reference argument makes this cast throw InvalidCastException. m_selectedList
            // starts as the same object; the owner picker later swaps it between its user and
            // department references.
            this.m_reference = (Reference)data;
            this.m_selectedList = m_reference;

            // Scans are matched against this type id, and the ambiguous handler compares resources
            // against m_selectedList.TypeId, which starts equal to it.
            AutoScanAdapter.TargetBaseResourceType = this.m_reference.TypeId;
        }


        /// <summary>
        /// Depending on the multi-select option, the EnhancedListView is set for
        /// multiple selections of items or, single item selections.
        /// </summary>
        protected virtual void SetMultiSelect()
        {
            // Multi-select comes from the bound reference, so single-item references allow only
            // one selected row.
            this.m_enhancedListView.MultiSelect = this.m_reference.IsMultiItem;
        }


        /// <summary>
        /// Get the controls defined in the user interface. 
        /// </summary>
        /// <remarks>This method gets the title label where the associated resource type 
        /// will appear and the ListView that will be populated with a dataset of items.</remarks>
        protected virtual void GetControls()
        {
            // Controls are fetched by their names in the form definition. Every later step that
            // uses the title label or list view relies on these assignments.
            this.m_lblTitle = (Label)this["lblTitle"];
            this.m_enhancedListView = (EnhancedListView)this["enhancedListView"];

            // After this subscription, each completed binding context change re-runs PopulateList
            // with the default selection.
            this.m_enhancedListView.BindingContextChangeCompleted += new EventHandler(m_enhancedListView_BindingContextChangeCompleted);
        }


        /// <summary>
        /// Gets the data set that maps to the ListView for this state.
        /// </summary>
        /// <remarks>If there are any stored resources (the number of mappings is greater 
        /// than 0), this retrieved dataset is cloned to include the unavailable resources.
        /// The dataset is then set as the data source for the ListView. The ResetBinding 
        /// method refreshes the data being displayed in the UI.</remarks>
        protected virtual void GetData()
        {
            // The DataSet is built only once per state instance. Later calls reuse it and only
            // rebind, so rows added here persist across re-entry.
            if (m_dataSet == null)
            {
                DataTable srcTable = null;
                Guid parentId = Guid.Empty;

                //Get destination
                if (m_reference is Association)
                {
                    // For an Association, the owning resource's id is passed as a parent filter;
                    // otherwise Guid.Empty is passed.
                    parentId = ((Association)m_reference).Resource.Id;
                }

                // Get the resources of the specified type
                srcTable = Program.DataManager.GetResourcesByType(m_reference.TypeId, false, parentId);
                // The table is named after the TypeId string because the DataMember set below uses
                // the same string to find it. If the two differ, the binding has no table to show.
                srcTable.TableName = m_reference.TypeId.ToString();

                //Check if we have some resources stored to add to the listview                        
                if (m_reference.Count > 0)
                {
                    // Stored items marked as unavailable are added only when the reference already
                    // holds entries; with an empty reference the source table is used as returned.
                    srcTable = CloneDataTableAndAddUnavailableResources(srcTable,
                                                                    m_reference,
                                                                    m_reference.TypeId.ToString(),
                                                                    m_reference.Caption);
                }

                this.m_dataSet = new DataSet();
                this.m_dataSet.Tables.Add(srcTable);
            }

            this.binding.DataSource = m_dataSet;
            this.binding.DataMember = m_reference.TypeId.ToString();
            this.m_enhancedListView.DataSource = binding;
            // ResetBindings(true) signals a metadata change, so the list view rebuilds its columns
            // and rows from the newly assigned source.
            this.binding.ResetBindings(true);
        }


        /// <summary>
        /// Adds a row to the source dataset (DataTable) for each stored unavailable resource
        /// Adds the existing resources after the unavailable ones
        /// </summary>
        /// <param name="sourceTable">The original source table</param>
        /// <param name="referenceData">The stored references</param>
        /// <param name="itemGuid">Source resource GUID</param>
        /// <param name="itemName">Source resource name</param>
        /// <returns>A copy of the original source table with stored unavailable resources added</returns>
        protected virtual DataTable CloneDataTableAndAddUnavailableResources(DataTable sourceTable, Reference referenceData, string itemGuid, string itemName)
        {
            // Inserted rows get descending first-column values in insertion order. Example: two
            // unavailable items receive -1 and -2.
            int rowId = -1;
            // Clone copies the columns and constraints but no rows, so the copy starts empty and
            // its rows are added in the chosen order below.
            DataTable cloneTable = sourceTable.Clone();
            cloneTable.Clear();

            //Insert stored unavailable resources
            foreach (ItemProxy item in referenceData)
            {
                // Unavailable items are recognised only by the name prefix. Stored items without
                // it are not added here and appear only if the source table contains them.
                if (item.Name.StartsWith(Properties.Resources.Scanning_Value_ResourceUnavailable))
                {
                    // Values are positional and must follow the cloned schema's column order: row
                    // id, item id, item name, then itemGuid, itemName and itemGuid again in the
                    // remaining columns.
                    cloneTable.Rows.Add(rowId, item.Id, item.Name, itemGuid, itemName, itemGuid);
                    rowId -= 1;
                }
            }

            //Insert source rows
            foreach (DataRow row in sourceTable.Rows)
            {
                // ItemArray copies each source row's values positionally. Because the unavailable
                // rows were added first, they appear at the top of the list.
                cloneTable.Rows.Add(row.ItemArray);
            }

            return cloneTable;
        }


        /// <summary>
        /// Populates the list based on the retrieved dataset.
        /// </summary>
        /// <remarks>When the default selection is to be applied, the items stored in the current 
        /// reference are selected and the first one is scrolled into view.</remarks>
        protected virtual void PopulateList()
        {
            // The table is read from the live binding so that after an owner mode switch it is the
            // newly selected table. The owner Ok_Click later indexes this same field.
            this.m_dataTable = ((DataView)((BindingSource)m_enhancedListView.DataSource).List).Table;
            Guid currentItemGuid = Guid.Empty;
            bool m_foundFirstReferenceSelection = false;

            //Apply the default selection if we need to, otherwise it should reflect what the user has selected
            if (this.m_setDefaultSelection)
            {
                // Every list item is compared with every stored item, so the cost grows as items
                // times stored entries.
                foreach (ListViewItem lvi in m_enhancedListView.Items)
                {
                    currentItemGuid = new Guid(m_dataTable.Rows[lvi.Index]["Id"].ToString());

                    foreach (ItemProxy selectedItem in m_selectedList)
                    {
                        if (currentItemGuid == selectedItem.Id)
                        {
                            if (m_enhancedListView.MultiSelect)
                            {
                                // Both branches set Selected rather than Checked. The scan
                                // handler, by contrast, toggles Checked.
                                lvi.Selected = true; //can't use the Checked property - it doesn't recognise being checked when not in focus
                            }
                            else
                            {
                                lvi.Selected = true;
                            }
                  
                            // Both branches break, so each list item stops after its first stored
                            // match. The flag only limits scrolling to the first matched item.
                            // Example: stored A and C, list A, B, C gives A and C selected with A
                            // scrolled into view.
                            if (m_foundFirstReferenceSelection)
                                break;
                            else
                            {
                                m_foundFirstReferenceSelection = true;
                                //scroll the selection into view
                                m_enhancedListView.EnsureVisible(lvi.Index);
                                break;
                            }
                        }
                    }
                }
                // The flag is cleared so later calls do not reselect the stored items. The mode
                // switches and binding change set it again when a fresh default is wanted.
                this.m_setDefaultSelection = false;
            }
            else
            {
                // Without a default to apply, only the first item is deselected, and only when the
                // list has at least one item.
                if (m_enhancedListView.Items.Count > 0)
                    m_enhancedListView.Items[0].Selected = false;
            }
        }
        #endregion Functions
    }


    /// <summary>
    /// State manager for the owner (user or department) picker
    /// </summary>
    class OwnerPickerState : PickerState
    {
        #region Variables
        /// <summary>
        /// Radio button for selecting user mode for the picker
        /// </summary>
        private RadioButton m_userRadioButton;


        /// <summary>
        /// Radio button for selecting department mode for the picker
        /// </summary>
        private RadioButton m_departmentRadioButton;


        /// <summary>
        /// The owner  and received for the picker
        /// </summary>
        private OwnerReferences m_ownerReference;
        #endregion Variables


        #region Variables


        /// <summary>
        /// Used to store the Department in Owner
        /// </summary>
        private Reference m_deptRef;


        /// <summary>
        /// Used to store the User in Owner tag.
        /// </summary>
        private Reference m_userRef;


        /// <summary>
        /// True when the picker is in department mode
        /// </summary>
        private bool m_departmentChecked;
        #endregion variables

        #region Event Handlers
        /// <summary>
        /// Toggles picker lookup type to user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void User_Click(object sender, EventArgs e)
        {
            // The guard makes a click on the already active mode a no-op, so the current selection
            // is not rebuilt. A real switch retargets scanning, points m_selectedList and
            // DataMember at the user table, and reapplies m_userRef's stored selection.
            if (m_departmentChecked)
            {
                m_departmentChecked = false;
                AutoScanAdapter.TargetBaseResourceType = m_userRef.TypeId;
                m_selectedList = m_userRef;
                // This string must equal the user table's TableName set in GetData, or the binding
                // cannot find the table.
                binding.DataMember = ResourceType.User.ToString();
                m_setDefaultSelection = true;
                PopulateList();
            }
        }

        /// <summary>
        /// Toggles picker lookup type to department
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Department_Click(object sender, EventArgs e)
        {
            // Mirror of User_Click: it runs only when leaving user mode and then binds the
            // department table and its stored selection.
            if (!m_departmentChecked)
            {
                m_departmentChecked = true;
                AutoScanAdapter.TargetBaseResourceType = m_deptRef.TypeId;
                m_selectedList = m_deptRef;
                binding.DataMember = ResourceType.Department.ToString();
                m_setDefaultSelection = true;
                PopulateList();
            }
        }

        /// <summary>
        /// Save related actions when save button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Ok_Click(object sender, EventArgs e)
        {
            // Clear reference
            m_deptRef.Clear();
            // Both references are emptied before one is refilled. Example: confirming in user mode
            // discards any stored department selection, and the other way round.
            m_userRef.Clear();


            // Iterate over the selectedIndices of the ListView
            ListView.SelectedIndexCollection selIndicies = m_enhancedListView.SelectedIndices;

            // Set the mode
            m_ownerReference.Mode = (m_departmentChecked) ? OwnerReferencesMode.Department : OwnerReferencesMode.User;

            // Get the resource listed in the mapping list
            ItemProxy temp;
            // Only the reference for the active mode receives the confirmed rows;
            // m_ownerReference.Mode records which one that is.
            Reference reference = m_userRef;
            if (m_departmentChecked)
                reference = m_deptRef;

            // Put refs with not available name last
            List<ItemProxy> unavailableProxies = new List<ItemProxy>();
            DataRow row;
            foreach (int i in selIndicies)
            {
                // m_dataTable is the table PopulateList last read, which is the active mode's
                // table because every mode switch calls PopulateList.
                row = m_dataTable.Rows[i];
                temp = new ItemProxy(new Guid(row["Id"].ToString()), row["Name"].ToString());
                // Rows are split by the unavailable name prefix. Example: selected rows X
                // (unavailable), A, B are stored as A, B, X, with the relative order inside each
                // group kept.
                if (row["Name"].ToString().StartsWith(Properties.Resources.Scanning_Value_ResourceUnavailable))
                    unavailableProxies.Add(temp);
                else
                    reference.Add(temp);
            }

            //Add the refs with not available name last
            foreach (ItemProxy item in unavailableProxies)
            {
                reference.Add(item);
            }

            // Return to the previous state
            Manager.Return();
        }
        #endregion Event Handlers


        #region Functions
        /// <summary>
        /// Binds the incoming data OwnerReferences. It also sets what to store and display for 
        /// this picker.
        /// </summary>
        /// <param name="data">Holds the User and Department references</param>
        protected override void BindData(object data)
        {
            // The base BindData is not called, so the base m_reference stays null. The user and
            // department references are kept as the same objects the caller holds.
            this.m_ownerReference = (OwnerReferences)data;
            this.m_userRef = this.m_ownerReference.User;
            this.m_deptRef = this.m_ownerReference.Department;

            // The initial scan target follows the same rule GetData and SetMultiSelect use to
            // choose the shown list: department when m_deptRef has entries, otherwise user.
            if (this.m_deptRef.Count == 0)
            {
                AutoScanAdapter.TargetBaseResourceType = this.m_userRef.TypeId;
            }
            else
            {
                AutoScanAdapter.TargetBaseResourceType = this.m_deptRef.TypeId;
            }
         }


        /// <summary>
        /// Get the controls defined in the user interface.
        /// </summary>
        protected override void GetControls()
        {
            //Get the controls defined in the user interface.
            base.GetControls();

            // Both radio buttons are fetched by name after the base lookup. SetMultiSelect writes
            // their Checked state.
            this.m_userRadioButton = (RadioButton)this["fieldUser"];
            this.m_departmentRadioButton = (RadioButton)this["filedDepartment"];
        }


        /// <summary>
        /// Gets the data set for the managed ListView.
        /// </summary>
        /// <remarks>If a DataSet is stored, it clones that dataset to add those 
        /// unavailable resources, then the DataSet is set as the ListView's data source.
        /// If there is no DataSet present, two table (one for a user search of owner and one for a
        /// department search of owner) are retreived by calling the GetResourcesByType
        /// method. The retrieved search results are then cloned to add the unavailable resources.
        /// The new tables are added to the data set.</remarks>
        protected override void GetData()
        {
            if (m_dataSet == null)
            {
                DataTable deptSrcTable, userSrcTable;

                // Without an owning resource both lists are unfiltered; otherwise both are fetched
                // with that resource's id as the parent filter.
                if (m_ownerReference.Resource == null)
                {
                    // Get a list of all resources available
                    deptSrcTable = Program.DataManager.GetResourcesByType(ResourceType.Department);
                    userSrcTable = Program.DataManager.GetResourcesByType(ResourceType.User);
                }
                else
                {
                    // Set a contextual filter around the destination
                    Guid parentId = m_ownerReference.Resource.Id;
                    deptSrcTable = Program.DataManager.GetResourcesByType(ResourceType.Department, false, parentId);
                    userSrcTable = Program.DataManager.GetResourcesByType(ResourceType.User, false, parentId);
                }

                // These names are the DataMember strings used below and in User_Click and
                // Department_Click; renaming either side breaks the binding.
                deptSrcTable.TableName = ResourceType.Department.ToString();
                userSrcTable.TableName = ResourceType.User.ToString();

                //Check if we have some resources stored to add to the listview            
                if (m_userRef.Count > 0)
                {
                    // The literal values passed here fill the trailing columns of each inserted
                    // unavailable row, as described in CloneDataTableAndAddUnavailableResources.
                    userSrcTable = CloneDataTableAndAddUnavailableResources(userSrcTable,
                                                                        m_userRef,
                                                                        "fd864f19-4437-4a4f-8709-58eb5e3ae0a4",
                                                                        "User");
                }

                if (m_deptRef.Count > 0)
                {
                    deptSrcTable = CloneDataTableAndAddUnavailableResources(deptSrcTable,
                                                                        m_deptRef,
                                                                        "857b18cd-2603-4ac5-b8cc-b116bae5bbbe",
                                                                        "Department");
                }

                // Both tables share one DataSet, so switching modes only needs a DataMember change
                // and no refetch.
                this.m_dataSet = new DataSet();
                this.m_dataSet.Tables.Add(deptSrcTable);
                this.m_dataSet.Tables.Add(userSrcTable);
            }

            this.binding.DataSource = m_dataSet;

            // Department mode is chosen whenever the department reference has stored entries.
            // Example: with both references empty, the picker opens in user mode.
            this.m_departmentChecked = (this.m_deptRef.Count > 0);
            if (this.m_departmentChecked)
            {
                this.m_selectedList = this.m_deptRef;
                this.binding.DataMember = ResourceType.Department.ToString();
            }
            else
            {
                this.m_selectedList = this.m_userRef;
                this.binding.DataMember = ResourceType.User.ToString();
            }

            // Unlike the base GetData, this does not call ResetBindings after assigning the data
            // source.
            this.m_enhancedListView.DataSource = binding;
        }


        /// <summary>
        /// Depending on the multi-select option, the EnhancedListView is set for
        /// multiple selections of items or, single item selections for either a user,
        /// or a department.
        /// </summary>
        protected override void SetMultiSelect()
        {
            // This recomputes department mode with the same rule as GetData so the radio buttons
            // match the bound table.
            this.m_departmentChecked = (this.m_deptRef.Count > 0);
            this.m_userRadioButton.Checked = !this.m_departmentChecked;
            this.m_departmentRadioButton.Checked = this.m_departmentChecked;

            // Multi-select comes from the owner reference's Association and applies to both modes,
            // not to the user or department reference separately.
            this.m_enhancedListView.MultiSelect = this.m_ownerReference.Association.IsMultiItem;
        }

        #endregion Functions  
    }
}

/*
 * Drives the asset search screen. SearchSetting holds the filter values; its setters raise
 * PropertyChanged, and its Location and Owner references are built lazily as single-item, strict
 * references tied to one resource type. One SearchSetting lives in a static field, so the filters
 * persist across SearchState instances. Find_Click reads the controls fetched by GetControls and
 * runs DataManager.FindResources, then either opens the only hit or hands the open result set to
 * ResultsState. Scanning an asset opens it, while scanning a location, department or user fills
 * the matching filter.
 */
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Data.SqlServerCe;
using System.Data;
using Brareza.Barcoder.Properties;
using FenriNor.Application;
using FenriNor.Forms;
using System.ComponentModel;

namespace Brareza.Barcoder
{
    class SearchState : ScanningState
    {
        #region search setting
        /// <summary>
        /// Each setter stores the value and then raises PropertyChanged with the property's name.
        /// The lazy defaults built by the Location and Owner getters raise no event.
        /// </summary>
        public class SearchSetting : INotifyPropertyChanged
        {
            private string m_barcode = "";
            private string m_serialNumber = "";
            private string m_systemNumber = "";
            /// <summary>
            /// Searches start out limited to the base asset type.
            /// </summary>
            Guid m_assetType = ResourceType.Asset;
            Association m_userAssociation;
            Association m_departmentAssociation;
            Reference m_location;
            OwnerReferences m_owner;
            private string m_name = "";

            public string Barcode
            {
                get { return m_barcode; }
                set { m_barcode = value; NotifyPropertyChanged("Barcode"); }
            }

            public string SerialNumber
            {
                get { return m_serialNumber; }
                set { m_serialNumber = value; NotifyPropertyChanged("SerialNumber"); }
            }

            public string SystemNumber
            {
                get { return m_systemNumber; }
                set { m_systemNumber = value; NotifyPropertyChanged("SystemNumber"); }
            }
            public Guid AssetType
            {
                get { return m_assetType; }
                set { m_assetType = value; NotifyPropertyChanged("AssetType"); }
            }

            public Reference Location
            {
                get
                {
                    // Built on first read to hold at most one item, with Strict set and limited to
                    // location resources. Assigning null makes the next read build this default
                    // again.
                    if (m_location == null)
                    {
                        m_location = new Reference();
                        m_location.MaxItems = 1;
                        m_location.Strict = true;
                        m_location.TypeId = ResourceType.Location;
                    }
                    return m_location;
                }

                set
                {
                    m_location = value;
                    NotifyPropertyChanged("Location");
                }
            }

            public OwnerReferences Owner
            {
                get
                {
                    // Built on first read from a user association and a department association,
                    // each holding at most one strict item of its type. The two association fields
                    // are set only here, so an Owner assigned through the setter leaves them as
                    // they were.
                    if (m_owner == null)
                    {
                        m_userAssociation = new Association();
                        m_userAssociation.MaxItems = 1;
                        m_userAssociation.Strict = true;
                        m_userAssociation.TypeId = ResourceType.User;

                        m_departmentAssociation = new Association();
                        m_departmentAssociation.MaxItems = 1;
                        m_departmentAssociation.Strict = true;
                        m_departmentAssociation.TypeId = ResourceType.Department;
                        m_owner = new OwnerReferences(m_userAssociation, m_departmentAssociation);
                    }
                    return m_owner;
                }

                set
                {
                    m_owner = value;
                    NotifyPropertyChanged("Owner");
                }
            }

            public string Name
            {
                get { return m_name; }
                set { m_name = value; NotifyPropertyChanged("Name"); }
            }
            // INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;
            private void NotifyPropertyChanged(String info)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }               
        }
        #endregion
        protected System.Data.DataTable ResourceTypes
        {
            get { return m_resourceTypes; }
        }

        /// <summary>
        /// Points the scanner adapter at assets and has it match scanned text against barcode,
        /// serial number and system number.
        /// </summary>
        public SearchState()
        {
            this.AutoScanAdapter.TargetBaseResourceType = ResourceType.Asset;
            this.AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.Barcode
                                                        | ResourceSearchFields.SerialNumber
                                                        | ResourceSearchFields.SystemNumber;
        }

        #region UI Controls
        FenriNor.Forms.TextBox txtBarcode;
        FenriNor.Forms.TextBox txtSerialNumber;
        FenriNor.Forms.TextBox txtSystemNumber;
        System.Windows.Forms.ComboBox cmbType;
        Picker pickerLocation;
        Picker pickerOwner;
        FenriNor.Forms.TextBox txtName;
        #endregion

        private DataTable m_resourceTypes;

        /// <summary>
        /// Backed by a static field, so all SearchState instances share one SearchSetting.
        /// Assigning a new one replaces it for every instance.
        /// </summary>
        public SearchSetting Filters
        {
            get
            {
                if (s_filters == null)
                    s_filters = new SearchSetting();
                return s_filters;
            }
            set
            {
                s_filters = value;
            }
        }
        private static SearchSetting s_filters;

        #region Event Handlers
        private void New_Click(object sender, EventArgs e)
        {
            // Clicking the "New" button asks the EditState to display for a NEW resource.
            // By setting the Resource to NULL, the EditState will automatically default all of the fields to the
            //  system defaults and NOT display any existing values.
            Manager.Enter(STATE_NEW, null);

        }

        /// <summary>
        /// Validation comes first: if no type is selected, an error dialog is shown and no query is
        /// run.
        /// </summary>
        private void Find_Click(object sender, EventArgs e)
        {

            Guid? location = null;
            Guid? assignee = null;

            // Find the ID of the Resource Type that corresponds to the Type drop-down box. 
            // If the search query only returns one result, automatically show this result.
            // Otherwise, we need to go show the results.
            // First, some UI validation
            if (cmbType == null || cmbType.SelectedValue == null)
            {
                Program.ShowErrorDialog(Properties.Resources.Search_Error_SelectAsset);
                return;
            }

            Guid resourceTypeId = (Guid)cmbType.SelectedValue;

            // Only the first picked location is used. If none is picked, the location argument
            // stays null.
            if (pickerLocation.Items.Count > 0)
            {
                location = ((ItemProxy)pickerLocation.Items[0]).Id;
            }
            

            // The owner id is likewise read from the first picker item, and it stays null when
            // nothing is selected.
            if(pickerOwner.SelectedItem != null)
            {
                assignee = ((ItemProxy)pickerOwner.Items[0]).Id;
            }
            

            // The arguments follow FindResources' order: type, then name before barcode, serial
            // number and system number, then location and owner.
            SqlCeResultSet results = Program.DataManager.FindResources(resourceTypeId, txtName.Text, txtBarcode.Text,
                txtSerialNumber.Text, txtSystemNumber.Text, 
                location,assignee
                );


            // The count is taken from the result set's view. Exactly one match opens directly.
            // Zero or several matches go to ResultsState, which keeps the open result set and
            // closes it when left by going back or returning.
            int count = ((System.Collections.ICollection)results.ResultSetView).Count;
            if (count == 1)
            {
                // Automatically show the resource edit screen.
                try
                {
                    results.Read();
                    // Read moves onto the only row, and the Guids in columns 0 and 2 are passed to
                    // ViewResource.
                    ViewResource(results.GetGuid(0), results.GetGuid(2));
                }
                finally
                {
                    results.Dispose();
                }
            }
            else
            {
                

                // There were multiple results, so let's navigate to the result screen.
                Manager.Enter("ResultsState", new ResultsState.Data(results, count));
            }
        }
        #endregion

        #region General Function Overrides
        /// <summary>
        /// Called when a barcode is scanned while showing this state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void AutoScanAdapter_TargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
        {
            // Go to the editstate to show the resource information captured by the scanner.
            ViewResource(e.Resource);
        }

        /// <summary>
        /// This function is called when another barcode is scanned that is not an asset.
        /// If we happen to get a location or owner, we can use that to "filter" the search.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void AutoScanAdapter_NonTargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
        {
            // The checks run in order: location, then department, then user. The first match
            // replaces that filter's value, and a scan of any other type changes nothing.
            // Department and user scans both write to the single owner association. Reading
            // Filters.Location or Filters.Owner here builds their defaults if they are still null.
            if (e.BaseTypeId == Filters.Location.TypeId)
            {
                UpdateReference(Filters.Location, e.Resource);
                return;
            }
            

            if (e.BaseTypeId == Filters.Owner.Department.TypeId)
            {
                UpdateReference(Filters.Owner.Association, e.Resource);
                return;
            }
            if (e.BaseTypeId == Filters.Owner.User.TypeId)
            {
                UpdateReference(Filters.Owner.Association, e.Resource);
                return;
            }


            
        }

        /// <summary>
        /// The resource type table is reloaded only on a fresh entry. Other transitions keep the
        /// table from the last fresh entry.
        /// </summary>
        protected override void Enter(StateEnterArgs args)
        {
            base.Enter(args);
            if(args.Reason == StateTransitionReason.StateEnter)
                m_resourceTypes = Program.DataManager.GetResourceTypes();
        }

        /// <summary>
        /// An ObjectDisposedException raised while building the UI or fetching controls is
        /// swallowed, so any control fields not yet assigned stay null.
        /// </summary>
        protected override void UIInstantiated()
        {
            try
            {
                base.UIInstantiated();
                GetControls();
            }
            catch (ObjectDisposedException)
            {
                return;
            }
        }

        protected override void Leave(StateLeaveArgs args)
        {
            base.Leave(args);
        }
        #endregion

        #region Init UI Controls
        /// <summary>
        /// Controls are looked up by name through the state's indexer. Each cast throws if that
        /// name maps to a control of another type.
        /// </summary>
        private void GetControls()
        {
            // Get a reference to all of the relevant controls here
            txtBarcode = (FenriNor.Forms.TextBox)this["txtBarcode"];
            txtSerialNumber = (FenriNor.Forms.TextBox)this["txtSerialNumber"];
            txtSystemNumber = (FenriNor.Forms.TextBox)this["txtSystemNumber"];
            cmbType = (System.Windows.Forms.ComboBox)this["cmbType"];
            pickerLocation = (Picker)this["pickerLocation"];
            pickerOwner = (Picker)this["pickerOwner"];
            txtName = (FenriNor.Forms.TextBox)this["txtName"];
        }
        #endregion Init UI Controls
    }
}

/*
 * Builds an ASP.NET control that edits one resource by laying out an edit control for each data
 * class and each forward or reverse association type of a resource type. Type, item, product,
 * folder and summary URL come from properties, view state or the query string;
 * CreateControlHierarchy picks create or edit mode, filters the chosen edit filter entries by type
 * membership and security, adds mandatory entries and creates each control. DataBind rebuilds the
 * hierarchy, fills values through SetDataClassValues and binds every control, while LoadViewState
 * restores settings before EnsureChildControls rebuilds on postback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Controls;
using Brareza.AssetContractCommon.Controls.EditControls;
using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;
using Brareza.AssetContractCommon.Controls.EditControls.AttributeControls;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.AssetContractCommon.EditFilters;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.WebControls;
using ValmeVel.Barcode.Base;
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel.Barcode.Web.UI.Controls {
    [ToolboxData("<{0}:ResourceDetailsEditCtrl runat=server></{0}:ResourceDetailsEditor>")]
    [DefaultProperty("Text")]
    [Guid("4E4799EE-0C6B-4bb5-8425-F076285CDB49")]
    public class ResourceDetailsEditCtrl : WebControl {
        #region Constants
        /// <summary>
        /// The dataclass guid for Presentation states
        /// </summary>
        private const string DataclassPresentationDc = "a2e62920-44b6-4500-82e3-43a113e73428";

        /// <summary>
        /// Key under which SaveViewState stores ResourceTypeGuid; LoadViewState unboxes the stored
        /// value as a Guid, so it must have been written on the previous request.
        /// </summary>
        private const string ResourceTypeGuidViewState = "ResourceEditCtrl.ResourceTypeGuid";
        private const string ResourceItemGuidViewState = "ResourceEditCtrl.ResourceItemGuid";

        protected const string TABNAME_GENERAL = "General";
        protected const string TABNAME_SUMMARY = "Summary";
        protected const string TABNAME_ASSOCIATIONS = "Associations";
        protected const string TXTSTR_INITIAL_VALUE = "Initial Value";

        #endregion

        #region Local Variables

        /// <summary>
        /// Localized string source; OnPreRender pushes its strings to page script, and
        /// SetDataClassValues and BindControls use it for warning and error text.
        /// </summary>
        protected ResourceDetailsEditCtrlStrings resMgr = new ResourceDetailsEditCtrlStrings();

        /// <summary>
        /// Filled with data class name to guid pairs as CreateControlForDataClass builds each
        /// control, then registered as page script in OnPreRender together with the resource and
        /// type guids.
        /// </summary>
        private readonly DataClassKeyLookup _dataClassKeyLookup = new DataClassKeyLookup();
        /// <summary>
        /// Cached resource type guid; the getter fills it lazily from the query string or the
        /// edited resource, and the setter also loads the matching type item.
        /// </summary>
        private Guid m_ResourceTypeGuid = Guid.Empty;
        private Guid _resourceItemGuid = Guid.Empty;
        /// <summary>
        /// Product used when the query string has no productguid value; a query string value
        /// replaces whatever was assigned or restored.
        /// </summary>
        private Guid _productGuid = new Guid("{E81A4114-5D09-45DC-97F6-4B06F08C9AB0}");
        private Guid _folderGuid = Guid.Empty;
        private bool _readOnly;
        private string _summaryUrl = string.Empty;
        /// <summary>
        /// Starts as UnBound, the enum's zero value; the ResourceItemGuid setter forces CreateMode
        /// for an empty guid, and CreateControlHierarchy sets EditMode or CreateMode from the
        /// guids.
        /// </summary>
        private EditState _editState;
        /// <summary>
        /// Loaded on first access by the matching properties or eagerly by the guid setters; the
        /// getters reload only while the cache is null.
        /// </summary>
        private ResourceItem _resourceItem;
        private ResourceTypeItem _resourceTypeItem;

        // Viewstate keywords...
        private const string ProductGuidViewState = "ResourceEditCtrl.ProductGuid";
        private const string FolderGuidViewState = "ResourceEditCtrl.FolderGuid";
        private const string ReadOnlyViewState = "ResourceEditCtrl.ReadOnly";
        private const string SummaryUrlViewState = "ResourceEditCtrl.SummaryUrl";
        private const string DefaultValuesViewState = "ResourceEditCtrl.DefaultValues";
        private const string SelectedEditViewViewState = "ResourceDetailsEditCtrl.SelectedEditView";
        private const string DataclassFilterViewState = "ResourceEditCtrl.DataClassFilterViewState";
        private const string DataclassFilterInclusiveViewState = "ResourceEditCtrl.DataClassFilterInclusiveViewState";
        private const string AssociationFilterViewState = "ResourceEditCtrl.AssociationFilterViewState";
        private const string AssociationFilterInclusiveViewState = "ResourceEditCtrl.AssociationFilterInclusiveViewState";
        #endregion

        #region exPUBLIC PROPERTIES xXXXXXXXXXXXXXXXXXXXXXXXXXX
        public Guid ResourceTypeGuid {
            get {
                // A non-empty cached guid wins; otherwise the resourcetypeguid query value is
                // parsed, and an unparsable value makes the Guid constructor throw a
                // FormatException.
                if (m_ResourceTypeGuid == Guid.Empty && Page.Request.QueryString[UrlConstants.resourcetypeguid] != null) {
                    m_ResourceTypeGuid = new Guid(Page.Request.QueryString[UrlConstants.resourcetypeguid]);
                }
                // If we're editing a resource, allow us to ignore the resource type guid
                else if (m_ResourceTypeGuid == Guid.Empty && ResourceItemGuid != Guid.Empty) {
                    // Falls back to the type of the resource being edited; reading
                    // ResourceItemGuid may itself pull the itemguid query value, and the cast
                    // expects the loaded item to be a resource management Resource.
                    m_ResourceTypeGuid = ((Brareza.NS.ResourceManagement.Resource)ResourceItem).ResourceTypeGuid;
                }

                return m_ResourceTypeGuid;
            }
            set {
                m_ResourceTypeGuid = value;
                // Loads the type item at once so ResourceTypeItem follows the new guid; an item
                // that is not a ResourceTypeItem leaves the cache null through the as cast.
                _resourceTypeItem = Item.GetItem(value) as ResourceTypeItem;
            }
        }

        public Guid ResourceItemGuid {
            get {
                //If this is not create mode...
                var bIsEditMode = (_editState == EditState.EditMode || _editState == EditState.UnBound);

                // The query string is consulted only while the guid is still empty, so an assigned
                // or restored value is not overridden here.
                if (_resourceItemGuid == Guid.Empty) {
                    if (bIsEditMode) {
                        if (Page.Request.QueryString[UrlConstants.itemguid] != null) {
                            //If it is passed, then use it...
                            _resourceItemGuid = new Guid(Page.Request.QueryString[UrlConstants.itemguid]);
                        }
                    }
                }
                return _resourceItemGuid;
            }
            set {
                _resourceItemGuid = value;

                // Clearing the guid switches the control to create mode; a non-empty value loads
                // the item from cache right away, keeping ResourceItem in step with the guid.
                if (value == Guid.Empty) {
                    _editState = EditState.CreateMode;
                }
                else {
                    _resourceItem = Item.GetItem(ResourceItemGuid, ItemLoadFlags.Cached) as ResourceItem;
                }
            }
        }

        public Guid ProductGuid {
            get {
                // Unlike the other guid getters this one checks the query string on every read, so
                // a productguid value in the URL takes precedence over anything assigned or
                // restored from view state.
                if (Page.Request.QueryString["productguid"] != null) {
                    _productGuid = new Guid(Page.Request.QueryString["productguid"]);
                }
                return _productGuid;
            }
            set { _productGuid = value; }
        }

        public Guid FolderGuid {
            get {
                if (_folderGuid == Guid.Empty && Page.Request.QueryString["folderGuid"] != null) {
                    _folderGuid = new Guid(Page.Request.QueryString["folderGuid"]);
                }
                return _folderGuid;
            }
            set { _folderGuid = value; }
        }

        public bool ReadOnly {
            get {
                // An explicit true always wins; otherwise the control is read-only exactly when
                // the user can read but not write. Example: read true and write false gives true,
                // while read false gives false.
                if (!_readOnly)
                    return (HasReadAccess && !HasWriteAccess);
                return _readOnly;
            }
            set { _readOnly = value; }
        }

        public bool HasReadAccess {
            get {
                // A loaded resource must be readable and not flagged deleted; the type check below
                // applies whether or not a resource is loaded, so in create mode only the type
                // decides.
                if (ResourceItem != null) {
                    if (!ResourceItem.CanRead() || ((ResourceItem.ItemAttributes & ItemAttributes.ItemDeleted) != 0)) {
                        return false;
                    }
                }
                if (ResourceTypeItem == null || !ResourceTypeItem.CanRead()) {
                    return false;
                }

                return true;
            }
        }

        public bool HasWriteAccess {
            get {
                // A loaded resource must be modifiable and not flagged read-only; in create mode
                // only the type item check decides.
                if (ResourceItem != null) {
                    if (!ResourceItem.CanModify() || ((ResourceItem.ItemAttributes & ItemAttributes.ReadOnlyItem) != 0)) {
                        return false;
                    }
                }
                if (ResourceTypeItem == null || !ResourceTypeItem.CanRead()) {
                    return false;
                }

                return true;
            }
        }

        public string SummaryUrl {
            get {
                // Resolution order: an assigned or restored value, then the first SummaryUrl query
                // value, then the edited resource's own summary page URL, and finally an empty
                // string so callers never get null.
                if (string.IsNullOrEmpty(_summaryUrl)) {
                    //if the summary url is passed in, then use it..
                    if (Page.Request.QueryString["SummaryUrl"] != null) {
                        // GetValues is used because the indexer would return a repeated SummaryUrl
                        // parameter joined with commas; only the first occurrence is kept.
                        string[] urlValue = Page.Request.QueryString.GetValues("SummaryUrl");
                        if (urlValue != null && urlValue.Length > 0) {
                            _summaryUrl = urlValue[0];
                        }
                    }
                }

                if (string.IsNullOrEmpty(_summaryUrl) && ResourceItem != null) {
                    _summaryUrl = ResourceItem.GetSummaryPageUrl();
                }
                if (_summaryUrl == null) {
                    _summaryUrl = string.Empty;
                }
                return _summaryUrl;
            }
            set { _summaryUrl = value; }
        }

        /// <summary>
        /// Defaults for new resources; SetDataClassValues copies them per data class control and
        /// may add generated values, and CreateAnAssociationControl passes them on as default
        /// associations.
        /// </summary>
        public NameValueCollection DefaultValues { get; set; }

        /// <summary>
        /// When null, CreateControlsFromEditFilter falls back to the show-all filter for the type
        /// and creates entries in name order; the value round-trips through view state as XML.
        /// </summary>
        public EditFilter SelectedEditFilter { get; set; }

        public virtual EditState CurrentEditState {
            get { return _editState; }
            set { _editState = value; }
        }

        public ResourceTypeItem ResourceTypeItem {
            get {
                if (_resourceTypeItem == null && ResourceTypeGuid != Guid.Empty) {
                    _resourceTypeItem = Item.GetItem(ResourceTypeGuid) as ResourceTypeItem;
                }
                return _resourceTypeItem;
            }
        }

        public ResourceItem ResourceItem {
            set { _resourceItem = value; }
            get {
                if (_resourceItem == null && ResourceItemGuid != Guid.Empty) {
                    _resourceItem = Item.GetItem(ResourceItemGuid, ItemLoadFlags.Cached) as ResourceItem;
                }
                return _resourceItem;
            }
        }

        /// <summary>
        /// Data class guids filtering which data class controls are built: with
        /// DataClassFilterInclusive true only listed guids are built, with false the listed guids
        /// are left out, and a null filter builds all.
        /// </summary>
        public GuidCollection DataClassFilter { get; set; }
        public bool DataClassFilterInclusive { get; set; }
        /// <summary>
        /// Same inclusive or exclusive rule as DataClassFilter, applied to association type guids
        /// by CanEditAssociationType.
        /// </summary>
        public GuidCollection AssociationFilter { get; set; }
        public bool AssociationFilterInclusive { get; set; }

        /// <summary>
        /// Raised through each association control's Change event; CreateAnAssociationControl
        /// subscribes the delegate held here at creation time.
        /// </summary>
        public event EventHandler AssociationChanged;
        /// <summary>
        /// Controls keyed by association type guid, filled as controls are built; the forward and
        /// data class collections are also handed to every control by
        /// UpdateControlDependenciesList, while the reverse collection is only bound.
        /// </summary>
        public AssociationTypeEditControlCollection AssociationTypeControls { get; protected set; }

        public AssociationTypeEditControlCollection ReverseAssociationTypeControls {
            get;
            protected set;
        }
        public DataClassEditControlCollection DataClassControls { get; protected set; }

        /// <summary>
        /// Both filters default to inclusive, which only matters once a filter list is set, and
        /// DefaultValues starts as an empty collection rather than null.
        /// </summary>
        public ResourceDetailsEditCtrl() {
            AssociationFilterInclusive = true;
            DataClassFilterInclusive = true;
            DefaultValues = new NameValueCollection();
        }
        #endregion

        #region exCONTROL CREATION xXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX

        protected override void CreateChildControls() {
            // Clearing first lets the hierarchy be rebuilt from scratch; flagging
            // ChildControlsCreated stops EnsureChildControls from building the children again.
            Controls.Clear();
            base.CreateChildControls();
            CreateControlHierarchy();
            ChildControlsCreated = true;
        }
        /// <summary>
        /// Both panels are recreated on each CreateControlHierarchy call; every data class and
        /// association control goes into attributeControls, and PagePlaceHolder is added first so
        /// it comes before them in the control tree.
        /// </summary>
        protected Panel PagePlaceHolder;
        protected Panel attributeControls;

        private void PopulateInitialControls() {
            PagePlaceHolder = new Panel {
                ID = "PagePlaceHolder"
            };
            attributeControls = new Panel {
                ID = "attributeControls"
            };
            Controls.Add(PagePlaceHolder);
            Controls.Add(attributeControls); 
        }

        /// <summary>
        /// this method will create all the layers and proper container and other controls.
        /// </summary>
        private void CreateControlHierarchy() {
            // The panels must exist before any control factory runs, because
            // CreateControlForDataClass and CreateAnAssociationControl add their output to
            // attributeControls.
            PopulateInitialControls();

            //Only an existent resource can set the edit state...
            if (ResourceItemGuid != Guid.Empty) {
                // An item guid means editing an existing resource; with only a type guid a new one
                // is being created, and with neither the state is left as it was.
                _editState = EditState.EditMode;
            }
            else if (ResourceTypeGuid != Guid.Empty) {
                _editState = EditState.CreateMode;
            }

            // Without a resolvable type no collections are created, so DataClassControls and the
            // association collections stay null; BindControls and UpdateControlDependenciesList
            // both allow for that.
            if(ResourceTypeItem!=null)
            {
                DataClassControls = new DataClassEditControlCollection();
                AssociationTypeControls = new AssociationTypeEditControlCollection();
                ReverseAssociationTypeControls = new AssociationTypeEditControlCollection();

                // Create the attribute controls for this resource type                
                CreateControlsFromEditFilter();

                // Runs after all controls exist so every control receives the complete
                // collections.
                UpdateControlDependenciesList();

            }
        }

        /// <summary>
        /// Get Mandatory Dataclasses and check if thay are NULL then add it in Mandatory list
        /// </summary>
        /// <param name="mandatoryEntries"></param>
        public void GetMandatoryDataclasses(Dictionary<EntryKey, string> mandatoryEntries) {

            // ResourceKeys maps a key name to a type key guid; each key is loaded to find the data
            // class holding it, and that data class becomes mandatory.
            var mandatoryResourceKeys = ResourceTypeItem.ResourceKeys;

            // get the mandatory ResourceKeys from resourcekey Collections and add them to the mandatory dictionary
            foreach (
                var resourceKey in
                    mandatoryResourceKeys.Keys.Cast<string>().Select(
                        keyName => Item.GetItem((Guid)mandatoryResourceKeys[keyName], ItemLoadFlags.CachedWithAttachments) as ResourceTypeKey)) {
                var entryKey = new EntryKey(resourceKey.DataClassGuid, EditFilter.Entry.DataType.DataClass);
                // The first name recorded for a guid and kind is kept, because
                // EntryKeyEqualityComparer matches on guid and kind alone; later sources only add
                // what is missing.
                if (!mandatoryEntries.ContainsKey(entryKey))
                    mandatoryEntries.Add(entryKey, Item.GetName(resourceKey.DataClassGuid));
            }

            // get the foreign key fields
            var foreignKeys = DataAccessLayer<ResourceDetailsEditCtrlDAL>.Instance.spCMDB_GetDataClassForeignKeys(ResourceTypeGuid);
            // Three stored procedure results, each a list of data class rows for this type, are
            // merged in the same way.
            ConvertDataClassRowsToEntries(foreignKeys, mandatoryEntries);

            // get the item reference id fields
            var itemRefKeys = DataAccessLayer<ResourceDetailsEditCtrlDAL>.Instance.spCMDB_GetDataClassItemReference(ResourceTypeGuid);
            ConvertDataClassRowsToEntries(itemRefKeys, mandatoryEntries);

            // get the not null columns from dataclasses of the resource type
            var notNullColumns = DataAccessLayer<ResourceDetailsEditCtrlDAL>.Instance.spCMDB_GetResourceTypeDataClassWithNotNullColumns(ResourceTypeGuid);
            ConvertDataClassRowsToEntries(notNullColumns, mandatoryEntries);
        }

        /// <summary>
        /// Get Mandatory Associations and check if thay are set as 1 Or more, then add it in Mandatory list
        /// </summary>
        /// <param name="mandatoryEntries"></param>
        public void GetMandatoryAssociations(Dictionary<EntryKey, string> mandatoryEntries) {
            // The boolean selects forward (true) or reverse (false) association types; only
            // editable ones are checked, since CheckMandatoryAssociation casts to
            // EditableResourceAssociationType.
            var forwardAssocCollection = ResourceAssociationType.GetResourceAssociationTypes(ResourceTypeGuid, true);
            var reverseAssocCollection = ResourceAssociationType.GetResourceAssociationTypes(ResourceTypeGuid, false);

            foreach (var item in forwardAssocCollection.OfType<EditableResourceAssociationType>()) {
                CheckMandatoryAssociation(item, mandatoryEntries, true);
            }

            foreach (var item in reverseAssocCollection.OfType<EditableResourceAssociationType>()) {
                CheckMandatoryAssociation(item, mandatoryEntries, false);
            }
        }

        public void CheckMandatoryAssociation(Item item, Dictionary<EntryKey, string> mandatoryEntries, bool isforward) {
            var assocType = (EditableResourceAssociationType)item;
            var isMandatory = false;
            
            // A forward association is mandatory when at least one target is required; a reverse
            // one when at most one is allowed. Example: forward minimum 1 is mandatory, forward
            // minimum 0 is not; reverse maximum 1 is mandatory, reverse maximum 3 is not.
            if ( isforward && assocType.MinimumCardinality >= 1 ) {
                isMandatory = true;
            }
            else if (!isforward && assocType.MaximumCardinality == 1) {
                isMandatory = true;
            }
            if (isMandatory) {
                var dataType = isforward ? EditFilter.Entry.DataType.ForwardAssociation : EditFilter.Entry.DataType.ReverseAssociation;
                var entry = new EntryKey(assocType.Guid, dataType);
                // Forward entries are named by the type's name and reverse entries by its reverse
                // display name.
                var name = isforward ? assocType.Name : assocType.ReverseDisplayName;
                if (!mandatoryEntries.ContainsKey(entry))
                    mandatoryEntries.Add(entry, name);
            }            
        }
        /// <summary>
        /// convert a DataclassRow list to the mandatory entries list
        /// </summary>
        /// <param name="dataRows"></param>
        /// <param name="mandatoryEntries"></param>
        public static void ConvertDataClassRowsToEntries(List<MandatoryDataClassRow> dataRows, Dictionary<EntryKey, string> mandatoryEntries) {
            // Rows whose data class guid is already present are skipped, so a data class returned
            // by several queries yields one entry.
            if (dataRows.Count > 0) {
                foreach (var dataRow in dataRows) {
                    var entryKey = new EntryKey(dataRow.dataclassguid, EditFilter.Entry.DataType.DataClass);
                    if (!mandatoryEntries.ContainsKey(entryKey))
                        mandatoryEntries.Add(entryKey, dataRow.Name);
                }
            }
        }

        /// <summary>
        /// Create the controls needed for the filter specified. This creates the controls and places it on the controls dictionaries.
        /// It also adds the control on the controls list. This is based on the default.
        /// </summary>        
        protected virtual void CreateControlsFromEditFilter() {
            // A caller-chosen filter is used as is; without one the show-all filter for the type
            // is used and its entries are later created in name order.
            var editFilter = SelectedEditFilter;
            var addMandatory = false;

            if (editFilter == null) {
                editFilter = EditFilterFactory.GetShowAllFilter(ResourceTypeItem);
                addMandatory = true;
            }

            var mandatoryEntries = new Dictionary<EntryKey, string>(new EntryKeyEqualityComparer());
            //Add Mendatory dataclass and Associations in mandatoryList when resourceItem is in create mode 
            if (!addMandatory && CurrentEditState == EditState.CreateMode) {
                GetMandatoryDataclasses(mandatoryEntries);
                GetMandatoryAssociations(mandatoryEntries);               
            }

            // Filter the edit views by what the user can view
            var editFilterItems = GetItemsFilteredForSecurityAndType(editFilter, mandatoryEntries);

            //Now populate the resource type controls
            ResourceAssociationsCollection forwardAssociationsCollections = null;
            ResourceAssociationsCollection reverseAssociationsCollections = null;
            // Existing associations exist only for a loaded resource; parent associations feed
            // forward controls and child associations feed reverse controls, and for a new
            // resource both stay null.
            if (ResourceItem != null) {
                forwardAssociationsCollections = ResourceItem.Data.ParentResourceAssociations;
                reverseAssociationsCollections = ResourceItem.Data.ChildResourceAssociations;
            }

            // Checked once here and passed down so every data class control knows whether saved
            // presentation state can be restored.
            var bDataClassPresentationSupported = ResourceTypeItem.DataClasses.Contains(new Guid(DataclassPresentationDc));

            // if we are adding the mendatory Dataclass or Associations then we need to sort 
            if (addMandatory) {
                // SortedDictionary orders entries by name with the default string comparer; Add
                // throws ArgumentException on a repeated name, so when two entries share a name
                // only the first is created and the second is logged and dropped.
                var sortedFilterEntries = new SortedDictionary<string, EditFilter.Entry>();
                foreach (var e in editFilterItems.Keys) {
                    try {
                        sortedFilterEntries.Add(e.Name, e);
                    }
                    catch (ArgumentException exception) {
                        Logger.LogInfoToBrarezaLog($"SUPPRESSED: Sorting the filter entries failed. {exception.Message}");
                    }
                }
                foreach (var item in sortedFilterEntries.Keys.Select(name => sortedFilterEntries[name])) {
                    CreateAppropriateControl(item, editFilterItems, forwardAssociationsCollections, reverseAssociationsCollections, bDataClassPresentationSupported);
                }
            }
            else {
                // Caller-chosen filters are built in the dictionary's enumeration order, not
                // sorted.
                foreach (var entry in editFilterItems.Keys) {
                    CreateAppropriateControl(entry, editFilterItems, forwardAssociationsCollections, reverseAssociationsCollections, bDataClassPresentationSupported);
                }
            }
        }
        /// <summary>
        /// The accounting information data class control when one was built, otherwise null; it is
        /// set during control creation, so it is only meaningful after child controls exist.
        /// </summary>
        public WebControl AccountingInformation { get { return m_accountingInformation; } }

        private WebControl m_accountingInformation;

        public Dictionary<EditFilter.Entry, IItem> GetItemsFilteredForSecurityAndType(EditFilter editFilter, Dictionary<EntryKey, string> mandatoryEntries) {
            // Keys compare by name, item guid and kind through EntryEqualityComparer, so a
            // repeated filter entry is added once.
            var editViews = new Dictionary<EditFilter.Entry, IItem>(editFilter.Count, new EntryEqualityComparer());

            var dataclasses = ResourceTypeItem.DataClasses;
            // Association types valid for this resource type, forward and reverse; an entry whose
            // guid is not in the list for its kind, or whose kind matches none of the three, is
            // dropped.
            var forwardAssocs = ResourceAssociationType.GetAssociationTypesForResourceType(ResourceTypeGuid, true, true);
            var reverseAssocs = ResourceAssociationType.GetAssociationTypesForResourceType(ResourceTypeGuid, true, false);

            foreach (var entry in editFilter) {
                GuidCollection filteredTypeItems = null;

                if (entry.Type == EditFilter.Entry.DataType.DataClass) {
                    filteredTypeItems = dataclasses;
                } else if (entry.Type == EditFilter.Entry.DataType.ForwardAssociation) {
                    filteredTypeItems = forwardAssocs;
                } else if (entry.Type == EditFilter.Entry.DataType.ReverseAssociation) {
                    filteredTypeItems = reverseAssocs;
                }

                var canShowItem = (filteredTypeItems != null && filteredTypeItems.Contains(entry.ItemGuid));

                if (canShowItem) {
                    // Items that fail to load are skipped, so every value in the result is
                    // non-null.
                    IItem item = Item.GetItem(entry.ItemGuid, ItemLoadFlags.CachedWithAttachments);                                           
                    if ((item != null)  && (!editViews.ContainsKey(entry))) {
                        editViews.Add(entry, item);
                    }
                }
            }

            // Add mandatory attributes, ones that are required but user didn't specify
            foreach (var attribKey in mandatoryEntries.Keys) {
                // Mandatory entries bypass the type membership check and are added only when no
                // equal entry exists; an empty guid or an item that fails to load is skipped.
                var entry = new EditFilter.Entry(attribKey.EntryGuid, mandatoryEntries[attribKey], attribKey.DataType);
                if (!editViews.ContainsKey(entry)) {
                    IItem item = null;

                    if (entry.ItemGuid != Guid.Empty) {
                        item = Item.GetItem(entry.ItemGuid, ItemLoadFlags.CachedWithAttachments);
                    }

                    if (item != null) {
                        editViews.Add(entry, item);
                    }
                }
            }
            return editViews;
        }

        /// <summary>
        /// Based upon the type coming in, it will create a dataclass control, forward or reverse association controls
        /// </summary>
        /// <param name="editView"></param>
        /// <param name="filteredViewItems"></param>
        /// <param name="forwardAssociationsCollections"></param>
        /// <param name="reverseAssociationsCollections"></param>
        /// <param name="bDataClassPresentationSupported"></param>
        /// <returns></returns>
        protected Control CreateAppropriateControl(EditFilter.Entry editView, Dictionary<EditFilter.Entry, IItem> filteredViewItems, ResourceAssociationsCollection forwardAssociationsCollections, ResourceAssociationsCollection reverseAssociationsCollections,  bool bDataClassPresentationSupported) {
            // The item is cast by kind, so a forward or reverse entry must map to a
            // ResourceAssociationType and a data class entry to a ResourceDataClass; each factory
            // may return null when the item is filtered out or not editable.
            switch (editView.Type) {
                case EditFilter.Entry.DataType.ForwardAssociation:                                                 
                                   return (Control)CreateAnAssociationControl((ResourceAssociationType)filteredViewItems[editView], false, forwardAssociationsCollections);                    
                case EditFilter.Entry.DataType.ReverseAssociation:
                    return (Control)CreateAnAssociationControl((ResourceAssociationType)filteredViewItems[editView], true, reverseAssociationsCollections);                    
                case EditFilter.Entry.DataType.DataClass:
                    return (Control)CreateControlForDataClass((ResourceDataClass)filteredViewItems[editView], bDataClassPresentationSupported);
                default:
                    return null;
            }
        }

        protected virtual IDataClassEditControl CreateControlForDataClass(ResourceDataClass dcItem, bool bDataClassPresentationSupported) {
            var guid = dcItem.Guid;

            //if the item is not within the filtered set, return..
            if (DataClassFilter != null) {
                // Example with DataClassFilter {A}: inclusive true builds A and skips B; inclusive
                // false skips A and builds B. A null filter skips this test entirely.
                bool isFilteredOut = DataClassFilter.Contains(guid);
                if ((isFilteredOut && (!DataClassFilterInclusive))
                    || ((!isFilteredOut) && DataClassFilterInclusive)) {
                    return null;
                }
            }

            //if it is set to hide in this resource detailsedit ctrl return null...
            if (ResourceTypeItem.Presentation.DataClassesHiddenForEdit.Contains(guid)) {
                return null;
            }

            //if the dataclass is not user editable return..
            if (!dcItem.UserEditable) {
                return null;
            }

            //if they can't read the dataclass, return null...
            if (!dcItem.CheckPermission(SecurityPermissionConstant.DataClassRead)) {
                return null;
            }

            //If it has been deleted, skip it.
            if ((dcItem.ItemAttributes & ItemAttributes.ItemDeleted) != 0) {
                return null;
            }            

            try {
                //if the user doesn't have modify permission, but have read permission, then make it read only...
                bool setReadOnly = !dcItem.CheckPermission(SecurityPermissionConstant.DataClassWrite);

                Guid guidEditorClass = Guid.Empty;

                // Check if the control to edit is overridden in the Editor Class attribute
                var presentation = dcItem.GetDataClassPresentation(null);
                if (presentation != null) {
                    guidEditorClass = presentation.EditControlClassGuid;
                }
                
                Guid guidInstanceClass;

                if (guidEditorClass != Guid.Empty) {
                    guidInstanceClass = guidEditorClass;
                }
                else if (dcItem.MultiRow) {
                    guidInstanceClass = typeof (MultiRowDataClassControl).GUID;
                }
                else {
                    guidInstanceClass = typeof (SingleRowDataClassControl).GUID;
                }
                IDataClassEditControl dcCtrl = null;
                try {
                    dcCtrl = (IDataClassEditControl) ClassActivator.CreateInstance(guidInstanceClass);
                    // Only editable data classes are attached to the control; for any other data
                    // class the new control is returned as is, without being placed on the page or
                    // registered in DataClassControls.
                    if (dcItem.GetType() == typeof(EditableResourceDataClass) || dcItem.GetType().IsSubclassOf(typeof(EditableResourceDataClass))) {
                        dcCtrl.ResourceDataClass = (EditableResourceDataClass)dcItem;                        
                    }
                    else {
                        return dcCtrl;
                    }                    
                }
                catch (Exception ex) {
                    // A creation failure is logged and not rethrown, leaving dcCtrl null so this
                    // data class is skipped instead of aborting the page.
                    EventLog.ReportException("Failed to create control for dataclass. " + ex.Message, ex);
                }
                if (dcCtrl == null) {
                    return dcCtrl;
                }
                dcCtrl.ResourceItem = ResourceItem;
                // Read-only when the user lacks write permission on the data class or when the
                // whole editor is read-only.
                dcCtrl.ReadOnly = setReadOnly || ReadOnly;

                // If the item is new or dataclass presentation isn't supported, we don't want to load the dataclass presentation because we 
                // would be loading the DC from ResourceItem instead of setting it to the default state. Force it by not sending in the DC.
                var persistPresentation = dcCtrl as IPersistPresentation;
                // Saved presentation state is applied only for an existing resource whose type
                // includes the presentation data class and whose control implements
                // IPersistPresentation; the first row for this data class wins.
                if (bDataClassPresentationSupported && persistPresentation != null  && ResourceItem != null) {
                    DataTable dt = ResourceItem.Data.Tables[new Guid(DataclassPresentationDc)];
                    foreach (DataRow row in dt.Rows) {
                        if (new Guid(row["DataClassGuid"].ToString()) == guid) {
                            persistPresentation.SetPresentationState(row["PresentationState"].ToString());
                            break;
                        }
                    }
                }

                // A later data class with the same name overwrites the earlier guid in the lookup.
                _dataClassKeyLookup[dcItem.Name] = dcItem.Guid;

                var webControl = dcCtrl as Control;
                // IDs use the first seven characters of the guid, e.g. 1234abcd-... gives
                // DataClass_1234abc, so the same data class gets the same ID on every request.
                webControl.ID = "DataClass_" + dcItem.Guid.ToString().Substring(0, 7);
                if (Base.SharedData.Guids.DataClass.AccountingInformation == dcItem.Guid)
                {
                    m_accountingInformation = webControl as WebControl;
                }

                // Added to the panel and registered under its guid; a second control for the same
                // guid replaces the dictionary entry while both stay in the panel.
                attributeControls.Controls.Add(webControl);
                DataClassControls[dcItem.Guid] = dcCtrl;
                return dcCtrl;
            }
            catch (Exception ex) {
                // Any other failure is rethrown with the data class guid and name, keeping the
                // original exception as the inner exception.
                throw new Exception(string.Format("createControlsForDataClasses Error: Guid={0}, Name={1}, OriginalError={2}", dcItem.Guid, dcItem.Name, ex.Message), ex);
            }
        }

        /// <summary>
        /// set the values or defaults on each dataclass edit control
        /// </summary>
        protected virtual void SetDataClassValues() {
            // If this page has a status panel to the side, we use it to render any dataclass data errors
            var page = Page as ICommandButtonStatusPage;
            // Errors reach a status panel only when the page implements ICommandButtonStatusPage;
            // every caught error is also written to the event log.
            StatusPanelControl statusPanel = null;
            if (page != null) {
                statusPanel = page.GetCommandButtonStatusControl();
            }
            // Loads all of the type's data classes once so each control's data class can be looked
            // up by its guid key.
            var dataClassCollection = Item.GetItems(ResourceTypeItem.DataClasses, ItemLoadFlags.CachedWithAttachments);
            foreach (DictionaryEntry kvp in DataClassControls) {
                var dataClass = (ResourceDataClass)dataClassCollection[(Guid)kvp.Key];
                var dcCtrl = (IDataClassEditControl)kvp.Value;

                if (ResourceItem != null) {
                    // If general load - just assign the table to the control
                    try {
                        // For an existing resource the control gets the resource's table for its
                        // data class; a bad value in one control is reported as a warning and the
                        // loop moves on to the next control.
                        dcCtrl.AttribValues = ResourceItem.Data.Tables[dataClass.DataTableName];
                    }
                    catch (DropdownListAttributeControl.ValNotInDropDownListException ex) {
                        if (statusPanel != null) {
                            statusPanel.AddMessage(string.Format("{0}: {1}", dataClass.Name, ex.Message, dataClass.Name), StatusType.Warning);
                        }
                        EventLog.ReportException("Attempt to set the value of a static list drop dropdown failed because desired value did not match staticlist options", ex);
                    }
                    catch (DateTimeNullableCtrl.InvalidDateTimeRangeException ex) {

                        if (statusPanel != null) {

                            statusPanel.AddMessage(string.Format(resMgr.GetString("errmsg_InvalidDateTime"), dataClass.Name, ex.Message), StatusType.Warning);
                        }
                        EventLog.ReportException(string.Format("Data class '{0}' contains invalid date time value.", dataClass.InvariantName), ex);
                    }
                    catch (Exception ex) {
                        if (statusPanel != null) {
                            statusPanel.AddMessage(string.Format(resMgr.GetString("errmsg_Exception"), dataClass.Name, ex.Message), StatusType.Warning);
                        }
                        EventLog.ReportException(string.Format("Data class '{0}' contains invalid data.", dataClass.InvariantName), ex);
                    }
                }
                else {
                    // Implying DataClass items do not exist yet
                    NameValueCollection defaults = new NameValueCollection(DefaultValues);
                    List<string> keysLower = defaults.Cast<String>().Select(key => key.ToLower()).ToList();

                    var dcPresentation = dataClass.GetDataClassPresentation(null);

                    // Generated defaults are produced only for editable single-row data classes
                    // that have attributes and a presentation; otherwise the control's
                    // DefaultValues is left untouched.
                    if (!ReadOnly && !dcCtrl.ReadOnly && !dataClass.MultiRow && (dataClass.Attributes != null) && dcPresentation != null) {
                        IEnumerable<DataClassAttribute> attribs = dataClass.Attributes.Cast<DataClassAttribute>();
                        IEnumerable<DataClassColumnPresentation> presentations = attribs.Select(dca => dcPresentation.GetDataClassColumnPresentation(dca.columnName));

                        foreach (var dccp in presentations) {
                            if (dccp != null && dccp.AutoGenerate) {
                                // A column is generated only if the caller gave no value under
                                // DataClassName.Column, DataClassGuid.Column or Column alone,
                                // compared in lower case. Example: a default keyed asset.SERIAL
                                // suppresses generation for column Serial of data class Asset.
                                if (!keysLower.Contains(string.Format("{0}.{1}", dataClass.Name, dccp.ColumnName).ToLower()) &&
                                    !keysLower.Contains(string.Format("{0}.{1}", dataClass.Guid, dccp.ColumnName).ToLower()) &&
                                    !keysLower.Contains(dccp.ColumnName.ToLower())) {
                                    var val = dccp.GetAutoGenerateValue(ResourceTypeItem.Guid);
                                    // Null or empty generated values add no key.
                                    if (val != null && val != string.Empty) {
                                        defaults.Add(dccp.ColumnName, val);
                                    }
                                }
                            }
                        }
                        dcCtrl.DefaultValues = defaults;
                    }
                }
            }
        }

        private bool CanEditAssociationType(ResourceAssociationType assocType) {
            //if the item is not within the filtered set, return..
            if (AssociationFilter != null) {
                var isFilteredOut = AssociationFilter.Contains(assocType.Guid);
                if ((isFilteredOut && (!AssociationFilterInclusive))
                    || ((!isFilteredOut) && AssociationFilterInclusive)) {
                    return false;
                }
            }

            if (assocType == null || !assocType.IsUserEditable) {
                return false;
            }

            //if they can't read the resource association, return false...
            if (!assocType.CheckPermission(SecurityPermissionConstant.ResourceAssociationRead)) {
                return false;
            }

            //if it has been deleted, it can't be edited.
            if ((assocType.ItemAttributes & ItemAttributes.ItemDeleted) != 0) {
                return false;
            }

            return true;
        }

        public static Guid GetEditControlClassForAssociationsType(EditableResourceAssociationType assocTypeEdit, bool isReverse) {
            // Returns Guid.Empty when no control class applies, and CreateAnAssociationControl
            // then builds nothing for that association.
            var guidEditControlClass = Guid.Empty;

            if (!isReverse) {

                // Check if the control to edit is overridden in the Editor Class attribute
                if (assocTypeEdit.EditControlClassGuid != Guid.Empty) {
                    guidEditControlClass = assocTypeEdit.EditControlClassGuid;
                }
                // If we are using the generic control, allow it to use the default model instead of overriding it.
                else if (((assocTypeEdit.ItemAttributes & ItemAttributes.BuiltInItem) != 0) && (((assocTypeEdit.ItemAttributes & (ItemAttributes.SystemItem | ItemAttributes.ReadOnlyItem)) != 0))) {
                    guidEditControlClass = typeof (GenericResourceAssociationEditControl).GUID;
                }
            }
            else {
                // Reverse associations get a control only when the type names a reverse edit
                // control class.
                if (assocTypeEdit.ReverseEditControlClassGuid != Guid.Empty) {
                    guidEditControlClass = assocTypeEdit.ReverseEditControlClassGuid;
                }
            }
            return guidEditControlClass;
        }


        protected virtual IAssociationTypeEditControl CreateAnAssociationControl(ResourceAssociationType assocType, bool isReverse, ResourceAssociationsCollection associationsCollections) {
            if (!CanEditAssociationType(assocType)) {
                return null;
            }

            try {
                // Missing write permission makes the control read-only; the asset status
                // association below is the one exception.
                bool setReadOnly = !assocType.CheckPermission(SecurityPermissionConstant.ResourceAssociationWrite);

                var assocTypeEdit = assocType as EditableResourceAssociationType;
                // Only editable association types carry the control class guids, so other types
                // produce no control.
                if (null == assocTypeEdit) {
                    return null;
                }
                var guidEditControlClass = GetEditControlClassForAssociationsType(assocTypeEdit, isReverse);
                IAssociationTypeEditControl assockTypeEditCtrl = null;
                try {                     
                    if (guidEditControlClass != Guid.Empty) {
                        assockTypeEditCtrl = (IAssociationTypeEditControl) ClassActivator.CreateInstance(guidEditControlClass);
                    }
                }
                catch (Exception ex) {
                    EventLog.ReportException("Failed to create association control. " + ex.Message, ex);
                }
                if (assockTypeEditCtrl == null) {
                    return assockTypeEditCtrl;
                }
                // Asset status stays editable even when the user lacks write permission or the
                // whole editor is read-only.
                if (assocType.Guid.Equals(Base.SharedData.Guids.Association.AssetStatus)) {
                    assockTypeEditCtrl.ReadOnly = false;
                }
                else {
                    assockTypeEditCtrl.ReadOnly = setReadOnly || ReadOnly;
                }
                assockTypeEditCtrl.ResourceItem = ResourceItem;
                assockTypeEditCtrl.ResourceAssociationType = assocType;
                // Subscribes the invocation list AssociationChanged holds right now; handlers
                // added to AssociationChanged afterwards are not called by this control.
                assockTypeEditCtrl.Change += AssociationChanged;

                var assocTypeControl = assockTypeEditCtrl as Control;
                // IDs take the first seven guid characters, e.g. Assoc_1234abc; a reverse control
                // gets _rev appended so forward and reverse controls for the same type get
                // different IDs.
                assocTypeControl.ID = "Assoc_" + assocType.Guid.ToString().Substring(0, 7);

                // For specialized reverse associations, ensure the control is capable of an accurate rendering and a reverse association.
                if (isReverse) {
                    // A reverse control is shown only when it implements
                    // ISpecialisedReverseAssociationEditControl and is told it works in reverse;
                    // other reverse controls are still added, registered and bound, but hidden.
                    if (assocTypeControl is ISpecialisedReverseAssociationEditControl) {
                        var reverseControl = assocTypeControl as ISpecialisedReverseAssociationEditControl;
                        if (reverseControl != null) {
                            reverseControl.IsReverseAssociation = true;
                            assocTypeControl = (Control) reverseControl;
                            assocTypeControl.ID = assocTypeControl.ID + "_rev";
                        }
                    }
                    else {
                        // We don't want to see raw reverse associations.
                        assocTypeControl.Visible = false;
                    }
                }

                attributeControls.Controls.Add(assocTypeControl);
                // Forward and reverse controls live in separate collections keyed by the same
                // association type guid.
                if (!isReverse) {
                    AssociationTypeControls[assocType.Guid] = assockTypeEditCtrl;
                }
                else {
                    ReverseAssociationTypeControls[assocType.Guid] = assockTypeEditCtrl;
                }

                // An existing resource with associations of this type gets them as a list;
                // otherwise, including an existing resource without such associations, the
                // caller's defaults are passed instead.
                if (associationsCollections != null && ResourceItem != null 
                    && associationsCollections[assocType.Guid] != null) {
                    assockTypeEditCtrl.AssociationsList = associationsCollections[assocType.Guid].Resources.ToList();
                }
                else if (DefaultValues != null) {
                    assockTypeEditCtrl.DefaultAssociations = DefaultValues;
                }
                return assockTypeEditCtrl;
            }
            catch (Exception ex) {
                // Wraps any failure with the association type guid and name, keeping the original
                // as inner exception.
                throw new Exception(string.Format("createControlsForAssociationTypes Error: Guid={0}, Name={1}, OriginalError={2}", assocType.Guid, Item.GetName(assocType.Guid), ex.Message), ex);
            }
        }

        #endregion

        #region eEVENTS

        protected override void OnPreRender(EventArgs e) {
            // Rendering without a resolvable type fails here, before any script is registered.
            if (ResourceTypeItem == null) {
                throw new AeXException("ResourceTypeItem not set");
            }

            // Registers the name to guid map collected during control creation, with an empty
            // resource guid in create mode.
            _dataClassKeyLookup.RegisterScript(Page, ResourceItem != null ? ResourceItem.Guid : Guid.Empty, ResourceTypeItem.Guid);

            // Emits the localized strings to the page under the script name ECR_LocStr.
            EditControlHelper.JavaScriptRenderResourceStringsNVC(resMgr, this.Page, "ECR_LocStr");
            base.OnPreRender(e);
        }

        #endregion

        #region fFUCTIONS

        private void UpdateControlDependenciesList() {

            if (DataClassControls != null) {
                // Every data class control and forward association control gets the same
                // collection instances, so each can reach the others; reverse association controls
                // are not wired.
                foreach (IDataClassEditControl dcCtrl in DataClassControls.Values) {
                    dcCtrl.AssociationTypeEditControlCollection = AssociationTypeControls;
                    dcCtrl.DataClassEditControlCollection = DataClassControls;
                }
            }

            if (AssociationTypeControls != null) {
                foreach (IAssociationTypeEditControl assocType in AssociationTypeControls.Values) {

                    assocType.AssociationTypeEditControlCollection = AssociationTypeControls;
                    assocType.DataClassEditControlCollection = DataClassControls;
                }
            }

        }
        #endregion

        #region DataBinding

        /// <summary>
        /// bind all the controls to the page
        /// </summary>        
        protected virtual void BindControls(IDictionary controlDictionary) {
            // A null collection, as left when no type was resolved, binds nothing.
            if (controlDictionary == null)
                return;

            foreach (DictionaryEntry kvp in controlDictionary) {
                try {
                    var childControl = (Control)kvp.Value;
                    childControl.DataBind();
                }
                catch (Exception ex) {
                    // The first failing control stops binding; its key guid goes into the
                    // localized message and the original exception is kept as inner exception.
                    throw new AeXException(String.Format(resMgr.ERRMSG_DATABIND_FAILED_RA, (Guid)kvp.Key), ex);
                }
            }
        }
        /// <summary>
        /// This binds all controls to the page.
        /// </summary>
        protected virtual void BindAllControls() {
            // Association controls are bound before data class controls.
            BindControls(AssociationTypeControls);
            BindControls(ReverseAssociationTypeControls);
            BindControls(DataClassControls);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// rebuild and bind all the child controls
        /// </summary>
        public override void DataBind() {
            // Raises the DataBinding event without calling base.DataBind, then rebuilds from
            // scratch: old children and their view state are discarded, tracking is switched on,
            // and the hierarchy is recreated from the current properties.
            base.OnDataBinding(EventArgs.Empty);
            Controls.Clear();

            if (HasChildViewState) {
                ClearChildViewState();
            }
            if (!IsTrackingViewState) {
                TrackViewState();
            }
            CreateControlHierarchy();
            // Uses the field, which CreateControlHierarchy loads through ResourceTypeItem whenever
            // a type guid is known, so values are set only when controls were created.
            if (_resourceTypeItem != null) {
                SetDataClassValues();
            }         
            this.BindAllControls();
            // Marks children as created so EnsureChildControls does not run CreateChildControls
            // and wipe the freshly bound controls.
            ChildControlsCreated = true;
        }

        /// <summary>
        /// Loads product guid, folder guid, and resource item guid from ViewState
        /// For Control State = All / Update Panel
        /// </summary>
        /// <param name="savedState"></param>
        protected override void LoadViewState(object savedState) {
            // The unboxing casts need every key that SaveViewState writes; ResourceTypeGuid is
            // restored before ResourceItemGuid, whose setter switches to create mode for an empty
            // guid.
            base.LoadViewState(savedState);
            ProductGuid = (Guid)ViewState[ProductGuidViewState];
            FolderGuid = (Guid)ViewState[FolderGuidViewState];
            ResourceTypeGuid = (Guid)ViewState[ResourceTypeGuidViewState];
            ResourceItemGuid = (Guid)ViewState[ResourceItemGuidViewState];
            _readOnly = (bool)ViewState[ReadOnlyViewState];
            DefaultValues = (NameValueCollection)ViewState[DefaultValuesViewState];
            // SummaryUrl was saved through its getter, so a URL resolved from the query string or
            // the item becomes an explicit value from here on.
            SummaryUrl = (string)ViewState[SummaryUrlViewState];
            DataClassFilter = (GuidCollection) ViewState[DataclassFilterViewState];
            DataClassFilterInclusive = (bool) ViewState[DataclassFilterInclusiveViewState];
            AssociationFilter = (GuidCollection) ViewState[AssociationFilterViewState];
            AssociationFilterInclusive = (bool) ViewState[AssociationFilterInclusiveViewState];

            // The filter is stored as XML and rebuilt with the EditFilter constructor; without a
            // stored value the current SelectedEditFilter stays.
            var selectedView = (string) ViewState[SelectedEditViewViewState];
            if (selectedView != null) {
                SelectedEditFilter = new EditFilter(selectedView, true);                
            }            
            // Children are built only after all settings are restored, so the rebuilt hierarchy
            // matches the one that produced the posted view state.
            EnsureChildControls();
        }

        /// <summary>
        /// Saves the ViewState in the windows request lifecycle.
        /// For Control State = All / Update Panel
        /// </summary>
        /// <returns></returns>
        protected override object SaveViewState() {
            // Values go through the public getters, so query string and lazily resolved values for
            // product, folder, type, item and summary URL are persisted as explicit values.
            ViewState[ProductGuidViewState] = ProductGuid;
            ViewState[FolderGuidViewState] = FolderGuid;
            ViewState[ResourceTypeGuidViewState] = ResourceTypeGuid;
            ViewState[ResourceItemGuidViewState] = ResourceItemGuid;
            // The raw field is saved rather than the ReadOnly property, so the access-derived
            // value is recomputed each request instead of being stored as an explicit setting.
            ViewState[ReadOnlyViewState] = _readOnly;
            ViewState[DefaultValuesViewState] = DefaultValues;
            ViewState[SummaryUrlViewState] = SummaryUrl;
            ViewState[DataclassFilterViewState] = DataClassFilter;
            ViewState[DataclassFilterInclusiveViewState] = DataClassFilterInclusive;
            ViewState[AssociationFilterViewState] = AssociationFilter;
            ViewState[AssociationFilterInclusiveViewState] = AssociationFilterInclusive;

            // Only a non-null filter is stored; LoadViewState checks for null before parsing.
            if (SelectedEditFilter != null) {
                ViewState[SelectedEditViewViewState] = SelectedEditFilter.ToXmlString();
            }
            return base.SaveViewState();
        }
        #endregion

        private class UrlConstants {
            public const string resourcetypeguid = "resourcetypeguid";
            public const string itemguid = "itemguid";
        }

        [Guid("F3988CFB-0E47-43e5-BEAC-C9BC540EF384")]
        protected class ResourceDetailsEditCtrlStrings : BrarezaResourceManager {
            public ResourceDetailsEditCtrlStrings() : base(typeof(ResourceDetailsEditCtrl)) {}

            public string ERRMSG_NO_READ_ACCESS {
                get { return GetString("pageStringLocalization1.ls.errmsg_no_read_access"); }
            }

            public string ERRMSG_NO_WRITE_ACCESS {
                get { return GetString("pageStringLocalization1.ls.errmsg_no_write_access"); }
            }

            public string ERRMSG_RESASSOC_TOO_FEW {
                get { return GetString("pageStringLocalization1.ls.errmsg_resassoc_too_few"); }
            }

            public string ERRMSG_RESASSOC_TOO_MANY {
                get { return GetString("pageStringLocalization1.ls.errmsg_resassoc_too_many"); }
            }

            public string ERRMSG_DATABIND_FAILED_RA {
                get { return GetString("pageStringLocalization1.ls.errmsg_databind_failed_ra"); }
            }

            public string TXTSTR_LOADING_SUMMARY {
                get { return GetString("pageStringLocalization1.ls.txtstr_loading_summary"); }
            }
        }
        /// <summary>
        /// Compares filter entries by name, item guid and kind, so entries for the same item under
        /// different names are distinct keys.
        /// </summary>
        public class EntryEqualityComparer: IEqualityComparer<EditFilter.Entry> {
        public bool Equals(EditFilter.Entry entry1, EditFilter.Entry entry2) {
                return (entry1.Name == entry2.Name && entry1.ItemGuid == entry2.ItemGuid && entry1.Type == entry2.Type);
            }

            public int GetHashCode(EditFilter.Entry entry) {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// Identifies a mandatory entry by item guid and kind only; the display name is kept as the
        /// dictionary value.
        /// </summary>
        public class EntryKey {
            public EntryKey(Guid g, EditFilter.Entry.DataType dt) {
                EntryGuid = g;
                DataType = dt;
            }

            public EditFilter.Entry.DataType DataType { get; set; }

            public Guid EntryGuid { get; set; }
        }

        /// <summary>
        /// Matches EntryKey by guid and kind, so sources that list the same data class collapse to
        /// one mandatory entry.
        /// </summary>
        public class EntryKeyEqualityComparer : IEqualityComparer<EntryKey> {
            public bool Equals(EntryKey x, EntryKey y) {
                return x.EntryGuid == y.EntryGuid && x.DataType == y.DataType;
            }

            public int GetHashCode(EntryKey obj) {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// UnBound is the zero value, so a new control starts unbound, and ResourceItemGuid treats
        /// that like edit mode when reading the query string.
        /// </summary>
        public enum EditState {
            UnBound = 0,
            CreateMode = 1,
            EditMode = 2,
        }

    }
}

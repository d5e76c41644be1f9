/*
 * Feeds an item picker grid for one resource type and reports data errors through events instead
 * of exceptions. PickerDataSelectorProviderWithErrorHandling creates a new
 * PickerDataSelectorGridProviderWithErrorHandling on each GridDataProvider read and relays that
 * provider's GridDataErrorOccurred to its own subscribers. The grid provider's GetGridData reads
 * optional rule conditions from FilterXml and returns one picker table. For the solution's
 * Resource type it loads hierarchy items and keeps those the user may read that pass every rule;
 * for other types it loads the barcode asset hierarchy tree. SelectorDataItem holds each item's
 * Guid and name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.WebControls;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.SMPIntegration.DAL;
using Guids_Solution = ValmeVel.Barcode.Base.SharedData.Guids;

namespace ValmeVel.SelectorProviders
{
    /// <summary>
    /// Simply a data selector provider to populate the grid 
    /// </summary>
    public class PickerDataSelectorProviderWithErrorHandling : ISelectorProvider
    {
        /// <summary>
        /// The resource type is handed to every grid provider this selector creates.
        /// </summary>
        private readonly Guid _resourceType = Guid.Empty;

        /// <summary>
        /// Moved under solution to limit access...
        /// </summary>
        /// <param name="resourceType"></param>
        internal PickerDataSelectorProviderWithErrorHandling(Guid resourceType)
        {
            _resourceType = resourceType;
        }

        public IFilterBuilderProvider FilterBuilderProvider
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Each read builds a fresh grid provider. Its errors reach this object's subscribers only
        /// through the handler attached here.
        /// </summary>
        public IGridProvider GridDataProvider
        {
            get
            {
                PickerDataSelectorGridProviderWithErrorHandling gridProvider = new PickerDataSelectorGridProviderWithErrorHandling(_resourceType);
                gridProvider.GridDataErrorOccurred += gridProvider_GridDataErrorOccurred;
                return gridProvider;
            }
        }

        public event EventHandler<GridDataErrorEventArgs> GridDataErrorOccurred;
        /// <summary>
        /// Re-raises the grid provider's error with this selector as the sender and the same event
        /// args. If nothing is subscribed, the error goes unreported.
        /// </summary>
        private void gridProvider_GridDataErrorOccurred(object sender, GridDataErrorEventArgs e)
        {
            if (GridDataErrorOccurred != null)
            {
                GridDataErrorOccurred(this, e);
            }
        }

        public IOpenSaveProvider OpenSaveDataProvider
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
        
        public ITreeViewProvider TreeDataProvider
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
    }

    /// <summary>
    /// Provides a grid based on the data provided by the resource manager
    /// </summary>
    public class PickerDataSelectorGridProviderWithErrorHandling : IGridProvider
    {
        /// <summary>
        /// Rebuilt from scratch by each GetGridData call.
        /// </summary>
        private List<SelectorDataItem> _dataItems;
        private readonly Guid _resourceType = Guid.Empty;

        /// <summary>
        /// Moved under solution to limit access...
        /// </summary>
        /// <param name="resourceType"></param>
        internal PickerDataSelectorGridProviderWithErrorHandling(Guid resourceType)
        {
            // An empty document has empty InnerXml, so GetGridData applies no rules until a filter
            // is loaded.
            FilterXml = new XmlDocument();
            _resourceType = resourceType;
        }

        public IMenuProvider ContextMenuDataProvider
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public XmlDocument FilterXml { get; set; }

        /// <summary>
        /// The id argument is ignored, so the result matches the parameterless overload.
        /// </summary>
        public DataSet GetGridData(string id)
        {
            return GetGridData();
        }

        /// <summary>
        /// Returns true when the operand is empty. Otherwise only the "Name" field maps to item
        /// data, so any other field is compared as an empty string. Only "equals" and "notequal"
        /// can pass, and any other operator gives false. For example, field Name, operator notequal
        /// and operand "Desk" against an item named "Chair" gives true.
        /// </summary>
        internal bool ItemPassesCondition(
            SelectorDataItem item,
            MyRuleCondition rc
            )
        {
            bool passes = false;
            string itemData = "";

            if (string.IsNullOrEmpty(rc.operand))
            {
                passes = true; // best we can do at this point
            }
            else // Handle some basic operators...
            {
                switch (rc.fieldName)
                {
                    case "Name":
                        itemData = item.Name;
                        break;
                }

                switch (rc.operatorType)
                {
                    case "equals":
                        passes = (itemData == rc.operand);
                        break;
                    case "notequal":
                        passes = (itemData != rc.operand);
                        break;
                }
            }

            return passes;
        }

        public DataSet GetGridData()
        {
            try
            {
                SMPUIDataSet.PickerDataTable dt = new SMPUIDataSet.PickerDataTable();
                _dataItems = new List<SelectorDataItem>();

                // If we have a filter, set up our grid accordingly
                //
                bool usingFilter = FilterXml != null && !string.IsNullOrEmpty(FilterXml.InnerXml);

                List<MyRuleCondition> ruleConditions = new List<MyRuleCondition>();
                if (usingFilter)
                {
                    // In the expected shape, the document's first child holds groups. Each group's
                    // "values" nodes have three children: field name (text attribute), operator
                    // (text attribute) and operand (value attribute). A node that lacks those
                    // children or attributes throws, and the catch below turns the exception into
                    // an error event.
                    XmlNode rootNode = FilterXml.ChildNodes[0];
                    foreach(XmlNode childNode in rootNode)
                    {
                        foreach(XmlNode rule in childNode)
                        {
                            if (rule.Name == "values")
                            {
                                MyRuleCondition rc;
                                rc.fieldName = rule.ChildNodes[0].Attributes["text"].Value;
                                rc.operatorType = rule.ChildNodes[1].Attributes["text"].Value;
                                rc.operand = rule.ChildNodes[2].Attributes["value"].Value;
                                ruleConditions.Add(rc);
                            }
                        }
                    }
                }

                // Only the solution's Resource type takes the permission- and rule-filtered path.
                // Any other type loads the asset tree, where no rule filtering is done.
                bool isAssetResource = (_resourceType == Guids_Solution.ResourceType.Resource);

                string cultureName = CultureInfo.CurrentUICulture.Name; // you better be in the right culture...
                if (isAssetResource)
                {
                    Set<Guid> basicItemIDs = new Set<Guid>();
                    foreach (ResourceTypeDataSet.ResourceTypeHeirachyItemRow dr in ResourceTypeDAL.GetResourceTypeHeirachyItems(_resourceType, cultureName))
                    {
                        _dataItems.Add(new SelectorDataItem(dr.Guid, dr.Name));
                        basicItemIDs.Add(dr.Guid);
                    }
                    // Replaces the ID set with the subset that passes a Read permission demand;
                    // the loop below skips items outside that subset.
                    basicItemIDs = ExcludeItemsWithoutReadPermission(basicItemIDs);

                    foreach (SelectorDataItem item in _dataItems)
                    {
                        bool addItem = basicItemIDs.Contains(item.ItemGuid);
                        if (usingFilter)
                        {
                            // Every rule must pass, because one failing rule clears addItem. For
                            // example, the rules Name notequal "A" and Name equals "B" keep only
                            // an item named "B".
                            ruleConditions.ForEach(x => { if (!ItemPassesCondition(item, x)) addItem = false; });
                        }
                        if (addItem)
                        {
                            dt.AddPickerRow(item.ItemGuid.ToString(), item.Name);
                        }
                    }
                }
                else // Asset...
                {
                    string memberShipString = string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships());
                    ResourceTypeDataSet.BarcodeAssetHierarchyTreeDataTable assetItems = ResourceTypeDAL.GetBarcodeAssetHierarchyTree(_resourceType, memberShipString, cultureName);
                    // Every asset row returned is added. The current user's comma-joined
                    // memberships are passed to the data layer call above.
                    foreach (ResourceTypeDataSet.BarcodeAssetHierarchyTreeRow row in assetItems)
                    {
                        _dataItems.Add(new SelectorDataItem(row.Guid, row.Name));
                        dt.AddPickerRow(row.Guid.ToString(), row.Name);
                    }
                }

                // The result DataSet holds only this picker table.
                return new DataSet { Tables = { dt } };
            }
            catch (Exception ex)
            {
                // Any failure, including malformed filter XML or data access errors, is reported
                // to subscribers. An empty SMPUIDataSet is returned so the grid still gets a
                // DataSet.
                if (GridDataErrorOccurred != null)
                {
                    GridDataErrorOccurred(this, new GridDataErrorEventArgs(ex));
                }
                return new SMPUIDataSet();
            }

        }

        /// <summary>
        /// Demands Read permission on the given Guids through SecurityCache and returns the set it
        /// yields.
        /// </summary>
        private static Set<Guid> ExcludeItemsWithoutReadPermission(Brareza.Common.Collections.Generic.ISet<Guid> itemGuids)
        {
            Set<Guid> permissions = new Set<Guid>();
            permissions.Add(SecurityPermissionConstant.Read);
            Set<Guid> returnedGuids =
                (Set<Guid>)SecurityCache.Demand(itemGuids, permissions);
            return returnedGuids;
        }

        /// <summary>
        /// Tells SMP that the grid contains a complete set of data and does
        /// no additional filtering or sorting.
        /// </summary>
        public bool IsGridDataComplete
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Gets or sets the selected ID 
        /// </summary>
        public string SelectedId
        {
            get
            {
                return "none";
            }
            set
            {
            }
        }

        /// <summary>
        /// GetGridData raises this with the caught exception, and the selector provider subscribes
        /// to it to relay it.
        /// </summary>
        public event EventHandler<GridDataErrorEventArgs> GridDataErrorOccurred;
    }

    /// <summary>
    /// Carries the exception caught while building grid data. Only the constructor sets Error.
    /// </summary>
    public class GridDataErrorEventArgs : EventArgs
    {
        public GridDataErrorEventArgs(Exception ex)
        {
            Error = ex;
        }

        public Exception Error { private set; get; }
    }

    /// <summary>
    /// A picker item whose Text maps to Name and whose Value maps to ItemGuid as a string.
    /// </summary>
    internal class SelectorDataItem : ISearchSelectItem
    {
        public Guid ItemGuid;
        public string Name;

        public SelectorDataItem(Guid guid, string name)
        {
            ItemGuid = guid;
            Name = name;
        }

        public string Text
        {
            get { return Name; }
            set { Name = value; }
        }

        public string Value
        {
            get { return ItemGuid.ToString(); }
            // Setting Value parses a Guid string. A malformed value throws FormatException, and
            // null throws ArgumentNullException.
            set { ItemGuid = new Guid(value); }
        }
    }
}

/*
 * Builds a checkable tree in which users choose the data classes and associations that go into the
 * barcode download profile held in session, then writes their choices back to that profile. On the
 * first request Page_Load runs a stored procedure that returns three tables of resource types, one
 * for each top folder. For each type row it calls the two loaders, which use static helpers to
 * merge the type's own and inherited items and read their localized names by SQL. The session must
 * already hold "DownloadProfile"; the page also writes "PickerResourceTypes" and
 * "DataClassAssociationPickerState". Apply walks the tree, never removes a GUID listed in
 * alwaysIncludeGuids, and asks the browser to close the dialog.
 */
namespace ValmeVel.Barcode.Web
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Brareza.Common;
    using Brareza.Common.Collections.Generic;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.ItemManagement;
    using Brareza.NS.RepositoryService;
    using Brareza.NS.RepositoryService.ItemData;
    using Brareza.NS.Security;
    using Brareza.NS.Utilities;
    using Brareza.Resource;
    using ValmeVel.Barcode;
    using ValmeVel.Barcode.Common;
    using ValmeVel.Barcode.SMPIntegration;
    using ValmeVel.Barcode.SyncProfiles;
    using ValmeVel.Common;
    using Brareza.WebControls;

    /// <summary>
    /// Dialog page whose tree holds three levels: a folder for each kind of resource type, one node
    /// per type, and under each type a "DC" and an "AS" node whose children carry a checkbox.
    /// </summary>
    public class ProfilePickerControl : BarcodeSolutionPage
    {
        /// <summary>
        /// Created in OnInit after base.OnInit, and used for every localized label, tooltip and
        /// status message on later steps.
        /// </summary>
        protected BrarezaResourceManager mResMgr;
        protected HtmlGenericControl body;
        protected HtmlForm form1;
        protected HelpControl helpControl;
        protected DialogTitleControl dialogTitle;
        /// <summary>
        /// Root values are "ATYPES", "PTYPES" and "OTYPES"; type nodes hold their GUID string;
        /// checkbox leaves hold a data class or association GUID.
        /// </summary>
        protected System.Web.UI.WebControls.TreeView tvResourceTypes;
        protected StatusPanelControl statusPanel;
        protected System.Web.UI.WebControls.Button btnApply;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected VirtualWindowManagerControl virtualWindowManager;

        /// <summary>
        /// Guids which are checked by default and cannot be unchecked.
        /// CSV list of associations/dataclasses
        /// </summary>
        public string alwaysIncludeGuids = string.Empty;

        #region Event Handlers

        /// <summary>
        /// Sets up help before base initialization, then loads the dialog title, button captions
        /// and expand and collapse tooltips from this class's resources.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //Call the onInit of the parent class so that all the properties of the base class are properly initialized.
            this.helpControl.SetupHelp("profilepickercontrol_aspx");

            base.OnInit(e);

            this.mResMgr = new BrarezaResourceManager(typeof(ProfilePickerControl));
            this.dialogTitle.Text = mResMgr.GetString("dialogTitle.Text");
            this.btnApply.Text = mResMgr.GetString("btnApply.Text");
            this.btnCancel.Text = mResMgr.GetString("btnCancel.Text");
            this.tvResourceTypes.CollapseImageToolTip = mResMgr.GetString("collapseToolTip");
            this.tvResourceTypes.ExpandImageToolTip = mResMgr.GetString("expandToolTip");
        }


        /// <summary>
        /// Runs on every request, postbacks included, because alwaysIncludeGuids is a plain field
        /// and is not kept between requests. Page load comes before the button click events, so the
        /// Apply handler sees the list filled in here.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            this.alwaysIncludeGuids = CommonUtilities.SetGuidToString(SyncProfileHelper.GetAlwaysDownloadableAssociations()) +
                                    "," + CommonUtilities.SetGuidToString(SyncProfileHelper.GetAlwaysDownloadableDataClasses());

            // A null profile means the session timed out. Apply is disabled and the method returns
            // before the tree is built and before messages are cleared, so the timeout notice
            // stays visible.
            BarcodeSyncProfile profile = (BarcodeSyncProfile)Session["DownloadProfile"];
            if (profile == null) // Session Timeout Case
            {
                btnApply.Enabled = false;
                statusPanel.AddMessage(mResMgr.GetString("info.IsSessionTimeout"), StatusType.Information);
                return;
            }

            // When the purchase order receiving template is selected, its extra data classes and
            // associations are appended to the CSV of items that cannot be unchecked.
            if (profile.Model.SelectedStandardTemplates.Contains(SyncProfileHelper.PURCHASE_ORDER_RECEIVING_TEMPLATE))
            {
                this.alwaysIncludeGuids = this.alwaysIncludeGuids +
                                          "," + CommonUtilities.SetGuidToString(SyncProfileHelper.GetAlwaysDownloadableDataClassesForPOReceiving()) +
                                          "," + CommonUtilities.SetGuidToString(SyncProfileHelper.GetAlwaysDownloadableAssociationsForPOReceiving());
            }

            // The tree is built only on the first request and is not rebuilt on postback, so Apply
            // works on the nodes created here.
            if (!this.Page.IsPostBack)
            {
                // Adds a client-side onload handler to the page body.
                HtmlGenericControl details_frame = (HtmlGenericControl)this.Page.FindControl("body");
                details_frame.Attributes.Add("onload", "SetCheckBoxes();");

                // Starts out as "canceled", so closing the dialog in any way other than Apply
                // leaves that state; only btnApply_Click sets "confirmed".
                Session["DataClassAssociationPickerState"] = "canceled";

                if (!this.Page.ClientScript.IsStartupScriptRegistered(GetType(), "SetDialogWindowTitle"))
                {
                    this.Page.ClientScript.RegisterStartupScript(GetType(), "SetDialogWindowTitle", string.Format("window.setDialogWindowTitle(\"{0}\");", this.mResMgr.GetString("DialogWindowTitle")), true);
                }

                // Retrieving the resource types GUID's
                Set<Guid> resourceTypes = new Set<Guid>();

                // Copies the profile's resource types into a new set kept under
                // "PickerResourceTypes". Apply assigns it back to the profile and Cancel drops it.
                BarcodeSyncProfile barcodeSyncProfile = (BarcodeSyncProfile)Session["DownloadProfile"];
                if (barcodeSyncProfile != null)
                {
                    if (barcodeSyncProfile.Model.ResourceTypes != null)
                    {
                        resourceTypes.AddRange(barcodeSyncProfile.Model.ResourceTypes);
                    }
                }

                Session["PickerResourceTypes"] = resourceTypes;

                DataSet dsTree = new DataSet();
                DatabaseContext dbContext = DatabaseContext.GetContext();
                try
                {
                    // The procedure receives @Culture, for example "en-US" from
                    // CurrentUICulture.Name. It must return at least three tables: asset types,
                    // then procurement types, then organization types. The context is disposed in
                    // finally even if Fill throws.
                    SqlCommand objCmd = (SqlCommand)dbContext.CreateCommand("spBCESGetDataClassAndAssociationTree");
                    objCmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter parameterPageSize = new SqlParameter("@Culture", SqlDbType.VarChar);
                    parameterPageSize.Value = CultureInfo.CurrentUICulture.Name;
                    objCmd.Parameters.Add(parameterPageSize);
                    SqlDataAdapter dapTree = new SqlDataAdapter(objCmd);
                    dapTree.Fill(dsTree);
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }

                // Each row must supply Name, _Guid and ImageUrl. The type node stores _Guid as its
                // value, and the loaders later read it through node.Parent.Value.
                DataTable tblDataClassAssoc = dsTree.Tables[0];
                TreeNode asset = new TreeNode(this.mResMgr.GetString("lblAssetTypes"), "ATYPES", "/Brareza/images/icn20Folder.gif", "javascript:void(0);", "details_frame");
                this.tvResourceTypes.Nodes.Add(asset);
                for (int i = 0; i < tblDataClassAssoc.Rows.Count; i++)
                {
                    TreeNode node1 = new TreeNode(tblDataClassAssoc.Rows[i]["Name"].ToString(), tblDataClassAssoc.Rows[i]["_Guid"].ToString(), tblDataClassAssoc.Rows[i]["ImageUrl"].ToString(), "javascript:void(0);", "details_frame");

                    // The "DC" node is added to node1 before it is loaded, because
                    // LoadChildrenToDataClassNode reads its parent's value to find the resource
                    // type. Passing a node that is not yet attached would leave Parent null.
                    node1.ChildNodes.Add(new TreeNode(this.mResMgr.GetString("lblDataClasses"), "DC", string.Empty, "javascript:void(0);", "details_frame"));
                    this.LoadChildrenToDataClassNode(node1.ChildNodes[node1.ChildNodes.Count - 1]);

                    // Same order for "AS": it is attached first so LoadASChilds can resolve the
                    // type GUID from its parent.
                    node1.ChildNodes.Add(new TreeNode(this.mResMgr.GetString("lblAssociations"), "AS", string.Empty, "javascript:void(0);", "details_frame"));
                    this.LoadASChilds(node1.ChildNodes[node1.ChildNodes.Count - 1]);

                    // The type node is attached to its folder only after both child groups are
                    // filled.
                    asset.ChildNodes.Add(node1);
                }

                // Second table, same row shape and child layout, placed under the procurement
                // types folder.
                tblDataClassAssoc = dsTree.Tables[1];
                TreeNode procurementTypes = new TreeNode(this.mResMgr.GetString("lblProcurementTypes"), "PTYPES", "/Brareza/images/icn20Folder.gif", "javascript:void(0);", "details_frame");
                this.tvResourceTypes.Nodes.Add(procurementTypes);
                for (int i = 0; i < tblDataClassAssoc.Rows.Count; i++)
                {
                    TreeNode node1 = new TreeNode(tblDataClassAssoc.Rows[i]["Name"].ToString(), tblDataClassAssoc.Rows[i]["_Guid"].ToString(), tblDataClassAssoc.Rows[i]["ImageUrl"].ToString(), "javascript:void(0);", "details_frame");

                    node1.ChildNodes.Add(new TreeNode(this.mResMgr.GetString("lblDataClasses"), "DC", string.Empty, "javascript:void(0);", "details_frame"));
                    this.LoadChildrenToDataClassNode(node1.ChildNodes[node1.ChildNodes.Count - 1]);

                    node1.ChildNodes.Add(new TreeNode(this.mResMgr.GetString("lblAssociations"), "AS", string.Empty, "javascript:void(0);", "details_frame"));
                    this.LoadASChilds(node1.ChildNodes[node1.ChildNodes.Count - 1]);

                    procurementTypes.ChildNodes.Add(node1);
                }

                // Third table, placed under the organization types folder.
                tblDataClassAssoc = dsTree.Tables[2];
                TreeNode orgTypes = new TreeNode(this.mResMgr.GetString("lblOrgTypes"), "OTYPES", "/Brareza/images/icn20Folder.gif", "javascript:void(0);", "details_frame");
                this.tvResourceTypes.Nodes.Add(orgTypes);
                for (int i = 0; i < tblDataClassAssoc.Rows.Count; i++)
                {
                    TreeNode node1 = new TreeNode(tblDataClassAssoc.Rows[i]["Name"].ToString(), tblDataClassAssoc.Rows[i]["_Guid"].ToString(), tblDataClassAssoc.Rows[i]["ImageUrl"].ToString(), "javascript:void(0);", "details_frame");

                    node1.ChildNodes.Add(new TreeNode(this.mResMgr.GetString("lblDataClasses"), "DC", string.Empty, "javascript:void(0);", "details_frame"));
                    this.LoadChildrenToDataClassNode(node1.ChildNodes[node1.ChildNodes.Count - 1]);

                    node1.ChildNodes.Add(new TreeNode(this.mResMgr.GetString("lblAssociations"), "AS", string.Empty, "javascript:void(0);", "details_frame"));
                    this.LoadASChilds(node1.ChildNodes[node1.ChildNodes.Count - 1]);

                    orgTypes.ChildNodes.Add(node1);
                }
            }

            // Clear status messages
            statusPanel.RemoveAllMessages();
        }

        /// <summary>
        /// Lists the user-editable data classes of the type above this node, inherited ones
        /// included, in key order of the SortedList (display name). Only classes that pass the
        /// DataClassWrite check become leaves, each with a checkbox and a link to the details page
        /// with dcid. The profile's current data classes start checked. If the check rejects every
        /// class, the "DC" node has no children and no checkbox, and the tree walk skips it.
        /// </summary>
        protected void LoadChildrenToDataClassNode(TreeNode node)
        {
            SortedList list = ProfilePickerControl.LoadDataClassesList(node.Parent.Value, true, true);
            IDictionaryEnumerator en = list.GetEnumerator();
            while (en.MoveNext())
            {
                if (SecurityCache.Demand(new Guid(en.Value.ToString()), SecurityPermissionConstant.DataClassWrite))
                {
                    node.ChildNodes.Add(new TreeNode(en.Key.ToString(), en.Value.ToString(), string.Empty, "ProfilePickerControlDetails.aspx?dcid=" + en.Value.ToString(), "details_frame"));
                    node.ChildNodes[node.ChildNodes.Count - 1].ShowCheckBox = true;
                    if (Session["DownloadProfile"] != null)
                    {
                        BarcodeSyncProfile profile = (BarcodeSyncProfile)Session["DownloadProfile"];
                        if (profile.Model.DataClasses.Contains(new Guid(en.Value.ToString())))
                        {
                            node.ChildNodes[node.ChildNodes.Count - 1].Checked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the data class loader for associations. It uses the ResourceAssociationWrite
        /// check, links with asid, and pre-checks from the profile's Associations.
        /// </summary>
        protected void LoadASChilds(TreeNode node)
        {
            SortedList list = ProfilePickerControl.LoadAssociationList(node.Parent.Value, true);
            IDictionaryEnumerator en = list.GetEnumerator();
            while (en.MoveNext())
            {
                if (SecurityCache.Demand(new Guid(en.Value.ToString()), Brareza.NS.Security.SecurityPermissionConstant.ResourceAssociationWrite))
                {
                    node.ChildNodes.Add(new TreeNode(en.Key.ToString(), en.Value.ToString(), string.Empty, "ProfilePickerControlDetails.aspx?asid=" + en.Value.ToString(), "details_frame"));
                    node.ChildNodes[node.ChildNodes.Count - 1].ShowCheckBox = true;
                    if (Session["DownloadProfile"] != null)
                    {
                        BarcodeSyncProfile profile = (BarcodeSyncProfile)Session["DownloadProfile"];
                        if (profile.Model.Associations.Contains(new Guid(en.Value.ToString())))
                        {
                            node.ChildNodes[node.ChildNodes.Count - 1].Checked = true;
                        }
                    }
                }
            }
        }

        #endregion

        #region List helpers

        /// <summary>
        /// Returns an empty list when the GUID does not resolve to a resource type. new Guid throws
        /// FormatException if itemGuid is not in GUID form.
        /// </summary>
        private static SortedList LoadDataClassesList(string itemGuid, bool editableOnly, bool includeInherited)
        {
            // Get data classes from this and parents, combine, sort, and return them.
            ResourceTypeItem item;
            Item.TryGetItem(new Guid(itemGuid), out item);
            if (item == null)
            {
                return new SortedList();
            }

            Guid parentGuid = item.BaseResourceTypeGuid;
            // The type's own classes are read with the flag false and its base type's with the
            // flag true. Base entries are added only when missing, so own {A,B} and base {B,C}
            // give {A,B,C}.
            GuidCollection dataClasses = ResourceTypeItem.GetDataClasses(item.Guid, false);
            if (includeInherited && parentGuid != Guid.Empty)
            {
                GuidCollection parentDataClasses = ResourceTypeItem.GetDataClasses(parentGuid, true);
                foreach (Guid newGuid in parentDataClasses.Where(guid => !dataClasses.Contains(guid)))
                {
                    dataClasses.Add(newGuid);
                }
            }

            // An empty set returns early so the query never runs with an empty IN list.
            if (dataClasses.Count == 0)
            {
                return new SortedList();
            }

            string ids = GuidCollectionToCsvString(dataClasses);

            SortedList dataTable = new SortedList();
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                // With editableOnly set, only UserEditable classes are read. Names come from
                // StringCache for the current UI culture and fall back to DataClass.Name when no
                // localized row exists. The culture string is escaped before being placed in the
                // SQL.
                string editableClause = editableOnly ? "AND DataClass.UserEditable = 1" : "";
                //dynamicStringCaching: approach to get item name
                string sql = String.Format(@"
                    SELECT DISTINCT DataClass.Guid, ISNull(StringCache.String, DataClass.Name) as 'Name', DataClass.UserEditable as 'Editable'
                    FROM DataClass 
                        LEFT OUTER JOIN StringCache on (StringCache.BaseGuid = DataClass.Guid AND StringCache.Culture = '{1}' and StringRef = 'item.name')
                    WHERE DataClass.Guid in ({0}) {2}
                    ORDER BY ISNull(StringCache.String, DataClass.Name)", ids, Brareza.Common.Escaping.Escape(CultureInfo.CurrentUICulture.ToString(), Brareza.Common.EscapeFor.Sql), editableClause);
                using (SqlCommand command = (SqlCommand)context.CreateCommand(sql))
                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The SortedList is keyed by display name. A repeated localized name
                            // gets its GUID appended so each key stays unique.
                            dataTable.AddByDisplayName(reader.GetString(1), reader.GetGuid(0));
                        }

                        // Returning inside the using blocks still disposes the reader, the command
                        // and the context.
                        return dataTable;
                    }
                }
            }
        }

        /// <summary>
        /// Produces a quoted, comma-separated list for an SQL IN clause; two GUIDs give 'g1','g2'.
        /// Empty input gives an empty string, which is why both callers check the count first.
        /// </summary>
        private static string GuidCollectionToCsvString(IEnumerable<Guid> dataClasses)
        {
            StringBuilder ids = new StringBuilder();
            foreach (Guid guid in dataClasses)
            {
                ids.Append("'").Append(guid).Append("',");
            }

            if (ids.Length > 0)
            {
                // Drops the comma written after the last GUID.
                ids.Length -= 1; // remove last comma
            }

            return ids.ToString();
        }

        /// <summary>
        /// Same merge as for data classes, but over association types and with no editable filter.
        /// Names and sorting come from GetSortedItemNames.
        /// </summary>
        private static SortedList LoadAssociationList(string itemGuid, bool includeInherited)
        {
            // Get associations from this and parents, combine, sort, and return them.
            ResourceTypeItem item;
            Guid assoctationGuidItem = new Guid(itemGuid);
            Item.TryGetItem(assoctationGuidItem, out item);
            if (item == null)
            {
                return new SortedList();
            }

            Guid parentGuid = item.BaseResourceTypeGuid;
            // Own associations are fetched with the second argument false and the base type's with
            // true, and duplicates are skipped as for data classes.
            GuidCollection associations = ResourceAssociationType.GetAssociationTypesForResourceType(item.Guid, false, true);
            if (includeInherited && parentGuid != Guid.Empty)
            {
                GuidCollection parentAssociations = ResourceAssociationType.GetAssociationTypesForResourceType(parentGuid, true, true);
                foreach (Guid newGuid in parentAssociations.Where(guid => !associations.Contains(guid)))
                {
                    associations.Add(newGuid);
                }
            }

            return GetSortedItemNames(associations);
        }

        /// <summary>
        /// Resolves the GUIDs against vItem and returns a SortedList of localized display name to
        /// GUID, falling back to vItem.Name. An empty input returns an empty list without a query.
        /// </summary>
        private static SortedList GetSortedItemNames(GuidCollection itemGuids)
        {
            if (itemGuids.Count == 0)
            {
                return new SortedList();
            }

            string ids = GuidCollectionToCsvString(itemGuids);

            SortedList dataTable = new SortedList();
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                //dynamicStringCaching: approach to get item name
                string sql = String.Format(@"
                    SELECT DISTINCT vItem.Guid, ISNull(StringCache.String, vItem.Name) as 'Name'
                    FROM vItem 
                        LEFT OUTER JOIN StringCache on (StringCache.BaseGuid = vItem.Guid AND StringCache.Culture = '{1}' and StringRef = 'item.name')
                    WHERE vItem.Guid in ({0})
                    ORDER BY ISNull(StringCache.String, vItem.Name)", ids, Brareza.Common.Escaping.Escape(CultureInfo.CurrentUICulture.ToString(), Brareza.Common.EscapeFor.Sql));
                using (SqlCommand command = (SqlCommand)context.CreateCommand(sql))
                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Names are keys here too, so a repeated localized name gets its GUID
                            // appended.
                            dataTable.AddByDisplayName(reader.GetString(1), reader.GetGuid(0));
                        }

                        return dataTable;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Depth-first walk over every node. Only leaves with ShowCheckBox explicitly true are
        /// processed, which in this tree means the data class and association items. The parent's
        /// value, "DC" or "AS", decides which profile list is changed.
        /// </summary>
        private void TraverseTreeAndUpdateDownloadProfile(IEnumerable nodes)
        {
            //lblAssetTypes    ATYPES
            //lblOrgTypes      OTYPES
            //lblProcurementTypes PTYPES
            //lblDataClasses   DC
            //lblAssociations  AS
            //node.Value=ItemGuid

            foreach (TreeNode node in nodes)
            {
                if (node.ChildNodes.Count == 0)
                {
                    if (node.ShowCheckBox.HasValue && node.ShowCheckBox.Value)
                    {
                        // Callers must make sure the session profile exists; btnApply_Click checks
                        // this before the walk starts.
                        BarcodeSyncProfile profile = (BarcodeSyncProfile)Session["DownloadProfile"];
                        Guid itemGuid = new Guid(node.Value);

                        if (node.Parent.Value == "DC")
                        {
                            // A checked leaf is added only when missing, so applying twice does
                            // not create duplicates.
                            if (node.Checked && !profile.Model.DataClasses.Contains(itemGuid))
                            {
                                profile.Model.DataClasses.Add(itemGuid);
                            }

                            // An unchecked leaf is removed only if its GUID text does not appear
                            // in alwaysIncludeGuids. For example, an always-downloadable class
                            // stays in the profile even if its box arrives unchecked.
                            if (!node.Checked && !alwaysIncludeGuids.Contains(node.Value) && profile.Model.DataClasses.Contains(itemGuid))
                            {
                                profile.Model.DataClasses.Remove(itemGuid);
                            }
                        }

                        if (node.Parent.Value == "AS")
                        {
                            if (node.Checked && !profile.Model.Associations.Contains(itemGuid))
                            {
                                profile.Model.Associations.Add(itemGuid);
                            }

                            // Same add and remove rules, applied to the profile's association
                            // list.
                            if (!node.Checked && !alwaysIncludeGuids.Contains(node.Value) && profile.Model.Associations.Contains(itemGuid))
                            {
                                profile.Model.Associations.Remove(itemGuid);
                            }
                        }
                    }
                }
                // Called on every node; for a leaf the child collection is empty, so the call
                // returns at once.
                this.TraverseTreeAndUpdateDownloadProfile(node.ChildNodes);
            }
        }

        #region Event handlers
        /// <summary>
        /// Applies the tree to the session profile, replaces its resource types with the set saved
        /// on first load and clears that key, marks the picker "confirmed", and registers the close
        /// script once.
        /// </summary>
        protected void btnApply_Click(object sender, EventArgs e)
        {
            if (Session["DownloadProfile"] != null)
            {
                this.TraverseTreeAndUpdateDownloadProfile(this.tvResourceTypes.Nodes);

                BarcodeSyncProfile profile = (BarcodeSyncProfile)Session["DownloadProfile"];
                Set<Guid> pickedResourceTypes = (Set<Guid>)Session["PickerResourceTypes"];
                if (pickedResourceTypes != null)
                {
                    profile.Model.ResourceTypes = pickedResourceTypes;
                    Session["PickerResourceTypes"] = null;
                }

                Session["DataClassAssociationPickerState"] = "confirmed";
                if (!this.Page.ClientScript.IsStartupScriptRegistered(GetType(), "CloseDialogWindow"))
                {
                    this.Page.ClientScript.RegisterStartupScript(GetType(), "CloseDialogWindow", "window.closeDialogWindow();", true);
                }
            }
            else
            {
                // The session profile is gone, so nothing is written. Apply is disabled and any
                // earlier status messages are replaced by the timeout notice.
                this.btnApply.Enabled = false; //this will disable the controls also
                this.statusPanel.RemoveAllMessages();
                this.statusPanel.AddMessage(this.mResMgr.GetString("info.IsSessionTimeout"), StatusType.Information);
            }
        }

        /// <summary>
        /// Leaves the profile untouched. It discards the saved resource type set, marks the picker
        /// "canceled" and registers the close script once.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            Session["PickerResourceTypes"] = null;
            Session["DataClassAssociationPickerState"] = "canceled";
            if (!this.Page.ClientScript.IsStartupScriptRegistered(GetType(), "CloseDialogWindow"))
            {
                this.Page.ClientScript.RegisterStartupScript(GetType(), "CloseDialogWindow", "window.closeDialogWindow();", true);
            }
        }
        #endregion
    }
}

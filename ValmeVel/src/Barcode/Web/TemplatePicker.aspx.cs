/*
 * Lets the user choose which data class columns and associations a barcode workflow template held
 * in session should contain. On the first load it copies the template's fields into a dictionary
 * keyed by field id, stores that dictionary in session, and builds a tree of resource types with
 * data class and association leaves that open a details frame. Leaves whose id is already in the
 * dictionary get a generated CSS class coloured as selected. Apply rewrites the template's field
 * list from the session dictionary, Cancel discards the dictionary, and both record the outcome in
 * session and close the dialog through a startup script.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.HtmlControls;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.WebControls;
using Brareza.Resource;
using ComponentArt.Web.UI;
using ValmeVel.Barcode;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Common;
using ValmeVel.Properties;
using TemplateDataField = ValmeVel.Barcode.Templates.TemplateDataField;
using Item = Brareza.NS.ItemManagement.Item;

namespace ValmeVel.Barcode.Web
{
    [System.Runtime.InteropServices.Guid("9cbfb9bb-bb90-410c-a7a6-acdd3ae5040a")]
    public class TemplatePicker : BarcodeSolutionPage
    {
        protected Brareza.NS.Utilities.BrarezaResourceManager mResMgr;

        /// <summary>
        /// Distinct child node values in the order first met across the whole tree; a value's index
        /// forms its CSS class name, so a data class or association shown under several resource
        /// types shares one class (the third distinct value gets "_2").
        /// </summary>
        private readonly IList<string> _lsStyles = new List<string>();
        /// <summary>
        /// Space-separated classes of the children added by the latest PopulateChildren call; that
        /// call resets it, and GenerateTreeView reads it straight afterwards.
        /// </summary>
        private string _cssStr = string.Empty;
        /// <summary>
        /// Generated CSS rules, one per class in _cssToCreate; stays empty when no tree leaf
        /// matches a template field.
        /// </summary>
        protected string cssClasses = string.Empty;
        /// <summary>
        /// Classes of leaves whose value is a key of the field dictionary, each held once so it
        /// gets a single rule.
        /// </summary>
        private readonly Set<string> _cssToCreate = new Set<string>();
        protected string selectedTreeItemColor = Settings.Default.SelectedTreeItemColor;

        #region Event Handlers
        /// <summary>
        /// The resource manager is created here, so Page_Load and both click handlers, which run
        /// later in the page lifecycle, can use it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            helpControl.SetupHelp("templatepicker_aspx");
            base.OnInit(e);

            mResMgr = new Brareza.NS.Utilities.BrarezaResourceManager(typeof(TemplatePicker));

            dialogTitle.Text = mResMgr.GetString("dialogTitle.Text");
            btnApply.Text = mResMgr.GetString("btnApply.Text");
            btnCancel.Text = mResMgr.GetString("btnCancel.Text");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            statusPanel.RemoveAllMessages();

            // The check keeps one registration of the title script per page type and key.
            if (!Page.ClientScript.IsStartupScriptRegistered(GetType(), "SetDialogWindowTitle"))
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "SetDialogWindowTitle",
                    string.Format("window.setDialogWindowTitle(\"{0}\");",
                    mResMgr.GetString("DialogWindowTitle")), true);
            }

            // Without the template in session there is nothing to edit: Apply is disabled, the
            // localised timeout message is shown and neither the dictionary nor the tree is built.
            if (Session["Sync.Template"] == null)
            {
                btnApply.Enabled = false;
                statusPanel.AddMessage(mResMgr.GetString("info.IsSessionTimeout"), StatusType.Info);

                return;
            }

            // Only the first load builds the dictionary and the tree, so a postback does not
            // overwrite the session dictionary from the template.
            if (!Page.IsPostBack)
            {
                Dictionary<string, Set<string>> fields = SetSessionVariable();

                GenerateTreeView(fields);

                GenerateCssClassesForSelectedNodes();
            }
        }

        /// <summary>
        /// With _cssToCreate holding "_0" and "_3", two rules are produced, ".\_0 {
        /// background-color:colour; }" and "._3 { ... }", each followed by a newline.
        /// </summary>
        private void GenerateCssClassesForSelectedNodes()
        {
            if (_cssToCreate.Count > 0)
            {
                cssClasses = "";

                foreach (string css in _cssToCreate)
                {
                    cssClasses += string.Format(".{0} {{ background-color:{1}; }}\n", css, selectedTreeItemColor);
                }
            }
        }

        /// <summary>
        /// Association ids map to an empty set and data class ids to the set of their column names,
        /// so two DataClass fields with the same id and columns "A" and "B" give id -&gt; {A, B};
        /// repeated columns collapse and fields of other types are skipped.
        /// </summary>
        private Dictionary<string, Set<string>> SetSessionVariable()
        {
            var template = (BarcoderWorkflowTemplate)Session["Sync.Template"];
            var fields = new Dictionary<string, Set<string>>();

            foreach (TemplateDataField field in template.DataModel.Fields)
            {
                string typeId = field.Id.ToString();
                switch (field.Type)
                {
                    case TemplateDataField.FieldType.Association:
                        if (!fields.ContainsKey(typeId))
                        {
                            fields.Add(typeId, new Set<string>());
                        }
                        break;

                    case TemplateDataField.FieldType.DataClass:
                        if (!fields.ContainsKey(typeId))
                        {
                            var columns = new Set<string>() { field.ColumnName };
                            fields.Add(typeId, columns);
                        }
                        else
                        {
                            var columns = fields[typeId];

                            if (!columns.Contains(field.ColumnName))
                            {
                                columns.Add(field.ColumnName);
                                fields[typeId] = columns;
                            }
                        }
                        break;
                }
            }

            // btnApply_Click reads the dictionary back under this key.
            Session[TemplatePickerDetails.FieldsKey] = fields;

            return fields;
        }

        /// <summary>
        /// Runs a stored procedure with the asset resource type guid and the current UI culture
        /// name, and adds one top node per returned row, each with a data class group and an
        /// association group whose values carry the "DC:" and "AS:" prefixes.
        /// </summary>
        private void GenerateTreeView(Dictionary<string, Set<string>> fields)
        {
            var resourceTypesTable = new DataTable();
            SqlCommand cmd;
            SqlDataAdapter adapter;

            // The context is disposed once the table is filled; the DataTable keeps the rows for
            // the loop below.
            using (var context = DatabaseContext.GetContext())
            {
                cmd = (SqlCommand)context.CreateCommand("spBuildResourceHierarchyTree " +
                "'" + Guids.ResourceType.Asset + "', " +
                "'" + System.Globalization.CultureInfo.CurrentUICulture.Name + "'");

                adapter = new SqlDataAdapter(cmd);
                adapter.Fill(resourceTypesTable);
            }

            var treeView = new TreeViewControl { Width = System.Web.UI.WebControls.Unit.Parse("100%"), ID = "tvResTypes" };

            treeDIV.Controls.Add(treeView);

            foreach (DataRow fromDb in resourceTypesTable.Rows)
            {
                int ix = treeView.Nodes.Add(new TreeViewNode());
                TreeViewNode node = treeView.Nodes[ix];
                node.Text = fromDb["Name"].ToString();
                node.ImageUrl = fromDb["ImageUrl"].ToString();
                node.Value = fromDb["_Guid"].ToString();
                node.ExtendNodeCell = true;
                // Resource and group nodes cannot be selected; only the leaves added by
                // PopulateChildren carry navigation links.
                node.Selectable = false;

                // Node for DataClasses
                ix = node.Nodes.Add(new TreeViewNode());
                TreeViewNode dataClasses = node.Nodes[ix];
                dataClasses.Text = mResMgr.GetString("lblDataClasses");
                dataClasses.Value = "DC:" + node.Value;
                dataClasses.ExtendNodeCell = true;
                dataClasses.Selectable = false;

                // Node for Associations
                ix = node.Nodes.Add(new TreeViewNode());
                TreeViewNode associations = node.Nodes[ix];
                associations.Text = mResMgr.GetString("lblAssociations");
                associations.Value = "AS:" + node.Value;
                associations.ExtendNodeCell = true;
                associations.Selectable = false;

                // populate children
                SortedList list = LoadDataClassesList(node.Value, true, true);
                PopulateChildren(dataClasses, list, true, fields);
                // _cssStr still holds the classes of the data class leaves just added, so the
                // group node carries them too and is coloured whenever one of its leaves matches.
                dataClasses.CssClass = "TreeNode " + _cssStr.Trim();

                node.CssClass = "TreeNode " + _cssStr.Trim();

                // PopulateChildren clears _cssStr first, so the association group gets only
                // association leaf classes.
                list = LoadAssociationList(node.Value, true);
                PopulateChildren(associations, list, false, fields);
                associations.CssClass = "TreeNode " + _cssStr.Trim();

                // The resource node already has the data class classes and now gains the
                // association classes, so it carries every descendant's class.
                node.CssClass = node.CssClass + " " + _cssStr.Trim();
            }
        }

        /// <summary>
        /// Walks the list in key order, using the key (display name) as leaf text and the value
        /// (guid) as leaf value; a null list adds nothing but still clears _cssStr.
        /// </summary>
        private void PopulateChildren(TreeViewNode node, IDictionary list, bool isDataClass, IDictionary<string, Set<string>> fields)
        {
            _cssStr = "";
            string id = (isDataClass) ? "dcid" : "asid";

            if (list != null)
            {
                IDictionaryEnumerator enumerator = list.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    int ix = node.Nodes.Add(new TreeViewNode());
                    TreeViewNode child = node.Nodes[ix];

                    child.Text = enumerator.Key.ToString();
                    child.Value = enumerator.Value.ToString();

                    if (!_lsStyles.Contains(child.Value))
                    {
                        _lsStyles.Add(child.Value);
                    }

                    string css = "_" + _lsStyles.IndexOf(child.Value);
                    child.CssClass = "TreeNode " + css;
                    _cssStr = _cssStr + css + " ";

                    child.ImageUrl = (isDataClass) ? "/Brareza/Images7/Dataclasses.png" : "/Brareza/Images7/ResourceAssociation.png";
                    // The leaf opens TemplatePickerDetails.aspx with dcid or asid set to its guid
                    // in the frame named details_frame.
                    child.NavigateUrl = "TemplatePickerDetails.aspx?" + id + "=" + child.Value;
                    child.Target = "details_frame";
                    child.ExtendNodeCell = true;

                    // A leaf is highlighted when its guid is a key of the field dictionary,
                    // meaning the template already uses that data class or association.
                    if (fields.ContainsKey(child.Value) && !_cssToCreate.Contains(css))
                    {
                        _cssToCreate.Add(css);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the guid does not resolve to a resource type and null when it
        /// has no data classes; PopulateChildren adds no leaves for either. The Guid constructor
        /// throws FormatException on a malformed string.
        /// </summary>
        private SortedList LoadDataClassesList(string itemGuid, bool editableOnly, bool includeInherited)
        {
            ResourceTypeItem resType;
            var parsedGuid = new Guid(itemGuid);
            Item.TryGetItem(parsedGuid, out resType);

            if (resType == null)
            {
                return new SortedList();
            }

            Guid resTypeGuid = resType.BaseResourceTypeGuid;

            // Load DataClasses for Resource Type
            GuidCollection dataClasses = ResourceTypeItem.GetDataClasses(resType.Guid, false);

            // Data classes of the base type are merged in, skipping any already present.
            if (includeInherited && resTypeGuid != Guid.Empty)
            {
                // Get inherited DataClasses from base types
                foreach (Guid dcGuid in ResourceTypeItem.GetDataClasses(resTypeGuid, true))
                {
                    if (!dataClasses.Contains(dcGuid))
                    {
                        dataClasses.Add(dcGuid);
                    }
                }
            }

            if (dataClasses.Count == 0)
            {
                return null;
            }

            // Get DataClasses from DB
            string guids = "";
            // Builds the IN list, e.g. two guids give 'g1','g2' once the trailing comma is
            // trimmed.
            foreach (Guid guid in dataClasses)
            {
                guids += "'" + guid + "',";
            }
            guids = guids.TrimEnd(',');

            var list = new SortedList();

            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                // {0} takes the guid list, {1} the escaped culture name and {2} the optional
                // editable filter; the localised name from StringCache is used when present,
                // otherwise the data class name, and multi-row data classes are excluded.
                const string sql = @"
					SELECT DISTINCT DataClass.Guid, ISNull(StringCache.String, DataClass.Name) as 'Name', DataClass.UserEditable as 'Editable'
					FROM DataClass 
					LEFT OUTER JOIN StringCache on (StringCache.BaseGuid = DataClass.Guid AND StringCache.Culture = '{1}' and StringRef = 'item.name')
					WHERE DataClass.MultiRow=0 AND DataClass.Guid in ({0})
					{2}
					ORDER BY ISNull(StringCache.String, DataClass.Name)";

				string and = "";

				if (editableOnly)
				{
					and = "AND DataClass.UserEditable = 1";
				}

				string theSql = string.Format(sql, guids, System.Globalization.CultureInfo.CurrentUICulture.ToString().Escape(EscapeFor.Sql), and);

                var conn = (SqlCommand)context.CreateCommand(theSql);
				using (SqlDataReader reader = conn.ExecuteReader())
				{
					while (reader.Read())
					{
					    // SortedList is keyed by display name, so a repeated localised name gets
					    // its Guid appended to stay unique. The list is ordered by name, and the
					    // value is the Guid used as the node value.
					    list.AddByDisplayName(reader.GetString(1), reader.GetGuid(0));
					}
					// Returning inside the using blocks disposes the reader and the context.
					return list;
				}
			}
		}

		/// <summary>
		/// Follows the same pattern as LoadDataClassesList, merging base-type association types
		/// without duplicates before names are looked up.
		/// </summary>
		private SortedList LoadAssociationList(string itemGuid, bool includeInherited)
		{
			ResourceTypeItem resType;
			Guid parsedGuid = new Guid(itemGuid);
			Item.TryGetItem(parsedGuid, out resType);

			if (resType == null)
			{
				return new SortedList();
			}

			Guid resTypeGuid = resType.BaseResourceTypeGuid;

			// Load associations for current ResourceType
			GuidCollection associations = ResourceAssociationType.GetAssociationTypesForResourceType(resType.Guid, false, true);

			if (includeInherited && resTypeGuid != Guid.Empty)
			{
				// Get inherited associations from base types
				foreach (Guid asGuid in ResourceAssociationType.GetAssociationTypesForResourceType(resTypeGuid, true, true))
				{
					if (!associations.Contains(asGuid))
					{
						associations.Add(asGuid);
					}
				}
			}

			return GetSortedItemNames(associations);
		}

		/// <summary>
		/// Returns null for an empty collection; otherwise looks up display names in vItem,
		/// preferring the localised name for the current culture.
		/// </summary>
		private SortedList GetSortedItemNames(GuidCollection itemGuids)
		{
			if (itemGuids.Count == 0)
			{
				return null;
			}

			// Get item names from DB
			string guids = "";
			foreach (Guid guid in itemGuids)
			{
				guids += "'" + guid + "',";
			}
			guids = guids.TrimEnd(',');

		    var list = new SortedList();

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				const string sql = @"
					SELECT DISTINCT vItem.Guid, ISNull(StringCache.String, vItem.Name) as 'Name'
					FROM vItem 
					LEFT OUTER JOIN StringCache on (StringCache.BaseGuid = vItem.Guid AND StringCache.Culture = '{1}' and StringRef = 'item.name')
					WHERE vItem.Guid in ({0})
					ORDER BY ISNull(StringCache.String, vItem.Name)";

				string theSql = string.Format(sql, guids, System.Globalization.CultureInfo.CurrentUICulture.ToString().Escape(EscapeFor.Sql));

                var conn = (SqlCommand)context.CreateCommand(theSql);
				using (SqlDataReader reader = conn.ExecuteReader())
				{
					while (reader.Read())
					{
					    // Same keying as the data class list: a repeated display name gets its
					    // Guid appended.
					    list.AddByDisplayName(reader.GetString(1), reader.GetGuid(0));
					}
					return list;
				}
			}
		}

		/// <summary>
		/// Reconciles the template with the dictionary: fields whose id or column is absent are
		/// marked for deletion, and fields already present are removed from the dictionary, so only
		/// additions remain. For example, template DataClass X with columns A and B against X -&gt;
		/// {A, C} keeps A, deletes B and adds C.
		/// </summary>
		protected void btnApply_Click(object sender, EventArgs e)
		{
			if (Session["Sync.Template"] != null && Session[TemplatePickerDetails.FieldsKey] != null)
			{
				var template = (BarcoderWorkflowTemplate)Session["Sync.Template"];
				var fields = (Dictionary<string, Set<string>>)Session[TemplatePickerDetails.FieldsKey];
				var listToDelete = new List<TemplateDataField>();

				foreach (TemplateDataField field in template.DataModel.Fields)
				{
					string typeId = field.Id.ToString();
					if (!fields.ContainsKey(typeId))
					{
						listToDelete.Add(field);
					}
					else if (field.Type == TemplateDataField.FieldType.DataClass)
					{
						if (!fields[typeId].Contains(field.ColumnName))
						{
							listToDelete.Add(field);
						}
						else
						{
							Set<string> columns = fields[typeId];
							columns.Remove(field.ColumnName);

							// A data class id whose set becomes empty is removed, since an empty
							// set left in the dictionary would later be added back as an
							// association.
							if (columns.Count == 0)
							{
								fields.Remove(typeId);
							}
							else
							{
								fields[typeId] = columns;
							}
						}
					}
					else
					{
						fields.Remove(typeId);
					}
				}

				// Deletions happen after the loop so the field collection is not changed while it
				// is being enumerated.
				foreach (TemplateDataField field in listToDelete.Where(template.DataModel.Fields.Contains))
				{
					template.DataModel.Fields.Remove(field);
				}

				foreach (string typeId in fields.Keys)
				{
					if (fields[typeId].Count == 0)
					{
						// An empty column set marks an association, so the new field gets an empty
						// column name.
						template.DataModel.Fields.Add(new TemplateDataField(TemplateDataField.FieldType.Association.ToString(), typeId, "", "true", ""));
					}
					else
					{
						foreach (string columnName in fields[typeId])
						{
							template.DataModel.Fields.Add(new TemplateDataField(TemplateDataField.FieldType.DataClass.ToString(), typeId, "", "true", columnName));
						}
					}
				}

				// The updated template goes back into session and the state is set to "confirmed"
				// before the dialog closes.
				Session["Sync.Template"] = template;
				Session["TemplateFieldPicker.State"] = "confirmed";

				if (!Page.ClientScript.IsStartupScriptRegistered(GetType(), "CloseDialogWindow"))
				{
					Page.ClientScript.RegisterStartupScript(GetType(), "CloseDialogWindow", "window.closeDialogWindow();", true);
				}
			}
			else
			{
				// Same handling as a missing template in Page_Load, here also covering a missing
				// dictionary.
				btnApply.Enabled = false;
				statusPanel.AddMessage(mResMgr.GetString("info.IsSessionTimeout"), StatusType.Info);
			}
		}

		/// <summary>
		/// The template in session is left unchanged; only the dictionary is cleared and the state
		/// set to "cancelled".
		/// </summary>
		protected void btnCancel_Click(object sender, EventArgs e)
		{
			Session[TemplatePickerDetails.FieldsKey] = null;
			Session["TemplateFieldPicker.State"] = "cancelled";

			if (!Page.ClientScript.IsStartupScriptRegistered(GetType(), "CloseDialogWindow"))
			{
				Page.ClientScript.RegisterStartupScript(GetType(), "CloseDialogWindow", "window.closeDialogWindow();", true);
			}
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Controls declared in the page markup, bound to these fields by their IDs.
		/// </summary>
		protected HtmlHead Head1;
		protected HtmlGenericControl body;
		protected HtmlForm form1;
		protected HelpControl helpControl;
		protected DialogTitleControl dialogTitle;
		protected HtmlGenericControl treeDIV;
		protected System.Web.UI.WebControls.Button btnApply;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected StatusPanelControl statusPanel;
		protected VirtualWindowManagerControl virtualWindowManager;
		#endregion
	}
}

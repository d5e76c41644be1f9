/*
 * Serves the web page that edits a barcode workflow template. On first load it gets the template,
 * fills three drop-downs and the option check boxes from its data model, binds the fields grid and
 * writes JavaScript variables that the client-side previewer reads. Between requests the working
 * template object lives in Session["Sync.Template"]. Postbacks read it back from there, and the
 * gridAction request value reorders or removes entries in its DataModel.Fields list, after which
 * the grid is rebound and the object stored again. Applying checks the scan field and template
 * type against the chosen fields and check boxes, and refuses to save if any message was raised;
 * otherwise it copies control values into the model, drops missing fields and saves. Cancelling
 * reloads the stored template and resets the controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.Resources;
using ComponentArt.Web.UI;

using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using ValmeVel.Barcode.Base;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.UI;
using ValmeVel.Barcode.Templates;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel;
using System.Text;
using MenuAction = ValmeVel.Barcode.Templates.TemplateModel.MenuAction;
using ScanningType = ValmeVel.Barcode.Templates.TemplateModel.ScanningType;
using TemplateType = ValmeVel.Barcode.Templates.TemplateModel.TemplateType;
using Guids = ValmeVel.Barcode.Base.SharedData.Guids;



namespace ValmeVel.Barcode.Web
{
	/// <summary>
	/// Each instance holds the template in _template for one request only, so anything that must
	/// survive a postback goes through Session.
	/// </summary>
	[Guid("371d5e43-d03d-4a71-b9bc-62d172511432")]
	public class Template : BarcodeSolutionItemPage
	{

        // for dealing with binary resource files
        protected BrarezaResourceManager mResMgr;
        
        // for resources file from TemplatePickerDetails
        private BrarezaResourceManager _templateDetailsResMgr;

        //internal model representation of data (originally media data)
        private BarcoderWorkflowTemplate _template;

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Brareza.WebControls.HelpControl helpControl;
        protected Brareza.WebControls.BreadCrumbControl breadCrumb;
        protected Brareza.WebControls.PageTitleControl pageTitle;
        protected System.Web.UI.WebControls.Literal literalPageHelp;
        protected Brareza.WebControls.TabHostControl tabHost;
        protected Brareza.WebControls.TabControl tcDesign;
        protected Brareza.WebControls.SectionHeadingControl shcProperties;
        protected System.Web.UI.WebControls.Label lblTemplateType;
        /// <summary>
        /// Page_Load adds the items in the order Update, Receive, View. SetCheckBoxEnableStatus
        /// relies on View being at index 2.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddTemplateType;
        protected System.Web.UI.WebControls.Label lblSCanField;
        /// <summary>
        /// The item values are Barcode, Serial and Both, in that order. LoadItemSettings selects by
        /// index 0 to 2, and both combined scan types map to Both.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddScanField;
        protected System.Web.UI.WebControls.CheckBox cbShowAlternateField;
        protected Brareza.WebControls.SectionHeadingControl shcFields;
        /// <summary>
        /// Bound to a table from the template's GetFields with _Id as key. Row order must match
        /// DataModel.Fields, because the move and remove actions use a row index as the list index.
        /// </summary>
        protected Brareza.WebControls.GridControl gridFields;
        protected Brareza.WebControls.GridControlColumn gcId;
        protected Brareza.WebControls.GridControlColumn gcTypeId;
        protected Brareza.WebControls.GridControlColumn gcColName;
        protected Brareza.WebControls.GridControlColumn gcFieldName;
        protected Brareza.WebControls.GridControlColumn gcDataClassAssociationName;
        protected Brareza.WebControls.GridControlColumn gcDataType;
        /// <summary>
        /// Shows how many template fields GetFields reported as missing, and is blanked when there
        /// are none.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblMissingFields;
        protected Brareza.WebControls.SectionHeadingControl shcActions;
        protected System.Web.UI.WebControls.Label lblDefaultButton;
        protected System.Web.UI.WebControls.DropDownList ddDefaultButton;
        protected System.Web.UI.WebControls.CheckBox cbCreateNew;
        protected System.Web.UI.WebControls.CheckBox cbEditResource;
        protected System.Web.UI.WebControls.CheckBox cbViewResource;
        protected Brareza.WebControls.SectionHeadingControl shcOptions;
        protected System.Web.UI.WebControls.CheckBox cbResourceName;
        protected System.Web.UI.WebControls.CheckBox cbCreateNewVisible;
        protected System.Web.UI.WebControls.CheckBox cbCreateNewOnUnknown;
        protected System.Web.UI.WebControls.CheckBox cbUpdateLastScanVisible;
        protected System.Web.UI.WebControls.CheckBox cbUpdateLastScan;
        protected System.Web.UI.WebControls.CheckBox cbShowSelection;
        protected Brareza.WebControls.TabControl tcPreview;
        protected Brareza.WebControls.SectionHeadingControl shcTemplatePreview;
        protected System.Web.UI.WebControls.Button btnPreview;
        protected System.Web.UI.HtmlControls.HtmlGenericControl previewDisabledMsg;
        /// <summary>
        /// Raises ClickApply and ClickCancel. It is hidden at the end of Page_Load when the
        /// template's CanModify returns false.
        /// </summary>
        protected Brareza.WebControls.PageConfirmationControl pageConfirmation;
        /// <summary>
        /// Every Page_Load clears all its messages first, so in ClickApply its Count reflects only
        /// messages added during that click.
        /// </summary>
        protected Brareza.WebControls.StatusPanelControl statusPanel;
        /// <summary>
        /// Set dirty when a save is refused, and clean after a successful save or a cancel.
        /// </summary>
        protected Brareza.WebControls.PageDirtyControl pageDirty;
        protected Brareza.WebControls.VirtualWindowManagerControl virtualWindowManager;



		#region Event Handlers
		protected override void OnInit(EventArgs e)
		{
            // Help is set up before base.OnInit. The breadcrumb and title providers are keyed by
            // the page item's Guid.
            HelpControlExtensionHelper.SetupHelp(helpControl, "template_aspx");

			base.OnInit( e );
            breadCrumb.DataProvider = new NSBreadCrumbProvider(PageItem.Guid);
			pageTitle.DataProvider = new NSPageTitleProvider(PageItem.Guid);

            // Both resource managers are created here, so they exist before Page_Load calls
            // LocalizeStrings and reads the drop-down texts.
            mResMgr = new BrarezaResourceManager(typeof(Template));
            // This second manager is passed to every GetFields call that fills the grid, to supply
            // the strings for its rows.
            _templateDetailsResMgr = new BrarezaResourceManager(typeof(TemplatePickerDetails));

		}

		/// <summary>
		/// Runs on every request. A first load chooses where the template comes from, fills the
		/// controls and writes the preview script. A postback restores the template from session
		/// and may handle one grid action. Grid actions and the field picker confirmation end
		/// processing early, so the missing-field label and the CanModify check run only when the
		/// request gets to the end.
		/// </summary>
		protected void Page_Load( object sender, EventArgs e )
		{
            // clear any previous script
            JavaScriptBlock = "";

            // NEW Resource Handler
            // set the page text from the resource files
            this.LocalizeStrings();

			// The toolbar is rebuilt on every request, postbacks included.
			InitializeToolBar();
            // Cleared on every request; only a successful save in ClickApply sets it again.
            itemImageUrl = "";
            statusPanel.RemoveAllMessages();

			if (!this.Page.IsPostBack)
			{
                // On a grid callback the full item load is skipped.
                if (!gridFields.IsCallback)
                {
				    //internal object model
                    _template = Item.GetItem(this.PageItem.Guid, ItemLoadFlags.Full) as BarcoderWorkflowTemplate;
                    
                }
                //if we have a template in Session
                if (Session["Sync.Template"] != null && !gridFields.IsCallback )
                {
                    // If a template is already in session, the item is loaded from storage through
                    // Load instead, replacing the result above. The controls then show the stored
                    // values, and LoadItemSettings later overwrites the session entry.
                    _template = null;
                    _template = new BarcoderWorkflowTemplate();
                    _template.Load(this.PageItem.Guid);
                }

                if (gridFields.IsCallback && Session["Sync.Template"] != null)
                {
                    // A grid callback on first load reuses the session copy, so it sees field
                    // changes that have not been saved.
                    _template = (BarcoderWorkflowTemplate)Session["Sync.Template"];
                }



                 // set up the html controls
                ddDefaultButton.Items.Add(new ListItem(mResMgr.GetString("db_None"), MenuAction.None.ToString()));
                ddDefaultButton.Items.Add(new ListItem(mResMgr.GetString("db_New"), MenuAction.New.ToString()));
                ddDefaultButton.Items.Add(new ListItem(mResMgr.GetString("db_Edit"), MenuAction.Edit.ToString()));
                ddDefaultButton.Items.Add(new ListItem(mResMgr.GetString("db_View"), MenuAction.View.ToString()));

                // Their positions are what LoadItemSettings selects by index, and their values are
                // what ClickApply's switch matches.
                ddScanField.Items.Add(new ListItem(mResMgr.GetString("st_Barcode"), "Barcode"));
                ddScanField.Items.Add(new ListItem(mResMgr.GetString("st_Serial"), "Serial"));
                ddScanField.Items.Add(new ListItem(mResMgr.GetString("st_Both"), "Both"));

                // Values are TemplateType names, so FindByValue in LoadItemSettings and Enum.Parse
                // in ClickApply can map them back. The Create label carries the Receive value.
                ddTemplateType.Items.Add( new ListItem(mResMgr.GetString("tt_Update"), TemplateType.Update.ToString()));
                ddTemplateType.Items.Add( new ListItem(mResMgr.GetString("tt_Create"), TemplateType.Receive.ToString()));
                ddTemplateType.Items.Add( new ListItem(mResMgr.GetString("tt_View"), TemplateType.View.ToString()));

                //attach change event to the listbox : 
                ddScanField.Attributes.Add("onchange", "scanFieldChanged(this);");
                // Each onchange and onclick names a client function in the page script. The plain
                // check boxes only mark the page dirty on the client.
                ddDefaultButton.Attributes.Add("onchange", "defaultActionChanged(this);");
                ddTemplateType.Attributes.Add("onchange","templateTypeChanged(this);");
                cbCreateNewVisible.Attributes.Add("onclick","showCreateNewChanged(this);");
                cbCreateNewOnUnknown.Attributes.Add("onclick", "setPageDirtyCtrl()");
                cbShowAlternateField.Attributes.Add("onclick", "setPageDirtyCtrl()");
                cbViewResource.Attributes.Add("onclick", "setPageDirtyCtrl()");
                cbEditResource.Attributes.Add("onclick", "setPageDirtyCtrl()");
                cbCreateNew.Attributes.Add("onclick", "setPageDirtyCtrl()");
                cbResourceName.Attributes.Add("onclick", "setPageDirtyCtrl()");
                cbUpdateLastScanVisible.Attributes.Add("onclick", "setPageDirtyCtrl()");
                cbUpdateLastScan.Attributes.Add("onclick", "setPageDirtyCtrl()");
                cbShowSelection.Attributes.Add("onclick", "setPageDirtyCtrl()");

                //template.Settings is stored as XML, so get it and read it into the controls
                LoadItemSettings();


                //set up the javascript
                RegisterJScriptVariablesForPreviewer();
			}
			else
			{
                // Reapplies the enable and disable rules to the posted control values before any
                // event handler runs.
                SetCheckBoxEnableStatus();
              
                if (Session["Sync.Template"] == null)
                {
                    // With no session copy, the request goes to the timeout page. Server.Transfer
                    // ends processing of this page, so the cast below is not reached.
                    Server.Transfer("SessionTimeOut.aspx", false);
                }
                // Every postback works on the session object, so changes from earlier grid actions
                // carry over until an apply or a cancel.
                _template = (BarcoderWorkflowTemplate)Session["Sync.Template"];

                // dealing with the synctool to get the updated namenodes
                if (Session["TemplateFieldPicker.State"] != null && (string)Session["TemplateFieldPicker.State"] == "confirmed")
                {
                    // After the field picker confirms, the grid is rebound from the session
                    // template and the flag is cleared so it is handled once. Page_Load then
                    // returns before the grid actions and the missing-field label update.
                    gridFields.ClearGridDataCache();
                    gridFields.DataSource = _template.GetFields(_templateDetailsResMgr, out _missingFields);
                    gridFields.DataKeyField = "_Id";
                    gridFields.DataBind();
                    Session["TemplateFieldPicker.State"] = null;
                    return;
                }

                // gridAction carries UP, DOWN, REMOVESELECTED or REMOVEALL. Any other value, or
                // none, falls through without a change.
                if (Request["gridAction"] == "UP")
                {
                    if (gridFields.SelectedItems.Count > 0)
                    {
                        DataTable dtable1;
                        Int32 gridPos1;
                        dtable1 = ((DataSet)gridFields.DataSource).Tables[0];
                        // Finds the selected row by its _Id key in the bound table and uses its
                        // row index as the index into DataModel.Fields, which relies on both
                        // having the same order. Only the first selected key is used.
                        gridPos1 = dtable1.Rows.IndexOf(dtable1.Select("_Id='" + gridFields.SelectedKeys[0] + "'")[0]);
                        TemplateDataField f1;
                        f1 = _template.DataModel.Fields[gridPos1];
                        _template.DataModel.Fields.RemoveAt(gridPos1);
                        // Removing the field and inserting it one place earlier moves it up, and
                        // Math.Max keeps the top field at 0. Example: in A,B,C with B selected
                        // (index 1), the list becomes B,A,C. With A selected, A goes back in at 0
                        // and nothing changes.
                        _template.DataModel.Fields.Insert(Math.Max(gridPos1 - 1, 0), f1);
                        gridFields.ClearGridDataCache();
                        // Rebinding from the updated model keeps grid rows and list positions
                        // aligned for the next action.
                        gridFields.DataSource = _template.GetFields(_templateDetailsResMgr, out _missingFields);
                        gridFields.DataKeyField = "_Id";
                        gridFields.DataBind();
                        // The changed template goes back into session before Server.Transfer ends
                        // the request.
                        Session["Sync.Template"] = _template;
                        Server.Transfer("images/spinner.gif");
                    }
                }
                else if (Request["gridAction"] == "DOWN")
                {
                    if (gridFields.SelectedItems.Count > 0)
                    {
                        DataTable dtable2;
                        Int32 gridPos2;
                        dtable2 = ((DataSet)gridFields.DataSource).Tables[0];
                        // Same row-to-list lookup as the move-up branch.
                        gridPos2 = dtable2.Rows.IndexOf(dtable2.Select("_Id='" + gridFields.SelectedKeys[0] + "'")[0]);
                        TemplateDataField f2;
                        f2 = _template.DataModel.Fields[gridPos2];
                        _template.DataModel.Fields.RemoveAt(gridPos2);
                        // Count is read after RemoveAt, so Math.Min lets the last field go back to
                        // the end. Example: in A,B,C with C selected (index 2), Count is 2 after
                        // removal, min(3,2)=2, and the order stays A,B,C. With A selected, the
                        // result is B,A,C.
                        _template.DataModel.Fields.Insert(Math.Min(gridPos2 + 1, _template.DataModel.Fields.Count), f2);
                        gridFields.ClearGridDataCache();
                        gridFields.DataSource = _template.GetFields(_templateDetailsResMgr, out _missingFields);
                        gridFields.DataKeyField = "_Id";
                        gridFields.DataBind();
                        Session["Sync.Template"] = _template;
                        Server.Transfer("images/spinner.gif");
                    }
                }
                else if (Request["gridAction"] == "REMOVESELECTED")
                {
                    if (gridFields.SelectedItems.Count > 0)
                    {
                        DataTable dtable3;
                        Int32 gridPos3;

                        dtable3 = ((DataSet)gridFields.DataSource).Tables[0];
                        gridPos3 = dtable3.Rows.IndexOf(dtable3.Select("_Id='" + gridFields.SelectedKeys[0] + "'")[0]);

                        // Removes only the first selected field. The GetFields overload below
                        // leaves _missingFields as it was.
                        _template.DataModel.Fields.RemoveAt(gridPos3);
                        gridFields.ClearGridDataCache();
                        gridFields.DataSource = _template.GetFields(_templateDetailsResMgr);
                        gridFields.DataKeyField = "_Id"; ;
                        gridFields.DataBind();
                        Session["Sync.Template"] = _template;
                        Server.Transfer("images/spinner.gif");
                    }
                }
                else if (Request["gridAction"] == "REMOVEALL")
                {
                    // Clears every field, whether or not any row is selected.
                    _template.DataModel.Fields.Clear();
                    gridFields.ClearGridDataCache();
                    gridFields.DataSource = _template.GetFields(_templateDetailsResMgr, out _missingFields);
                    gridFields.DataKeyField = "_Id"; ;
                    gridFields.DataBind();
                    Session["Sync.Template"] = _template;
                    Server.Transfer("images/spinner.gif");
                }



			}
            // update the missing fields count
            if (_missingFields != null && _missingFields.Count > 0)
            {
                // The count goes into a resource format string. Example: with two missing field
                // ids, {0} becomes "2". The label is blanked when the list is null or empty.
                lblMissingFields.Text = string.Format(mResMgr.GetString("template_missing_fields"), _missingFields.Count.ToString());
            }
            else
            {
                lblMissingFields.Text = string.Empty;
            }

            // Checked on every request that gets this far.
            if (!_template.CanModify())
            {
                pageConfirmation.Visible = false;
            }
        }


        /// <summary>
        /// Builds the JavaScriptBlock text from the template's data model. It holds flag and label
        /// values, a two-dimensional array of preview field values and a menu item array. It is
        /// called on first load, after a save and after a cancel, so the script follows the model
        /// rather than unsaved control values.
        /// </summary>
        private void RegisterJScriptVariablesForPreviewer()
        {
            // set the variables up
            string tmplName = Escaping.Escape(_template.Name, EscapeFor.JavaScript);
            string lblScannedValue = mResMgr.GetString("previewer_scannedvalue");
            string scanFieldType = string.Empty;
            string lblSetPropertiesAssetDetails = mResMgr.GetString("previewer_setproperties");
            // These flags start false and are set by the type and scan-field checks below.
            bool showAlternateField = false;
            bool showAssetType = false;
            bool showCheckBoxes = false;
            string scanFieldLabel = string.Empty;
            string defaultBtn = string.Empty;

            //default action
            bool displCreateNew = false;


            // check to see if there's a default button
            if (((int)_template.DataModel.ActionButton & (int)MenuAction.None) != (int)MenuAction.None)
            {
                // Reached only when ActionButton does not contain every bit of MenuAction.None;
                // otherwise defaultBtn stays empty. Only New, Edit or View picks a label, and any
                // other value falls to the empty default.
                switch (_template.DataModel.ActionButton)
                {
                    case MenuAction.Edit:
                        defaultBtn = mResMgr.GetString("previewer_edit");
                        break;
                    case MenuAction.New:
                        defaultBtn = mResMgr.GetString("previewer_new");
                        break;
                    case MenuAction.View:
                        defaultBtn = mResMgr.GetString("previewer_view");
                        break;
                    case MenuAction.None:
                    default:
                        defaultBtn = "";
                        break;
                }
              
            }

            // Lists the visible menu actions in the order New, View, Edit, each followed by a
            // comma. The action set as the default button is left out.
            string menuVisStr = "";
            if (((int)_template.DataModel.MenuItemsVisibilityStatus & (int)MenuAction.New) == (int)MenuAction.New && ((int)_template.DataModel.ActionButton & (int)MenuAction.New) != (int)MenuAction.New)
            {
                menuVisStr += mResMgr.GetString("previewer_new") + ",";
            }
            if (((int)_template.DataModel.MenuItemsVisibilityStatus & (int)MenuAction.View) == (int)MenuAction.View && ((int)_template.DataModel.ActionButton & (int)MenuAction.View) != (int)MenuAction.View)
            {
                menuVisStr += mResMgr.GetString("previewer_view") + ",";
            }
            if (((int)_template.DataModel.MenuItemsVisibilityStatus & (int)MenuAction.Edit) == (int)MenuAction.Edit && ((int)_template.DataModel.ActionButton & (int)MenuAction.Edit) != (int)MenuAction.Edit)
            {
                menuVisStr += mResMgr.GetString("previewer_edit") + ",";
            }


            if (menuVisStr.Length > 0)
            {
                // Drops the trailing comma. Example: with New and Edit visible and View as default
                // button, "New,Edit," becomes "New,Edit".
                menuVisStr = menuVisStr.Substring(0, menuVisStr.LastIndexOf(","));
            }


            // A View template turns on the check box and asset type flags, and swaps the
            // properties label for the asset details label.
            if (_template.DataModel.Type == TemplateType.View)
            {
                showCheckBoxes = true;
                showAssetType = true;
                lblSetPropertiesAssetDetails = mResMgr.GetString("previewer_assetdetails");
            }
            // displCreateNew is true only for Receive templates.
            if (_template.DataModel.Type == TemplateType.Receive)
            {
                displCreateNew = true;
            }



            // Each scanning type picks the previewer's input style and label. Both combined types
            // use the View style on View templates and Radio otherwise, and only the
            // alternate-field type sets showAlternateField. Any other value leaves scanFieldType
            // and scanFieldLabel empty.
            if (_template.DataModel.ScanField == ScanningType.Barcode)
            {
                scanFieldType = "Simple";
                scanFieldLabel = mResMgr.GetString("previewer_barcode");
            }
            if (_template.DataModel.ScanField == ScanningType.Serial)
            {
                scanFieldType = "Simple";
                scanFieldLabel = mResMgr.GetString("previewer_serialno");
            }
            if (_template.DataModel.ScanField == ScanningType.BarcodeOrSerialWithAlternateField)
            {
                scanFieldType = (showCheckBoxes) ? "View" : "Radio";
                scanFieldLabel = mResMgr.GetString("previewer_both");
                showAlternateField = true;
            }
            if (_template.DataModel.ScanField == ScanningType.BarcodeOrSerialWithoutAlternateField)
            {
                scanFieldType = (showCheckBoxes) ? "View" : "Radio";
                scanFieldLabel = mResMgr.GetString("previewer_both");
            }

            // set other display info
            bool isNameVis = _template.DataModel.IsNameVisible;
            bool isFieldSelection = _template.DataModel.FieldSelection;
            bool isCreateOnUnknownVis = _template.DataModel.IsCreateOnUnknownVisible;
            bool createOnUnknown = _template.DataModel.CreateOnUnknown;

            bool isUpdateOnUnknownVis = _template.DataModel.IsUpdateLastScanVisbile;
            bool updateOnUnknown = _template.DataModel.UpdateLastScan;
            


            // get the fields for the preview
            DataTable dtable = _template.GetFields();
            // fill this Jscript array with the default values
            string jsArr = @"var jsArr= new Array();
                ";
            // Each row becomes jsArr[i] and each cell jsArr[i][j], escaped for JavaScript inside
            // single quotes. Example: a table of 2 rows and 3 columns gives jsArr[0] and jsArr[1],
            // each with entries 0 to 2. An empty table leaves only the declaration.
            for (int i = 0; i < dtable.Rows.Count; i++)
            {
                jsArr += @"jsArr[" + i + @"]= new Array();
                    ";
                for (int j = 0; j < dtable.Columns.Count; j++)
                {
                    jsArr += @"jsArr[" + i + "][" + j + "]='" + Escaping.Escape(dtable.Rows[i][j].ToString(), EscapeFor.JavaScript) + @"';
                ";
                }

            }

            // Splitting an empty menuVisStr yields one empty string, so jsMenuArr gets at least
            // the entry jsMenuArr[0]=''.
            string[] menuItems = menuVisStr.Split(',');

            // set up the default action button
            string jsDefaultBtnArr = @"var jsMenuArr = new Array();
                ";
            for (int i = 0; i < menuItems.Length; i++)
            {
                // One single-quoted assignment per item, in the order of menuVisStr.
                jsDefaultBtnArr += @"jsMenuArr[" + i + "]='" + menuItems[i] + "';";
            }

            // Arguments are matched to placeholders by position, not by name. For example, {5}
            // showResname takes isNameVis, {6} showAssetType takes displCreateNew and {13}
            // showResType takes showAssetType. Boolean arguments format as True or False inside
            // quotes, so the script gets strings. Any added variable needs a placeholder and an
            // argument at matching positions.
            JavaScriptBlock = String.Format(@"
        var tmplName = ""{0}"";
        var lblScannedValue = ""{1}"";
        var scanFieldType = ""{2}"";
        var lblSetPropertiesAssetDetails = ""{3}"";
        var showAlternateField = ""{4}"";
        var showResname = ""{5}"";
        var showAssetType = ""{6}"";
        var showCheckBoxes = ""{7}"";
        var displCreateNew = ""{8}"";
        var displUpdateLastScanned = ""{9}"";
        var createNew = ""{10}"";
        var updateLast = ""{11}"";
        var isView = ""{12}"";
        var showResType = ""{13}"";
        var scanFieldLabel = ""{14}"";
        var defaultBtn = ""{15}"";

        {16}

        {17}

        var lblOwners = ""{18}"";
        var lblResType = ""{19}"";
        var lblSerialNo = ""{20}"";
        var lblBarcode = ""{21}"";
        var lblAssetType = ""{22}"";
        var lblName = ""{23}"";
        var lblUpdateLastScanDate =""{24}"";
        var lblCreateNewonUnknown = ""{25}"";
        var lblMenu = ""{26}"";
        var lblPreferences =""{27}"";
        var lblScan =""{28}"";
        var lblBack =""{29}"";
        var lblNew =""{30}"";
        var lblEdit =""{31}"";
        var lblView =""{32}"";
        var lblScanMode =""{33}"";
        var lblNone =""{34}"";

        ",
                    tmplName,
                    lblScannedValue,
                    scanFieldType,
                    lblSetPropertiesAssetDetails,
                    showAlternateField,
                    isNameVis,
                    displCreateNew,
                    isFieldSelection,
                    isCreateOnUnknownVis,
                    isUpdateOnUnknownVis,
                    createOnUnknown,
                    updateOnUnknown,
                    showCheckBoxes,
                    showAssetType,
                    scanFieldLabel,
                    defaultBtn,
                    jsArr,
                    jsDefaultBtnArr,
                    mResMgr.GetString("previewer_owner"),
                    mResMgr.GetString("previewer_restype"),
                    mResMgr.GetString("previewer_radioserial"),
                    mResMgr.GetString("previewer_radiobarcode"),
                    mResMgr.GetString("previewer_assetType"),
                    mResMgr.GetString("previewer_name"),
                    mResMgr.GetString("previewer_updatelastscandate"),
                    mResMgr.GetString("previewer_createnew"),
                    mResMgr.GetString("previewer_menu"),
                    mResMgr.GetString("previewer_pref"),
                    mResMgr.GetString("previewer_scan"),
                    mResMgr.GetString("previewer_back"),
                    mResMgr.GetString("previewer_new"),
                    mResMgr.GetString("previewer_edit"),
                    mResMgr.GetString("previewer_view"),
                    mResMgr.GetString("previewer_scanmode"),
                    mResMgr.GetString("db_None")
                    );
        }


		/// <summary>
        /// ON LOAD: Loads settings from the XML-formatted Settings and sets up control states.
        /// </summary>
        private void LoadItemSettings()
        {                        
            // Selections are cleared first because a DropDownList may have only one selected item.
            // This also lets a cancel select values again.
            ddTemplateType.ClearSelection();
            ddScanField.ClearSelection();
            ddDefaultButton.ClearSelection();

            // FindByValue returns null when the model's type is not one of the three values
            // Page_Load added, so the lists must be filled before this runs.
            ddTemplateType.Items.FindByValue(_template.DataModel.Type.ToString()).Selected = true;

			// Index 0, 1 and 2 follow the order Barcode, Serial, Both. Only the alternate-field
			// case touches cbShowAlternateField; the other cases leave it as it is.
			switch( _template.DataModel.ScanField )
            {
                case ScanningType.Barcode:
                    ddScanField.Items[0].Selected = true;
					break;
                case ScanningType.Serial:
                    ddScanField.Items[1].Selected = true;
					break;
                case ScanningType.BarcodeOrSerialWithAlternateField:
                    ddScanField.Items[2].Selected = true;
                    cbShowAlternateField.Checked = true;
					break;
                case ScanningType.BarcodeOrSerialWithoutAlternateField:
                    ddScanField.Items[2].Selected = true;
					break;
				default:
					break;
            }

            // Same precondition: the name of ActionButton must match one of the None, New, Edit or
            // View item values.
            ddDefaultButton.Items.FindByValue(_template.DataModel.ActionButton.ToString()).Selected = true;

            // A menu check box is checked when all bits of its action are set in
            // MenuItemsVisibilityStatus.
            cbCreateNew.Checked = ((int)_template.DataModel.MenuItemsVisibilityStatus & (int)MenuAction.New) == (int)MenuAction.New;
            cbEditResource.Checked = ((int)_template.DataModel.MenuItemsVisibilityStatus & (int)MenuAction.Edit) == (int)MenuAction.Edit;
            cbViewResource.Checked = ((int)_template.DataModel.MenuItemsVisibilityStatus & (int)MenuAction.View) == (int)MenuAction.View;

            cbResourceName.Checked = _template.DataModel.IsNameVisible;
            cbCreateNewVisible.Checked = _template.DataModel.IsCreateOnUnknownVisible;
            cbCreateNewOnUnknown.Checked = _template.DataModel.CreateOnUnknown;
            cbUpdateLastScan.Checked = _template.DataModel.UpdateLastScan;
            cbUpdateLastScanVisible.Checked = _template.DataModel.IsUpdateLastScanVisbile;
            cbShowSelection.Checked = _template.DataModel.FieldSelection;

            // save state
            Session["Sync.Template"] = _template;

            //set up the grid
            if (!gridFields.IsCallback)
            {
                // The session entry above is written before binding, so later postbacks find it.
                // The grid is bound only outside callbacks, and this call also refreshes
                // _missingFields.
                gridFields.DataSource = _template.GetFields(_templateDetailsResMgr, out _missingFields);
                gridFields.DataKeyField = "_Id";
                gridFields.DataBind();
            }
            // The enable rules run last so they see the selections just made.
            SetCheckBoxEnableStatus();
			
		}

        /// <summary>
        /// Sets the checkboxes enabled, disabled or checked if certain 
        /// conditions are met.
        /// </summary>
        private void SetCheckBoxEnableStatus()
        {
            // can only set these for Create or Update Templates, not for View
            if (ddTemplateType.SelectedIndex == 2)
            {
                // Index 2 is View, given the order set in Page_Load. For a View template the
                // alternate-field box is forced off and disabled.
                cbShowAlternateField.Checked = false;
                cbShowAlternateField.Enabled = false;
            }
            else
            {
                cbShowAlternateField.Enabled = true;
            }

            if (!cbCreateNewVisible.Checked)
            {
                // Create-on-unknown cannot stay checked while its visibility box is off.
                // ClickApply also stores CreateOnUnknown as false in that case.
                cbCreateNewOnUnknown.Checked = false;
                cbCreateNewOnUnknown.Enabled = false;
            }
            else
            {
                cbCreateNewOnUnknown.Enabled = true;
            }
        }

        /// <summary>
        /// Adding some client side actions to the GRID
        /// </summary>
        private void InitializeToolBar()
        {
            // Each of the five buttons only runs its named client function, because EnablePostBack
            // is off, and none raises a server event.
            ToolbarButtonControl button = new ToolbarButtonControl();
            button.Text = mResMgr.GetString("tbBtnAdd.Text");
            button.ToolTip = mResMgr.GetString("tbBtnAdd.ToolTip");
            button.LeftIconUrl = "/Brareza/Images/icn20Add.gif";

            //client side action with no server side
            button.EnablePostBack = false;
            button.ClientSideOnClick = "ShowFieldSelectionPicker()";

            gridFields.Toolbar.ToolbarButtons.Add(button);

            //remove selected button
            button = new ToolbarButtonControl();
            button.Text = mResMgr.GetString("tbBtnRemove.Text");
            button.ToolTip = mResMgr.GetString("tbBtnRemove.ToolTip");
            button.LeftIconUrl = "/Brareza/Images/icn20Delete.gif";
            button.EnablePostBack = false;
            button.ClientSideOnClick = "RemoveSelected()";
            gridFields.Toolbar.ToolbarButtons.Add(button);

            //remove all button
            button = new ToolbarButtonControl();
            button.Text = mResMgr.GetString("tbBtnRemoveAll.Text");
            button.ToolTip = mResMgr.GetString("tbBtnRemoveAll.ToolTip");
            button.LeftIconUrl = "/Brareza/Images/icn20DeleteAll.gif";
            button.EnablePostBack = false;
            button.ClientSideOnClick = "RemoveAll()";
            gridFields.Toolbar.ToolbarButtons.Add(button);

            //move up
            button = new ToolbarButtonControl();
            button.Text = mResMgr.GetString("tbBtnMoveUp.Text");
            button.ToolTip = mResMgr.GetString("tbBtnMoveUp.ToolTip");
            button.LeftIconUrl = "/Brareza/Images/icn20ArrowUp.gif";
            button.EnablePostBack = false;
            button.ClientSideOnClick = "moveUp()";
            gridFields.Toolbar.ToolbarButtons.Add(button);

            //move down
            button = new ToolbarButtonControl();
            button.Text = mResMgr.GetString("tbBtnMoveDown.Text");
            button.ToolTip = mResMgr.GetString("tbBtnMoveDown.ToolTip");
            button.LeftIconUrl = "/Brareza/Images/icn20ArrowDown.gif";
            button.EnablePostBack = false;
            button.ClientSideOnClick = "moveDown()";
            gridFields.Toolbar.ToolbarButtons.Add(button);

            // With sorting off, the grid shows rows in bound order, which the move and remove
            // handling in Page_Load treats as the order of DataModel.Fields.
            gridFields.AllowSorting = false;
        }


		protected void gridFields_ItemDelete( object sender, GridItemEventArgs e )
		{
            // Only rebinds the grid; the template's field list is not changed here.
            gridFields.DataBind();

		}

		protected void gridFields_ItemUpdate( object sender, GridItemEventArgs e )
		{
           // Only rebinds the grid, like the delete handler.
           gridFields.DataBind();

		}

		#endregion
		
		#region Web Form Designer generated code
		#pragma warning disable 618
		/// <summary>
		/// Set controls description here
		/// </summary>
		private void LocalizeStrings() 
		{
			// Called at the start of every Page_Load, so labels, tab texts and grid headings are
			// set on postbacks too. Resource keys follow the pattern control.Property.
			this.literalPageHelp.Text = mResMgr.GetString( "literalPageHelp.Text" );
			this.tcDesign.Text = mResMgr.GetString( "tcDesign.Text" );
			this.tcPreview.Text = mResMgr.GetString( "tcPreview.Text" );
            this.shcProperties.Text = mResMgr.GetString("shcProperties.Text");
            this.shcProperties.SummaryText = mResMgr.GetString("shcProperties.SummaryText");
			this.lblTemplateType.Text = mResMgr.GetString( "lblTemplateType.Text" );
			this.lblSCanField.Text = mResMgr.GetString( "lblSCanField.Text" );
            this.shcFields.Text = mResMgr.GetString("shcFields.Text");
            this.shcFields.SummaryText = mResMgr.GetString("shcFields.SummaryText");
            this.shcActions.Text = mResMgr.GetString("shcActions.Text");
            this.shcActions.SummaryText = mResMgr.GetString("shcActions.SummaryText");
            this.shcOptions.Text = mResMgr.GetString("shcOptions.Text");
            this.shcOptions.SummaryText = mResMgr.GetString("shcOptions.SummaryText");
			this.lblDefaultButton.Text  = mResMgr.GetString( "lblDefaultButton.Text" );
			this.cbCreateNew.Text  = mResMgr.GetString( "cbCreateNew.Text" );
			this.cbCreateNew.ToolTip  = mResMgr.GetString( "cbCreateNew.ToolTip" );
			this.cbEditResource.Text  = mResMgr.GetString( "cbEditResource.Text" );
			this.cbEditResource.ToolTip  = mResMgr.GetString( "cbEditResource.ToolTip" );
			this.cbViewResource.Text  = mResMgr.GetString( "cbViewResource.Text" );
			this.cbViewResource.ToolTip  = mResMgr.GetString( "cbViewResource.ToolTip" );
			this.cbResourceName.Text  = mResMgr.GetString( "cbResourceName.Text" );
			this.cbResourceName.ToolTip  = mResMgr.GetString( "cbResourceName.ToolTip" );
			this.cbCreateNewOnUnknown.Text  = mResMgr.GetString( "cbCreateNewOnUnknown.Text" );
			this.cbCreateNewOnUnknown.ToolTip  = mResMgr.GetString( "cbCreateNewOnUnknown.ToolTip" );
			this.cbUpdateLastScan.Text  = mResMgr.GetString( "cbUpdateLastScan.Text" );
			this.cbUpdateLastScan.ToolTip  = mResMgr.GetString( "cbUpdateLastScan.ToolTip" );
			this.cbUpdateLastScanVisible.Text  = mResMgr.GetString( "cbUpdateLastScanVisible.Text" );
			this.cbUpdateLastScanVisible.ToolTip  = mResMgr.GetString( "cbUpdateLastScanVisible.ToolTip" );
			this.cbShowSelection.Text  = mResMgr.GetString( "cbShowSelection.Text" );
			this.cbShowSelection.ToolTip  = mResMgr.GetString( "cbShowSelection.ToolTip" );
			this.cbCreateNewVisible.Text  = mResMgr.GetString( "cbCreateNewVisible.Text" );
			this.cbCreateNewVisible.ToolTip  = mResMgr.GetString( "cbCreateNewVisible.ToolTip" );
			this.cbShowAlternateField.Text  = mResMgr.GetString( "cbShowAlternateField.Text" );
			this.cbShowAlternateField.ToolTip  = mResMgr.GetString( "cbShowAlternateField.ToolTip" );
			this.previewDisabledMsg.InnerText  = mResMgr.GetString( "msg_savechangesfirst" );
            this.gcFieldName.HeadingText = mResMgr.GetString( "col_FieldName" );
			this.gcDataClassAssociationName.HeadingText  = mResMgr.GetString( "col_DataClassAssociationName" );
            this.gcDataType.HeadingText = mResMgr.GetString("col_DataType");

            this.shcTemplatePreview.Text = mResMgr.GetString("shcTemplatePreview.Text");
            this.shcTemplatePreview.SummaryText = mResMgr.GetString("shcTemplatePreview.SummaryText");
            this.btnPreview.Text = mResMgr.GetString("btnPreview.Text");
            this.btnPreview.ToolTip = mResMgr.GetString("btnPreview.ToolTip");

		}
		#pragma warning restore 618
		#endregion


        /// <summary>
        /// Checks the control values against the template's current fields. It saves only when the
        /// status panel holds no messages. Otherwise it adds a not-saved error, keeps the page
        /// dirty and returns with the model unchanged.
        /// </summary>
        protected void pageConfirmation_ClickApply(object sender, EventArgs e)
        {
            // check the following conditions and add requisite messages
            // If User selects to view Barcode OR Serial Number, then the Template Fields
            // should not contain that field
            bool barcodeShouldBeRemoved = false;
            bool serialShouldBeRemoved = false;

            // This call also refreshes _missingFields, which the save step below uses to drop
            // fields.
            DataTable dt1 = _template.GetFields(_templateDetailsResMgr, out _missingFields);

            if( dt1.Select("TypeId='" + Guids.DataClass.Barcode + "'").Length > 0) {
                // A TypeId equal to the barcode or serial number data class means that field is
                // already in the template.
                barcodeShouldBeRemoved = true;
            }
            if (dt1.Select("TypeId='" + Guids.DataClass.SerialNumber + "'").Length > 0) serialShouldBeRemoved = true;

            //for readability
            ScanningType rScanType = ScanningType.Barcode;
            // Maps the drop-down value to a ScanningType and warns when the scanned field is also
            // a template field. For Both, the message keys depend on the alternate-field box. An
            // unknown value keeps Barcode.
            switch (ddScanField.SelectedValue)
            {
                case "Barcode":
                    rScanType = ScanningType.Barcode;
                    // A warning does not stop the later checks; all of them are collected before
                    // the count test.
                    if (barcodeShouldBeRemoved) statusPanel.AddMessage(mResMgr.GetString("Error.InvalidBarcodeField"), StatusType.Warning);
                    break;
                case "Both":
                    if (cbShowAlternateField.Checked)
                    {
                        rScanType = ScanningType.BarcodeOrSerialWithAlternateField;

                        if (barcodeShouldBeRemoved) statusPanel.AddMessage(mResMgr.GetString("Error.InvalidBarcodeFieldAlternate"), StatusType.Warning);
                        if (serialShouldBeRemoved) statusPanel.AddMessage(mResMgr.GetString("Error.InvalidSerialFieldAlternate"), StatusType.Warning);
                    }
                    else
                    {
                        rScanType = ScanningType.BarcodeOrSerialWithoutAlternateField;

                        if (barcodeShouldBeRemoved) statusPanel.AddMessage(mResMgr.GetString("Error.InvalidBarcodeFieldNonAlternate"), StatusType.Warning);
                        if (serialShouldBeRemoved) statusPanel.AddMessage(mResMgr.GetString("Error.InvalidSerialFieldNonAlternate"), StatusType.Warning);
                    }
                    break;
                case "Serial":
                    rScanType = ScanningType.Serial;
                    if (serialShouldBeRemoved) statusPanel.AddMessage(mResMgr.GetString("Error.InvalidSerialField"), StatusType.Warning);
                    break;
                default:
                    break;
            }

            // For Receive templates, each checked create or update-last-scan box adds a warning
            // that names it with the template type label.
            if (ddTemplateType.SelectedValue == "Receive")
            {
                if (cbCreateNewVisible.Checked)
                    statusPanel.AddMessage(string.Format(mResMgr.GetString("Error.CheckBoxFormatString"),
                        mResMgr.GetString("cbCreateNewVisible.Text"),
                        mResMgr.GetString("lblTemplateType.Text"),
                                               mResMgr.GetString("tt_Create")), StatusType.Warning);

                if (cbUpdateLastScan.Checked)
                    statusPanel.AddMessage(string.Format(mResMgr.GetString("Error.CheckBoxFormatString"),
                        mResMgr.GetString("cbUpdateLastScan.Text"),
                        mResMgr.GetString("lblTemplateType.Text"),
                        mResMgr.GetString("tt_Create")), StatusType.Warning);
                if (cbUpdateLastScanVisible.Checked)
                    statusPanel.AddMessage(string.Format(mResMgr.GetString("Error.CheckBoxFormatString"),
                        mResMgr.GetString("cbUpdateLastScanVisible.Text"),
                        mResMgr.GetString("lblTemplateType.Text"),
                        mResMgr.GetString("tt_Create")), StatusType.Warning);

            }

            // For View templates every warning so far is dropped, scan-field and Receive ones
            // included. Only a checked field selection box then adds a new one.
            if (ddTemplateType.SelectedValue == TemplateType.View.ToString())
            {
                statusPanel.RemoveAllMessages(StatusType.Warning);

                if (cbShowSelection.Checked)
                    statusPanel.AddMessage(string.Format(mResMgr.GetString("Error.CheckBoxFormatString"),
                        mResMgr.GetString("cbShowSelection.Text"),
                        mResMgr.GetString("lblTemplateType.Text"),
                        mResMgr.GetString("tt_View")), StatusType.Warning);
            }


            // Page_Load cleared the panel, so any message here came from the checks above.
            if (statusPanel.Count() > 0)
            {
                // something went wrong, show the errors to the viewer.
                statusPanel.AddMessage(mResMgr.GetString("Error.NotSaved"), StatusType.Error);
                // Marks the page dirty, since the control values were not saved.
                pageDirty.Dirty = true;
                SetCheckBoxEnableStatus();
                return;
            }

            //everything's okay, let's save the template
            _template.DataModel.ActionButton = (MenuAction)Enum.Parse(typeof(MenuAction), ddDefaultButton.SelectedValue);
            // Parsing relies on the drop-down values being enum names. A value that is not in the
            // enum makes Enum.Parse throw.
            _template.DataModel.Type = (TemplateType)Enum.Parse(typeof(TemplateType), ddTemplateType.SelectedValue);
            _template.DataModel.ScanField = rScanType;

            // The value starts as None. A checked New replaces it rather than combining with
            // it, while Edit and View are ORed in.
            MenuAction popupMenuOptions = MenuAction.None;
            if (cbCreateNew.Checked) popupMenuOptions = MenuAction.New;
            if (cbEditResource.Checked) popupMenuOptions |= MenuAction.Edit;
            if (cbViewResource.Checked) popupMenuOptions |= MenuAction.View;

            // overrride the creation option. Cant remove the create option!
            if (((int)popupMenuOptions & (int)MenuAction.None) == (int)MenuAction.None && (((int)popupMenuOptions  ^ (int)MenuAction.None)) != 0)
            {
                // When the value holds every bit of None along with other bits, the XOR clears the
                // bits of None so only the chosen actions are stored. A value equal to None is
                // kept as is.
                popupMenuOptions ^= MenuAction.None;
            }

            _template.DataModel.MenuItemsVisibilityStatus = popupMenuOptions;
            _template.DataModel.IsNameVisible = cbResourceName.Checked;
            // CreateOnUnknown keeps its box's value only while the visibility box is checked;
            // otherwise it is stored as false.
            _template.DataModel.CreateOnUnknown = ((cbCreateNewVisible.Checked) ? cbCreateNewOnUnknown.Checked : false);
            _template.DataModel.IsCreateOnUnknownVisible = cbCreateNewVisible.Checked;
            _template.DataModel.UpdateLastScan = cbUpdateLastScan.Checked;
            _template.DataModel.IsUpdateLastScanVisbile = cbUpdateLastScanVisible.Checked;
            _template.DataModel.FieldSelection = cbShowSelection.Checked;
            // The one selection box sets both FieldSelection and its visibility.
            _template.DataModel.IsFieldSelectionVisible = cbShowSelection.Checked;
            

            // remove any fields that have already been removed.
            foreach (Guid fieldId in _missingFields)
            {
                // Removes every field whose Id matches a missing id. Ids not in the list change
                // nothing, and an empty missing list removes nothing.
                _template.DataModel.Fields.RemoveAll(delegate(TemplateDataField f)
                {
                    return f.Id == fieldId;
                });
            }
            // Save runs only after all the model changes above.
            _template.Save();

            SetCheckBoxEnableStatus();
            // A new title provider makes the title reflect the saved item.
            pageTitle.DataProvider = new NSPageTitleProvider(PageItem.Guid);

            // Taken from the saved template's closed tree-node image.
            itemImageUrl = _template.GetTreeNodeImage(TreeNodeImage.Closed);
            pageDirty.Dirty = false;
            // Session gets the saved object, so later postbacks continue from it.
            Session["Sync.Template"] = _template;
            // The panel was cleared at the start of the request, so this confirmation is the only
            // message after a good save.
            statusPanel.AddMessage(mResMgr.GetString("Error.Success"), StatusType.Confirmation);

            // The preview script is rebuilt from the saved model.
            RegisterJScriptVariablesForPreviewer();
        }

        protected void pageConfirmation_ClickCancel(object sender, EventArgs e)
        {
            // Drops unsaved edits by loading the stored template into a new object.
            // LoadItemSettings then resets the controls and overwrites the session copy, and the
            // preview script is rebuilt.
            _template = new BarcoderWorkflowTemplate();
            _template.Load(this.PageItem.Guid);

            LoadItemSettings();
            RegisterJScriptVariablesForPreviewer();
            pageDirty.Dirty = false;
            // The confirmation is added after the controls and script have been reset.
            statusPanel.AddMessage(mResMgr.GetString("Error.Cancelled"), StatusType.Confirmation);
        }



        /// <summary>
        /// Set only after a successful save, and reset to empty at the start of every Page_Load.
        /// </summary>
        protected string itemImageUrl = "";

        /// <summary>
        /// Holds the preview script. It is emptied at the start of each Page_Load and filled only
        /// by RegisterJScriptVariablesForPreviewer, so postbacks that do not call it leave it
        /// empty.
        /// </summary>
        protected string JavaScriptBlock = "";



        /// <summary>
        /// Ids of template fields that GetFields reported missing. It starts empty for each page
        /// instance and is replaced by every GetFields call with the out parameter.
        /// </summary>
        private List<Guid> _missingFields = new List<Guid>();

    }
}

/*
 * Lists resources uploaded by devices that are still waiting for review and lets the user accept
 * or reject them per batch, with or without sync conflicts. OnInit checks the read permission,
 * builds the toolbar menus, the group-by and search controls, and fills the filter drop-downs from
 * the database. Page_Load commits any batch left open in session, then Refresh runs the stored
 * procedure with the chosen filters and binds the grid. After that, ProcessGridActions turns the
 * posted hidAction code into batch-to-item sets taken from the bound grid data and parks them in
 * session. Client callbacks answer with the version of the application-wide
 * BatchEvaluationManager, which the page polls.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.SMPIntegration.DAL;
using ValmeVel.Barcode.SyncConflicts;
using Brareza.WebControls;
using Constants = ValmeVel.Barcode.SharedData.Constants;

#endregion

namespace ValmeVel.Barcode.Web
{
    /// <summary>
    /// Page class; its Guid attribute supplies typeof(ResourceUploads).GUID, which the breadcrumb
    /// and title providers are keyed on, and it also implements ICallbackEventHandler for the
    /// version polling.
    /// </summary>
    [SuppressMessage( "Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable" )]
    [SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling" )]
    [Guid( "0b5409e0-13cd-44c0-8f4c-7259a0a4ecc2" )]
    public class ResourceUploads : BarcodeSolutionPage, ICallbackEventHandler
    {
        #region Constants and Fields
        /// <summary>
        /// Action codes compared against the hidAction form value in ProcessGridActions; the same
        /// literals are passed to ProcessAction by the toolbar menu items built in OnInit.
        /// </summary>
        public const string RejectSelected = "RSEL";
        public const string RejectAll = "RALL";
        public const string RejectAllWithConflict = "RAWC";
        public const string AcceptSelected = "ASEL";
        public const string AcceptAllNew = "ANEW";
        public const string AcceptAllWithoutConflict = "AAWOC";
        public const string AcceptAllResolveConflict = "AARC";
        public const string REFRESH = "REFRESH";

        /// <summary>
        /// Session keys under which ProcessGridActions stores the chosen action code and its
        /// batch-to-item dictionary, or clears both when nothing applies.
        /// </summary>
        public const string PostAction = "Grid.PostAction";
        public const string PostData = "Grid.PostData";

        protected BrarezaResourceManager mResMgr;
        /// <summary>
        /// Created anew in each Page_Load from the shared BEM; placed in session under
        /// "ResourceUploads.BCM" only when an action has items to act on.
        /// </summary>
        private BatchConflictManager _batchConflictManager;

        protected DropDownList ddList;
        protected Label lblGroupby;
        protected HtmlForm form1;
        protected HelpControl helpControl;
        protected HtmlGenericControl divHeader;
        protected BreadCrumbControl BreadCrumbControl1;
        protected PageTitleControl PageTitleControl1;
        protected StatusPanelControl statusPanel;
        protected ExpandableSectionControl ExpandableSectionControl1;
        protected Literal lblInfo;
        protected Literal lblWarning;
        protected StatusPanelControl gridStatusPanel;
        protected ToolbarControl gridToolbar;
        protected HtmlGenericControl CriteriaDIV;
        protected ExpandableSectionControl escCriteria;
        protected Literal lblResType;
        protected DropDownList ddlResType;
        protected Literal lblVersion;
        protected DropDownList ddlVersion;
        protected Literal lblConflict;
        protected DropDownList ddlConflict;
        protected Literal lblNew;
        protected DropDownList ddlNew;
        protected Literal lblUser;
        protected DropDownList ddlUser;
        protected Literal lblDevice;
        protected DropDownList ddlDevice;
        protected GridControl GridControl1;
        protected GridControlColumn colKey;
        protected GridControlColumn colResourceName;
        protected GridControlColumn colNSName;
        protected GridControlColumn colResourceType;
        protected GridControlColumn colVersion;
        protected GridControlColumn colIsNew;
        protected GridControlColumn colInConflict;
        protected GridControlColumn colConflictCount;
        protected Brareza.Common.UI.Controls.MessagePanel messagePanel;
        protected Panel panelRequestAction;
        protected VirtualWindowManagerControl virtualWindowManager;
        #endregion

        #region Properties

        /// <summary>
        /// Returns the one BatchEvaluationManager shared by every session through the Application
        /// state, creating it on first use.
        /// </summary>
        private BatchEvaluationManager BEM
        {
            get
            {
                BatchEvaluationManager evaluationManager;

                // Make the BEM application variable that was only created
                //  at this moment, so that it is never null in many other places.
                Application.Lock();
                // The check and the store must happen under the lock, otherwise two concurrent
                // requests could each see null and create separate managers; UnLock sits in
                // finally so an exception cannot leave the Application state locked.
                try
                {
                if ( Application[Constants.Asstd.BatchEvaluationManager] == null )
                {
                    evaluationManager = new BatchEvaluationManager();
                    Application[Constants.Asstd.BatchEvaluationManager] = evaluationManager;
                }
                else
                {
                    evaluationManager = (BatchEvaluationManager) Application[Constants.Asstd.BatchEvaluationManager];
                }
                }
                finally
                {
                    Application.UnLock();
                }
                // Either a fresh manager or the existing one; both paths return the object stored
                // in Application, so callers never get null.
                return evaluationManager;

            }
        }

        #endregion

        /// <summary>
        /// Sets up the page before view state and post data are processed: permission gate, toolbar
        /// and menus, group-by and search controls, filter lists and labels.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            #region Constants  
            // Same literal as the class's Guid attribute, so the permission is checked against the
            // resource that identifies this page.
            const string CONST_READ_RBAC = @"0b5409e0-13cd-44c0-8f4c-7259a0a4ecc2";
            #endregion

            // Asks whether the current authenticated name holds the Read action on the page's
            // resource id; both sets hold exactly one Guid.
            Set<Guid> allResourceActions = new Set<Guid>();
            Guid permIDnew = new Guid(CONST_READ_RBAC);
            allResourceActions.Add(SecurityPermissionConstant.Read);
            Set<Guid> rtResource = new Set<Guid>() { permIDnew };
            bool hasRequiredPermissions = Utils.CheckHasRequiredPermissions(SecurityContextManager.GetAuthenticationNameFromContext(), rtResource, allResourceActions);
            // Without the permission nothing else is built; the session value is set before
            // redirecting so it is in place when the target page runs.
            if (!hasRequiredPermissions)
            {
                // The access-denied page reads this session value to choose its message.
                Session[Constants.Asstd.AccessDeniedMessageName] = (int)Constants.Asstd.ErrorState.NoPermissionToViewPage;
                Response.Redirect(Constants.Asstd.AccessDeniedURL);
                return;
            }

            HelpControlExtensionHelper.SetupHelp( helpControl, "resourceuploads_aspx" );

            BreadCrumbControl1.DataProvider = new NSBreadCrumbProvider( typeof (ResourceUploads).GUID );
            PageTitleControl1.DataProvider = new NSPageTitleProvider( typeof (ResourceUploads).GUID );

            // Called after the breadcrumb and title providers are assigned, so the base page
            // initialisation sees them already set.
            base.OnInit( e );

            // Resource manager for this page type; every localized string below and in the other
            // methods is read through it, so it must exist before the first GetString call.
            mResMgr = new BrarezaResourceManager( typeof (ResourceUploads) );
            //buttons are added from the vitual windows at the button
            //of the page, it is hard to see. Add splitter buttons here.
            ToolbarButtonControl acceptItem = new ToolbarButtonControl
                                              {
                                                  Text = mResMgr.GetString( "mnu_Accept" ),
                                                  ToolTip =
                                                      mResMgr.GetString( "mnu_Accept_Tooltip" ),
                                                  ID = "AcceptRes",
                                                  IconUrl = "/Brareza/Images/icn20BtnOK2.gif",
                                                  DisabledIconUrl = "/Brareza/Images/icn20BtnOK2-disabled.gif",
                                                  RightIconUrl = "/Brareza/BarcodeEssentials/Images/desce_small.gif"
                                              };
            // Each sub-item runs the client ProcessAction with one of the action constants and
            // does not post back by itself; only the AARC entry gets its own tooltip through the
            // five-argument overload.
            AddMenuButton( acceptItem, "mnu_ASEL",
                           "ProcessAction('ASEL');", false );
            AddMenuButton( acceptItem, "mnu_ANEW", "ProcessAction('ANEW');",
                           false );
            AddMenuButton( acceptItem, "mnu_AAWOC",
                           "ProcessAction('AAWOC');", false );
            AddMenuButton( acceptItem, "mnu_AARC",
                           "ProcessAction('AARC');", false, "mnu_AARC_Tooltip");
            // Order of adding matters: accept is ToolbarButtons[0], reject [1], resolve [2],
            // refresh [3], and Page_Load hides [2] and [3] by index in web-part mode.
            gridToolbar.ToolbarButtons.Add( acceptItem );

            ToolbarButtonControl rejectItem = new ToolbarButtonControl
                                              {
                                                  Text = mResMgr.GetString( "mnu_Reject" ),
                                                  ToolTip =
                                                      mResMgr.GetString( "mnu_Reject_Tooltip" ),
                                                  ID = "RejectRes",
                                                  IconUrl = "/Brareza/Images/icn20Delete.gif",
                                                  DisabledIconUrl = "/Brareza/Images/icn20Delete-disabled.gif",
                                                  RightIconUrl = "/Brareza/BarcodeEssentials/Images/desce_small.gif"
                                              };
            AddMenuButton( rejectItem, "mnu_RSEL",
                           "ProcessAction('RSEL');", false );
            AddMenuButton( rejectItem, "mnu_RALL", "ProcessAction('RALL');",
                           false );
            AddMenuButton( rejectItem, "mnu_RAWC",
                           "ProcessAction('RAWC');", false );
            gridToolbar.ToolbarButtons.Add( rejectItem );

            // RESOLVE and REFRESH have no case in ProcessGridActions, so posting them leaves the
            // session action cleared; REFRESH is read by Refresh instead to reload the filter
            // lists.
            ToolbarButtonControl resolveSelected = new ToolbarButtonControl
                                                   {
                                                       Text = mResMgr.GetString( "mnu_RESOLVE" ),
                                                       ToolTip =
                                                           mResMgr.GetString(
                                                               "mnu_RESOLVE_Tooltip" ),
                                                       ID = "ResolveConflict",
                                                       IconUrl = "/Brareza/Images/icn20GoAdvanced.gif",
                                                       DisabledIconUrl =
                                                           "/Brareza/Images/icn20GoAdvanced-disabled.gif",
                                                       EnablePostBack = false,
                                                       ClientSideOnClick =
                                                           "ProcessAction('RESOLVE');"
                                                   };
            gridToolbar.ToolbarButtons.Add( resolveSelected );

            ToolbarButtonControl refresh = new ToolbarButtonControl
                                           {
                                               Text = mResMgr.GetString( "mnu_REFRESH" ),
                                               ToolTip = mResMgr.GetString( "mnu_REFRESH_Tooltip" ),
                                               ID = "Refresh",
                                               IconUrl = "/Brareza/Images/icn20Refresh.gif",
                                               DisabledIconUrl = "/Brareza/Images/icn20Refresh-disabled.gif",

                                               EnablePostBack = false,
                                               ClientSideOnClick = "ProcessAction('REFRESH');"
                                           };
            gridToolbar.ToolbarButtons.Add( refresh );

            lblInfo.Text = mResMgr.GetString( "PageBlurb" );
            lblWarning.Text = mResMgr.GetString( "PageWarning" );

            // Group-by choices; item positions are 0 none, 1 resource name, 2 NS name, 3 type, 4
            // version, 5 is-new, 6 in-conflict, and Page_Load relies on index 4 being version.
            ddList = new DropDownList();
            ddList.CssClass = "cssGridControl";
            ddList.Items.Add(mResMgr.GetString("ddNone"));
            ddList.Items.Add(mResMgr.GetString("colResourceName"));
            ddList.Items.Add(mResMgr.GetString("colNSName"));
            ddList.Items.Add(mResMgr.GetString("colTypeName"));
            ddList.Items.Add(mResMgr.GetString("colVersion"));
            ddList.Items.Add(mResMgr.GetString("colIsNew"));
            ddList.Items.Add(mResMgr.GetString("colInConlfict"));
            // Grouping is done on the client by performGroupBy, so changing the list does not post
            // back.
            ddList.AutoPostBack = false;
            ddList.Attributes.Add( "onchange", "performGroupBy(this);" );

            #region grid toolbar
            // Label, group-by list, separator, search label and search box go into RightControls
            // in this order; web-part mode hides everything in that collection.
            lblGroupby = new Label();
            lblGroupby.Text = mResMgr.GetString("GroupBy");
            lblGroupby.CssClass = "cssGridLabel";
            gridToolbar.RightControls.Add( lblGroupby );
            gridToolbar.RightControls.Add( ddList );

            TextBox gridSearch = new TextBox();
            gridSearch.ID = "gridSearch";
            gridSearch.CssClass = "Search";
            // Key code 9 is Tab, so tabbing into or out of the box does not trigger a search; any
            // other key flags the grid as searching and filters it on the client with the current
            // text.
            gridSearch.Attributes.Add( "onkeyup",
                                       "if(getKeyCode(event) != 9){" + GridControl1.ClientID +
                                       ".isUsingSearch=true; " + GridControl1.ClientID +
                                       ".search(this.value);}" );
            // Swallows Enter (13) so pressing it in the search box does not submit the form.
            gridSearch.Attributes.Add( "onkeypress", "if(getKeyCode(event) == 13) return false;" );
            gridToolbar.RightControls.Add( new ToolbarSeparatorControl() );
            gridToolbar.RightControls.Add( new Label
            {
                ID = "lblSearch",
                Text = mResMgr.GetString( "lblSearch" ),
                CssClass = "cssGridLabel"
            } );
            gridToolbar.RightControls.Add( gridSearch );

            // Lets the grid rebuild its data source during its own callbacks instead of reusing a
            // cached one.
            GridControl1.EnableDataSourceResetOnCallback = true;
            #endregion

            escCriteria.HeaderText = mResMgr.GetString( "escCriteriaHeading" );

            // Fills version, user, device and resource-type lists from the database; skipped on
            // callbacks.
            SetupFilterValues();

            // Setting the other properties for the drop down lists

            ddlNew.Items.Add( new ListItem
            {
                Text = mResMgr.GetString( "liSelectValue" ),
                Value = ""
            } );
            // Values "1" and "0" are sent as-is to the stored procedure as @IsNew and @InConflict
            // when chosen; the first, empty-valued entry at index 0 means no filter.
            ddlNew.Items.Add( new ListItem
            {
                Text = mResMgr.GetString( "liYes" ),
                Value = "1"
            } );
            ddlNew.Items.Add( new ListItem
            {
                Text = mResMgr.GetString( "liNo" ),
                Value = "0"
            } );
            ddlConflict.Items.Add( new ListItem
            {
                Text = mResMgr.GetString( "liSelectValue" ),
                Value = ""
            } );
            ddlConflict.Items.Add( new ListItem
            {
                Text = mResMgr.GetString( "liYes" ),
                Value = "1"
            } );
            ddlConflict.Items.Add( new ListItem
            {
                Text = mResMgr.GetString( "liNo" ),
                Value = "0"
            } );

            lblConflict.Text = mResMgr.GetString( "lblConflict" );
            lblDevice.Text = mResMgr.GetString( "lblDevice" );
            lblNew.Text = mResMgr.GetString( "lblNew" );
            lblResType.Text = mResMgr.GetString( "lblResourceType" );
            lblUser.Text = mResMgr.GetString( "lblUser" );
            lblVersion.Text = mResMgr.GetString( "lblVersion" );
        }

        /// <summary>
        /// Overload that builds the sub-item and then overrides its tooltip with the localized text
        /// under toolTip.
        /// </summary>
        private void AddMenuButton( ToolbarButtonControl parentButton, string text, string clientSideOnClick,
                                    bool enablePostBack, string toolTip )
        {
            ToolbarButtonControl button = AddMenuButton( parentButton, text, clientSideOnClick, enablePostBack );
            button.ToolTip = mResMgr.GetString( toolTip );
        }


        /// <summary>
        /// Creates a child button whose text is looked up by resource key and appends it to the
        /// parent's drop-down menu; the created button is returned so callers can adjust it
        /// further.
        /// </summary>
        private ToolbarButtonControl AddMenuButton( ToolbarButtonControl parentButton, string text,
                                                    string clientSideOnClick, bool enablePostBack )
        {
            ToolbarButtonControl button = new ToolbarButtonControl
                                          {
                                              Text = mResMgr.GetString( text ),
                                              EnablePostBack = enablePostBack,
                                              ClientSideOnClick = clientSideOnClick
                                          };
            parentButton.ToolbarButtons.Add( button );
            return button;
        }


        /// <summary>
        /// Rebuilds the four database-driven filter lists; called from OnInit and again from
        /// Refresh when the REFRESH action is posted.
        /// </summary>
        private void SetupFilterValues()
        {
            // Don't reload the values from the database after the initial load phase
            if ( IsCallback || GridControl1.IsCallback )
            {
                return;
            }
                // If loading fails, GetFilterValues has already logged and reported the error and
                // returns a new dataset instead.
                ResourceUploadFilterSettingsDataSet dataSet = GetFilterValues();
                PopulateListboxAndSetSelectedItem( ddlVersion, dataSet.VersionFilter );
                PopulateListboxAndSetSelectedItem( ddlUser, dataSet.UserFilter );
                PopulateListboxAndSetSelectedItem( ddlDevice, dataSet.DeviceFilter );
                PopulateListboxAndSetSelectedItem( ddlResType, dataSet.ResourceTypeFilter );
        }


        /// <summary>
        /// Replaces the items of a drop-down with a placeholder plus one item per row, keeping the
        /// previously selected value selected when it is still present.
        /// </summary>
        private void PopulateListboxAndSetSelectedItem( DropDownList listBox, DataTable table )
        {
            // Captured before Clear, because clearing the items would lose the selection.
            string selectedValue = listBox.SelectedValue;
            listBox.Items.Clear();
            listBox.Items.Add( new ListItem
                               {
                                   Text = mResMgr.GetString( "liSelectValue" ),
                                   Value = ""
                               } );

            // Each row must have DisplayText and Id columns; Id becomes the item value that
            // Refresh later sends as a stored-procedure parameter.
            foreach ( DataRow row in table.Rows )
            {
                string displayText = row["DisplayText"].ToString();
                object idObject = row["Id"].ToString();
                AddListItem( listBox, displayText, idObject, selectedValue );
            }
        }


        /// <summary>
        /// Adds one item and marks it selected when its value equals the remembered selection,
        /// ignoring case; for example "ABC" matches a stored "abc".
        /// </summary>
        private void AddListItem( DropDownList listBox, string displayText, object idObject, string selectedValue )
        {
            string value = idObject.ToString();
            var item = new ListItem( displayText, value );
            // An empty remembered value means the placeholder was selected, so no row item is
            // marked.
            if ( selectedValue != "" && selectedValue.ToLower() == value.ToLower() )
            {
                item.Selected = true;
            }
            listBox.Items.Add( item );
        }

        #region Event Handlers
        /// <summary>
        /// Runs after post data is loaded, so the filter drop-downs already hold the user's choices
        /// when Refresh reads them.
        /// </summary>
        protected void Page_Load( object sender, EventArgs e )
        {
            // Commit a batch that batch scanning left in progress
            if ( Session[Constants.BatchScanning.BatchManager] != null )
            {
                // Session object left by batch scanning; its batch is committed here before this
                // page queries the pending uploads.
                var batchConflictManager = (BatchConflictManager) Session[Constants.BatchScanning.BatchManager];
                if (batchConflictManager.IsInProgress)
                    batchConflictManager.CommitBatch();
            }            

            // Must be created before ProcessGridActions, which may store it in session.
            _batchConflictManager = new BatchConflictManager( BEM);
            // Full reload only on normal requests; page callbacks and grid callbacks keep the
            // existing data and skip the database.
            if (!IsCallback && !GridControl1.IsCallback)
            {
                Refresh();
            }

            // Index 4 is the version entry in ddList, kept consistent with the grid's default
            // grouping below.
            ddList.SelectedIndex = 4;//Version
            GridControl1.GroupBy = "Version desc";

            // Special modifications for Webparts
            if (Request.Params["webpart"] != null)
            {
                // Web-part mode shows a reduced view: no header, no right-hand toolbar controls,
                // no criteria panel, no resolve or refresh buttons, and fewer columns.
                divHeader.Visible = false;
                lblInfo.Text = mResMgr.GetString("webPartInfo");
                foreach (Control control in gridToolbar.RightControls)
                {
                    control.Visible = false;
                }
                CriteriaDIV.Visible = false;
                // Indexes follow the order the buttons were added in OnInit.
                gridToolbar.ToolbarButtons[2].Visible = false; // resolve 
                gridToolbar.ToolbarButtons[3].Visible = false; // refresh
                lblWarning.Visible = false;
                GridControl1.GridControlColumns["ConflictCount"].Visible = false;
                GridControl1.GridControlColumns["NSName"].Visible = false;
                GridControl1.GridControlColumns["Version"].Visible = false;
            }

            // Heading shows the localized label followed by the grid's record count, for example
            // 12 rows give "<label>: 12".
            ExpandableSectionControl1.HeaderText = string.Format( "{0}: {1}",
                                                                  mResMgr.GetString(
                                                                      "unVerifiedResources" ),
                                                                  GridControl1.RecordCount );

            //make sure to do this at the end. We don't wanna override any post data.
            ProcessGridActions();
        }

        /// <summary>
        /// Loads the distinct filter values for the current UI culture; errors are logged and shown
        /// in the status panel rather than thrown.
        /// </summary>
        private ResourceUploadFilterSettingsDataSet GetFilterValues()
        {
            using ( DatabaseContext databaseContext = DatabaseContext.GetContext() )
            {
                try
                {
                    return ResourceUploadDAL.GetResourceUploadsFilterValues( databaseContext,
                                                                             CultureInfo.CurrentUICulture.Name );
                }
                catch ( Exception exc )
                {
                    Logger.LogExceptionToBrarezaLog( "Could not filter criteria from database", exc );
                    statusPanel.AddMessage( mResMgr.GetString( "ERROR_OCCURRED" ),
                                            StatusType.Error );
                }
            }
            // Reached only when the query threw, since the try returns directly on success.
            return new ResourceUploadFilterSettingsDataSet();
        }

        /// <summary>
        /// Reloads the grid from the stored procedure using the current filter choices, sets column
        /// headings and registers the version-polling script; any failure outside the query ends up
        /// in the message panel.
        /// </summary>
        private void Refresh()
        {
            try
            {
                // Only an explicit REFRESH post reloads the filter lists; other posts keep them as
                // they were.
                if ( Request.Form["hidAction"] != null &&
                     Request.Form["hidAction"] == REFRESH )
                {
                    SetupFilterValues();
                }

                // Clears the grid's cached data so the newly bound table is used.
                GridControl1.ClearGridDataCache();
                // Created before the query so that if the query fails an empty table is still
                // bound and the grid shows its empty text.
                var dataTable = new DataTable();
                using ( DatabaseContext databaseContext = DatabaseContext.GetContext() )
                {
                    try
                    {
                        //the code red flag for sql injections should be cirumvented for we have parameterized queries here. 
                        SqlCommand queryCommand =
                            (SqlCommand)
                            databaseContext.CreateCommand( "spBCESGetResourceUploads" );
                        // @Culture is always sent; each other parameter is added only when its
                        // list is past index 0, the placeholder entry, so unused filters are
                        // simply left out of the call.
                        queryCommand.CommandType = CommandType.StoredProcedure;

                        var param = new SqlParameter( "@Culture", SqlDbType.VarChar )
                                    {
                                        Value = CultureInfo.CurrentUICulture.Name
                                    };
                        queryCommand.Parameters.Add( param );

                        if ( ddlConflict.SelectedIndex > 0 )
                        {
                            param = new SqlParameter( "@InConflict", SqlDbType.VarChar )
                                    {
                                        Value = ddlConflict.SelectedValue
                                    };
                            queryCommand.Parameters.Add( param );
                        }
                        if ( ddlUser.SelectedIndex > 0 )
                        {
                            param = new SqlParameter( "@UserId", SqlDbType.NVarChar )
                                    {
                                        Value = ddlUser.SelectedValue
                                    };
                            queryCommand.Parameters.Add( param );
                        }
                        // Version and resource-type values are parsed as Guids; a value that does
                        // not parse throws here, is caught below, and the grid binds the empty
                        // table.
                        if ( ddlVersion.SelectedIndex > 0 )
                        {
                            param = new SqlParameter( "@Version", SqlDbType.UniqueIdentifier )
                                    {
                                        Value = new Guid( ddlVersion.SelectedValue )
                                    };
                            queryCommand.Parameters.Add( param );
                        }
                        if ( ddlResType.SelectedIndex > 0 )
                        {
                            param = new SqlParameter( "@ResTypeId", SqlDbType.UniqueIdentifier )
                                    {
                                        Value = new Guid( ddlResType.SelectedValue )
                                    };
                            queryCommand.Parameters.Add( param );
                        }
                        if ( ddlNew.SelectedIndex > 0 )
                        {
                            param = new SqlParameter( "@IsNew", SqlDbType.VarChar )
                                    {
                                        Value = ddlNew.SelectedValue
                                    };
                            queryCommand.Parameters.Add( param );
                        }
                        if ( ddlDevice.SelectedIndex > 0 )
                        {
                            param = new SqlParameter( "@DeviceId", SqlDbType.VarChar )
                                    {
                                        Value = ddlDevice.SelectedValue
                                    };
                            queryCommand.Parameters.Add( param );
                        }

                        // Fill opens and closes the connection as needed and loads every result
                        // row into dataTable.
                        var adapter = new SqlDataAdapter( queryCommand );
                        adapter.Fill( dataTable );
                    }
                    catch ( Exception exc )
                    {
                        Logger.LogExceptionToBrarezaLog( "Could not get the list of all batches from the batch conflict tables.", exc );
                        statusPanel.AddMessage( mResMgr.GetString( "ERROR_OCCURRED" ),
                                                StatusType.Error );
                    }
                }
                // GetGridItemsByCriteria later reads this same DataTable back from DataSource to
                // resolve the posted actions.
                GridControl1.DataSource = dataTable;
                GridControl1.DataBind();
                // Each key combines a batch id and an item id joined by an underscore;
                // GetGridItemsByCriteria splits it and the client's selected keys use it.
                GridControl1.DataKeyField = "_batchResGuid";
                GridControl1.EmptyGridText = mResMgr.GetString( "gridNowRows" );
                GridControl1.GridControlColumns["ResourceName"].HeadingText =
                    mResMgr.GetString( "colResourceName" );
                GridControl1.GridControlColumns["NSName"].HeadingText =
                    mResMgr.GetString( "colNSName" );
                GridControl1.GridControlColumns["TypeName"].HeadingText =
                    mResMgr.GetString( "colTypeName" );
                GridControl1.GridControlColumns["Version"].HeadingText =
                    mResMgr.GetString( "colVersion" );
                GridControl1.GridControlColumns["IsNew"].HeadingText =
                    mResMgr.GetString( "colIsNew" );
                GridControl1.GridControlColumns["InConlfict"].HeadingText =
                    mResMgr.GetString( "colInConlfict" );
                GridControl1.GridControlColumns["Version"].ToolTip =
                    mResMgr.GetString( "colVersionToolTip" );
                GridControl1.GridControlColumns["ConflictCount"].HeadingText =
                    mResMgr.GetString( "colConflictCount" );


                // Registers the polling scripts with the current BEM version on every full
                // refresh.
                BemUpdateCheck();
            }
            catch ( Exception exc )
            {
                // Covers failures outside the query itself, such as a column name missing from
                // GridControlColumns.
                string errMsg = mResMgr.GetString( "errrefresh" );
                messagePanel.ErrorMessages.Add( errMsg );
                Logger.LogExceptionToBrarezaLog( errMsg, exc );
            }
        }

        /// <summary>
        /// Registers a client CallServer function that calls back to this page, with the result
        /// going to ReceiveServerDataVersionUpdate, and starts polling with the current BEM version
        /// and the value 60.
        /// </summary>
        private void BemUpdateCheck()
        {
            ClientScriptManager clientScriptManager = Page.ClientScript;

            // The callback reaches RaiseCallbackEvent and GetCallbackResult, which returns
            // BEM.Version.
            string cbRef = clientScriptManager.GetCallbackEventReference( this, "arg",
                                                                          "ReceiveServerDataVersionUpdate",
                                                                          String.Empty );
            string callbackScript = "function CallServer(arg, context) {" + cbRef + "; }";
            clientScriptManager.RegisterClientScriptBlock( GetType(), "CallServer", callbackScript,
                                                           true );
            // The client receives the version known at render time and can compare it with later
            // callback results.
            string pageScript = "startPollingVersionUpdate('" + BEM.Version +
                                "', '60');";
            clientScriptManager.RegisterClientScriptBlock( GetType(), "startPollingVersionUpdate",
                                                           pageScript, true );
        }

        /// <summary>
        /// Turns the posted action code into a batch-to-item dictionary and stores it in session,
        /// then folds batches reported through session into the shared BEM.
        /// </summary>
        private void ProcessGridActions()
        {
            try
            {
                // Callbacks carry no action to process, and the grid data was not reloaded for
                // them.
                if ( IsCallback || GridControl1.IsCallback )
                {
                    return;
                }

                // Get the action type, if any (e.g. reject)
                string action = Request["hidAction"] ?? "";

                Dictionary< Guid, Set<Guid> > pendingActions = null;
                // Reject-selected and accept-selected use the same selected rows, and
                // accept-resolve uses all rows like reject-all; RESOLVE, REFRESH and an empty code
                // leave pendingActions null.
                switch ( action )
                {
                    case RejectSelected:
                        pendingActions = GetSelectedItemsByBatch();
                        break;
                    case RejectAll:
                        pendingActions = GetAllItemsByBatch();
                        break;
                    case RejectAllWithConflict:
                        pendingActions = GetAllConflictingItemsByBatch();
                        break;
                    case AcceptSelected:
                        pendingActions = GetSelectedItemsByBatch();
                        break;
                    case AcceptAllResolveConflict:
                        pendingActions = GetAllItemsByBatch();
                        break;
                    case AcceptAllNew:
                        pendingActions = GetAllNewItemsByBatch();
                        break;
                    case AcceptAllWithoutConflict:
                        pendingActions = GetAllNonConflictingItemsByBatch();
                        break;
                }


                // A null or empty result clears both session keys, so an earlier action is not
                // replayed on a later request.
                if ( pendingActions != null && pendingActions.Count > 0 )
                {
                    // Action, data and conflict manager are stored together so they can be read
                    // back as a set.
                    Session[PostAction] = action;
                    Session[PostData] = pendingActions;
                    Session["ResourceUploads.BCM"] = _batchConflictManager;
                }
                else
                {
                    Session[PostAction] = null;
                    Session[PostData] = null;
                }

                // If we received some batch IDs from the MCCC, add them to the batch evaluation manager
                if ( Session["BEM.ConflictingBatches"] != null )
                {
                    // Cleared right after appending so the same batches are not appended again on
                    // the next load.
                    BEM.AppendBatches( (Set< Guid >) Session["BEM.ConflictingBatches"] );
                    Session["BEM.ConflictingBatches"] = null;
                }
            }
            catch ( Exception exc )
            {
                Logger.LogExceptionToBrarezaLog( "Error occurred while trying to process action.", exc );
                statusPanel.AddMessage( mResMgr.GetString( "ERROR_OCCURRED" ),
                                        StatusType.Error );
            }
        }



        /// <summary>
        /// Looks up a localized string and escapes it for ECMAScript, so the text can sit inside a
        /// script string literal without breaking it.
        /// </summary>
        protected string GetResourceStrEscapingJSDblQoute( string str )
        {
            return Escaping.Escape( mResMgr.GetString( str ), EscapeFor.EcmaScript );
        }

        /// <summary>
        /// Selects rows of the bound grid data with a DataTable.Select filter and groups their item
        /// ids by batch id; returns an empty dictionary when there is no DataTable.
        /// </summary>
        private Dictionary< Guid, Set<Guid> > GetGridItemsByCriteria( string filterCriteria )
        {
            var batchResultItems = new Dictionary< Guid, Set<Guid> >();


            DataTable dataTable = null;
            // DataSource may be a DataSet, in which case its first table is used, or a DataTable,
            // which is what Refresh binds.
            if ( GridControl1.DataSource is DataSet )
            {
                dataTable = ( (DataSet) GridControl1.DataSource ).Tables[0];
            }
            else if ( GridControl1.DataSource is DataTable )
            {
                dataTable = (DataTable) GridControl1.DataSource;
            }

            if ( dataTable != null )
            {
                // An empty filter string selects every row.
                DataRow[] foundCurrentRows = dataTable.Select( filterCriteria );
                foreach ( DataRow dataRow in foundCurrentRows )
                {
                    // This seems like a hackjob.. but it works
                    var batchAndItemIds = dataRow["_batchResGuid"].ToString().Split( '_' );
                    //"5927f6a7-41f4-417f-88c8-5315023e7643_1bcf0536-e9a3-419a-aba6-1b9083ba59ad"

                    var batchId = new Guid( batchAndItemIds[0] );
                    // Key "A_B" gives batch A and item B; a key without an underscore throws on
                    // index 1, and ProcessGridActions catches that and reports an error.
                    Guid? conflictResolutionGuid = new Guid( batchAndItemIds[1] );
                    // Rows of the same batch collect into one set, so keys "A_B" and "A_C" yield
                    // {A: {B, C}}.
                    if ( batchResultItems.ContainsKey( batchId ) )
                    {
                        batchResultItems[batchId].Add( conflictResolutionGuid.Value );
                    }
                    else
                    {
                        batchResultItems.Add( batchId,
                                              new Set< Guid > { conflictResolutionGuid.Value } );
                    }
                }
            }
            return batchResultItems;
        }

        /// <summary>
        /// Rows with no conflicts, for the accept-all-without-conflict action.
        /// </summary>
        protected Dictionary< Guid, Set<Guid> > GetAllNonConflictingItemsByBatch()
        {
            return GetGridItemsByCriteria( "ConflictCount=0" );
        }

        protected Dictionary< Guid, Set<Guid> > GetAllConflictingItemsByBatch()
        {
            return GetGridItemsByCriteria( "ConflictCount>0" );
        }

        /// <summary>
        /// Rows whose _IsNew column equals 0, used for the accept-all-new action.
        /// </summary>
        protected Dictionary< Guid, Set<Guid> > GetAllNewItemsByBatch()
        {
            return GetGridItemsByCriteria( "_IsNew=0" );
        }

        /// <summary>
        /// Every row currently in the grid data.
        /// </summary>
        protected Dictionary< Guid, Set<Guid> > GetAllItemsByBatch()
        {
            return GetGridItemsByCriteria( "" );
        }

        /// <summary>
        /// Builds the dictionary from the comma-separated keys posted in gridSelectedKeys; returns
        /// null when that field is absent or empty.
        /// </summary>
        protected Dictionary< Guid, Set<Guid> > GetSelectedItemsByBatch()
        {
            Dictionary< Guid, Set< Guid > > batchResultItems = null;

            string selectedKeys = Request.Form["gridSelectedKeys"];
            if ( selectedKeys != null )
            {
                if ( selectedKeys.Length > 0 )
                {
                    // Doubles single quotes, then turns each comma into a quoted separator:
                    // "k1,k2" becomes _batchResGuid in ('k1','k2').
                    batchResultItems =
                        GetGridItemsByCriteria( "_batchResGuid in ('" + selectedKeys.Replace( "'", "''" ).Replace( ",", "','" ) + "')" );
                }
            }
            // Null here makes ProcessGridActions clear the session action.
            return batchResultItems;
        }

        #endregion

        #region ICallbackEventHandler Members

        /// <summary>
        /// Result of every client callback: the current BEM version as text.
        /// </summary>
        public string GetCallbackResult()
        {
            return BEM.Version.ToString();
        }

        /// <summary>
        /// The argument is ignored; GetCallbackResult answers the same way for every callback.
        /// </summary>
        public void RaiseCallbackEvent( string eventArgument )
        {
        }

        #endregion

    }
}

/*
 * Lets a user pick which batch's version of one resource's data class, association or name to
 * keep, and then resolves the conflict. Page_Load reads a resource DataSet from session and the
 * action, resId, dcId and batchId query values. On the first request, the action code decides
 * which grid query LoadGridData runs, and LoadGridData also sets selItem to preselect a row from
 * that DataSet. On Apply, a name conflict goes straight to a stored procedure. Other conflicts
 * pass the chosen batch and the batches of the other grid rows to BatchConflictManager, then wait
 * for a re-evaluation thread that reports back through two session values. The
 * BatchEvaluationManager behind the conflict manager is a single instance kept in application
 * state and shared by all requests.
 */
namespace ValmeVel.Barcode.Web
{
    
    using ValmeVel.Barcode.Base.CodeQuality;
    using ValmeVel.Barcode.Base.StaticData;
    using ValmeVel.Barcode.SharedData;
    using Constants = ValmeVel.Barcode.SharedData.Constants;
    using ValmeVel.Barcode.SMPIntegration;
    using ValmeVel.Barcode.SMPIntegration.DAL;
    using ValmeVel.Barcode.SyncConflicts;
    using ValmeVel.Properties;
    using Brareza.Common;
    using Brareza.Common.Collections.Generic;
    using Brareza.NS;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.ItemManagement;
    using Brareza.NS.UI;
    using Brareza.Resource;
    using Brareza.WebControls;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    [System.Runtime.InteropServices.Guid("7c175b2b-ede5-487e-a32c-e373766a09f7")]
    public class VersionSelector : BrarezaPage
    {
        /// <summary>
        /// Values the "action" query parameter can take. Their first letters decide whether Apply
        /// resolves the conflict as a data class conflict (codes starting with D) or as an
        /// association conflict.
        /// </summary>
        private const string AssociationWithConflict = "AWC";
        private const string DataclassWithConflict = "DWC";

        private const string AssociationWithoutConflict = "ANC";
        private const string DataclassWithoutConflict = "DNC";

        /// <summary>
        /// Combined codes show the drop-down so the user can switch between the data class and its
        /// mapped association. Because all four start with "D", Apply resolves them as data class
        /// conflicts.
        /// </summary>
        private const string AssociationDataclassWithoutConflict = "DNCANC";
        private const string AssociationDataclassWithConflict = "DWCAWC";
        private const string DataclassWithoutConflictAssociationWithConflict = "DNCAWC";
        private const string DataclassWithConflictAssociationWithoutConflict = "DWCANC";

        /// <summary>
        /// Forward association codes treat the dcId query value itself as the association id, so
        /// they skip the multi-storage mapping.
        /// </summary>
        private const string ForwardAssociationWithConflict = "FAWC";
        private const string ForwardAssociationWithoutConflict = "FANC";

        /// <summary>
        /// The name conflict lists name versions instead of field versions, and Apply resolves it
        /// with its own stored procedure.
        /// </summary>
        private const string NameConflict = "NAME";

        protected Brareza.NS.Utilities.BrarezaResourceManager mResMgr;
        /// <summary>
        /// Resource details cached in session under "VSelector.ResourceDetails". Tables 2 and 4 are
        /// used to find the row to preselect.
        /// </summary>
        System.Data.DataSet m_ResourceDetails;

        /// <summary>
        /// Reset on every load and then taken from the "action" query value. Codes that match no
        /// case leave the grid unloaded.
        /// </summary>
        private string _operation = "";

        protected string dialogWindowTitle = "";
        protected string msgConfirmSave = "";
        /// <summary>
        /// Key of the row to preselect, in the same "batch_row" form as the grid keys. It is left
        /// empty on postbacks or when no matching detail row exists.
        /// </summary>
        protected string selItem;
        private Guid _resId = Guid.Empty;
        private Guid _dcId = Guid.Empty;
        private Guid _batchId = Guid.Empty;
        private Guid _asId = Guid.Empty;
        /// <summary>
        /// Created on each load that passes the session and parameter checks, and wrapped around
        /// the shared BEM instance.
        /// </summary>
        private BatchConflictManager _batchConflictManager;
        /// <summary>
        /// Maps a data class id to the association id that stores the same multi-storage field. The
        /// association and combined codes fail when dcId is not a key here.
        /// </summary>
        private Dictionary<Guid, Guid> DCAMappingForMultiStorageFields;

        #region Controls

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Brareza.WebControls.HelpControl helpControl;
        protected Brareza.WebControls.DialogTitleControl dialogTitle;
        protected System.Web.UI.WebControls.Literal lblPageInfo;
        protected System.Web.UI.WebControls.Literal lblSelector;
        protected System.Web.UI.WebControls.DropDownList ddlSelector;
        protected Brareza.WebControls.GridControl grdVersion;
        protected Brareza.WebControls.StatusPanelControl statusPanel;
        protected Brareza.WebControls.PageConfirmationControl ConfirmationControl;
        protected Brareza.WebControls.VirtualWindowManagerControl virtualWindowManager;

        #endregion Controls

        #region Private Properties around managers and processes

        /// <summary>
        /// Creates the manager lazily in application state under Application.Lock, so concurrent
        /// requests cannot create two instances and every session shares the same one.
        /// </summary>
        private BatchEvaluationManager BEM
        {
            get
            {
                BatchEvaluationManager manager;
                Application.Lock();
                try
                {
                    if (Application[Constants.Asstd.BatchEvaluationManager] == null)
                    {
                        manager = new BatchEvaluationManager();
                        Application[Constants.Asstd.BatchEvaluationManager] = manager;
                    }
                    else
                    {
                        manager = (BatchEvaluationManager)(Application[Constants.Asstd.BatchEvaluationManager]);
                    }
                }
                finally
                {
                    Application.UnLock();
                }

                return manager;
            }
        }

        #endregion Private Properties around managers and processes

        protected override void OnInit(EventArgs e)
        {
            helpControl.SetupHelp("versionselector_aspx");
            base.OnInit(e);
            // Created after base.OnInit; Page_Load reads every message through it.
            mResMgr = new Brareza.NS.Utilities.BrarezaResourceManager(typeof(VersionSelector));
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Escaped because these values are meant to sit inside double-quoted ECMAScript
            // strings.
            msgConfirmSave = Escaping.Escape(mResMgr.GetString("msgConfirmSave"), EscapeFor.EcmaScriptDoubleQuote);
            dialogWindowTitle = Escaping.Escape(mResMgr.GetString("pgTitle"), EscapeFor.EcmaScriptDoubleQuote);

            lblPageInfo.Text = mResMgr.GetString("lblPageInfo");

            DCAMappingForMultiStorageFields = SMPEnvironment.GetAssociationToDataClassMappingForSMPSpecialMultiStorageReplicatedDataTypes();

            // Without the session DataSet the page cannot preselect rows. It shows the expiry
            // message, hides the grid, disables Apply and stops before reading any parameters, so
            // _batchConflictManager stays unset.
            if (Session["VSelector.ResourceDetails"] != null)
            {
                m_ResourceDetails = (System.Data.DataSet)Session["VSelector.ResourceDetails"];
            }
            else
            {
                string strError = mResMgr.GetString("msgSessionExpired");
                grdVersion.Visible = false;
                ConfirmationControl.ButtonApply.Enabled = false;
                statusPanel.AddMessage(strError, StatusType.Error);
                return;
            }

            _operation = "";
            // All four query values must be present. A malformed GUID makes the Guid constructor
            // throw, which is reported with the same "parameter missing" message.
            if (Request["action"] != null && Request["resId"] != null && Request["batchId"] != null && Request["dcId"] != null)
            {
                try
                {
                    _operation = Request["action"];
                    _resId = new Guid(Request["resId"]);
                    _dcId = new Guid(Request["dcId"]);
                    _batchId = new Guid(Request["batchId"]);
                }
                catch (Exception ex)
                {
                    string strError = mResMgr.GetString("msgParamMissing");
                    grdVersion.Visible = false;
                    ConfirmationControl.ButtonApply.Enabled = false;
                    Logger.LogExceptionToBrarezaLog(strError, ex);
                    statusPanel.AddMessage(strError, StatusType.Error);
                    return;
                }
            }
            else
            {
                string strError = mResMgr.GetString("msgParamMissing");
                grdVersion.Visible = false;
                ConfirmationControl.ButtonApply.Enabled = false;
                statusPanel.AddMessage(strError, StatusType.Error);
                return;   
            }

            _batchConflictManager = new BatchConflictManager(BEM);

            // The grid loads only on the first request and not on the grid's own callbacks.
            // Postbacks rebuild it only through the drop-down handler.
            if (!Page.IsPostBack)
            {
                if(!grdVersion.IsCallback)
                GetOperationFromRequestAndLoadGrid();
                ConfirmationControl.ButtonCancel.ClientSideOnClick = "CancelOperation();";
                ConfirmationControl.ButtonApply.ClientSideOnClick = "ResourceConflict();";
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            ConfirmationControl.ButtonApply.Text = mResMgr.GetString("btnApplyText");
            ConfirmationControl.ButtonApply.ToolTip = mResMgr.GetString("btnApplyText");
            base.OnPreRender(e);
        }

        #region Grid methods

        private void GetOperationFromRequestAndLoadGrid()
        {
            // Chooses the query kind. Association codes look up the association id through the
            // mapping, forward association codes reuse dcId, and combined codes let the drop-down
            // decide, starting on the data class.
            switch (_operation)
            {
                case AssociationWithConflict:
                case AssociationWithoutConflict:
                    if (DCAMappingForMultiStorageFields.ContainsKey(_dcId))
                    {
                        _asId = DCAMappingForMultiStorageFields[_dcId];
                        LoadGridData(false, false, false);
                    }
                    else
                    {
                        string strError = mResMgr.GetString("msgIncorredParam");
                        grdVersion.Visible = false;
                        ConfirmationControl.ButtonApply.Enabled = false;
                        statusPanel.AddMessage(strError, StatusType.Error);
                    }
                    break;

                case ForwardAssociationWithConflict:
                case ForwardAssociationWithoutConflict:
                    _asId = _dcId;
                    LoadGridData(false, false, false);
                    break;

                case DataclassWithConflict:
                case DataclassWithoutConflict:
                    LoadGridData(false, true, false);
                    break;

                case NameConflict:
                    LoadGridData(false, false, true);
                    break;

                case AssociationDataclassWithoutConflict:
                case AssociationDataclassWithConflict:
                case DataclassWithoutConflictAssociationWithConflict:
                case DataclassWithConflictAssociationWithoutConflict:
                    lblSelector.Visible = true;
                    ddlSelector.Visible = true;
                    SetupDropDownList();
                    // The isDataClass argument here is overridden inside LoadGridData by the
                    // drop-down value. A newly filled drop-down reports its first item, "DC", so
                    // the data class versions show first.
                    LoadGridData(true, true, false);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Looks up the item and formats its name with a localized pattern. The id must resolve to
        /// an item of the expected type, because the "as" cast would otherwise yield null before
        /// .Name is read.
        /// </summary>
        private string GetFormattedItemName(Guid id, bool isDataClass)
        {
            if (isDataClass)
            {
                return string.Format(mResMgr.GetString("DataClassNameFormat"), (Item.GetItem(id) as ResourceDataClass).Name);
            }
            else
            {
                return string.Format(mResMgr.GetString("AssociationNameFormat"), (Item.GetItem(id) as ResourceAssociationType).Name);
            }
        }

        /// <summary>
        /// Fills the drop-down with the data class ("DC") and its mapped association ("AS").
        /// LoadGridData and the selection handler rely on these two values.
        /// </summary>
        private void SetupDropDownList()
        {
            try
            {
                _dcId = new Guid((Request["dcId"]));
                if (DCAMappingForMultiStorageFields.ContainsKey(_dcId))
                {
                    _asId = DCAMappingForMultiStorageFields[_dcId];
                    ddlSelector.Items.Add(new System.Web.UI.WebControls.ListItem(GetFormattedItemName(_dcId, true), "DC"));
                    ddlSelector.Items.Add(new System.Web.UI.WebControls.ListItem(GetFormattedItemName(_asId, false), "AS"));
                }
                else
                {
                    string strError = mResMgr.GetString("msgIncorredParam");
                    grdVersion.Visible = false;
                    ConfirmationControl.ButtonApply.Enabled = false;
                    statusPanel.AddMessage(strError, StatusType.Error);
                }
            }
            catch (Exception ex)
            {
                string strError = mResMgr.GetString("msgParamMissing");
                grdVersion.Visible = false;
                ConfirmationControl.ButtonApply.Enabled = false;
                Logger.LogExceptionToBrarezaLog(strError, ex);
                statusPanel.AddMessage(strError, StatusType.Error);
            }
        }

        /// <summary>
        /// Runs on postback when the user switches the drop-down. It restores _asId, which is not
        /// kept between requests, and the indexer assumes _dcId is a key of the mapping.
        /// </summary>
        protected void ddlSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            _asId = DCAMappingForMultiStorageFields[_dcId];

            LoadGridData(true, false, false);
        }

        /// <summary>
        /// Loads versions from either the name DAL call or one of two stored procedures. It then
        /// binds them to the grid with the first two columns hidden, titles the dialog, and on the
        /// first request works out selItem. If the query throws, the error is shown and the grid
        /// still binds whatever the table holds.
        /// </summary>
        private void LoadGridData(bool inlcudeDropDown, bool isDataClass, bool isNameConflict)
        {
            if (inlcudeDropDown)
            {
                // The drop-down value wins over the isDataClass argument whenever the drop-down is
                // in use.
                isDataClass = (ddlSelector.SelectedValue == "DC");
            }

            DataTable table = new DataTable();

            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                try
                {
                    if (isNameConflict)
                    {
                        table = VersionSelectorDAL.GetNameVersionSelectorData(dbContext, _resId, CultureInfo.CurrentUICulture.Name);
                    }
                    else
                    {

                        // The procedure name and the id parameter below both follow isDataClass,
                        // pairing @DCGuid with _dcId or @AssociationGuid with _asId.
                        SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(isDataClass ? "spBCESGetDataClassVersionSelectorData" : "spBCESGetAssociationVersionSelectorData");
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        SqlParameter param = new SqlParameter("@ResourceGuid", SqlDbType.UniqueIdentifier) { Value = _resId };
                        cmd.Parameters.Add(param);

                        param = new SqlParameter("@BatchGuid", SqlDbType.UniqueIdentifier) { Value = _batchId };
                        cmd.Parameters.Add(param);

                        if (!isNameConflict)
                        {
                            param = new SqlParameter(isDataClass ? "@DCGuid" : "@AssociationGuid", SqlDbType.UniqueIdentifier) { Value = (isDataClass ? _dcId : _asId) };
                            cmd.Parameters.Add(param);
                        }

                        param = new SqlParameter("@Culture", SqlDbType.NVarChar) { Value = CultureInfo.CurrentUICulture.Name };
                        cmd.Parameters.Add(param);

                        using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                        {
                            adapter.Fill(table);
                        }
                    }
                }
                catch (Exception exSQL)
                {
                    grdVersion.Visible = false;
                    ConfirmationControl.ButtonApply.Enabled = false;
                    string msg = mResMgr.GetString("msgErrorOccurred");
                    Logger.LogExceptionToBrarezaLog(msg, exSQL);
                    statusPanel.AddMessage(msg, StatusType.Error);
                }
            }

            if (isNameConflict)
            {
                dialogTitle.Text = mResMgr.GetString("NameConflictTitle");
            }
            else
            {
                dialogTitle.Text = (isDataClass ? GetFormattedItemName(_dcId, true) : GetFormattedItemName(_asId, false));
            }
            grdVersion.ClearGridDataCache();
            grdVersion.ClearGridColumns();
            grdVersion.DataSource = table;

            (grdVersion.GridControlColumns)[0].Visible = false;
            (grdVersion.GridControlColumns)[1].Visible = false;

            grdVersion.GridControlColumns[0].HeadingText = mResMgr.GetString("colVersion");

            if (isNameConflict)
                grdVersion.GridControlColumns[2].HeadingText = mResMgr.GetString("colName");
            grdVersion.DataBind();


            // Grid keys come from the "_Id" column. Apply splits each key on '_' and takes the
            // first part as the batch id.
            grdVersion.DataKeyField = "_Id";
            selItem = "";

            //Makes sure that the Selected Item is NOT gotten again if this is called on a postback
            if (Page.IsPostBack) return;

            if (!(isNameConflict))
            {
                if (isDataClass)
                {
                    // Preselects the version from the batch already recorded in the session
                    // details. For example, a row with BatchGuid b1 and RowId r7 gives selItem
                    // "b1_r7".
                    DataRow[] rows = (m_ResourceDetails.Tables[2]).Select("DataClassGuid='" + _dcId + "'");
                    if (rows.Length > 0)
                        selItem = rows[0]["BatchGuid"] + "_" + rows[0]["RowId"];
                }
                else
                {
                    DataRow[] rows = (m_ResourceDetails.Tables[4]).Select("AssociationGuid='" + _asId + "'");
                    if (rows.Length > 0)
                        selItem = rows[0]["BatchGuid"] + "_" + rows[0]["ChildResourceGuid"];
                }
            }
            else
            {
                // For a name conflict, the preselected row is the batch given in the query string
                // together with the resource itself.
                selItem = _batchId + "_" + _resId;
            }
        }

        #endregion Grid methods

        #region Extra Methods for inprogress

        /// <summary>
        /// Error text written by the evaluation thread and read by ResolveConflicts. An empty
        /// string means the evaluation succeeded, and a missing session entry also reads as empty.
        /// </summary>
        private string InProgressException
        {
            set
            {
                Session["mInProgressExceptionResourceDetails"] = value;
            }
            get
            {
                string innerInProgressException = "";

                if (Session["mInProgressExceptionResourceDetails"] != null)
                    innerInProgressException = (string)Session["mInProgressExceptionResourceDetails"];

                return innerInProgressException;
            }
        }

        /// <summary>
        /// Set to true before the evaluation thread starts and cleared by that thread when it ends.
        /// A missing session entry reads as false, which ends the wait loop.
        /// </summary>
        private bool InProgress
        {
            set
            {
                Session["mInProgressResourceDetails"] = value;
            }
            get
            {
                bool innerInProgress = false;

                if (Session["mInProgressResourceDetails"] != null)
                    innerInProgress = (bool)Session["mInProgressResourceDetails"];

                return innerInProgress;
            }
        }

        #endregion Extra Methods for inprogress

        /// <summary>
        /// Runs on the thread that ResolveConflicts starts. An evaluation error is turned into a
        /// localized message for the waiting request, and the finally block clears InProgress even
        /// when the evaluation throws.
        /// </summary>
        private void EvaluationProcess()
        {
            Logger.LogMessageToCustomFile("EvaluationProcess Started");

            try
            {
                try
                {
                    _batchConflictManager.EvaluateResource(_resId);
                }
                catch (Exception exEvaluateResource)
                {
                    Logger.LogExceptionToBrarezaLog(exEvaluateResource.Message, exEvaluateResource);
                    string msg = mResMgr.GetString("errorEvaluation");
                    InProgressException = msg;
                }
            }
            finally
            {
                InProgress = false;
            }

            Logger.LogMessageToCustomFile("EvaluationProcess Finished");
        }

        protected void ConfirmationControl_ClickCancel(object sender, EventArgs e)
        {
            // The key check keeps the close script from being registered twice on one response.
            if (!Page.ClientScript.IsStartupScriptRegistered(this.GetType(), "CloseDialogWindow"))
            {
                Page.ClientScript.RegisterStartupScript(this.GetType(), "CloseDialogWindow", "window.closeDialogWindow();", true);
            }
        }

        protected void ConfirmationControl_ClickApply(object sender, EventArgs e)
        {
            // Takes the first selected grid key, so a row must be selected. The batch id is the
            // part before the first '_'.
            string selectedId = grdVersion.SelectedKeys[0];
            Set<Guid> batchIDs = new Set<Guid>();

            Guid acceptedBatchId = new Guid(selectedId.Split('_')[0]);

            if (_operation == NameConflict)
            {
                // The dialog closes only when the stored procedure succeeds. On failure,
                // ResolveNameConflict has already shown the error.
                if (ResolveNameConflict(acceptedBatchId))
                    if (!Page.ClientScript.IsStartupScriptRegistered(this.GetType(), "CloseDialogWindow"))
                    {
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "CloseDialogWindow", "window.closeDialogWindow();", true);
                    }
            }
            else
            {
                // Reads the key value stored in column 1 of each grid row. Rows other than the
                // selected key give the batches whose versions are rejected, and Set drops
                // duplicates. For example, keys "b1_r1", "b2_r2" and "b2_r3" with "b1_r1" selected
                // give {b2}.
                var RowIDs = from gitem in grdVersion.Items.Cast<ComponentArt.Web.UI.GridItem>()
                             select ((object[])(gitem.DataItem))[1].ToString();

                foreach (var rowID in RowIDs.Where(colId => colId.ToLower() != selectedId.ToLower()))
                {
                    batchIDs.Add(new Guid(rowID.Split('_')[0]));
                }

                // Also drops the accepted batch when another of its rows was listed, so it is
                // never treated as rejected.
                batchIDs.Remove(acceptedBatchId);

                bool isDataClass = _operation.StartsWith("D");
                ResolveConflicts(acceptedBatchId, _resId, batchIDs, isDataClass, _dcId);
            }
        }

        /// <summary>
        /// Returns true only after the procedure runs without error. On failure it shows the error,
        /// hides the grid and returns false so the dialog stays open.
        /// </summary>
        private bool ResolveNameConflict(Guid acceptedBatchId)
        {
            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                try
                {
                    SqlCommand cmd = (SqlCommand)dbContext.CreateCommand("spBCESResolveNameConflict");
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    SqlParameter param = new SqlParameter("@ResourceGuid", SqlDbType.UniqueIdentifier) { Value = _resId };
                    cmd.Parameters.Add(param);

                    param = new SqlParameter("@BatchGuid", SqlDbType.UniqueIdentifier) { Value = acceptedBatchId };
                    cmd.Parameters.Add(param);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception exSQL)
                {
                    string msg = mResMgr.GetString("msgErrorOccurred");
                    grdVersion.Visible = false;
                    ConfirmationControl.ButtonApply.Enabled = false;
                    Logger.LogExceptionToBrarezaLog(msg, exSQL);
                    statusPanel.AddMessage(msg, StatusType.Error);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves the conflict in this request, then re-evaluates the resource on a separate
        /// foreground thread and polls for up to ServerReleaseCallerTimeSec seconds. It closes the
        /// dialog on success, shows an error when the thread reports one, and otherwise returns
        /// with the dialog left as it is.
        /// </summary>
        private void ResolveConflicts(Guid batchIdSelected, Guid resourceIdSelected, ICollection<Guid> batchIDs, bool isDataClass, Guid dcassociationGuid)
        {
            try
            {
                // Set before the thread starts, so the first poll sees the evaluation as running.
                InProgress = true;
                InProgressException = "";
                // Neither the empty id nor the accepted batch may stay in the rejected set passed
                // to the manager.
                batchIDs.Remove(Guid.Empty);

                if (batchIdSelected != Guid.Empty)
                {
                    batchIDs.Remove(batchIdSelected);
                }
                _batchConflictManager.ResolveResourceConflicts(batchIdSelected, batchIDs, resourceIdSelected, dcassociationGuid, isDataClass);

                ThreadStart myDel = new ThreadStart(EvaluationProcess);
                // IsBackground is false, so the process keeps this thread alive even after the
                // request finishes waiting.
                Thread newThread = new Thread(myDel) { Priority = ThreadPriority.Highest, IsBackground = false };
                newThread.Start();

                bool doLoop = true;
                const int NORMAL_EXIT_THREADWAIT_PROGRESS = 1;
                // Checks InProgress about once per second. When the flag clears, i is pushed past
                // the limit to end the loop. For example, with a limit of 30 and an evaluation
                // lasting 3.5 seconds, the fifth check finds the flag cleared. A limit of 0 skips
                // the loop entirely, leaving doLoop true.
                for (int i = 0; i < Settings.Default.ServerReleaseCallerTimeSec; i++)
                {
                    if (InProgress)
                    {
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        i = Settings.Default.ServerReleaseCallerTimeSec + NORMAL_EXIT_THREADWAIT_PROGRESS;
                        doLoop = false;
                    }
                }

                // After that time we exit and cross our fingers, for now.
                if (doLoop) return;

                // An empty InProgressException means EvaluationProcess finished without an error.
                if (InProgressException == "")
                {
                    if (!Page.ClientScript.IsStartupScriptRegistered(this.GetType(), "CloseDialogWindow"))
                    {
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "CloseDialogWindow", "window.closeDialogWindow();", true);
                    }
                }
                else
                {
                    string msg = mResMgr.GetString("msgErrorOccurred");
                    grdVersion.Visible = false;
                    ConfirmationControl.ButtonApply.Enabled = false;
                    Logger.LogExceptionToBrarezaLog(msg, new ApplicationException(InProgressException));
                    statusPanel.AddMessage(msg, StatusType.Error);
                    grdVersion.Visible = false;
                }
            }
            catch (ThreadAbortException te)
            {
                Logger.LogInfoToBrarezaLog(String.Format("SUPPRESSED: Thread was aborted! Unable to resolve conflits. {0}", te.Message));
            }
            catch (Exception exResolveEvaluateResource)
            {
                // Any other failure, including one from ResolveResourceConflicts, is logged and
                // passed up wrapped in a new exception.
                Logger.LogExceptionToBrarezaLog("Unable to resolve the resource", exResolveEvaluateResource);
                // Inform the caller up the stack
                throw new Exception("Unable to resolve the resource", exResolveEvaluateResource);
            }
        }
    }
}

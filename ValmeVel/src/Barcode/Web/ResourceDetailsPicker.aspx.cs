using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Text;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.UI;
using Brareza.Resource;
using Brareza.WebControls;
using ValmeVel;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.Resource.Types;
using ValmeVel.Barcode.ResourceValidation;
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.SharedData.Models.JSONModels;
using ValmeVel.Barcode.SyncConflicts;
using ValmeVel.Barcode.Web.UI;
using ValmeVel.Barcode.Web.UI.Controls;
using ValmeVel.GridProviders;
using Brareza.NS.Utilities;

namespace ValmeVel.Barcode.Web
{
	/// <summary>
	/// Shows which fields within a resource are in conflict and allows the
	/// user to pick the field values they want.
	/// </summary>
	[Guid("93b04004-873b-4939-aa71-15e307ae2d1e")]
	public class ResourceDetailsPicker : BarcodeSolutionPage
	{
		#region private members
		protected BrarezaResourceManager mResMgr;
		private Guid _batchGuid = Guid.Empty;
		private BatchConflictManager _batchConflictManager;
		private ResourceDetailsGridDataProvider _resourceDetailsGridDataProvider;

		protected HtmlInputHidden hidConfirmAccept;

		protected HtmlForm form1;
		protected HelpControl helpControl;
		protected DialogTitleControl dialogTitle;
		protected System.Web.UI.WebControls.Literal lblPageInfo;
		protected HtmlGenericControl EditControlDIV;
		protected System.Web.UI.WebControls.Panel divResourceName;
		protected System.Web.UI.WebControls.Label lblNameConflict;
		protected System.Web.UI.WebControls.TextBox txtNameConflict;
		protected BarcodeEditCreateResource resourceDetailsEditor;
		protected StatusPanelControl statusPanel;
		protected System.Web.UI.WebControls.Button btnClose;
		protected VirtualWindowManagerControl virtualWindowManager;

		/// <summary>
		/// Stores the list of batch guids that contains atleast one resource with the same resource guid
		/// this is used to determine the appropriate batches to be reevaluated when resolution is done
		/// </summary>
		private Set<Guid> BatchIDs
		{
			get
			{
				if(ViewState["BatchIDs"] == null)
					return null;
				return (Set<Guid>) ViewState["BatchIDs"];
			}
			set
			{
				ViewState["BatchIDs"] = value;
			}
		}

		private bool _resourceFound = false;
		protected string dialogWindowTitle = "";

		#endregion private members

		/// <summary>
		/// The BatchEvaluationManager, we use in this page
		/// </summary>
		private BatchEvaluationManager BEM
		{
			get
			{
				BatchEvaluationManager _BEM;
				Application.Lock();
				try
				{
				if(Application[Asstd.BatchEvaluationManager] == null)
				{
					_BEM = new BatchEvaluationManager();
					Application[Asstd.BatchEvaluationManager] = _BEM;
				}
				else
				{
					_BEM = (BatchEvaluationManager)Application[Asstd.BatchEvaluationManager];
				}
				}
				finally
				{
					Application.UnLock();
				}
				return _BEM;
			}
		}



		#region Overridden Methods
		/// <summary>
		/// Checks the access rights and sets up the help and the page resources
		/// </summary>
		protected override void OnInit(System.EventArgs e)
		{
			Set<Guid> requiredInfoIDs = new Set<Guid>();
			// The permission scope is this page's own Guid attribute value.
			Guid BarCodeMergePicker = new Guid ("93b04004-873b-4939-aa71-15e307ae2d1e");
			requiredInfoIDs.Add(SecurityPermissionConstant.Read);
			Set<Guid> theContainingScopes = new Set<Guid> {BarCodeMergePicker};
			bool hasRequireRights = Utils.CheckHasRequiredPermissions(SecurityContextManager.GetAuthenticationNameFromContext(),
				theContainingScopes,
				requiredInfoIDs);
			// The redirect comes before base.OnInit, so a user without Read rights never
			// initialises the page.
			if (!hasRequireRights)
			{
				Session[Asstd.AccessDeniedMessageName] = (int)Asstd.ErrorState.Tampered;
				Response.Redirect(Asstd.AccessDeniedURL);
				return;
			}

			HelpControlExtensionHelper.SetupHelp(helpControl, "resourcedetailspicker_aspx");

			base.OnInit (e);

			mResMgr = new BrarezaResourceManager(typeof(ResourceDetailsPicker));

		}
		#endregion Overridden Methods

		#region Private Methods

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Load the page only for batchId informed on the request
			if (Request["batchId"]!=null)
				_batchGuid = new Guid(Request["batchId"].ToString());

			dialogWindowTitle = Escaping.Escape(mResMgr.GetString("pgTitle"), Brareza.Common.EscapeFor.JavaScript);

			this.EnsureChildControls();

			_batchConflictManager = new BatchConflictManager(this.BEM);

			// When resourceId is missing or empty, the provider stays null and the resource is
			// shown as not available.
			if(!string.IsNullOrEmpty(Request["resourceId"]))
			{
				Guid resourceId = new Guid(Request["resourceId"]);
				_resourceDetailsGridDataProvider = new ResourceDetailsGridDataProvider(_batchConflictManager, resourceId);
			}
			if (IsPostBack)
			{
				if (hidConfirmAccept != null && hidConfirmAccept.Value=="Cancelled")
					hidConfirmAccept.Value = "";
			}

			if (_resourceDetailsGridDataProvider == null)
			{
				dialogTitle.Text = mResMgr.GetString("resourceNotAvailable");
				lblPageInfo.Text = mResMgr.GetString("PageBlurb");
				btnClose.Text = mResMgr.GetString("btnClose");
				return;
			}

			DataTable dt = _resourceDetailsGridDataProvider.GetDataTable();
			// Retrieve the batches, that have the same resource guid as the selected one,
			// this bacthIds are later needed to reevaluate the appropriate batch, when
			//resolution is done
			BatchIDs = _resourceDetailsGridDataProvider.BatchIDs;

			// The resource counts as found only when exactly one row matches the batch. No match,
			// or more than one, shows the not-available title.
			DataRow[] rows = dt.Select("_BatchGuid='"+_batchGuid +"'");
			_resourceFound = false;
			if(rows.Length == 1)
			{
				_resourceFound = true;
				dialogTitle.Text = rows[0]["DateUploaded"] + " - " + rows[0]["UserName"] + " (" + rows[0]["DeviceName"] + ")";
			} 
			else
			{
				dialogTitle.Text = mResMgr.GetString("resourceNotAvailable");
			}

			lblPageInfo.Text = mResMgr.GetString("PageBlurb");
			btnClose.Text = mResMgr.GetString("btnClose");
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Only change the CSS, if resource is found on BCESBEM
			if (_resourceFound)
			{
				try
				{
					Guid resGUID = new Guid(Request["resourceId"]);
					// Clearing the focus key here means it is set only by the name checks below.
					Session.Remove("FocusToName");
					ResourceItem mergedResource = _batchConflictManager.GetMergedResourceItem(_batchGuid, resGUID);
					if(mergedResource != null)
					{
						lblNameConflict.Text = mResMgr.GetString("name");
						txtNameConflict.Text = mergedResource.Name;
						string originalName = "";
						ResourceItem existingResourceItem = Item.GetItem<ResourceItem>(resGUID);
						if(existingResourceItem != null)
						{
							originalName = existingResourceItem.Name;
						}
						// A resource that does not exist yet has an empty original name, so any
						// non-empty merged name is marked as changed.
						if(mergedResource.Name != originalName)
						{
							Session.Add("FocusToName", divResourceName.ClientID);
							divResourceName.CssClass="HasChangeDCInner";
							divResourceName.Attributes.Add("onclick","doResolve('b1443bbf-34f7-463c-b55f-d631307d12d7','NAME','');");
						}

						resourceDetailsEditor.ResourceItem = mergedResource;
						resourceDetailsEditor.ResourceTypeGuid = mergedResource.ResourceTypeGuid;
						resourceDetailsEditor.ReadOnly = true;
						resourceDetailsEditor.DataBind();
					}
					MarkChangesConflicts(_batchGuid, resGUID);
				}
				catch(Exception ex)
				{
					Logger.LogExceptionToBrarezaLog(ex.Message, ex);
					EditControlDIV.Visible = false;
					resourceDetailsEditor.Visible = false;
					string message = mResMgr.GetString("errorPageLoad");
					statusPanel.AddMessage(message, StatusType.Error);
				}
			}
			else
			{
				// DE56228, Dec 2007: we should not publish an error
				EditControlDIV.Visible = false;
				resourceDetailsEditor.Visible = false;
				statusPanel.AddMessage(mResMgr.GetString("msgHadNoConflict"), StatusType.Information);
			}

			base.OnPreRender (e);
		}

		/// <summary>
		/// Clears the editor's four mark lists and then fills them from the batch detail. Table
		/// holds the resource row, Table1 the data class rows and Table3 the association rows. Any
		/// failure is wrapped and rethrown, so OnPreRender logs it and hides the editor.
		/// </summary>
		private void MarkChangesConflicts(Guid batchId, Guid resourceId)
		{
			try
			{
				resourceDetailsEditor.DataClassChangesWithConflict.Clear();
				resourceDetailsEditor.DataClassChangesWithNoConflict.Clear();
				resourceDetailsEditor.AssociationChangesWithConflict.Clear();
				resourceDetailsEditor.AssociationChangesWithNoConflict.Clear();

				if (batchId != Guid.Empty)
				{
					// Starting with an empty guid lets the first row through the change filter
					// below.
					Guid batchDataclassId = new Guid();//empty guid
					Guid batchAssociationId = new Guid();//empty guid

					DataSet ds  = _batchConflictManager.GetResourceDetail(batchId,resourceId);
					Session["VSelector.ResourceDetails"] = ds;
					// mark dataclass items
					DataTable batchResourceTable = ds.Tables["Table"];
					// The conflict column is read as a byte, so a null or a value of another type
					// throws. It expects exactly one resource row at index 0.
					if ((byte)batchResourceTable.Rows[0]["Conflict"] == 1)
					{
						Session.Add("FocusToName", divResourceName.ClientID);
						divResourceName.CssClass="HasConflictDCInner";
						divResourceName.Attributes.Add("onclick", "doResolve('b1443bbf-34f7-463c-b55f-d631307d12d7','NAME','');");
					}
					DataTable batchDataclassTable = ds.Tables["Table1"];
					// The where clause is evaluated lazily against the last guid seen, so
					// consecutive rows with the same data class are skipped. This only removes
					// duplicates when rows with the same guid come next to each other.
					foreach (DataRow batchRow in 
						from dr in batchDataclassTable.Rows.Cast<DataRow>() where batchDataclassId != (Guid) dr["DataClassGuid"] select dr)
					{
						batchDataclassId = (Guid)batchRow["DataClassGuid"];
						if ((byte)batchRow["Conflict"] == 1)
						{
							resourceDetailsEditor.DataClassChangesWithConflict.Add((Guid)batchRow["DataClassGuid"]);
						}
						else                        
						{
							resourceDetailsEditor.DataClassChangesWithNoConflict.Add((Guid)batchRow["DataClassGuid"]);
						}
					}
	
					// mark association items
					DataTable batchAssociationTable = ds.Tables["Table3"];
					// Consecutive duplicate association guids are skipped the same way as the data
					// class rows above.
					foreach (DataRow batchRow in 
						from ar in batchAssociationTable.Rows.Cast<DataRow>() where batchAssociationId != (Guid) ar["AssociationGuid"] select ar)
					{
						batchAssociationId = (Guid) batchRow["AssociationGuid"];
						if ((byte)batchRow["Conflict"] == 1)
						{
							resourceDetailsEditor.AssociationChangesWithConflict.Add((Guid)batchRow["AssociationGuid"]);
						}
						else
						{
							resourceDetailsEditor.AssociationChangesWithNoConflict.Add((Guid)batchRow["AssociationGuid"]);
						}
					}
				}
			}
			catch(Exception ex)
			{
				// 2005-08-26 - Because this code was executed on load with try-catch
				// and with no logging, we were loosing an execution error, the method had 
				// unhandled exceptions
				throw new Exception("Could not mark changes and conflicts for this resource.", ex);
			}
		}

		#endregion Private Methods

	}
}

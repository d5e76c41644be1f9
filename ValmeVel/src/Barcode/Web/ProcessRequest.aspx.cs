using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;


using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.UI;
using Brareza.NS.UI.Options;
using Brareza.NS.UI.WebControls;
using Brareza.NS.UI.WebControls.GridControl;
using Brareza.WebControls;
using ValmeVel;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.Base.Database;
using ValmeVel.Barcode.Base.Database.QueryManager;
using ValmeVel.Barcode.Resource.Types;
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.SyncConflicts;
using ValmeVel.Barcode.Web.UI;
using ValmeVel.Barcode.Web.UI.Controls;
using ValmeVel.GridProviders;


namespace ValmeVel.Barcode.Web
{
	/// <summary>
	/// Parse all batches in the BEM table, and
	/// for each resource update / add it 
	/// </summary>
	[Guid("a219e88a-86f7-469e-beaa-3b9a89434d5d")]
	public class ProcessRequest : BrarezaPage 
	{
		#region const members
		public const string RejectSelected = "RSEL";
		public const string RejectAll = "RALL";
		public const string RejectAllWithConflict = "RAWC";
		public const string AcceptSelected = "ASEL";
		public const string AcceptAllNew = "ANEW";
		public const string AcceptAllWithoutConflict = "AAWOC";
		public const string AcceptAllResolveConflict = "AARC";

		public const string PostAction = "Grid.PostAction";
		public const string PostData = "Grid.PostData";
		public const string SessionActiontable = "Grid.DataTable";
		#endregion const members

		#region public members
		protected string errMsg = "";
		#endregion public members


		#region protected members
		protected BrarezaResourceManager _resMgr;

		protected HtmlForm form1;
		protected HelpControl helpControl;
		protected DialogTitleControl dialogTitle;
		protected System.Web.UI.WebControls.Literal lblPageInfo;
		protected HtmlGenericControl progressDIV;
		protected StatusPanelControl statusPanel;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Button btnClose;
		protected VirtualWindowManagerControl virtualWindowManager;
		#endregion protected members

		#region private members
		private BatchConflictManager _batchConflictManager;

		protected int totalTasks;
		/// <summary>
		/// Stores the action, which is accept selected, accetp all or reject all
		/// </summary>
		private string _action;
		/// <summary>
		/// stores the batch grou, with their respectful resource id's
		/// </summary>
		private Dictionary<Guid, Set<Guid>> _batches;

		#endregion private members

		/// <summary>
		/// Sets the page resources (labels etc)
		/// </summary>
		protected override void OnInit(System.EventArgs e)
		{
			HelpControlExtensionHelper.SetupHelp(helpControl, "processrequest_aspx");
			base.OnInit(e);
			_resMgr = new BrarezaResourceManager(typeof (ProcessRequest));
		}
	
		/// <summary>
		/// Joins each element with a comma, optionally wrapping it in the given character. For
		/// example, two guids with '\'' give 'a','b'. An empty collection gives an empty string,
		/// because the trailing-comma trim only runs when something was appended.
		/// </summary>
		public static string GuidCollectionToString(ICollection guidSet, char? encloseGuidsIn)
		{
			StringBuilder result = new StringBuilder();
			string enquotes = encloseGuidsIn == null ? "" : encloseGuidsIn.ToString();

			foreach (object guid in guidSet)
				result.Append(enquotes).Append(guid).Append(enquotes).Append(",");
			if (result.Length > 0)
				result.Length = result.Length - 1; // Delete last comma
			return result.ToString();
		}

		/// <summary>
		/// Sends all batch guids to the stored procedure as one comma-separated string. On any
		/// failure the error is logged and shown, and the method returns an empty table. An empty
		/// table makes the later batch steps do nothing instead of throwing.
		/// </summary>
		private DataTable GetBatchUploadDates(ICollection batchGuids)
		{
			DataTable datesTable = new DataTable();
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				try
				{
					SqlCommand cmd = (SqlCommand) dbContext.CreateCommand("spBCESGetBatchUploadDates");
					cmd.CommandType = CommandType.StoredProcedure;
					SqlParameter param = new SqlParameter("@batchGuids", SqlDbType.NVarChar);
					param.Value = GuidCollectionToString(batchGuids, null);
					cmd.Parameters.Add(param);

					SqlDataAdapter da = new SqlDataAdapter(cmd);
					da.Fill(datesTable);
				}
				catch (Exception ex)
				{
					string errorMessage = _resMgr.GetString("ErrorGettingBatches");
                    Logger.LogExceptionToBrarezaLog("Could not get the list of all batches to process action.", ex);
					statusPanel.AddMessage(errorMessage, StatusType.Error);
				}
			}
			return datesTable;
		}

		#region override methods

		#region private Methods

		/// <summary>
		/// Each request handles at most one batch. The first request has no batchId in the query
		/// string and only loads the batch list into the session. Every later request carries a
		/// batchId and processes the row at the top of that list.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			statusPanel.RemoveAllMessages();
			lblPageInfo.Text = _resMgr.GetString("pgInfo");
			dialogTitle.Text = _resMgr.GetString("dlgWindowTitle");
			btnClose.Text = _resMgr.GetString("btnClose");
			btnCancel.Text = _resMgr.GetString("btnCancel");

			// Both the action and the batch map are set in session by the calling page. If either
			// is gone, the page can only offer Close.
			if (Session[PostData] == null || Session[PostAction] == null)
			{
				statusPanel.AddMessage(_resMgr.GetString("msgSessionExpired"), StatusType.Error);
				progressDIV.Visible = false;
				btnCancel.Visible = false;
				btnClose.Visible = true;
				return;
			}

			_action = (string) Session[PostAction];
			_batches = (Dictionary<Guid, Set<Guid>>) Session[PostData];

			// The action code itself is used as the resource key for the dialog title.
			this.dialogTitle.Text = _resMgr.GetString(_action);

			if (Request.QueryString["batchId"] == null || Request.QueryString["batchId"] == "")
			{
				// Save the batch dates to the session
				if (_batches.Count > 0)
				{
					// The dates table doubles as the work queue; its row count sets totalTasks.
					DataTable datesTable = GetBatchUploadDates(_batches.Keys);
					Session[SessionActiontable] = datesTable;
					totalTasks = datesTable.Rows.Count;
				}
                else
				{
					statusPanel.AddMessage(_resMgr.GetString("msgNoData"), StatusType.Error);
					progressDIV.Visible = false;
					btnCancel.Visible = false;
					btnClose.Visible = true;
                    return;
				}
			}
			else
			{
				try
				{
					errMsg = "";

					// The queue saved on the first request is required here. An expired session
					// stops processing rather than starting over.
					if (Session[SessionActiontable] == null)
					{
						statusPanel.AddMessage(_resMgr.GetString("msgSessionExpired"), StatusType.Error);
						progressDIV.Visible = false;
						btnCancel.Visible = false;
						btnClose.Visible = true;
						return;
					}

					// The three reject codes and the four accept codes differ only in the flag
					// passed on. Any action code outside these seven does nothing.
					switch (_action)
					{
						case RejectAll:
						case RejectSelected:
						case RejectAllWithConflict:
							ProcessNextBatch(false);
							break;
						case AcceptAllNew:
						case AcceptAllResolveConflict:
						case AcceptAllWithoutConflict:
						case AcceptSelected:
							ProcessNextBatch(true);
							break;
					} // switch
				}
				catch (Exception ex)
				{
                    errMsg = _resMgr.GetString("GeneralError");
                    Logger.LogExceptionToBrarezaLog("Error Occured while trying to process action.", ex);
					statusPanel.AddMessage(errMsg, StatusType.Error);
					progressDIV.Visible = false;
					btnCancel.Visible = false;
					btnClose.Visible = true;
				}
			}
		}



		#endregion private Methods

        /// <summary>
        /// Processes only the first row of the queued table and then removes it, so repeated
        /// requests drain the queue one batch at a time. The batch guid in that row must also be a
        /// key in _batches, or the dictionary lookup throws.
        /// </summary>
        private void ProcessNextBatch(bool accept)
		{
			DataTable batchTable = (DataTable) Session[SessionActiontable];
			if (batchTable != null && batchTable.Rows.Count > 0)
			{
				// We process one batch at a time (not looping, only 1 call to the method)
				Guid batchId = (Guid) batchTable.Rows[0]["Guid"];

				_batchConflictManager = (BatchConflictManager) Session["ResourceUploads.BCM"];

                // Related batches pile up in session across every request of the run. They are
                // re-evaluated only once, after the last batch.
                Set<Guid> conflictedBatches = null;
                if (Session["BEM.ConflictingBatches"] == null)
				{
                    conflictedBatches = new Set<Guid>();
				}
                else
				{
                    conflictedBatches = (Set<Guid>) Session["BEM.ConflictingBatches"];
				}
                conflictedBatches.AddRange(BatchEvaluationManager.GetRelatedBatchBasedOnBatch(batchId));
                Session["BEM.ConflictingBatches"] = conflictedBatches;
				Set<Guid> SlipsThatshouldBeAcceptedAutomatically = new Set<Guid>();
				Set<Guid> lineItemsThatAreAcceptedAlready = new Set<Guid>();

				// On accept, slip and line-item expansion must run before AcceptBatchByResource,
				// because it adds guids to _batches[batchId] that are then accepted too.
				if (accept)
				{
					//On accept, collect all receiving slip detail records and line items, 
					// any rr slip, that are also accepted (along with any rr slip already accpeted) will be added to the accepted list.
					AddRecievingSlipDetailToAcceptedListOnAccept(batchId, ref lineItemsThatAreAcceptedAlready);
					_batchConflictManager.AcceptBatchByResource(batchId, _batches[batchId], ValmeVel.Properties.Settings.Default.MaxResourcesPerNSE);
				}
				else 
				{
                    // On Reject, collect all receiving slip details, that are not to be accepted, including other slips by the same bundle.
					AddRecievingSlipDetailToAcceptedListOnRejectOnlyIfNeeded(batchId, ref SlipsThatshouldBeAcceptedAutomatically, ref lineItemsThatAreAcceptedAlready);
				}

				// On reject, resources are deleted from the batch. After an accept they are not,
				// because accepting already dealt with them.
				bool DeleteFromBatch = !accept;

                _batchConflictManager.DeleteAllResourcesInBatch(batchId, _batches[batchId], DeleteFromBatch);

				// On reject, some slips must still be accepted automatically. Once accepted, those
				// slips and the line items that already exist are cleared from the batch without a
				// batch delete.
				if (SlipsThatshouldBeAcceptedAutomatically != null && SlipsThatshouldBeAcceptedAutomatically.Count > 0)
				{
					_batchConflictManager.AcceptBatchByResource(batchId, SlipsThatshouldBeAcceptedAutomatically, ValmeVel.Properties.Settings.Default.MaxResourcesPerNSE);
					lineItemsThatAreAcceptedAlready.AddRange(SlipsThatshouldBeAcceptedAutomatically);
					_batchConflictManager.DeleteAllResourcesInBatch(batchId, lineItemsThatAreAcceptedAlready, false);
				}

				// Delete any empty batches left out
				_batchConflictManager.DeleteAllEmptyBatches();

				// Batch processed, remove from lists
				_batches.Remove(batchId);
				// The session entries are rewritten with the changed objects so that the next
				// request sees the shortened queue.
				batchTable.Rows.Remove(batchTable.Rows[0]);

				// Save changes to session
				Session[PostData] = _batches;
				Session[SessionActiontable] = batchTable;

				// Perform an additional step after all batches are processed.
				if (batchTable.Rows.Count == 0)
				{
					// Reevaluate conflicts of all the batches after processing all the batches.
                    _batchConflictManager.BEM.AppendBatches(conflictedBatches);
                    Session["BEM.ConflictingBatches"] = null;
				}
			}
		}

		/// <summary>
		/// A line item counts as accepted when an item with its guid already exists.
		/// </summary>
		private Set<Guid> GetAlreadyAccepted(Guid recSlipGuid)
		{
			Set<Guid> acceptedLineItems = new Set<Guid>();
			Set<Guid> allLineItems = _batchConflictManager.GetLineItems(recSlipGuid);
			foreach (Guid lineItemGuid in allLineItems)
			{
				bool itemExist = Item.ItemExists(lineItemGuid);
				if (itemExist)
				{
					acceptedLineItems.Add(lineItemGuid);
				}
			}
			return acceptedLineItems;
		}

		/// <summary>
		/// This will be cncerned about any line items that are new (not recorded before) - return along with are
		/// dependent on the rule in 'AddRecievingSlipDetailToAcceptedListOnRejectOnlyIfNeeded()', Only if 
		/// at least one of the line items as accepted before will all the line items with receiving slip be a accepted.
		/// </summary>
		/// <param name="recSlipGuid"></param>
		/// <returns></returns>
		private Set<Guid> GetOnlyNoneAcceptedLineItems(Guid recSlipGuid)
		{
			Set<Guid> lineItems = new Set<Guid>();
			Set<Guid> alreadyAccepted = GetAlreadyAccepted(recSlipGuid);
			if (alreadyAccepted != null && alreadyAccepted.Count > 0)
			{
				//there were some line items assoicted with rec slip guid, that were
				//accepted from sometime - only return those line items which are not accepted.
				Set<Guid> tempLineItems = _batchConflictManager.GetLineItems(recSlipGuid);
				if (tempLineItems != null && tempLineItems.Count > 0)
				{
					tempLineItems.RemoveRange(alreadyAccepted);
					lineItems = tempLineItems;
				}
			} 
			else
			{
				//none of the items were recorded can return all of them.
				lineItems = _batchConflictManager.GetLineItems(recSlipGuid);
			}
			return lineItems;
		}

		/// <summary>
		/// For each slip in the batch, line items that are neither in the batch nor existing are
		/// added to it. If one of its line items already exists, the slip is marked for automatic
		/// acceptance. For a plain line item, its slip is marked when the batch holds all of that
		/// slip's line items not yet accepted. Marked slips are taken out of the batch so the
		/// delete step does not remove them.
		/// </summary>
		private void AddRecievingSlipDetailToAcceptedListOnRejectOnlyIfNeeded(Guid batchId, ref Set<Guid> slipsThatshouldBeAcceptedAutomatically, ref Set<Guid> lineItemsThatAreAcceptedAlready)
		{
			Set<Guid> items = new Set<Guid>();
			if (lineItemsThatAreAcceptedAlready == null)
				lineItemsThatAreAcceptedAlready = new Set<Guid>();
			if (slipsThatshouldBeAcceptedAutomatically == null)
				slipsThatshouldBeAcceptedAutomatically = new Set<Guid>();
			// The additions are collected in items and applied after the loop, because the set
			// being enumerated must not change during the loop.
			foreach (Guid itemCode in _batches[batchId])
			{
				if (_batchConflictManager.IsReceivingSlipRecord(itemCode))
				{
					//if it is a receving slip, then find all items on that rec slip, and if any of the
					//items is also included in this list, then include all other item's, that are not
					//already in this batch, in the list.  This prevents slip's accept when they should
					//not.
					Set<Guid> lineItems = _batchConflictManager.GetLineItems(itemCode);
					foreach (Guid lineItemCode in lineItems)
					{
						if (!_batches[batchId].Contains(lineItemCode))
						{
							if (!Item.ItemExists(lineItemCode))
								items.Add(lineItemCode);
							else 
							{
								// There is already this resource in the barcode db, so we must 
								// raise this flag so that the batch gets deleted from the BCESBEM table about.
								if (!slipsThatshouldBeAcceptedAutomatically.Contains(itemCode))
								{
									// The check on the slip makes sure each slip records only one
									// existing line item and is added only once.
									lineItemsThatAreAcceptedAlready.Add(lineItemCode);
									slipsThatshouldBeAcceptedAutomatically.Add(itemCode);						
								}
							}
						}
					}
				}
				else
				{
					// To avoid enable/disable inventory we must work around which recieving slips are to be 
					// processed in 'single' record and which are to be processed 'in-comlpete'
					Guid recSlip = BatchConflictManager.GetReceivingSlipFromLineItem(batchId, itemCode);
					// 09-08-2006: If 'all' the line items in the list are present
					// in the list, then only add the rec slip to the list 
					// To prevent the refresh on the new line item in case of duplicates
					// we use the logic that if the bundle is accepted
					Set<Guid> lineItems = GetOnlyNoneAcceptedLineItems(recSlip);
                    // If rec slip is the incomplete kind, then its dude will be added twice,
                    // and then later attempted to delete from BEM db - this new check assures that it happens once
					if (recSlip != Guid.Empty && !slipsThatshouldBeAcceptedAutomatically.Contains(recSlip)) 
					{
						if (_batches[batchId].ContainsAll(lineItems))
						{	
							slipsThatshouldBeAcceptedAutomatically.Add(recSlip);
						}
					}
				}
			}
			_batches[batchId].AddRange(items);
			_batches[batchId].RemoveRange(slipsThatshouldBeAcceptedAutomatically);
		}

		/// <summary>
		/// Widens the accept list. All line items of each slip in the batch are added. A slip found
		/// through its line items is added only when the batch already holds all of that slip's
		/// line items not yet accepted. Line items that already exist are reported back through the
		/// ref set.
		/// </summary>
		private void AddRecievingSlipDetailToAcceptedListOnAccept(Guid batchId, ref Set<Guid> shouldBeRemovedAsTheyAreAcceptedAlready)
		{
			Set<Guid> lineItems = new Set<Guid>();
			Set<Guid> slips = new Set<Guid>();
            // We are now suppllied a list that tells us the items that
            // are to be removed from 'items to be accepted', since they were accepted already.
			if (shouldBeRemovedAsTheyAreAcceptedAlready == null)
                shouldBeRemovedAsTheyAreAcceptedAlready = new Set<Guid>();
			foreach (Guid itemCode in _batches[batchId])
			{
				if (_batchConflictManager.IsReceivingSlipRecord(itemCode))
				{
					//if it is a receving slip, then find all items on that rec slip, and if they are also included in this list,
					//then they can be included.
					Set<Guid> tempLineItems = _batchConflictManager.GetLineItems(itemCode);
					lineItems.AddRange(tempLineItems);
				}
				else
				{
					// Get the receiving slip numbers from the batch line, so we can get the other line items from the batch
					Guid recSlip = BatchConflictManager.GetReceivingSlipFromLineItem(batchId, itemCode);
					// If any records are found under the rec. slip (that are already acccepted), 
					// then remove these too from the 'accept' list (Cant add the actual rec. slip to the list, doesn't work w/ sync)
					if (recSlip != Guid.Empty && !slips.Contains(recSlip))
					{
						slips.Add(recSlip);
						// Each slip is checked once, so its existing line items are only fetched
						// and added once.
						shouldBeRemovedAsTheyAreAcceptedAlready.AddRange(GetAlreadyAccepted(recSlip));
					}
				}
			}
			// Slips are appended only after the first loop has finished, so the set being
			// enumerated is never changed during that loop.
			foreach (Guid slipGuid in slips)
			{
				bool recordDoesNotExist = !_batches[batchId].Contains(slipGuid);
				if (recordDoesNotExist)
				{
					Set<Guid> allChildLineItems = GetOnlyNoneAcceptedLineItems(slipGuid);
					if (_batches[batchId].ContainsAll(allChildLineItems))
					{
						_batches[batchId].Add(slipGuid);
					}
				}
			}
			foreach (Guid item in lineItems)
			{
				if (!_batches[batchId].Contains(item))
				{
					_batches[batchId].Add(item);
				}
			}
		}
        #endregion override methods
    }
}

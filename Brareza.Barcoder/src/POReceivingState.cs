/*
 * Runs a handheld screen that turns each scanned code into a new in-stock asset tied to a
 * purchase-order line. Enter keeps the template and the line-item table. UIInstantiated binds that
 * table through a BindingSource to the list view and wires the scanner, list and panel events.
 * Selecting a line sets the resource type, stock room and asset name the next scan will use. An
 * unrecognised scan is validated and then built into an asset from the template with status,
 * maker, model and a cost item. It is stored, added to one receiving slip shared by all scans on
 * this instance, and the line's quantity drops by one. Leave saves checkbox and scan text so a
 * return from editing can restore them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using FenriNor.Data;
using FenriNor.Forms;
using FenriNor.Application;
using FenriNor.Scanning;
using FenriNor.Forms.Validation;

using Brareza.Barcoder;
using Brareza.Barcoder.Controls;

using CheckBox = FenriNor.Forms.CheckBox;
using Panel = FenriNor.Forms.Panel;
using TextBox = FenriNor.Forms.TextBox;

namespace Brareza.Barcoder
{
	/// <summary>
	/// This class represents the PO Receiving process state.
	/// </summary>
	internal class POReceivingState : ScanningState
	{
		/// <summary>
		/// Resource type of the selected PO line; while it is Guid.Empty, unknown scans are ignored
		/// after the scan text is shown.
		/// </summary>
		private Guid m_resourceTypeId = Guid.Empty;
		private ResourceTemplate m_template;
		/// <summary>
		/// Line-item table received on a forward transition; it is the BindingSource's data, and
		/// UIInstantiated indexes its rows by list position.
		/// </summary>
		private DataTable m_dataTable;
		/// <summary>
		/// Sits between m_dataTable and the list view, so list indices and BindingSource indices
		/// refer to the same rows.
		/// </summary>
		private BindingSource m_BindingSource;
		private ScanControl txtScan;
		private Panel pnlInputFields;
		private Button EditButton;
		private EnhancedListView eLV;
        	/// <summary>
        	/// Snapshot of ScanManager.IsActive taken in UIInstantiated; only when true does the
        	/// input panel's Enabled state start or stop the scanner.
        	/// </summary>
        	private bool m_isActive;
		/// <summary>
		/// Created on the first accepted scan and reused for every later scan, so all received
		/// items land on one slip.
		/// </summary>
		private Resource m_receivingSlip;
		private DirectScanTextBox txtSerialBarcode;
        	private CheckBox BS_chkSerialBarcode;
		private Reference m_stockRoom;
		private DataTable m_dtSerialBarcode;
        	/// <summary>
        	/// Last asset created by a scan; Edit_Click opens a clone of it.
        	/// </summary>
        	private Resource m_resource;
        	/// <summary>
        	/// True in serial-number mode; Validate only runs the barcode validator proxy while
        	/// this is set.
        	/// </summary>
        	private bool EnableBarcodeValidator;
		/// <summary>
		/// Set on a reverse transition so UIInstantiated and UILayoutCompleted restore saved UI
		/// values instead of taking defaults from the selected line.
		/// </summary>
		private bool isReturning;
		private string m_cachedScanValue = "";
        	/// <summary>
        	/// Saved by Edit_Click and used on return to re-check the matching radio button.
        	/// </summary>
        	private bool BarcodeRadioBottonWasSelected = true;

        	/// <summary>
        	/// Stock-room checkbox state saved by Leave and put back in UIInstantiated on return.
        	/// </summary>
        	private bool chkStockRoomValue;
        	
		/// <summary>
		/// Constructs an instance of the POReceivingState.
		/// </summary>
		public POReceivingState()
		{
			// Assets are the target type and barcodes the default search field; ScanField_Changed
			// later switches the search field to serial numbers. Which of the three
			// AutoScanAdapter handlers below receives a scan depends on these settings.
			try
			{
				this.AutoScanAdapter.SkipAuditingUnknown = true;
				this.AutoScanAdapter.TargetBaseResourceType = ResourceType.Asset;
				this.AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.Barcode;
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_Initialize);
				LogFile.Write(this.Text, ex, "Error Occured in Constructor");
			}
		}

		#region Private Methods
		/// <summary>
		/// Generates a Receivingslip given the supplier and name of the receiving item.
		/// </summary>
		/// <param name="supplier">
		/// Supplier who supplied the PO order. 
		/// </param>
		/// <param name="receivingItemName">
		/// Name of the Receiving item
		/// </param>
		/// <returns>
		/// Generated Resource
		/// </returns>
		private Resource GenerateReceivingSlip(string supplier, string receivingItemName)
		{
			// Returns null if the slip cannot be created or lacks its comment, received-line-items
			// or parent-lines class; the scan handler then shows the receiving-slip error.
			Resource receivingSlip = Program.DataManager.CreateResource(ResourceType.ReceivingSlip);
			if (receivingSlip == null)
			{
				return null;
			}
           
			DataClass rsSummDC = null;
			receivingSlip.DataClasses.TryGetValue(DataClass.ID_COMMENT, out rsSummDC);
			if (rsSummDC == null)
			{
				return null;
			}

			DataClass rliDC = null;
			receivingSlip.DataClasses.TryGetValue(DataClass.ID_RECEIVED_LINE_ITEMS, out rliDC);
			if (rliDC == null)
			{
				return null;
			}

			DataClass plDC = null;
			receivingSlip.DataClasses.TryGetValue(DataClass.ID_PARENT_LINES, out plDC);
			if (plDC == null)
			{
				return null;
			}
			
			// Starts the slip with no lines; each accepted scan later adds exactly one received
			// line and one parent line.
			plDC.Rows.Clear();
			rliDC.Rows.Clear();

			DataClass rsdDC = receivingSlip.DataClasses[DataClass.ID_RECEIVING_SLIP_DETAILS];
			// The details class is optional; when present, a row is ensured and stamped with the
			// slip's own name as its number.
			if (rsdDC != null)
			{
				if (rsdDC.Rows.Count == 0)
				{
					rsdDC.Rows.Add(new object[]{""});
				}
				rsdDC.Rows[0][DataClass.ID_RSD_RECEIVING_SLIP_NUMBER] = receivingSlip.Name.Value;
			}
			
			// Assumes the comment class already holds row 0. The caller passes the PO name as
			// receivingItemName, which fills the format's first slot, with the supplier in the
			// second.
			rsSummDC.Rows[0][DataClass.ID_COMMENT_FIELD_COMMENT] = String.Format(Brareza.Barcoder.Properties.Resources.Receive_Items_RLI_Comment_Format, receivingItemName, supplier);
			return receivingSlip;
		}
        
		/// <summary>
		/// Switches which data class receives the main scan. The "to" class is always selected and
		/// takes txtScan's text. The "from" class takes the secondary textbox's text and is
		/// selected only if its checkbox is checked. Example: in serial mode, from is barcode and
		/// to is serial number, so the serial number gets the scanned text.
		/// </summary>
		private void SetActiveScanField(Guid fromDataClassId, Guid toDataClassId, string checkBoxLabel)
		{
			CheckBox chkBarcodeSerial = (CheckBox)this["BS_chkSerialBarcode"]; 
			chkBarcodeSerial.Text = checkBoxLabel; 
			((DataClassColumn)Template.DataClasses[fromDataClassId].Columns["c1"]).Selected = chkBarcodeSerial.Checked; 
			Template.DataClasses[fromDataClassId].Rows[0]["c1"] = ((TextBox)this["txtSerialBarcode"]).Text; 
			((DataClassColumn)Template.DataClasses[toDataClassId].Columns["c1"]).Selected = true; 
			Template.DataClasses[toDataClassId].Rows[0]["c1"] = ((ScanControl)this["txtScan"]).Text; 
		}
        
		/// <summary>
		/// Deselects every selected item; a null list is ignored.
		/// </summary>
		private void clearListViewSelectedItems(EnhancedListView eLV) 
		{
			if(eLV!=null) 
			{
				foreach(int rowIndex in eLV.SelectedIndices) 
				{      
					eLV.Items[rowIndex].Selected = false;
				}
			}
		}

		/// <summary>
		/// Appends a received-line-item row with quantity 1 for the asset and links it to the PO
		/// line through a parent-lines row. It then stores the slip. Returns false, storing
		/// nothing, if either class is missing.
		/// </summary>
		private bool UpdateReceivingSlip(DataRowView selectedDataRow, Resource resource)
		{
			DataClass rsRLIDC = m_receivingSlip.DataClasses[DataClass.ID_RECEIVED_LINE_ITEMS];
			if (rsRLIDC != null)
			{
				DataRow rsRLIRow = rsRLIDC.NewRow();
				// The asset was just stored by the caller, so it is fetched by id to make the
				// reference.
				rsRLIRow[DataClass.ID_RLI_ASSOCIATED_RESOURCE] = Program.DataManager.GetResource(resource.Id);
				if (!(selectedDataRow["CatalogItemId"] is DBNull))
				{
					rsRLIRow[DataClass.ID_RLI_CATALOG_ITEM] = Program.DataManager.GetResource((Guid)selectedDataRow["CatalogItemId"]);
				}
				// The same new id is written here and as the child id of the parent-lines row,
				// which is what ties this received line to the PO line.
				Guid rliId = Guid.NewGuid();
				rsRLIRow[DataClass.ID_RLI_LINE_ITEM_ID] = rliId;
				
				// Ownership passes from
				// Asset to User (if owned by a user)
				// Asset to Department (if owned by a department), or
				// from PO Line Item (if neither).

				if (resource.Associations[Brareza.Barcoder.Association.UserOwners].Count > 0)
				{
					// The asset's first user owner wins, then its first department owner, and only
					// then the PO line's owner.
					rsRLIRow[DataClass.ID_RLI_OWNER] = resource.Associations[Brareza.Barcoder.Association.UserOwners][0];
				}
				else if (resource.Associations[Brareza.Barcoder.Association.DepartmentOwners].Count > 0)
				{
					rsRLIRow[DataClass.ID_RLI_OWNER] = resource.Associations[Brareza.Barcoder.Association.DepartmentOwners][0];
				}
				else
				{
					POReceivingState.CopyFieldWhenNotNull(selectedDataRow, rsRLIRow, "OwnerId", DataClass.ID_RLI_OWNER);
				}
				
				// One asset is created per scan, so each received line always counts one unit.
				rsRLIRow[DataClass.ID_RLI_QUANTITY] = 1;
				POReceivingState.CopyFieldWhenNotNull(selectedDataRow, rsRLIRow, "TaxAmount",
					DataClass.ID_RLI_TAX_AMOUNT);
				POReceivingState.CopyFieldWhenNotNull(selectedDataRow, rsRLIRow, "TaxAmount",
					DataClass.ID_RLI_TAX_AMOUNT);
				POReceivingState.CopyFieldWhenNotNull(selectedDataRow, rsRLIRow, "UnitCost",
					DataClass.ID_RLI_UNIT_COST);
				POReceivingState.CopyFieldWhenNotNull(selectedDataRow, rsRLIRow, "CurrencyId",
					DataClass.ID_RLI_CURRENCYGUID);
				POReceivingState.CopyFieldWhenNotNull(selectedDataRow, rsRLIRow, "ExchangeRate",
					DataClass.ID_RLI_EXCHANGERATE);
				POReceivingState.CopyFieldWhenNotNull(selectedDataRow, rsRLIRow, "LineItemDesc",
                                    DataClass.ID_RLI_DESCRIPTION);
                    		POReceivingState.CopyFieldWhenNotNull(selectedDataRow, rsRLIRow, "LineItemName",
                                    DataClass.ID_RLI_DISPLAY_NAME);                                                                                                                                                                                           
				

				rsRLIDC.Rows.Add(rsRLIRow);

				//specify PO relationship in ParentLines DataClass
				DataClass plDC = m_receivingSlip.DataClasses[DataClass.ID_PARENT_LINES];
				if (plDC != null)
				{
					DataRow plRow = plDC.NewRow();
					// Parent is the PO line's own id, child is the received line created above.
					plRow[DataClass.ID_PL_PARENT_LINE_ITEM_ID] = selectedDataRow["LineItemId"];
					plRow[DataClass.ID_PL_CHILD_LINE_ITEM_ID] = rliId;
					plDC.Rows.Add(plRow);
					// Update Receiving Slip
					Program.DataManager.StoreResource(m_receivingSlip);
					
					return true;
				}
			}
			return false;
		}
        
		/// <summary>
		/// Copies a PO-line column into the slip row unless it is DBNull. Guid values such as
		/// OwnerId or CurrencyId are turned into resource references through GetResource, while
		/// other values such as a unit cost of 12.50 are copied unchanged.
		/// </summary>
		private static void CopyFieldWhenNotNull(DataRowView selectedDataRow, DataRow rsRLIRow, string fieldName, string dcName)
		{
			if (!(selectedDataRow[fieldName] is DBNull))
			{
				object valueToCopy = selectedDataRow[fieldName];
				if (valueToCopy is Guid)
				{
					valueToCopy = Program.DataManager.GetResource((Guid)valueToCopy);
				}
				rsRLIRow[dcName] = valueToCopy;
			}
		}

		/// <summary>
		/// Builds exactly one cost item for the asset from the PO line. Returns false only if the
		/// asset has no cost-items class.
		/// </summary>
		private bool UpdateCostItems(DataRowView selectedDataRow, string receivingItemName, string catalogItemName, string refPOId, Resource resource)
		{
			DataClass ciDC = resource.DataClasses[DataClass.ID_COST_ITEMS];
			if (ciDC != null)
			{
				DataRow ciRow = ciDC.NewRow();
				ciRow[DataClass.ID_CI_TYPE] = Program.DataManager.GetResource(DataClass.ID_CI_TYPE_DEFAULTVALUE);
				ciRow[DataClass.ID_CI_ACCOUNTING_CODE] = Program.DataManager.GetResource(DataClass.ID_CI_ACCOUNTING_CODE_DEFAULTVALUE);
				ciRow[DataClass.ID_CI_STATUS] = DataClass.ID_CI_STATUS_DEFAULTVALUE;
				ciRow[DataClass.ID_CI_DATE] = DateTime.Now;
				ciRow[DataClass.ID_CI_DESCRIPTION] = String.Format(Brareza.Barcoder.Properties.Resources.Receive_Items_CI_Description_Format, catalogItemName, receivingItemName);
				// Amount is unit cost plus tax, with DBNull read as 0, parsed back from string
				// form. Example: UnitCost 100 and TaxAmount 8 give 108; a DBNull UnitCost with
				// TaxAmount 8 gives 8.
				ciRow[DataClass.ID_CI_AMOUNT] = Decimal.Parse(selectedDataRow["UnitCost"] is DBNull ? "0" : selectedDataRow["UnitCost"].ToString()) +
					Decimal.Parse(selectedDataRow["TaxAmount"] is DBNull ? "0" : selectedDataRow["TaxAmount"].ToString());
				// refPOId comes from ToString on the column, so DBNull becomes an empty string and
				// the PO link is skipped. Any other value must be Guid text or the constructor
				// throws into the caller's catch.
				if (refPOId != String.Empty)
				{
					ciRow[DataClass.ID_CI_PURCHASE_ORDER] = Program.DataManager.GetResource(new Guid(refPOId));
				}
				if (!(selectedDataRow["CurrencyId"] is DBNull))
				{
                                    ciRow[DataClass.ID_CI_CURRENCYGUID] = selectedDataRow["CurrencyId"];
				}
				if (!(selectedDataRow["ExchangeRate"] is DBNull))
				{
                                    ciRow[DataClass.ID_CI_EXCHANGERATE] = selectedDataRow["ExchangeRate"];
				}
				// Removes any rows the template copied in, so the asset carries only this cost
				// item.
				ciDC.Rows.Clear();
				ciDC.Rows.Add(ciRow);
				return true;
			}
			return false;
		}

		private void UpdateManufacturerAndModel(DataRowView selectedDataRow, Resource resource)
		{
			// PO-line maker and model are applied only when the user did not select the
			// manufacturer section on the template. Otherwise the template values copied into the
			// asset are kept. A DBNull column becomes an empty string.
			if (!this.m_template.DataClasses[DataClass.ID_MANUFACTURER].Selected)
			{
				DataClass manuDC = resource.DataClasses[DataClass.ID_MANUFACTURER];
				if (manuDC != null)
				{
					if (manuDC.Rows.Count == 0)
					{
						manuDC.Rows.Add(new object[]{"", ""});
					}
					manuDC.Rows[0][DataClass.ID_MANUFACTURER_FIELD_MANUFACTURER] = selectedDataRow["Manufacturer"].ToString();
					manuDC.Rows[0][DataClass.ID_MANUFACTURER_FIELD_MODEL] = selectedDataRow["Model"].ToString();
				}
			}
		}

		private bool UpdateLocation(Resource resource)
		{
			bool updateLocation = false;
			if (m_template.Associations[Association.Location].Selected)
			{
				if (m_template.Associations[Association.Location].Count == 0)
				{
					updateLocation = true;
				}
			}
			else
			{
				updateLocation = true;
			}
			if (updateLocation)
			{
				Resource stockRoom = Program.DataManager.LoadResource(m_stockRoom[0].Id);
				if (stockRoom != null)
				{
					Association srLocations = stockRoom.Associations[Brareza.Barcoder.Association.StockroomsLocation];
					if (srLocations != null)
					{
						if (srLocations.Count == 1)
						{
							Association locations = resource.Associations[Association.Location];
							locations.Add(srLocations[0]);
							return true;
						}
						else
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Adds the in-stock status unless the template's status association is selected and
		/// already holds values. Example: not selected, or selected but empty, means in-stock is
		/// added; selected with one status means the template's status stands.
		/// </summary>
		private void UpdateStatus(Resource resource)
		{
			bool updateStatus = false;
			if (m_template.Associations[Association.Status].Selected)
			{
				if (m_template.Associations[Association.Status].Count == 0)
				{
					updateStatus = true;
				}
			}
			else
			{
				updateStatus = true;
			}
			if (updateStatus)
			{
				Association statuses = resource.Associations[Association.Status];
				statuses.Add(Resource.STATUS_INSTOCK);
			}
		}

		/// <summary>
		/// Looked up by control name on every access, so it reflects the current UI instance.
		/// </summary>
		private RadioButton BarcodeRadioButton
            	{
               		get
               		{
                  		return (RadioButton)this["rBtnBarcode"];
               		}
            	}
            
		private RadioButton SerialRadioButton
            	{
               		get
               		{
                  		return (RadioButton)this["rBtnSerial"];
               		}
            	}
		
		private bool isBarcodeRadioSelected()
		{
               		return BarcodeRadioButton.Checked;
		}
        
		/// <summary>
		/// Records one received unit for the selected line in the database and mirrors it in the
		/// list. The list's SelectedIndexChanged handler is detached while the BindingSource
		/// changes so the change doesn't re-run line selection. It is reattached at the end.
		/// </summary>
		private void ReduceQuantityByOneAndRemoveFromListIfZero()
		{
			try
			{
				
				// With no rows left there is nothing to decrement.
				if (m_BindingSource.Count > 0) 
				{
                			EnhancedListView lineItemList = (EnhancedListView)this["LineItemList"];
					DataRowView selectedDataRow = (DataRowView)m_BindingSource.Current;
					int quantity = int.Parse(selectedDataRow["Quantity"].ToString());
					Guid poId = new Guid(selectedDataRow["LineItemId"].ToString());
					Guid ReceivedProcurementId = new Guid(selectedDataRow["POId"].ToString());
					// The in-memory row is touched only after the database update succeeds;
					// failure throws into the catch below, which shows the general error.
					bool updated = Program.DataManager.UpdateProcurementItem(ReceivedProcurementId, poId);
					if (updated) 
					{
						// Since we don't re-filter the view after changing the datasource, we modified the row
						// when we process the barcode and the row gets removed from the 
						// filtered view which gives the impression that the row is removed from the database
						// so the workaround for now is to decrease the QTY by one and refresh the filter 


						// we detach this event changing the datasource like the binding source will trigger the event by mistake.
						this.m_eventManager.Detach(lineItemList, "SelectedIndexChanged");
						// Store the current select index before up
						int selectedIndex = lineItemList.SelectedIndices[0];

						// More than one open: the quantity drops, e.g. 3 becomes 2, and the row
						// stays focused.
						if (quantity > 1) 
						{
							selectedDataRow["Quantity"] = quantity - 1;
							m_BindingSource.ResetCurrentItem();
							lineItemList.Items[selectedIndex].Focused = true;
                    
						} 
						else
						{
							// Last unit received: the row is removed and the selection is restored
							// by position.
							m_BindingSource.RemoveCurrent();
                        
							//We need to clear all item's selected status before trying to reselect the indexes.
							clearListViewSelectedItems(lineItemList);
                        
							//If there are still items in the list.  
							if(lineItemList.Items.Count > 0) 
							{
								//If there is a lineItem that was already selected and the count is greater
								//than this index we select it.
								if(lineItemList.Items.Count > selectedIndex) 
								{
									// Keeps the same index so the next line slides into place.
									// Example: removing index 2 of 4 leaves 3 rows and index 2 is
									// selected. Removing index 3 of 4 falls to the else branch and
									// selects index 2.
									lineItemList.Items[selectedIndex].Selected = true;
								}
								//Else we select the last selected item
								else
								{
									lineItemList.Items[lineItemList.Items.Count - 1].Selected = true;
								}
								//We need to call this method to set all the values again since we have a new selected item.
								ListView_SelectedIndexChanged(lineItemList, null);
							}
							else
							{
								// Every line is fully received, so the input panels are disabled.
								DisableReceiving();
							}
						}
						// reattach the event
						this.m_eventManager.Attach(lineItemList, "SelectedIndexChanged", new EventHandler(ListView_SelectedIndexChanged));
					} 
					else 
					{
						throw new Exception("Unable to update Database Procurement Received Quantity.");
					}
				}
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in RemoveItemFromList"); 
			}
		}

		/// <summary>
		/// Runs before an asset is created. When the second-identifier checkbox is on, the value
		/// typed beside it must not already belong to a resource. In serial mode that field holds a
		/// barcode; in barcode mode it holds a serial number. A checked stock-room checkbox with
		/// one stock room chosen is also required.
		/// </summary>
		private bool ValidateOnReceiving()
        	{
			bool isBarcode=true;
	
			isBarcode=this.isBarcodeRadioSelected();

			if(this.BS_chkSerialBarcode.Checked)
			{
			     	if(!isBarcode)
				{
				     	if(Program.DataManager.GetSingleResourceByBarcode(this.txtSerialBarcode.Text)!=null)
					{
						string template=Brareza.Barcoder.Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format;
						Program.ShowErrorDialog(String.Format(template,Brareza.Barcoder.Properties.Resources.POReceiving_LBL_Barcode,txtSerialBarcode.Text));
                        			return false;
					}
				}
				else
				{
				     	if(Program.DataManager.GetSingleResourceBySearchFields(this.txtSerialBarcode.Text, ResourceSearchFields.SerialNumber)!=null)
					{
                        			string template=Brareza.Barcoder.Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format;
						Program.ShowErrorDialog(String.Format(template,Brareza.Barcoder.Properties.Resources.POReceiving_LBL_Serial,txtSerialBarcode.Text));
                        			return false;
					}
				}
			}

			CheckBox chkStockRoom = (CheckBox)base["ChkStockRoom"];

			if (chkStockRoom == null) 
			{
				// A missing stock-room checkbox rejects the scan without a dialog.
				return false;
			}
			
			if (!chkStockRoom.Checked)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_StockRoomRequired);
				return false;
			}

			if (this.StockRoom.Count == 0)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_StockRoomSpecify);
				return false;
			}

             		return true;
		}
		#endregion
        
		#region Overriden Methods
		/// <summary>
		/// Only a forward transition loads the template and takes args.Data, which must be a
		/// DataTable. A reverse transition keeps both and only marks the return, and both are set
		/// before base.Enter runs.
		/// </summary>
		protected override void Enter(StateEnterArgs args)
		{
			try
			{
				if (args.Reason == StateTransitionReason.ForwardTransition)
				{
					m_template = Program.DataManager.LoadTemplate("#Brareza.Barcoder.States.POReceivingState.xml");
					m_dataTable = (DataTable)args.Data;
					isReturning = false;
				}

				if (args.Reason == StateTransitionReason.ReverseTransition)
				{
					isReturning = true;
				}

				base.Enter(args);
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in Enter");    
			}
		}
		
		private void ResizeColWidth()
		{
			// Every column is given a fixed width of 200.
			if (eLV.Columns.Count > 0)
			{
				int colWidth = 200;
				for (int i = 0; i<eLV.Columns.Count; i++)
				{
					eLV.Columns[i].Width = colWidth;
				}
			}
		}
		


		protected override void UIInstantiated()
		{
			try
			{
				// Base runs first; the named controls are looked up after it.
				base.UIInstantiated();
				
				pnlInputFields = (Panel) this["pnlInputFields"];
				EditButton = (Button)this["mnuEdit"];
				m_eventManager.Attach(pnlInputFields, "EnabledChanged", new EventHandler(pnlInputFields_EnabledChanged));

                		txtScan = (ScanControl)this["txtScan"];
			        txtScan.Focus();
                		// Raw scanner data goes to the adapter, which dispatches to the
                		// AutoScanAdapter handlers below.
                		m_eventManager.Attach(this.txtScan, "ScannerDataReceived", new ScanDataReceivedEventHandler(AutoScanAdapter.OnScanDataReceived));
				txtSerialBarcode = (DirectScanTextBox)this["txtSerialBarcode"];
                		BS_chkSerialBarcode = (CheckBox)this["BS_chkSerialBarcode"];
				eLV = (EnhancedListView)this["LineItemList"];

				m_BindingSource = new BindingSource();
				m_BindingSource.DataSource = ReceivingItems;
                		eLV.DataSource = m_BindingSource;
				ResizeColWidth();

				m_eventManager.Attach(this.eLV, "SelectedIndexChanged", new EventHandler(ListView_SelectedIndexChanged));

                		// Called by hand so a line already selected sets the stock room, asset
                		// name and resource type before any scan.
                		ListView_SelectedIndexChanged(eLV, null);  // Just's it's called first time
				
				if(!isReturning)
				{
					if (this.eLV.SelectedIndices.Count > 0)
					{
						// Reads the row at the list index straight from m_dataTable. Only a
						// 36-character, non-empty Guid string is applied, so an empty value or
						// Guid.Empty leaves the stock room unchanged.
						string stockRoomId =  m_dataTable.Rows[eLV.SelectedIndices[0]]["StockRoomId"].ToString();
						if (stockRoomId !=null && stockRoomId.Length ==36 && stockRoomId != Guid.Empty.ToString() )
						{
							UpdateReference(StockRoom,new Guid(stockRoomId));
						}

					}
			      	}

				this.m_isActive = Program.ScanManager.IsActive;
				
				if (isReturning)
				{
					this.SetCheckBoxOnReturn(this.isBarcodeRadioSelected(), this.Template);
				    
					// Radio state saved by Edit_Click is put back.
					if (this.BarcodeRadioBottonWasSelected)
					{
					       this.BarcodeRadioButton.Checked=true;
					}
					else
					{
					       this.SerialRadioButton.Checked=true;
					}

					if (this.Resources.ContainsKey("ChkStockRoom"))
					{
						CheckBox stockroomcb = (CheckBox)this["ChkStockRoom"];
						stockroomcb.Checked=chkStockRoomValue;
					}	

					// Returning to an empty list keeps receiving disabled.
					if (this.eLV.Items.Count == 0) 
					{
						this.DisableReceiving();
					}		
               			}


			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_Render);
				LogFile.Write(this.Text, ex, "Error Occured in POReceivingState_Rendered");    
			}
		}

		/// <summary>
		/// Toggles only child panels that have controls and don't hold the Edit button, so Edit
		/// stays usable after all lines are received.
		/// </summary>
		private void SetEnablityOfPanelsExceptEditButton(bool enable)
		{
			foreach (Control c in this.pnlInputFields.Controls)
			{
				if (c is Panel)
				{
					if (c.Controls.Count > 0)
					{
						if (!c.Controls.Contains(EditButton))
						{
							c.Enabled = enable;
						}
					}
				}
			}
		}
		
		private void DisableReceiving() 
		{
			SetEnablityOfPanelsExceptEditButton(false);
		}

		private void EnableReceiving() 
		{
			SetEnablityOfPanelsExceptEditButton(true);
		}

		protected override void Leave(StateLeaveArgs args)
		{
			try
			{
				// Saves the stock-room checkbox and scan text, then detaches the three handlers so
				// a hidden screen doesn't react; UIInstantiated attaches them again.
				if (this.Resources.ContainsKey("ChkStockRoom"))
				{
					CheckBox stockroomcb = (CheckBox)this["ChkStockRoom"];
					chkStockRoomValue = stockroomcb.Checked;
				}

				m_eventManager.Detach(this.pnlInputFields, "EnabledChanged");
                		m_eventManager.Detach(this.txtScan, "ScannerDataReceived");
                		m_eventManager.Detach(this.eLV, "SelectedIndexChanged");

				m_cachedScanValue = txtScan != null ? txtScan.Text : "";

                		base.Leave(args);
			}
			catch (ObjectDisposedException)
			{
			}
			catch(Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in Leave");
			}
		}

		protected override void UILayoutCompleted()
		{
			base.UILayoutCompleted();

			if (isReturning)
			{
				// Restores the scan text cached in Leave.
				txtScan.Text = m_cachedScanValue;
			}
			// Ensures a line is selected when rows exist, so the first scan has a target.
			if (this.eLV.SelectedIndices.Count == 0 && this.eLV.Items.Count > 0)
			{
				this.eLV.Items[0].Selected = true;
				this.eLV.Focus();
			}
			// Follows the selected mode: in barcode mode the validator is off and the
			// second-identifier checkbox is unchecked and editable; in serial mode it is on and locked.
			this.SetEnableDisableValidation(!this.isBarcodeRadioSelected());
		}

		#region IAutoScanAdapter Members
		/// <summary>
		/// A scanned resource of another type, such as a stock room or user, fills every template
		/// association whose type matches it.
		/// </summary>
		public override void AutoScanAdapter_NonTargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
		{
            		try
            		{
				foreach (KeyValuePair<Guid, Association> kvp in m_template.Associations)
				{
					if (kvp.Value.TypeId == e.BaseTypeId)
					{
						 UpdateReference(kvp.Value, e.Resource);
					}
				}
			}
            		catch (Exception ex)
            		{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
                		LogFile.Write(this.Text, ex, "Error Occured in AutoScanAdapter_NonTargetResourceDataReceived");
            		}
		}

		/// <summary>
		/// The scanned code already belongs to an asset, so nothing is created; the duplicate error
		/// names barcode or serial according to the current search field.
		/// </summary>
		public override void AutoScanAdapter_TargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
		{
			try
			{
		        	txtScan.Text = e.Data.Id;
				Program.ShowErrorDialog(String.Format(Brareza.Barcoder.Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format,(this.AutoScanAdapter.DefaultSearchFields==ResourceSearchFields.Barcode?Brareza.Barcoder.Properties.Resources.POReceiving_LBL_Barcode:Brareza.Barcoder.Properties.Resources.POReceiving_LBL_Serial),txtScan.Text));

			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in AutoScanAdapter_TargetResourceDataReceived");
			}
		}

		protected void ShowValidationErrors(object sender, EventArgs e)
		{
			ValidatorProxy proxy = (ValidatorProxy) sender;
			Program.ShowErrorDialog(proxy.ErrorMessage);
		              
			//put the focus in the controlToValidate
			proxy.ControlToValidate.Focus();
		}
		private ValidatorProxy GetBarcodeValidatorProxy()
		{
			if (this.Resources.ContainsKey("Barcode_ValidatorProxy"))
			{
				return (ValidatorProxy) this["Barcode_ValidatorProxy"];
			}
			return null;
		}

		/// <summary>
		/// With the validator switched off, its indicator is cleared and the result stays true.
		/// </summary>
		public override bool Validate() 
		{
			bool result = true;
			ValidatorProxy proxy = GetBarcodeValidatorProxy();
			if (proxy != null)
			{
				if (this.EnableBarcodeValidator)
				{
					proxy.Validate();
					result = result && proxy.IsValid;
				}
				else
				{
					proxy.UpdateIndicator(false);
				}
			}
			return result;
		}
     
		/// <summary>
		/// Main receiving path, in order: barcode validator, show code, require a resource type,
		/// run the receiving checks, pick a line, ensure the slip, then build and store the asset.
		/// Any exception ends in the general error dialog.
		/// </summary>
		public override void AutoScanAdapter_UnknownDataReceived(object sender, AutoScanUnknownDataReceivedEventArgs e)
		{
			try
			{
				if (!this.Validate())
				{
					return;
				}

				this.txtScan.Text = e.Data.Id;
				// Guid.Empty means no line has been selected yet, so the scan is dropped silently.
				if(this.m_resourceTypeId == Guid.Empty)
				{
					return;
				}
                
			 	if(!ValidateOnReceiving())
				{
					return;
				}

				EnhancedListView lineItemList = (EnhancedListView)this["LineItemList"];
                
				// Falls back to the first line when none is selected.
				if (lineItemList.SelectedIndices.Count == 0 && lineItemList.Items.Count > 0)
				{
					lineItemList.Items[0].Selected = true;
				}

				// Indexes the BindingSource, not m_dataTable, so rows already removed from the
				// list are skipped.
				DataRowView selectedDataRow = (DataRowView) m_BindingSource[lineItemList.SelectedIndices[0]];

				string supplier = selectedDataRow["SupplierName"].ToString();
				string procurementName = selectedDataRow["POName"].ToString();
				string rliName = selectedDataRow["LineItemName"].ToString();
				Guid rliId = new Guid(selectedDataRow["LineItemId"].ToString());
				string refPOId = selectedDataRow["RefPOId"].ToString();

				// Generate the receiving slip here.
				if (m_receivingSlip == null)
				{
					m_receivingSlip = GenerateReceivingSlip(supplier, procurementName);
				}

				if (m_receivingSlip != null)
				{
		        		m_resource = Program.DataManager.CreateResource(m_resourceTypeId);
					// Template values are copied first; the scanned code then sets barcode or
					// serial according to the radio button.
					this.m_template.CopyValuesTo(m_resource);
		        		if (this.isBarcodeRadioSelected())
					{
						m_resource.SetBarcode(e.Data.Id);
					}
					else
					{
						m_resource.SetSerialNumber(e.Data.Id);
					}
					UpdateStatus(m_resource);
					UpdateManufacturerAndModel(selectedDataRow, m_resource);
					// The PO name and line-item name feed the cost item's description format.
					bool cIDataClassOK = UpdateCostItems(selectedDataRow, procurementName, rliName, refPOId, m_resource);
					if (cIDataClassOK)
					{
						// Ownership is calculated before storing, so UpdateReceivingSlip reads the
						// resulting user or department owners.
						m_resource.Associations[Brareza.Barcoder.Association.CostCenter].CalculateOwnership();
						m_resource.Associations[Brareza.Barcoder.Association.UserOwners].CalculateOwnership();
						// The asset is stored before the slip. If the slip update then fails, the
						// asset remains stored and the quantity is not reduced.
						Program.DataManager.StoreResource(m_resource);
						bool updatedRS = UpdateReceivingSlip(selectedDataRow, m_resource);
						if(updatedRS)
						{
							// Quantity is lowered only after the slip is stored, and Edit is
							// enabled for the new asset.
							ReduceQuantityByOneAndRemoveFromListIfZero();
							this.EnableMenuItem("mnuEdit", true);
						}
						else
						{
							throw new ApplicationException("Unable to update Receiving Slip.");	
						}
					}
					else
					{
						throw new ApplicationException("Unable to update Cost Items.");
					}
				}
				else
				{
					Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_RecSlip);
				}
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in AutoScanAdapter_UnknownDataReceived");
			}
		}
		#endregion

		/// <summary>
		/// Turning validation on forces the second-identifier checkbox checked and locks it;
		/// turning it off unchecks and unlocks it. Nothing changes without a validator proxy.
		/// </summary>
		private void SetEnableDisableValidation(bool enable)
		{			
			ValidatorProxy proxy =GetBarcodeValidatorProxy();
			if (proxy != null)
			{
				proxy.Enabled = enable;
				if (enable)
				{
					this.BS_chkSerialBarcode.Checked = true;
					this.BS_chkSerialBarcode.Enabled = false;
				}
				else
				{
					this.BS_chkSerialBarcode.Checked = false;
					this.BS_chkSerialBarcode.Enabled = true;
				}
			}
		}
        
		#region UI Events
		private void ScanField_Changed(object sender, EventArgs e)
		{
			try 
			{ 
				// Both radio buttons raise this; only the one becoming checked acts.
				RadioButton radioSender = (RadioButton)sender;                
                if(radioSender !=null)
				{    
					if (radioSender.Checked)
					{
						// The caption names the field the second textbox holds, so barcode mode
						// shows the serial-number caption.
						string toRadioButtonLabel = Brareza.Barcoder.Properties.Resources.Receiving_Caption_SerialNumberWithColon;
						Guid fromDataClassId = DataClass.ID_SERIALNUMBER;
						Guid toDataClassId = DataClass.ID_BARCODE;
						this.AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.Barcode;
						ValidatorProxy proxy =GetBarcodeValidatorProxy();
						// A name ending in "Serial" switches to serial mode: scans search serial
						// numbers, the barcode validator is enabled, and the checkbox is locked
						// on.
						if(radioSender.Name.EndsWith("Serial"))
						{
							this.EnableBarcodeValidator = true;
							toRadioButtonLabel = Brareza.Barcoder.Properties.Resources.Receiving_Caption_BarcodeWithColon;
							fromDataClassId = DataClass.ID_BARCODE;
							toDataClassId = DataClass.ID_SERIALNUMBER;
							this.AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.SerialNumber;
							this.SetEnableDisableValidation(true);
						}
						else
						{
							this.EnableBarcodeValidator = false;
							this.SetEnableDisableValidation(false);
						}
						SetActiveScanField(fromDataClassId, toDataClassId, toRadioButtonLabel);										
					}

				}
		    }
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in ScanField_Changed");
			}
		}
		
		protected override void Picker_Click(object sender, EventArgs e)
		{
			try
			{
				base.Picker_Click(sender, e);
			}
			catch (Exception ex)  
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in Picker_Click");   
			}
		}

    		/// <summary>
    		/// A stock room on the line checks the section and replaces the single stock room. A
    		/// null or DBNull value clears it and unchecks the section. A non-null value must be a
    		/// Guid for the cast.
    		/// </summary>
    		private void PopulateStockRoom(DataRowView selectedRow)
		{
		  	// Select the checkbox for SR only if the returned value for StockRoomId
    			// is valid, If stock room is null, deselect the Stock Room section.
			CheckBox cb = (CheckBox)this["ChkStockRoom"];

			if ((selectedRow["StockRoomID"] != null) && (selectedRow["StockRoomID"] != DBNull.Value))
			{
				cb.Checked=true;
				Guid stockRoomId = (Guid)selectedRow["StockRoomID"];
				StockRoom.Clear();
				StockRoom.Add(Program.DataManager.GetResource(stockRoomId));
			}
			else 
			{
				StockRoom.Clear();
				cb.Checked=false;
			}
		}



        private void PopulateADC(DataRowView selectedRow, string ColumnName, Guid dataClassId, string dataClassColumn)
            {

                //Data class section value
                string valueControlName = "DC_" + dataClassId.ToString().Replace("-", "") + "_" + dataClassColumn + "_value";
                string labelControlName = "DC_" + dataClassId.ToString().Replace("-", "") + "_" + dataClassColumn + "_label";
                
				string columnValue = selectedRow[ColumnName] == DBNull.Value ? "" : selectedRow[ColumnName].ToString();
                DirectScanTextBox ControlText = (DirectScanTextBox)this[valueControlName];
                CheckBox ControlLabel = (CheckBox)this[labelControlName];

                if (!String.IsNullOrEmpty(columnValue))
                {     
                     ControlLabel.Checked = true;  // Select
                    ControlText.Text = columnValue;
                }
                else
                {
                    ControlText.Text = "";
                    ControlLabel.Checked = false;    // DeSelect
                }

               
                   
            }
      

		private void ListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
	                // A selected line enables input, sets the stock room, names the new asset from
	                // the line name and takes its resource type.
	                EnhancedListView lv = (EnhancedListView)sender;
					if (lv!=null)
					{
						if (lv.SelectedIndices.Count > 0)
						{
							EnableReceiving();
						    string rliName = ((DataRowView)m_BindingSource[lv.SelectedIndices[0]])["LineItemName"].ToString();

							DataRowView selectedRow = (DataRowView)m_BindingSource[lv.SelectedIndices[0]];
							PopulateStockRoom(selectedRow);

							Template.Name.Value =String.Format(Brareza.Barcoder.Properties.Resources.Resource_NewAssetResourceName,rliName);
							lv.Items[lv.SelectedIndices[0]].Focused = true;
							m_resourceTypeId = new Guid(((DataRowView)m_BindingSource[lv.SelectedIndices[0]])["ResourceTypeId"].ToString());
					}
					else if(m_BindingSource.Count>0 && lv.FocusedItem!=null)
					{
						this.DisableReceiving();						
					}
				}
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in ListView_SelectedIndexChanged");
			}
		}

		private void pnlInputFields_EnabledChanged(object sender, System.EventArgs e)
		{
			try
			{
				Panel p = (Panel)sender;
				// Scanner start and stop follow the panel only when scanning was active on entry.
				if(this.m_isActive)
				{
					if (p.Enabled)  
						Program.ScanManager.Start(); 
					else
						Program.ScanManager.Stop();
				}
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in pnlInputFields_EnabledChanged");
			}
		}

		private void Edit_Click(object sender, EventArgs e)
		{
	                // Remembers the radio button so the return from editing restores it.
	                this.BarcodeRadioBottonWasSelected = this.BarcodeRadioButton.Checked;
			if (m_resource != null)
			{
				// A clone is edited, so changes don't reach the stored m_resource object directly.
				this.EditResource(m_resource.Clone());
			}
		}
        
		/// <summary>
		/// Edits in the secondary textbox go to the class the main scan isn't using: serial number
		/// in barcode mode, barcode in serial mode.
		/// </summary>
		private void SerialBarcode_ColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			try 
			{
				Guid dataclassId = DataClass.ID_SERIALNUMBER;
				if (!this.isBarcodeRadioSelected())
				{
					dataclassId = DataClass.ID_BARCODE;   
				}

				// Writes the proposed value, the one being set on the column.
				Template.DataClasses[dataclassId].Rows[0]["c1"] = e.ProposedValue; 
			}
			catch (Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in SerialBarcode_ColumnChanged");
			}														 
		}

		/// <summary>
		/// Control names encode their target as parts joined by '_'. Example: "DC_" + 32 hex digits
		/// + "_c1_label" splits into DC, the class Guid, and column c1. The Guid constructor
		/// accepts the hex without dashes. A "BS" prefix toggles the class that holds the second
		/// identifier.
		/// </summary>
		private void Control_CheckStateChanged(object sender, EventArgs e)
		{
			try
			{
				CheckBox cbSender = (CheckBox)sender;
				if (cbSender != null)
				{
					string name = cbSender.Name;
					bool isChecked = cbSender.Checked;
					string[] controlTypes = name.Split('_');
					switch (controlTypes[0])
					{
						case "DC":
							DataClass dc = Template.DataClasses[new Guid(controlTypes[1])];
							dc.Selected = cbSender.Checked;
							((DataClassColumn)dc.Columns[controlTypes[2]]).Selected = cbSender.Checked;
							break;
						case "A":
							Template.Associations[new Guid(controlTypes[1])].Selected = cbSender.Checked;
							break;
						case "N":
							Template.Name.Selected = cbSender.Checked;
							break;
						case "BS":
							Guid dataClassId = DataClass.ID_SERIALNUMBER;
							if (!this.isBarcodeRadioSelected())
							{
								dataClassId = DataClass.ID_BARCODE;
							}
							((DataClassColumn)Template.DataClasses[dataClassId].Columns["c1"]).Selected = cbSender.Checked;
							break;
						case "OR":
							Template.Owners.Selected = cbSender.Checked;
							break;
					}
				}
			}
			catch	(Exception ex)
			{
				Program.ShowErrorDialog(Brareza.Barcoder.Properties.Resources.POReceiving_ERR_General);
				LogFile.Write(this.Text, ex, "Error Occured in Control_CheckStateChanged"); 
			}
		}
		#endregion

		#region Public Properties
		public Reference StockRoom
		{
			get 
			{
				// Lazily created as a strict reference to at most one stock-room resource.
				if (m_stockRoom == null)
				{
					m_stockRoom = new Reference();
					m_stockRoom.MaxItems = 1;
					m_stockRoom.Strict = true;
					m_stockRoom.TypeId = ResourceType.StockRoom;
						
				}
				return m_stockRoom;
			}
			set 
			{
				m_stockRoom = value;
			}
		}
		#endregion

		public DataTable SerialBarcode 
		{
			get 
			{
				// Lazily created with one string column c1 and one empty row; its ColumnChanged
				// event copies edits into the template.
				if (m_dtSerialBarcode==null) 
				{
					m_dtSerialBarcode = new DataTable();
					m_dtSerialBarcode.Columns.Add("c1",typeof(String));
					m_dtSerialBarcode.Rows.Add(new object[]{""});
					m_eventManager.Attach(m_dtSerialBarcode,"ColumnChanged",new DataColumnChangeEventHandler(SerialBarcode_ColumnChanged));                    
				}
				return m_dtSerialBarcode;
			}
			set 
			{
				m_dtSerialBarcode=value;
			}
		}
		
		public DataTable ReceivingItems
		{
			get 
			{
				return m_dataTable;
			}
		}

		public ResourceTemplate Template
		{
			get 
			{
				return m_template;
			}
		}
		#endregion
	}
}

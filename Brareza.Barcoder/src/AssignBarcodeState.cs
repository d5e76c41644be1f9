/*
 * Two-step screen for giving an asset a barcode. In the Initial step a scan is looked up by serial
 * number, and a matching asset is loaded into m_asset, shown, and the step switches to Update. In
 * the Update step the next scan is looked up by barcode instead. If that barcode belongs to no
 * resource, or to the same asset, it is stored on the asset and the screen returns to Initial; if
 * it belongs to another resource, an error is shown and the scan box is cleared. m_step survives
 * leaving and re-entering the state, and only ShowStep changes it.
 */
using System;
using FenriNor.Application;
using FenriNor.Forms;
using Panel=FenriNor.Forms.Panel;
using Label=FenriNor.Forms.Label;
using FenriNor.Scanning;
using System.Windows.Forms;

namespace Brareza.Barcoder
{
  internal class AssignBarcodeState : ScanningState
	{
		/// <summary>
		/// The asset whose barcode is being set; it must be non-null whenever m_step is Update,
		/// because that step reads it directly.
		/// </summary>
		private Resource m_asset;
		private AssignBarcodeStep m_step;
		private Panel pnlHeaderName;
		private Label lblNameValue;
		private Label lblBarcode;
		private Controls.ScanControl txtBarcode;
		private Panel pnlAssetDetails;
		private Label lblResourceNameValue;
		private Label lblResourceTypeValue;
		private System.Windows.Forms.Button mnuCancel;
    
    private string m_cachedNameValue = "";
    private string m_cachedScanValue = "";

    /// <summary>
    /// Scans are matched against assets by serial number to begin with; ShowStep switches the
    /// search field for each step.
    /// </summary>
    public AssignBarcodeState()
		{
			AutoScanAdapter.TargetBaseResourceType = ResourceType.Asset;
			AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.SerialNumber;
			DirectScanAdapter.Direct = true;
		}

		/// <summary>
		/// m_isReturning is recorded on every entry and read by UILayoutCompleted to decide whether
		/// to reset the display.
		/// </summary>
		protected override void Enter(StateEnterArgs args)
		{
      m_isReturning = args != null && args.Reason == StateTransitionReason.Backward;
			base.Enter(args);

			if (args != null)
			{
				switch (m_step)
				{
					case AssignBarcodeStep.Initial:
						if (args.Reason == StateTransitionReason.Backward)
							m_asset = null;
						break;
					// A forward entry in the Update step takes the asset from args.Data, which
					// must be a Resource or the cast throws.
					case AssignBarcodeStep.Update:
						if( args.Reason == StateTransitionReason.Forward )
							m_asset = (Resource) args.Data;
						break;
				}
			}
		}

		protected override void Leave(StateLeaveArgs args)
		{
			base.Leave(args);
		}
		
		/// <summary>
		/// Reapplies the stored step so the layout and search field match it; in the Update step it
		/// then fills the detail labels from m_asset.
		/// </summary>
		protected override void UIInstantiated()
		{
			base.UIInstantiated();

			// Get references to the controls.
			GetControls();

			this.txtBarcode.Focus();

			m_eventManager.Attach(txtBarcode, "ScannerDataReceived", new ScanDataReceivedEventHandler(this.AutoScanAdapter.OnScanDataReceived));

			ShowStep(m_step);
		
			if( m_step == AssignBarcodeStep.Update )
			{
				lblNameValue.Text = lblResourceNameValue.Text = m_asset.Name.Value;
				lblBarcode.Text = m_asset.GetBarcode();
				((Label)this["lblBarcodeValue"]).Text = m_asset.GetBarcode();
				((Label)this["lblSerialValue"]).Text = m_asset.GetSerialNumber();
				((Label)this["lblSystemValue"]).Text = m_asset.GetSystemNumber();
			}
		}

        bool m_isReturning;
        /// <summary>
        /// Only a backward return resets the name labels and clears the scan box; a forward entry
        /// keeps them as they were set.
        /// </summary>
        protected override void UILayoutCompleted()
        {
            base.UILayoutCompleted();

            if (!m_isReturning)
            {
                return;
            }

            // Reset the resource name and scanned text
            lblNameValue.Text = lblResourceNameValue.Text = Brareza.Barcoder.Properties.Resources.Scanning_Value_ResourceNameNone;
            txtBarcode.Text = "";
        }

		#region Scanning

		public void New_Click(object sender, EventArgs e)
		{
			Manager.Enter(STATE_NEW, null);
		}

		/// <summary>
		/// Gets the controls on the form for easier access.
		/// </summary>
		private void GetControls()
		{
			pnlHeaderName = (Panel) this["pnlHeaderName"];
			lblNameValue = (Label) this["lblNameValue"];
			lblBarcode = (Label) this["lblBarcode"];
			txtBarcode = (Controls.ScanControl) this["txtBarcode"];
			pnlAssetDetails = (Panel) this["pnlAssetDetails"];
			lblResourceNameValue = (Label) this["lblResourceNameValue"];
			lblResourceTypeValue = (Label) this["lblResourceTypeValue"];
			
			mnuCancel = (System.Windows.Forms.Button) this["mnuCancel"];
		}

    /// <summary>
    /// Returns false and stores nothing when the barcode is already another resource's system
    /// number; otherwise the asset is saved with the new barcode.
    /// </summary>
    private bool AssignBarcode(string barcode)
    {
      // Assume that the serial number and system number were already auto populated.
      // It didn't make sense for us to allow the user to update fields other than barcode in this state
      // ever since the barcode field was the only visible field of the entire screen until now.
      if (Program.Profile.HasPermission(Profile.AutoPopulateSystemNumberFromBarcodeId) && m_asset.DataClasses.ContainsKey(DataClass.ID_IDENTITY))
      {
        var resource = Program.DataManager.GetSingleResourceBySearchFields(barcode, ResourceSearchFields.SystemNumber, m_asset.Id);
        if (resource != null)
        {
          string error = string.Format(Brareza.Barcoder.Properties.Resources.Receiving_Error_DuplicateBarcodeSerial_Format, Brareza.Barcoder.Properties.Resources.POReceiving_LBL_SysNum, barcode);
          Program.ShowErrorDialog(error);
          return false;
        }
        else
        {
          m_asset.SetSystemNumber(barcode);
        }
      }
      m_asset.SetBarcode(barcode);
      Program.DataManager.StoreResource(m_asset);
      return true;
    }

    public override void AutoScanAdapter_TargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
    {
      txtBarcode.Text = e.Data.Id;
      txtBarcode.Refresh();

      switch (m_step)
      {
        // In the Initial step a matched asset is reloaded in full by id, shown, and becomes the
        // asset for the Update step.
        case AssignBarcodeStep.Initial:
          m_asset = Program.DataManager.LoadResource(e.Resource.Id);
          lblNameValue.Text = lblResourceNameValue.Text = m_asset.Name.Value;
          lblResourceTypeValue.Text = e.Resource.TypeName;
          ((Label)this["lblBarcodeValue"]).Text = m_asset.GetBarcode();
          ((Label)this["lblSerialValue"]).Text = m_asset.GetSerialNumber();
          ((Label)this["lblSystemValue"]).Text = m_asset.GetSystemNumber();
          ShowStep(AssignBarcodeStep.Update);
          break;
        case AssignBarcodeStep.Update:
          // If the scanned barcode already points at this asset, it is assigned again and stored;
          // a different asset means the barcode is already in use.
          if (m_asset.Id == e.Resource.Id)
          {
            if (AssignBarcode(txtBarcode.Text))
				ShowStep(AssignBarcodeStep.Initial);
          }
          else
          {
            string msg = string.Format(Brareza.Barcoder.Properties.Resources.AssignBarcode_Message_UniqueFieldValueInUseError,
              Brareza.Barcoder.Properties.Resources.AssignBarcode_Caption_BarcodeFieldName,
              e.Data.Id,
              e.Resource.Name);
            Program.ShowErrorDialog(msg);
            txtBarcode.Text = "";
            txtBarcode.Focus();
          }
          break;
      }
    }

    public override void AutoScanAdapter_AmbiguousResourceDataReceived(object sender, AutoScanAmbiguousDataReceivedEventArgs e)
    {
      switch (m_step)
      {
        case AssignBarcodeStep.Initial:
          base.AutoScanAdapter_AmbiguousResourceDataReceived(sender, e);
          break;
        case AssignBarcodeStep.Update:
          // With several matches, the message names the first and counts the rest, so three
          // matches show the first name and 2.
          var firstAsset = e.Resources[0].Name;
          var msg = string.Format(Brareza.Barcoder.Properties.Resources.AssignBarcode_Message_UniqueFieldValueInUseErrorWithCount, 
            Brareza.Barcoder.Properties.Resources.AssignBarcode_Caption_BarcodeFieldName, 
            e.Data.Id, 
            firstAsset, 
            e.Resources.Count - 1);
          Program.ShowErrorDialog(msg);
          txtBarcode.Text = "";
          txtBarcode.Focus();
          break;
      }
    }

    /// <summary>
    /// Reports the barcode as in use in either step and leaves the step unchanged.
    /// </summary>
    public override void AutoScanAdapter_NonTargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
    {
      this.txtBarcode.Text = e.Data.Id;
      this.txtBarcode.Refresh();

      var msg = string.Format(Brareza.Barcoder.Properties.Resources.AssignBarcode_Message_UniqueFieldValueInUseError,
          Brareza.Barcoder.Properties.Resources.AssignBarcode_Caption_BarcodeFieldName,
          e.Data.Id,
          e.Resource.Name);
      Program.ShowErrorDialog(msg);
      this.txtBarcode.Text = "";
      this.txtBarcode.Focus();
    }

    public override void AutoScanAdapter_UnknownDataReceived(object sender, AutoScanUnknownDataReceivedEventArgs e)
    {
      this.txtBarcode.Text = e.Data.Id;
      this.txtBarcode.Refresh();

      // In the Initial step an unknown value only marks the labels as unknown and stays there; in
      // the Update step an unused barcode is assigned.
      if (m_step == AssignBarcodeStep.Initial)
      {
        this.lblResourceTypeValue.Text = this.lblNameValue.Text = this.lblResourceNameValue.Text = Brareza.Barcoder.Properties.Resources.Scanning_Value_UnknownResourceName;
      }
      else if (m_step == AssignBarcodeStep.Update)
      {
        if (AssignBarcode(txtBarcode.Text))
          ShowStep(AssignBarcodeStep.Initial);
      }
    }

    #endregion

		/// <summary>
		/// Returns to Initial without clearing m_asset; the next matched scan replaces it.
		/// </summary>
		protected void Cancel_Click(object sender, EventArgs e)
		{
			ShowStep(AssignBarcodeStep.Initial);
		}
		
		/// <summary>
		/// Sets m_step first, then swaps the search field: serial numbers in Initial, barcodes in
		/// Update. Cancel is enabled only in Update, and the scan box is cleared in both steps.
		/// </summary>
		private void ShowStep(AssignBarcodeStep step)
		{
			m_step = step;

			switch (m_step)
			{
				case AssignBarcodeStep.Initial:
					this.AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.SerialNumber;
					pnlHeaderName.Visible = true;
					lblBarcode.Text = Brareza.Barcoder.Properties.Resources.AssignBarcode_Caption_SerialNumber;
					txtBarcode.Text = "";
                    lblResourceTypeValue.Text = lblNameValue.Text = Brareza.Barcoder.Properties.Resources.Scanning_Value_ResourceNameNone;
					pnlAssetDetails.Visible = false;
					mnuCancel.Enabled = false;
					break;
				case AssignBarcodeStep.Update:
					this.AutoScanAdapter.DefaultSearchFields = ResourceSearchFields.Barcode;
					pnlHeaderName.Visible = false;
					lblBarcode.Text = Brareza.Barcoder.Properties.Resources.AssignBarcode_Caption_Barcode;
					txtBarcode.Text = "";
					pnlAssetDetails.Visible = true;
					mnuCancel.Enabled = true;
					break;
			}
		}
	}
}

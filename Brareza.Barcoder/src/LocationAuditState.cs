/*
 * Runs a site-audit scanning screen. The user fills a one-item location reference, and each scan
 * then arrives from the base scanning adapters in one of three ways: as a target (asset) resource,
 * as another known resource, or as an unknown code. Assets and unknown codes are shown and written
 * as audit rows against that location. A scanned location replaces the reference instead. Controls
 * are looked up once the UI exists, and the name and scan text are saved on leaving and put back
 * after layout only when the user returns with the back button.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web.Services;
using System.Windows.Forms;

using FenriNor.Application;
using FenriNor.Forms;
using FenriNor.Scanning;

using Brareza.Barcoder.Controls;
using Brareza.Barcoder.Properties;
using Label = FenriNor.Forms.Label;

namespace Brareza.Barcoder
{
	/// <summary>
	/// Raises PropertyChanged for LocationData so bound UI can follow the chosen site.
	/// </summary>
	internal class LocationAuditState : ScanningState, INotifyPropertyChanged
	{
		#region Members

		/// <summary>
		/// Holds the audited site. It is set up in the constructor to take one location, and
		/// m_location[0].Id is written into every audit row.
		/// </summary>
		private Reference m_location;

		/// <summary>
		/// Id of the latest target or unknown scan.
		/// </summary>
		private string m_scanID;

		private Picker m_pickerLocation = null;
		private ScanControl m_barcodeTextBox = null;
		private Label m_resourceName = null;
		private Label lblResourceTypeValue = null;

		/// <summary>
		/// Label and scan text saved in Leave and restored in UILayoutCompleted on return.
		/// </summary>
		private string m_cachedNameValue = "";
		private string m_cachedScanValue = "";
        /// <summary>
        /// Set in Enter from the transition reason, and read after layout to decide whether cached
        /// text is restored.
        /// </summary>
        private bool isReturning = false;

		#endregion

		#region Property Accessors

	    /// <summary>
	    /// The setter raises PropertyChanged under this name, but assigning m_location directly
	    /// does not.
	    /// </summary>
	    private Reference LocationData
	    {
            get
            {
                return m_location;
            }
            set
            {
                m_location = value;
                NotifyPropertyChanged("LocationData");
            }
	    }

		#endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            // Copying the delegate to a local means a handler removed after the null check cannot
            // cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

		#region Constructors

		public LocationAuditState() : base()
		{

			// MaxItems of 1 keeps a single site in the reference, so index 0 is always that site.
			m_location = new Reference();
			m_location.MaxItems = 1;
			m_location.Strict = true;
			m_location.TypeId = ResourceType.Location;

			// Treats assets as the target type, so asset scans reach
			// AutoScanAdapter_TargetResourceDataReceived and other known types reach the
			// non-target handler.
			AutoScanAdapter.TargetBaseResourceType = ResourceType.Asset;
		}

		#endregion

		#region StateBase Overrides

		protected override void Enter(StateEnterArgs args)
		{
			// Only a back-button transition counts as returning, so any other entry starts with
			// fresh text.
			isReturning = (args.Reason == StateTransitionReason.BackButton);
			base.Enter(args);
		}

		protected override void Leave(StateLeaveArgs args)
		{
			try
			{

				// The controls may already be disposed here. The catch then keeps whichever cached
				// values were not yet overwritten.
				m_cachedNameValue = (m_resourceName != null) ? m_resourceName.Text : "";
				m_cachedScanValue = (m_barcodeTextBox != null) ? m_barcodeTextBox.Text : "";

			}
			catch (ObjectDisposedException)
			{
			}

			base.Leave(args);
		}

		protected override void UILayoutCompleted()
		{
			base.UILayoutCompleted();

			// The resource type label is not cached, so it is not restored.
			if (isReturning)
			{

				m_resourceName.Text = m_cachedNameValue;
				m_barcodeTextBox.Text = m_cachedScanValue;
			}
		}

		protected override void UIInstantiated()
		{
			base.UIInstantiated();

			// Must run before Focus and the event attach below, which use the fields it fills.
			GetControls();

			m_barcodeTextBox.Focus();

			// this gets hooked up here for the BarcodeTextBox because its a custom control
			m_eventManager.Attach(m_barcodeTextBox, "ScannerDataReceived", new ScanDataReceivedEventHandler(DirectScanAdapter.OnScanDataReceived));
		}

		#endregion

		#region Private Methods

		private void GetControls()
		{
			// The names must match the controls in this state's layout, and each cast throws if a
			// control has a different type.
			m_pickerLocation = (Picker)this["pickerLocation"];
			m_barcodeTextBox = (ScanControl)this["txtBarcode"];
			m_resourceName = (Label)this["lblResourceNameValue"];
			lblResourceTypeValue = (Label)this["lblResourceTypeValue"];
		}

		#endregion

		#region Event Handlers - Base Class Override Events

		/// <summary>
		/// Handles the scan data receipt for Asset scans - after a search for the ID has boolean return set to true
		/// </summary>
		/// <param name="sender">The source object of the event.</param>
		/// <param name="e">AutoScanResourceDataReceivedEventArgs - provides access to the resource information and scan data.</param>
		public override void AutoScanAdapter_TargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
		{
		    m_scanID = e.Data.Id;
			m_barcodeTextBox.Text = m_scanID;

			// An empty picker means no site is chosen, so the scan id stays shown but nothing is
			// written.
			if (m_pickerLocation.Items.Count == 0)
			{
				Program.ShowErrorDialog(Properties.Resources.LocationAudit_Error_NoLocationSelected);

				return;
			}

			m_resourceName.Text = e.Resource.Name;
			lblResourceTypeValue.Text = e.Resource.TypeName;

			// Falls back to the zero ScannerType when the event does not come from a Scanner.
			ScannerType scannerType = (sender is Scanner) ? ((Scanner)sender).Type : 0;

			// write the asset data to the database
			try
			{

				// A failed write is logged and reported without rethrowing, so scanning can go on.
				Program.DataManager.WriteLocationAuditItem(e.Data.Id, scannerType, m_location[0].Id, e.Resource.Id);
			}
			catch(Exception ex)
			{
				LogFile.Write(Name, ex);

				Program.ShowErrorDialog(Properties.Resources.LocationAudit_Error_LocationAuditUpdateFailed);
			}
		}

		/// <summary>
		/// Handles the non-target scan event received from the Scanning Object Set for the current state
		/// </summary>
		/// <param name="sender">The source object of the event.</param>
		/// <param name="e">AutoScanResourceDataReceivedEventArgs - provides access to the resource information and scan data.</param>
		public override void AutoScanAdapter_NonTargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
		{
			// reference
			if (e.BaseTypeId == ResourceType.Location)
			{
				// A scanned location changes the audit site and is not recorded as an audited
				// item.
				UpdateReference(m_location, e.Resource);
			}
				// something else found
			else
			{
				// Other known resources are only displayed, with the type shown through the
				// non-asset caption, and no audit row is written.
				m_barcodeTextBox.Text = e.Data.Id;
				m_resourceName.Text = e.Resource.Name;
				lblResourceTypeValue.Text = string.Format(Properties.Resources.QuickView_Caption_NonAssetType, e.Resource.TypeName);
			}
		}

		/// <summary>
		/// handles the scan data receipt for non-Asset autoscans - after a search for ID returns false
		/// </summary>
		/// <param name="sender">The source object of the event.</param>
		/// <param name="e">AutoScanUnknownDataReceivedEventArgs - provides access to the scan data.</param>
		public override void AutoScanAdapter_UnknownDataReceived(object sender, AutoScanUnknownDataReceivedEventArgs e)
		{
			m_scanID = e.Data.Id;

			m_barcodeTextBox.Text = m_scanID;

			if (m_pickerLocation.Items.Count == 0)
			{
				Program.ShowErrorDialog(Properties.Resources.LocationAudit_Error_NoLocationSelected);

				return;
			}

			// Both labels show the unknown-resource text.
			lblResourceTypeValue.Text = m_resourceName.Text = Properties.Resources.Scanning_Value_UnknownResourceName;

			ScannerType scannerType = (sender is Scanner) ? ((Scanner)sender).Type : 0;

			// write the asset data to the database
			try
			{

				// The null resource id marks the row as an unknown code.
				Program.DataManager.WriteLocationAuditItem(e.Data.Id, scannerType, m_location[0].Id, null);
			}
			catch (ApplicationException ex)
			{
				LogFile.Write(Name, ex);

				Program.ShowErrorDialog(Properties.Resources.LocationAudit_Error_LocationAuditUpdateFailed);
			}
		}

		#endregion
	}
}

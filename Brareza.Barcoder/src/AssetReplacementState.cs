/*
 * Runs one step of the asset replacement workflow, chosen by Step. Initial takes the asset to
 * retire, RetiredAsset takes its replacement, and ReplacementAsset commits. Each accepted scan
 * loads the resource into an AssetReplacementData and enters the next step's state with it.
 * Entering the ReplacementAsset step fills a template with the retired asset's location, cost
 * center and owners. A commit, by button or by any further scan at that step, stores the retired
 * asset with those links cleared and status retired, stores the replacement with the template's
 * values and status active, and returns to STATE_ASSETREPLACEMENT.
 */
using System;
using Brareza.Barcoder.Controls;
using FenriNor.Application;
using FenriNor.Forms;
using FenriNor.Scanning;
using System.Collections.Generic;

namespace Brareza.Barcoder
{
	class AssetReplacementState : ScanningState
	{


		#region Data Members
		private AssetReplacementData m_data;
		private AssetReplacementStep m_step;
		private ResourceTemplate m_template;
		private StateEnterArgs m_stateArgs;
		#endregion

		#region UI Controls
		ScanControl m_asset;
		Label m_assetNameValue;
        Label m_resourceTypeValue;
		CheckBox m_createOnUnknown;
		#endregion

		#region Constants

		/// <summary>
		/// Used twice: once to copy these links from the retired asset into the template, and again
		/// to clear them on the retired asset before it is stored.
		/// </summary>
		private readonly List<Guid> m_associationsToCopyFromRetiredToReplacement 
            = new List<Guid> {
                Association.Location, 
                Association.CostCenter, 
                Association.UserOwners, 
                Association.DepartmentOwners 
            };
        /// <summary>
        /// isReturning and the cached texts let a return visit restore the last name and barcode
        /// shown; returningWithScanData stops that when replayed scan data has already filled the
        /// fields.
        /// </summary>
        private bool isReturning;
        private bool returningWithScanData;
        private string m_cachedNameValue = "";
        private string m_cachedScanValue = "";

		#endregion


        #region Properties
		public AssetReplacementData Data
		{
			get { return m_data; }
			set { m_data = value; }
		}

		public AssetReplacementStep Step
		{
			get { return m_step;}
			set{ m_step = value;}
		}
		#endregion

		internal ResourceTemplate Template
		{
		  set { m_template = value; } get { return m_template; }
		}

		#region Constructors
		public AssetReplacementState()
			: base()
		{
			// Only assets count as target scans; any other resource type goes to the non-target
			// handler.
			AutoScanAdapter.TargetBaseResourceType = ResourceType.Asset;
			DirectScanAdapter.Direct = true;
		}
		#endregion

		#region Overridden Methods
		protected override void Enter(StateEnterArgs args)
		{
            isReturning = args.Reason == StateTransitionReason.Return;

			base.Enter(args);

			AssetReplacementData oData = args.Data as AssetReplacementData;
			m_stateArgs = args;
            if (oData != null)
            {
                // Incoming data is adopted only on Advance. A Return keeps the existing m_data and
                // leaves its args for UIInstantiated to replay.
                if (args.Reason == StateTransitionReason.Advance)
                {
                    m_data = oData;

                    switch (m_step)
                    {
                        case AssetReplacementStep.Initial:
                            break;
                        case AssetReplacementStep.RetiredAsset:
                            break;

                        case AssetReplacementStep.ReplacementAsset:
                            // The template holds what the replacement will receive: every data
                            // class and association is selected, then the four listed associations
                            // take the retired asset's values.
                            m_template = Program.DataManager.LoadTemplate(new Guid(STATE_ASSETREPLACEMENT));
                            //SelectAllDataClassesandAssociations
                            m_template.SelectAllDataClassesAndAssociations();
                            m_data.RetiredAsset.CopyValuesTo(m_template, ResourceCopyValueFlags.Replace, null, m_associationsToCopyFromRetiredToReplacement, false, false);
                            break;
                        default:
                            break;
                    }
				} //if
			} // if	
		} //Enter

        protected override void Leave(StateLeaveArgs args)
        {
            try
            {
                // The texts are saved while the controls still exist; a disposed control during
                // shutdown is ignored.
                m_cachedNameValue = m_assetNameValue != null ? m_assetNameValue.Text : "";
                m_cachedScanValue = m_asset != null ? m_asset.Text : "";
            }
			catch (ObjectDisposedException) { /* We're closing so who cares? */ }

            base.Leave(args);
        }

        protected override void UILayoutCompleted()
        {
            base.UILayoutCompleted();
            // The fields are not restored after a commit or while create-on-unknown is on.
            // ReturnFromCommit is reset so it skips only one layout, but CreateNewOnUnknownBarcode
            // stays set until the checkbox changes.
            if (m_data != null && 
                (m_data.ReturnFromCommit || m_data.CreateNewOnUnknownBarcode))
            {
                m_data.ReturnFromCommit = false;
                return;
            }

            if (isReturning && !returningWithScanData)
            {
                m_assetNameValue.Text = m_cachedNameValue;
                m_asset.Text = m_cachedScanValue;
            }
        }

		protected override void UIInstantiated()
		{
			base.UIInstantiated();
			GetControls();
            returningWithScanData = false;
			m_asset.Focus();
			// Entries made through the barcode control go through the same auto-scan
			// classification as scans from the scan manager.
			m_eventManager.Attach(m_asset, "ScannerDataReceived", new ScanDataReceivedEventHandler(AutoScanAdapter.OnScanDataReceived));

			// On a return to the Initial step, scan args passed back from a later step are
			// replayed here. Non-target and unknown replays set returningWithScanData, so
			// UILayoutCompleted keeps the replayed text; a target replay does not set it.
			if (m_stateArgs != null && m_stateArgs.Reason == StateTransitionReason.Return && this.Step == AssetReplacementStep.Initial)
			{
				AutoScanResourceDataReceivedEventArgs targetScanData = m_stateArgs.Data as AutoScanResourceDataReceivedEventArgs;
				if (targetScanData != null)
				{
					if (targetScanData.BaseTypeId == AutoScanAdapter.TargetBaseResourceType)
						AutoScanAdapter_TargetResourceDataReceived(null, targetScanData);
					else
					{
						AutoScanAdapter_NonTargetResourceDataReceived(null, targetScanData);
                        returningWithScanData = true;
                    }
				} 
                else if (m_stateArgs.Data is AutoScanUnknownDataReceivedEventArgs)
				{
					AutoScanAdapter_UnknownDataReceived(null, (AutoScanUnknownDataReceivedEventArgs)m_stateArgs.Data);
                    returningWithScanData = true;
                }
			}
			// Cleared so the replay happens at most once per entry.
			m_stateArgs = null;
		} //UIInstantiated
		#endregion

		#region AutoScanAdapter Events
		public override void AutoScanAdapter_TargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
		{
			// At Initial, an asset that is already retired is refused; otherwise it becomes the
			// retired asset and the next step opens. At RetiredAsset, the same asset or an asset
			// of a different type is refused. At ReplacementAsset, any target scan commits.
			switch (m_step)
			{
				case AssetReplacementStep.Initial:
					m_assetNameValue.Text = e.Resource.Name;
                    m_resourceTypeValue.Text = e.Resource.TypeName;

					//Collect our Retired Resource
					m_data = new AssetReplacementData();
					m_data.RetiredAsset = Program.DataManager.LoadResource(e.Resource.Id);

                    if (m_data.RetiredAsset.GetAssetStatus().Equals(Resource.STATUS_RETIRED))
                    {
                        Program.ShowErrorDialog(Properties.Resources.AssetReplacement_Error_AlreadyRetired);
                    }
                    else
                    {
                        m_asset.Text = m_data.RetiredAsset.GetBarcode();
                        Manager.Enter("AssetReplacementRetiredState", m_data);  
                    }
					break;
				case AssetReplacementStep.RetiredAsset:
					m_assetNameValue.Text = e.Resource.Name;
                    m_resourceTypeValue.Text = e.Resource.TypeName;

					if (m_data.RetiredAsset.Id == e.Resource.Id)
                        Program.ShowErrorDialog(Properties.Resources.AssetReplacement_Error_SameAsset);
					else if (m_data.RetiredAsset.TypeId != e.Resource.TypeId)
                        Program.ShowErrorDialog(Properties.Resources.AssetReplacement_Error_TypeMismatch);
					else
					{
						m_data.ReplacementAsset = Program.DataManager.LoadResource(e.Resource.Id);
						Manager.Enter("AssetReplacementReplacementState", m_data);
					} // else
					break;
				case AssetReplacementStep.ReplacementAsset:
					RetireAsset();
					ReplaceAsset();
					Manager.ReturnTo(STATE_ASSETREPLACEMENT, e);
					break;
			} //switch
		} //AutoScanAdapter_TargetResourceDataReceived

		public override void AutoScanAdapter_NonTargetResourceDataReceived(object sender, AutoScanResourceDataReceivedEventArgs e)
		{
            m_assetNameValue.Text = e.Resource.Name;
            m_resourceTypeValue.Text = string.Format(Properties.Resources.QuickView_Caption_NonAssetType, e.Resource.TypeName);

			UnknownOtherScanDataRecieved(e, false);
		} //AutoScanAdapter_NonTargetResourceDataReceived

		public override void AutoScanAdapter_UnknownDataReceived(object sender, AutoScanUnknownDataReceivedEventArgs e)
		{
			m_resourceTypeValue.Text = m_assetNameValue.Text = Properties.Resources.Scanning_Value_UnknownResourceName;
			// Create-on-unknown applies only when the checkbox exists and is checked.
			UnknownOtherScanDataRecieved(e, m_createOnUnknown != null ? m_createOnUnknown.Checked : false);
		} //AutoScanAdapter_UnknownDataReceived

		private void UnknownOtherScanDataRecieved(object data, bool createNewOnUnknown)
		{
			// Both callers pass event args that are cast to ScanDataReceivedEventArgs to read the
			// barcode.
			ScanData barcode = ((ScanDataReceivedEventArgs)data).Data;
			m_asset.Text = barcode.Id;

			// At the replacement step, an unknown or non-target scan also commits, with the scan
			// args returned as data. At the retired step, create-on-unknown opens an editor for a
			// new resource of the retired asset's type carrying the scanned barcode. At Initial,
			// only the barcode text is shown.
			if (this.Step == AssetReplacementStep.ReplacementAsset)
			{
				RetireAsset();
				ReplaceAsset();
				Manager.ReturnTo(STATE_ASSETREPLACEMENT, data);
			}
			else if (this.Step == AssetReplacementStep.RetiredAsset)
			{
				if (createNewOnUnknown)
				{
					// Creating a new resource for the replacement. To really do this right
					// we need an accurate mechanism for determining the kind of resource that
					// is being scanned.
					// For now we will use the type of the retired resource being replaced.
					Resource resource = Program.DataManager.CreateResource(m_data.RetiredAsset.TypeId);

					resource.SetBarcode(barcode.Id);

					EditResource(resource);
				} //if
			} //else if
		}

        #endregion

        protected void CreateNewOnUnknown_CheckStateChanged(object sender, EventArgs e)
        {
            // Without workflow data, the checkbox state is not recorded.
            if (m_data != null)
            {
                if (m_createOnUnknown != null && m_createOnUnknown.Checked)
                {
                    m_data.CreateNewOnUnknownBarcode = true;
                }
                else
                {
                    m_data.CreateNewOnUnknownBarcode = false;
                }
            }
        }

		protected void Cancel_Click(object sender, System.EventArgs e)
		{
			Manager.Return();
		} //Cancel_Click
		protected void New_Click(object sender, System.EventArgs e)
		{
			Manager.Enter(STATE_NEW, null);
		}
		protected void Commit_Click(object sender, System.EventArgs e)
		{
			RetireAsset();
			ReplaceAsset();
			// Tells the state being returned to not to restore its cached fields.
			m_data.ReturnFromCommit = true;
			Manager.ReturnTo(STATE_ASSETREPLACEMENT, m_data);
		} //Commit_Click

		private void GetControls()
		{
			// The three indexer lookups expect these controls in every layout. The
			// create-on-unknown checkbox is optional, and the field stays null when it is absent.
			m_assetNameValue = (Label)this["lblAssetNameValue"];
			m_asset = (ScanControl)this["txtBarcode"];
            m_resourceTypeValue = (Label)this["lblResourceTypeValue"];
            object control;
            if (Resources.TryGetValue("chkCreateOnUnknown", out control))
                m_createOnUnknown = (CheckBox)control;
		} //GetControls

		private void RetireAsset()
		{
			// Changes are made to a clone, and the clone is what gets stored.
			Resource resource = m_data.RetiredAsset.Clone();

			foreach (Guid id in m_associationsToCopyFromRetiredToReplacement)
				resource.Associations[id].Clear();

			UpdateReference(resource.Associations[Association.Status], Resource.STATUS_RETIRED);

			Program.DataManager.StoreResource(resource);
		}

		private void ReplaceAsset()
		{
			Resource resource = m_data.ReplacementAsset.Clone();

			// Copies the template's values, including the four associations taken from the retired
			// asset, into the replacement; m_template is loaded only on entering the
			// ReplacementAsset step.
			m_template.CopyValuesTo(resource, ResourceCopyValueFlags.Replace, null, m_associationsToCopyFromRetiredToReplacement, false, false);

			UpdateReference(resource.Associations[Association.Status], Resource.STATUS_ACTIVE);
			
			Program.DataManager.StoreResource(resource);
		}

		#region Data Structures

		/// <summary>
		/// Passed from step to step as state data; its two flags steer UILayoutCompleted on return.
		/// </summary>
		public class AssetReplacementData
		{
			public Resource RetiredAsset;
			public Resource ReplacementAsset;
			public bool CreateNewOnUnknownBarcode;
			public bool ReturnFromCommit;
		}
		#endregion

	}
}

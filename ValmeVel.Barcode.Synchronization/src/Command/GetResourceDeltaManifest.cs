using System.Data;
using System;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;
using Brareza.NS.ContextManagement;

namespace ValmeVel.Barcode.Synchronization.Command
{
	/// <summary>
	/// Downloads delta resource manifest to client, building up resource list table
	/// for this profile and processId. It doesn't return XML, as instead
	/// it performs all actions it its own, in data layer, for speed.
	/// </summary>
	public class GetResourceDeltaManifest : DownloadManifest
    {
		protected override string CommandName
        {
            get { return "GetResourceDeltaManifest"; }
        }

		protected override string CommandDescription
        {
            get { return "Resource manifest for Delta synchronization"; }
        }

		protected override bool IsDelta
        {
            get { return true; }
        }


		protected override DataSet GetProfileManifest(BarcodeSyncProfile downloadProfile, DatabaseContext context)
        {
            //Always include groups with no resources and categories with no resources - the client behaves exactly as
            //for full synchronization, that is generates all Groups or Categories, then cleans up those without any
            //resources on HHT licence. It is important that this filter will be consistent on full and delta synchronizations.
            DataSet dsResources = downloadProfile.GetCompleteDeltaResources(context,ProcessId,true);

            // A failure while clearing the manifest is only logged, so the delta data already
            // loaded is still returned.
            try
            {
                BarcodeDeviceManifestDAL.RemoveBarcodeDeviceManifestRowsForProcessId(ProcessId);
            }
            catch (Exception ex)
            {
                Logger.LogExceptionToBrarezaLog(
                    "Error occurred while clearing the Device Manifest", ex);
            }
            return dsResources;
        }
	}
}

using System.Data;
using ValmeVel.Barcode.SMPIntegration;
using Brareza.NS.ContextManagement;

namespace ValmeVel.Barcode.Synchronization.Command
{
	/// <summary>
    /// Downloads action list to client, building up resource list table
    /// for this profile and processId. It doesn't return XML, as instead
    /// it performs all actions it its own, in data layer, for speed.
    /// </summary>
	public class GetResourceManifest : DownloadManifest
	{
		protected override string CommandName
		{
			get { return "GetResourceManifest"; }
		}

		protected override string CommandDescription
		{
			get { return "Resource manifest for full synchronization"; }
		}


		/// <summary>
		/// Get the complete resource manifest of the profile
		/// </summary>
		protected override DataSet GetProfileManifest(BarcodeSyncProfile downloadProfile, DatabaseContext context)
		{
			//Always include groups with no resources and categories with no resources - the client behaves exactly as
			//for delta synchronization, that is out of those retrieved Groups or Categories are removed those without any resources
			//on HHT licence. It is important that this filter will be consistent on full and delta synchronizations.
			return downloadProfile.GetCompleteResources(context, true);
		}
	}
}

/*
 * Hosts a resource selector in a dialog so the user can add assets to the download profile held in
 * session, and reports the outcome through Session["ResourcePickerState"]. Page_Init limits the
 * selector to assets scoped by the current user's trustee memberships. The first load sets the
 * state to canceled and clears any earlier result, so a dialog closed without OK reads as
 * canceled. OK merges the selected Guids into the profile's resource set, stores that set under
 * Session["UserProfileManager"], sets the state to confirmed and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;

using Brareza.Common.Collections.Generic;
using Brareza.Common.Collections.List;
using Brareza.Common.UI;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Utilities;

using Brareza.Resource;
using Brareza.Resource.UI;
using Brareza.WebControls;

using ValmeVel.Barcode;
using ValmeVel.Barcode.Base;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;
using ValmeVel.SelectorProviders;

namespace ValmeVel.Barcode.Web
{
	[Guid("5672d388-802e-42c8-b9d6-0a8a17609ecc")]
	public class ResourcePicker : ValmeVel.BarcodeSolutionPage
	{
		protected BrarezaResourceManager mResMgr;

		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected Brareza.WebControls.HelpControl helpControl;
		protected Brareza.WebControls.ResourceSelectorControl resourceSelector;
		protected Brareza.WebControls.VirtualWindowManagerControl virtualWindowManager;

		protected void Page_Init(object sender, System.EventArgs e)
		{
			mResMgr = new BrarezaResourceManager(typeof(ResourcePicker));
			this.helpControl.DataProvider = new Brareza.Console.WebControls.HelpProvider();
			this.helpControl.ProductID = Base.SharedData.Guids.BarcodeSolution.Product.ToString();
			this.helpControl.PageID = "resourcepicker_aspx";

			// The memberships go to the provider as one comma-separated string.
			string userTrusteeMemberships = String.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships());
			resourceSelector.DataProvider = new ResourceSelectorScopedAssetProvider(Base.SharedData.Guids.ResourceType.Asset, userTrusteeMemberships, true);
			resourceSelector.EnableOpenSave = false;
			// Binding runs in Page_Init, so it happens on postbacks as well as on the first load.
			resourceSelector.DataBind();
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				Session["ResourcePickerState"] = "canceled";
				Session["UserProfileManager"] = null;
				if (!Page.ClientScript.IsStartupScriptRegistered(GetType(), "SetDialogWindowTitle"))
				{
					Page.ClientScript.RegisterStartupScript(GetType(), "SetDialogWindowTitle",
						"window.setDialogWindowTitle(\"" + mResMgr.GetString("DialogWindowTitle") + "\");", true);
				}
			}
		}

		protected void AddSelectedResourcesToProfile(IEnumerable<string> selectedGuids)
		{
			BarcodeSyncProfile profile = Session["DownloadProfile"] as BarcodeSyncProfile;
			// A missing DownloadProfile leaves profile null, so this line throws.
			// ResourceSelector_OkClicked catches the exception, logs it and keeps the state at
			// canceled. The set is written only to session here.
			Set<Guid> resources = UserProfileManager.GetResources(profile.Guid);

			foreach (string guid in selectedGuids)
				resources.Add(new Guid(guid));

			Session["UserProfileManager"] = resources;
		}

		protected void ResourceSelector_OkClicked(object sender, SelectorEventArgs e)
		{
			try
			{
				AddSelectedResourcesToProfile(e.selectedGuids);
			}
			catch (Exception x)
			{
				// Failures are logged and the dialog stays open without reporting "confirmed".
				Logger.LogExceptionToBrarezaLog(mResMgr.GetString("error.AddResourcesToProfile"), x);
				Session["ResourcePickerState"] = "canceled";
				return;
			}

			Session["ResourcePickerState"] = "confirmed";
			if (!Page.ClientScript.IsStartupScriptRegistered(GetType(), "CloseDialogWindow"))
			{
				Page.ClientScript.RegisterStartupScript(GetType(), "CloseDialogWindow", "window.closeDialogWindow();", true);
			}
		}
	}
}

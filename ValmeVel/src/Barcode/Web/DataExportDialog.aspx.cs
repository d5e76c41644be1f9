/*
 * Shows the download dialog. It fills the title and progress labels from localized resources and
 * hands a set of localized messages to client-side script as JavaScript globals. Page_Init sets up
 * the help link and creates mResMgr. Page_Load then needs mResMgr for every label and for the
 * script block it registers.
 */
namespace ValmeVel.Barcode.Web {
	using System;
	using System.Data;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Web.UI.HtmlControls;

	using ValmeVel.Barcode.Base;
	using ValmeVel.Barcode.Base.Helpers;
	using ValmeVel.Barcode.Base.SharedData;
	using ValmeVel.Barcode.BLL;
	using ValmeVel.Barcode.DAL;
	using ValmeVel.Barcode.Synchronization;
	using ValmeVel.Barcode.Synchronization.BLL;
	using ValmeVel.Barcode.Web.UI.Controls.DownloadDevicePage.ViewModels;
	using Brareza.NS.Utilities;

	[System.Runtime.InteropServices.Guid("871a8af2-2f0b-4789-ba49-789d3365470f")]
	public class DataExportDialog : BarcodeSolutionPage {
		protected BrarezaResourceManager mResMgr;

		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.WebControls.Literal literalTitle;
		protected System.Web.UI.HtmlControls.HtmlForm form1;

		protected Brareza.WebControls.HelpControl helpControl;

		protected Brareza.WebControls.DialogTitleControl dialogTitle;

		protected System.Web.UI.WebControls.Label labelProgressCheck;

		protected System.Web.UI.WebControls.Label labelProgressDownload;

		protected Brareza.WebControls.VirtualWindowManagerControl virtualWindowManager;

		protected void Page_Init(object sender, EventArgs e) {
			// Help for this page uses the page id "dataexportdialog_aspx".
			HelpControlExtensionHelper.SetupHelp(helpControl, "dataexportdialog_aspx");
			mResMgr = new BrarezaResourceManager(typeof(DataExportDialog));
		}

		/// <summary>
		/// Every label is set again on each request, postbacks included.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e) {

			dialogTitle.Text = mResMgr.GetString("dialogTitle.Text.Download");
			literalTitle.Text = mResMgr.GetString("literalTitle.Text");
            labelProgressCheck.Text = mResMgr.GetString("labelProgressCheck.Text");
			labelProgressDownload.Text = mResMgr.GetString("labelProgressDownload.Text");

			// Registered at load, so the globals are written out with the page and client script
			// can read them.
			RegisterLocalText();
		}

		protected void RegisterLocalText() {
			// The key check keeps the block from being emitted twice if this method is called
			// again in the same request.
			if (!Page.ClientScript.IsClientScriptBlockRegistered("RegisterLocalText")) {
				// Placeholders {0} to {21} map in order to the 22 arguments below. Each value
				// lands inside a double-quoted JavaScript string literal. Adding a variable needs
				// both a new placeholder and a new argument, or string.Format throws a
				// FormatException.
				string text =
					string.Format(@"var gsWindowOnloadConfirm = ""{0}"";
                        var gsInitializeDownloadAlert = ""{1}"";
                        var gsInitializeUploadAlert = ""{2}"";
                        var gsInstallErrorAlert = ""{3}"";
                        var gsAbmAbaInstall = ""{4}"";
                        var gsAbmAbaInstallAlert = ""{5}"";
                        var gsAbmAbaSuccess = ""{6}"";
                        var gsAbmAbaUpgrade = ""{7}"";
                        var gsAbmActiveSyncAlert = ""{8}"";
                        var gsAbmActiveXAlert = ""{9}"";
                        var gsAbmConnectAlert = ""{10}"";
                        var gsAbmLaunchAlert = ""{11}"";
                        var gsAbmProgressTextCheck = ""{12}"";
                        var gsAbmProgressTextComplete = ""{13}"";
                        var gsAbmProgressTextConnect = ""{14}"";
                        var gsAbmProgressTextLaunch = ""{15}"";
                        var gsAbmProgressTextWait = ""{16}"";
                        var gsAbmProgressTitleCancelled = ""{17}"";
                        var gsAbmProgressTitleInit = ""{18}"";
                        var gsABMBarcoderUpgradeConfirm = ""{19}"";
                        var gsABMCancelButton = ""{20}"";
                        var gsABMCloseButton = ""{21}"";",
						mResMgr.GetString("gsWindowOnloadConfirm"),
						mResMgr.GetString("gsInitializeDownloadAlert"),
						mResMgr.GetString("gsInitializeUploadAlert"),
						mResMgr.GetString("gsInstallErrorAlert"),
						mResMgr.GetString("gsAbmAbaInstall"),
						mResMgr.GetString("gsAbmAbaInstallAlert"),
						mResMgr.GetString("gsAbmAbaSuccess"),
						mResMgr.GetString("gsAbmAbaUpgrade"),
						mResMgr.GetString("gsAbmActiveSyncAlert"),
						mResMgr.GetString("gsAbmActiveXAlert"),
						mResMgr.GetString("gsAbmConnectAlert"),
						mResMgr.GetString("gsAbmLaunchAlert"),
						mResMgr.GetString("gsAbmProgressTextCheck"),
						mResMgr.GetString("gsAbmProgressTextComplete"),
						mResMgr.GetString("gsAbmProgressTextConnect"),
						mResMgr.GetString("gsAbmProgressTextLaunch"),
						mResMgr.GetString("gsAbmProgressTextWait"),
						mResMgr.GetString("gsAbmProgressTitleCancelled"),
						mResMgr.GetString("gsAbmProgressTitleInit"),
						mResMgr.GetString("gsABMBarcoderUpgradeConfirm"),
						mResMgr.GetString("gsABMCancelButton"),
						mResMgr.GetString("gsABMCloseButton")
					);

				// The final true makes ASP.NET wrap the text in script tags.
				Page.ClientScript.RegisterClientScriptBlock(GetType(), "RegisterLocalText", text, true);

			}
		}
	}
}

/*
 * Drives the install page and tracks across requests whether a browser restart is pending after an
 * install. Client script reports results through postbacks whose event argument is "ABMInstalled"
 * or "ABMInstallClrFlag". Page_Load turns these into a session flag and then shows or hides a
 * restart notice. Localized messages are also passed to the client as JavaScript globals.
 */
namespace ValmeVel.Barcode.Web {
	using System;
	using System.Data;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Web.UI.HtmlControls;
	using Brareza.NS.UI;
	using Brareza.NS.Utilities;

	using Brareza.Console.WebControls;

	using global::ValmeVel.Barcode.Base.SharedData;

	[Guid("b0b4bdb6-8b2f-4cea-8cdd-6691f5311c99")]
	public class InstallABM : BarcodeSolutionPage {
		/// <summary>
		/// Built in the field initializer, so it is ready before OnInit and Page_Load run.
		/// </summary>
		protected BrarezaResourceManager mResMgr = new BrarezaResourceManager(typeof(InstallABM));

		protected System.Web.UI.HtmlControls.HtmlForm form1;

		protected Brareza.WebControls.HelpControl helpControl;

		protected Brareza.WebControls.BreadCrumbControl BreadCrumbControl1;

		protected Brareza.WebControls.PageTitleControl PageTitleControl1;

		protected Label AlreadyInstalledLabel;

		protected override void OnInit(EventArgs e) {
			helpControl.DataProvider = new HelpProvider();
			helpControl.ProductID = Guids.BarcodeSolution.Product.ToString();

			helpControl.PageID = "installabm_aspx";

			BreadCrumbControl1.DataProvider = new Brareza.NS.UI.DataProviders.NSBreadCrumbProvider(typeof(InstallABM).GUID);
			PageTitleControl1.DataProvider = new Brareza.NS.UI.DataProviders.NSPageTitleProvider(typeof(InstallABM).GUID);

			base.OnInit(e);
		}

        /// <summary>
        /// Backed by the session key "ABMInstalledIENeedsReset". Setting false stores null instead
        /// of false, so an absent entry and false read the same.
        /// </summary>
        private bool IENeedsRestart {
            get {
                object setting = Session["ABMInstalledIENeedsReset"];
                // The null check comes first, because unboxing a missing entry to bool would
                // throw.
                if (setting != null && (bool)Session["ABMInstalledIENeedsReset"] == true)
                    return true;
                return false;
            }
            set {
                if (value == true)
                    Session["ABMInstalledIENeedsReset"] = value;
                else
                    Session["ABMInstalledIENeedsReset"] = null;
            }
        }

        /// <summary>
        /// Returns the text "false" or "true", the reverse of the flag. While a restart is pending
        /// it reads "false".
        /// </summary>
        protected string NeedsVersionCheck() {
            return IENeedsRestart ? "false" : "true";
        }

		protected void Page_Load(object sender, EventArgs e) {
            // The script globals are registered before the postback is handled, so they are sent
            // on every request.
            RegisterLocalText();

            if (IsPostBack) {
                // __EVENTARGUMENT holds the argument of a postback raised from client script. Any
                // other value leaves the flag as it is.
                string dir = Request["__EVENTARGUMENT"];
                if (!string.IsNullOrEmpty(dir)) {
                    if (dir.Equals("ABMInstalled", StringComparison.InvariantCultureIgnoreCase)) {
                        IENeedsRestart = true;
                    }
                    else if (dir.Equals("ABMInstallClrFlag", StringComparison.InvariantCultureIgnoreCase)) {
                        IENeedsRestart = false;
                    }
                }
            }

            // Reads the flag after any update above, so the notice reflects this postback.
            if (IENeedsRestart) {
                AlreadyInstalledLabel.Text = this.mResMgr.GetString("sNeedsRestart");
                AlreadyInstalledLabel.Visible = true;
            }
            else {
                AlreadyInstalledLabel.Visible = false;
            }
		}

		protected void RegisterLocalText() {
			if (!Page.ClientScript.IsClientScriptBlockRegistered("RegisterLocalText")) {
				// Placeholders {0} to {6} map in order to the seven resource strings below.
				string text =
					string.Format(@"var sWindowOnLoadMsg = ""{0}"";
                        var sInsufficientPrivillegesMsg = ""{1}"";
                        var sCancelInstallMsg = ""{2}"";
                        var sSuccessMsg = ""{3}"";
                        var sConfirmUpgradeMsg = ""{4}"";
                        var sInstallMsg = ""{5}"";
                        var sNeedsRestart = ""{6}"";",
						mResMgr.GetString("sWindowOnLoadMsg"),
						mResMgr.GetString("sInsufficientPrivillegesMsg"),
						mResMgr.GetString("sCancelInstallMsg"),
						mResMgr.GetString("sSuccessMsg"),
						mResMgr.GetString("sConfirmUpgradeMsg"),
						mResMgr.GetString("sInstallMsg"),
                        mResMgr.GetString("sNeedsRestart")
					);

				Page.ClientScript.RegisterClientScriptBlock(GetType(), "RegisterLocalText", text, true);

			}
		}
	}
}

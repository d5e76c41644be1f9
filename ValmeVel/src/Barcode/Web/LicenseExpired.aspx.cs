/*
 * Shows a page telling the user the license has expired. OnInit wires the title and help and
 * creates mResMgr after base.OnInit. Page_Load sets the section header and adds the formatted
 * message.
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
	using ValmeVel.Barcode.Base.SharedData;
	[Guid("c023e247-b8a9-4063-bbbd-1f0bb01d24ce")]
	public class LicenseExpired : BrarezaPage {
		protected BrarezaResourceManager mResMgr;
		protected System.Web.UI.HtmlControls.HtmlForm form1;

		protected Brareza.WebControls.HelpControl helpControl;

		protected Brareza.WebControls.BreadCrumbControl BreadCrumbControl1;

		protected Brareza.WebControls.PageTitleControl PageTitleControl1;

		protected Brareza.WebControls.ExpandableSectionControl ExpandableSectionControl1;

		protected System.Web.UI.HtmlControls.HtmlGenericControl contentFrame;

		protected override void OnInit(EventArgs e) {
			BreadCrumbControl1.DataProvider = new Brareza.NS.UI.DataProviders.NSBreadCrumbProvider(typeof(LicenseExpired).GUID);
			// The breadcrumb is given a provider but then hidden on this page.
			BreadCrumbControl1.Visible = false; PageTitleControl1.DataProvider = new Brareza.NS.UI.DataProviders.NSPageTitleProvider(typeof(LicenseExpired).GUID);
			HelpControlExtensionHelper.SetupHelp(helpControl, "licenseexpired_aspx");
			
			
			base.OnInit(e);

			// Created after base.OnInit, but still before Page_Load, which needs it.
			mResMgr = new BrarezaResourceManager(typeof(LicenseExpired));
		}

		protected void Page_Load(object sender, EventArgs e) {
			ExpandableSectionControl1.HeaderText = mResMgr.GetString("pgTitle");
			// The resource message is a format string. "Barcode Solution" fills its {0} slot.
			contentFrame.Controls.Add(
				new LiteralControl(
					string.Format(mResMgr.GetString("message"),
                    "Barcode Solution"
					)));
		}
	}
}

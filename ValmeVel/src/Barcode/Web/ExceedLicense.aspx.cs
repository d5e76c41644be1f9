/*
 * Shows a localized message on a page reached when the license limit is exceeded. OnInit wires the
 * help, breadcrumb and page-title controls and creates mResMgr after base.OnInit. Page_Load then
 * adds the message text to contentFrame.
 */
namespace ValmeVel.Barcode.Web {
	using System;
	using System.Data;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using ValmeVel.Barcode.Base.Licensing;
	using Brareza.NS.UI;
	using Brareza.NS.Utilities;

	using Brareza.Console.WebControls;
	using global::ValmeVel.Barcode.Base.SharedData;
	[Guid("7cb90029-cf26-463e-98e7-62d5f1270ac8")]
	public class ExceedLicense : BrarezaPage {
		protected BrarezaResourceManager mResMgr;
		protected System.Web.UI.HtmlControls.HtmlForm form1;

		protected Brareza.WebControls.HelpControl helpControl;

		protected Brareza.WebControls.BreadCrumbControl BreadCrumbControl1;

		protected Brareza.WebControls.PageTitleControl PageTitleControl1;

		protected Brareza.WebControls.ExpandableSectionControl ExpandableSectionControl1;

		protected System.Web.UI.HtmlControls.HtmlGenericControl contentFrame;

		protected override void OnInit(EventArgs e) {
			helpControl.DataProvider = new HelpProvider();
			helpControl.ProductID = Guids.BarcodeSolution.Product.ToString();

			helpControl.PageID = "exceededlicense_aspx";

			// The breadcrumb and title providers are keyed by this class's Guid attribute.
			BreadCrumbControl1.DataProvider = new Brareza.NS.UI.DataProviders.NSBreadCrumbProvider(typeof(ExceedLicense).GUID);
			PageTitleControl1.DataProvider = new Brareza.NS.UI.DataProviders.NSPageTitleProvider(typeof(ExceedLicense).GUID);
			base.OnInit(e);

			// Created after base.OnInit, but still before Page_Load, which is its only user here.
			mResMgr = new BrarezaResourceManager(typeof(ExceedLicense));
		}

		protected void Page_Load(object sender, EventArgs e) {
			// The resource text is added as a literal control, so it is written out as it stands.
			contentFrame.Controls.Add(new LiteralControl(mResMgr.GetString("message")));
		}
	}
}

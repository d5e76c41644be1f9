/*
 * Sets the timeout page's title, help and one localized description label, all inside OnInit, with
 * no load or postback handling.
 */
using System;
using System.Data;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.Common;

using ValmeVel.Barcode.Base;

using Brareza.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security.SecurityTrustee;
using Brareza.NS.Security.Providers.DSPolicy;
using Brareza.NS.Security.Providers.DSPolicy.DataStore;
using Brareza.NS.Security.Providers.DSPolicy.Status;
using Brareza.NS.Security.Providers.DSPolicy.Processing;
using Brareza.NS.Security.Providers.DSPolicy.Processing.Active;
using Brareza.NS.Security.Providers.DSProviders;
using Brareza.NS.Security.Auditing;
using Brareza.WebControls.DebugSentinel;
using Brareza.NS.UI;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;

namespace ValmeVel.Barcode.Web
{
	/// <summary>
	/// Page shown when the wizard session has expired. It derives from BrarezaPage, not the
	/// solution base page.
	/// </summary>
	[Guid("75bce736-e4b9-4c94-b95d-ba39af135e37")]
	public class SessionTimeOut : BrarezaPage
	{
		
		// Global Vars
		protected BrarezaResourceManager		mResMgr;

		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected Brareza.WebControls.HelpControl helpControl;
		protected Brareza.WebControls.PageTitleControl PageTitleControl1;
		protected Brareza.WebControls.ExpandableSectionControl topSection;
		protected System.Web.UI.WebControls.Label lblSessionTimeDesc;
		
		protected override void OnInit(EventArgs e)
		{
			// typeof(SessionTimeOut).GUID returns the value of the class's Guid attribute, so the
			// title provider is keyed by that fixed Guid.
			this.PageTitleControl1.DataProvider = new NSPageTitleProvider(typeof(SessionTimeOut).GUID);
		    HelpControlExtensionHelper.SetupHelp(helpControl, "sessiontimeout_aspx");
			// The title and help are configured before base.OnInit, and the resource manager and
			// label text after it.
			base.OnInit(e);
			
			mResMgr = new BrarezaResourceManager(typeof(SessionTimeOut));
			
			// The label shows the lblSessionTimeDesc.Text string from this page's resource
			// manager.
			lblSessionTimeDesc.Text = mResMgr.GetString("lblSessionTimeDesc.Text");
		}
	}
}

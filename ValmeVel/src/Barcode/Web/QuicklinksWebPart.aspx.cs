/*
 * ASP.NET page that renders a quick-links table for the barcode solution. OnInit sets up the help
 * control and swaps in this page's resource manager. It also registers a startup script that
 * defines two JavaScript-escaped strings and calls checkABMInstall. Page_Load then fills the info
 * label and adds four rows in display order. Three rows link to pages through gotoPage with a page
 * GUID. The fourth, the install row, holds an image and an anchor with IDs installImage and
 * lnkInstall, and the anchor has no text or target of its own.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Brareza.Common;
using Brareza.WebControls;
using Brareza.Console.WebControls;
using Brareza.NS.Utilities;
using ValmeVel.Barcode.Base.SharedData;

namespace ValmeVel.Barcode.Web
{
	[Guid("E22EE766-0A79-3ED8-84D1-65D56BC86DD7")]
	public class QuickLinksWebPart : BarcodeSolutionPage
	{

		protected global::System.Web.UI.HtmlControls.HtmlForm form1;

		protected global::Brareza.WebControls.HelpControl helpControl;

		protected global::Brareza.WebControls.VirtualWindowManagerControl vwmc;

		protected global::System.Web.UI.WebControls.Label lblInfo;

		protected global::System.Web.UI.HtmlControls.HtmlTable linksTable;

        /// <summary>
        /// This initial manager is built for AccessDenied and is replaced in OnInit. Because OnInit
        /// runs before Page_Load, Page_Load reads this page's own strings.
        /// </summary>
        protected BrarezaResourceManager mResMgr =
            new BrarezaResourceManager(typeof(AccessDenied));

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            helpControl.DataProvider = new HelpProvider();
            helpControl.ProductID    = Barcode.Base.SharedData.Guids.BarcodeSolution.Product.ToString();
            helpControl.PageID       = "quicklinkswebpart_aspx";

            mResMgr = new BrarezaResourceManager(typeof(QuickLinksWebPart));

            // The strings are escaped for JavaScript so quotes in translated text cannot break the
            // single-quoted literals.
            string mStr = "<script language='javascript' type='text/javascript'>\r\n                                    var txtBarcoderInstall = '" 
                            + mResMgr.GetString("txtBarcoderInstall", EscapeFor.JavaScript) + "'; \r\n                                    var txtBarcoderInstalled = '" 
                            + mResMgr.GetString("txtBarcoderInstalled", EscapeFor.JavaScript) + "';\r\n\r\n                                    checkABMInstall();\r\n                            </script>";
            // The key "vars" is checked first so the block is registered only once per request.
            if(!this.ClientScript.IsStartupScriptRegistered("vars")) 
                 ClientScript.RegisterStartupScript(typeof(QuickLinksWebPart),"vars", mStr);

        }

		protected void Page_Load(object sender, System.EventArgs e)
		{
			lblInfo.Text = mResMgr.GetString("webPartInfo");
            
			// display quicklinks
			linksTable.Rows.Add(GetTableRow(mResMgr.GetString("Profiles"), "javascript:gotoPage('172F6E08-9574-4536-ADB8-BA8D4FBF0068');" , "/Brareza/Images/icn20Item.gif"));
			linksTable.Rows.Add(GetTableRow(mResMgr.GetString("Scanning"), "javascript:gotoPage('1bbc19ea-9b6d-45ac-b118-352b8273f662');" , "/Brareza/Images/icn20Tasks.gif"));
			// The install row is placed third, between Scanning and Reports, because rows appear
			// in the order they are added.
			linksTable.Rows.Add(GetTableRowInstall());
			linksTable.Rows.Add(GetTableRow(mResMgr.GetString("Reports"), "javascript:gotoPage('f03aa583-8f5f-48ae-a729-b5e39cad6b66');" , "/Brareza/Images/icn20Reports.gif"));
		}

		/// <summary>
		/// Builds a two-cell row: an icon cell and a text cell. Both cells are left-aligned and do
		/// not wrap.
		/// </summary>
		private static HtmlTableRow GetTableRow(string text, string linkTo, string imageLink)
		{
			HtmlTableRow robj = new HtmlTableRow();

			HtmlTableCell rCell = new HtmlTableCell();
			rCell.NoWrap = true;
			rCell.Align = "Left";

			// With an empty image path, the cell gets a non-breaking space placeholder instead of
			// an image.
			if (imageLink != string.Empty)
			{
				HtmlImage img = new HtmlImage();
				img.Src = imageLink;
				rCell.Controls.Add(img);
			}
			else
			{
				rCell.Controls.Add(new LiteralControl("&nbsp"));
			}
			robj.Cells.Add(rCell);


			HtmlTableCell rCell2 = new HtmlTableCell();
			rCell2.NoWrap = true;
			rCell2.Align = "Left";

			// With an empty link target, the text is shown as a plain literal rather than an
			// anchor.
			if (linkTo != string.Empty)
			{
				HtmlAnchor a = new HtmlAnchor();
				a.HRef = linkTo;
				a.InnerText = text;
				rCell2.Controls.Add(a);
			}
			else
			{
				rCell2.Controls.Add(new LiteralControl(text));
			}
			robj.Cells.Add(rCell2);


			return robj;
		}

		/// <summary>
		/// Builds the install row with an OK icon whose alt text is "Installed" and an anchor with
		/// an empty HRef and no inner text.
		/// </summary>
		private HtmlTableRow GetTableRowInstall()
		{
			HtmlTableRow robj = new HtmlTableRow();

			HtmlTableCell rCell = new HtmlTableCell();
            HtmlImage img = new HtmlImage();
            img.ID = "installImage";
            img.Src = "/Brareza/Images/icn20BtnOK2.gif";
            img.Alt = "Installed";
            rCell.Controls.Add(img);
			robj.Cells.Add(rCell);

            HtmlTableCell rCell2 = new HtmlTableCell();
            HtmlAnchor a = new HtmlAnchor();
            a.ID = "lnkInstall";
            a.HRef = "";
            rCell2.Controls.Add(a);
            robj.Cells.Add(rCell2);

			return robj;
		}

	}
}

/*
 * Shows read-only details for one configuration item picked from a profile picker, and for a
 * resource type lets the user tick it into a picker selection kept in session. On first load the
 * first query-string key picks one of three builders. Each builder looks the item up by Guid and
 * returns without output if the item is not of the expected kind. Otherwise it fills tblDetails,
 * and for resource types and data classes also tblAttributesList, with rows created at run time.
 * On postback the resource-type view is rebuilt and its Guid is added to or removed from the
 * Set<Guid> under Session["PickerResourceTypes"]; nothing is recorded when that set is absent.
 */
using System;
using System.Data;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.AssetContractCommon;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Common.Collections.List;
using Brareza.Common.Extensions;
using Brareza.Common.UI;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataClasses;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security.Auditing;
using Brareza.NS.Utilities;
using Brareza.NS.SettingsManagement;
using Brareza.NS.UI;
using Brareza.Resource;
using Brareza.Resource.UI;
using Brareza.WebControls;
using Brareza.Console.WebControls;

namespace ValmeVel.Barcode.Web
{
	[Guid("ad7c0b73-5da5-3587-ba1a-e875254ea8c6")]
	public class ProfilePickerControlDetails : ValmeVel.BarcodeSolutionPage
	{

		// Global Vars
		private BrarezaResourceManager _resMgr;

		protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected Brareza.WebControls.HelpControl helpControl;
        protected System.Web.UI.WebControls.Label lbPgTitle;
        protected System.Web.UI.WebControls.Table tblDetails;
        protected System.Web.UI.WebControls.Label lblAttributesList;
        protected System.Web.UI.WebControls.Table tblAttributesList;

		protected override void OnInit(EventArgs e)
		{
            // Help is set up before base.OnInit, and _resMgr is created after it; every builder
            // reads its label text through _resMgr, so it must exist before Page_Load runs.
            HelpControlExtensionHelper.SetupHelp(helpControl, "profilepickercontrol_aspx");
			base.OnInit(e);

			_resMgr = new BrarezaResourceManager(typeof(ProfilePickerControlDetails));
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				// Only the first query-string key is examined, so ?rtid=a&dcid=b shows the
				// resource type and ignores dcid. An unknown first key, or no key at all, adds no
				// rows and sets no title.
				if (Request.QueryString.Keys.Count > 0)
				{
					switch (Request.QueryString.Keys[0])
					{
						case "rtid" :
							ShowResourceTypeDetails(Request.QueryString["rtid"]);
							break;
						case "asid" :
							ShowAssociationDetails(Request.QueryString["asid"]);
							break;
						case "dcid" :
							ShowDataClassDetails(Request.QueryString["dcid"]);
							break;
						default :
							break;
					}
				}

			}
			else
			{
				// Controls added at run time are not kept between requests, so on postback the
				// resource-type view is recreated here from the rtid value, whichever view the
				// first request showed.
				ShowResourceTypeDetails(Request.QueryString["rtid"]);
				Set<Guid> ResourceTypes;
				if (Session["PickerResourceTypes"] != null)
				{
					// The session set is changed in place and is not written back to Session.
					ResourceTypes = (Set<Guid>) Session["PickerResourceTypes"];
					// The checkbox ID was built from rtid, and a browser posts a checkbox field
					// only while it is ticked. A present field therefore adds the Guid to the set,
					// and an absent one removes it.
					if (Request.Form[Request.QueryString["rtid"]] != null)
					{
						ResourceTypes.Add(new Guid(Request.QueryString["rtid"]));
					}
					else
					{
						ResourceTypes.Remove(new Guid(Request.QueryString["rtid"]));
					}
				}
			}

		}

		private void ShowAssociationDetails(string itemGuid)
		{
			// new Guid throws FormatException for a malformed id. An item of another kind makes
			// the as-cast yield null, and the method then leaves the page without rows or a title.
			ResourceAssociationType AssociationType = Item.GetItem(new Guid(itemGuid)) as ResourceAssociationType;
			if (AssociationType == null)
			{
				return;
			}
			lbPgTitle.Text = _resMgr.GetString("lbAssociationTitle");
			// Four label/value rows follow, all styled RowAltLight: the association name, the
			// parent (from) type, the child (to) type, and the cardinality.
			TableRow row = new TableRow();
			row.CssClass = "RowAltLight";
			tblDetails.Rows.Add(row);

			TableCell cell = new TableCell();
			row.Cells.Add(cell);

			Label lb = new Label();
			lb.Text = _resMgr.GetString("lbAssociationName");
			lb.Style[HtmlTextWriterStyle.FontWeight] = "bold";
			cell.Controls.Add(lb);

			cell = new TableCell();
			row.Cells.Add(cell);

			lb = new Label();
			lb.Text = Escaping.Escape(AssociationType.Name);
			cell.Controls.Add(lb);
			row = new TableRow();
			row.CssClass = "RowAltLight";
			tblDetails.Rows.Add(row);

			cell = new TableCell();
			row.Cells.Add(cell);

			lb = new Label();
			lb.Text = _resMgr.GetString("lbFromType");
			lb.Style[HtmlTextWriterStyle.FontWeight] = "bold";
			cell.Controls.Add(lb);

			cell = new TableCell();
			row.Cells.Add(cell);

			lb = new Label();
			// Parent and child type names come from the localized "item.name" string and are
			// escaped. The association's own name above is escaped as well.
			lb.Text = Escaping.Escape(StringManager.GetString(AssociationType.ParentResourceType, "item.name"));
			cell.Controls.Add(lb);
			row = new TableRow();
			row.CssClass = "RowAltLight";
			tblDetails.Rows.Add(row);

			cell = new TableCell();
			row.Cells.Add(cell);

			lb = new Label();
			lb.Text = _resMgr.GetString("lbToType");
			lb.Style[HtmlTextWriterStyle.FontWeight] = "bold";
			cell.Controls.Add(lb);

			cell = new TableCell();
			row.Cells.Add(cell);

			lb = new Label();
			lb.Text = Escaping.Escape(StringManager.GetString(AssociationType.ChildResourceType, "item.name"));
			cell.Controls.Add(lb);
			row = new TableRow();
			row.CssClass = "RowAltLight";
			tblDetails.Rows.Add(row);

			cell = new TableCell();
			row.Cells.Add(cell);

			lb = new Label();
			lb.Text = _resMgr.GetString("lbCardinality");
			lb.Style[HtmlTextWriterStyle.FontWeight] = "bold";
			cell.Controls.Add(lb);

			cell = new TableCell();
			row.Cells.Add(cell);

			lb = new Label();
			// A maximum of -1 means no upper bound. With minimum 1 and maximum -1 the cell reads
			// the lbMinimum text, " 1, ", the lbMaximum text and then the lbUnlimited text; with
			// maximum 5 it ends in "5" instead.
			lb.Text = _resMgr.GetString("lbMinimum") + " " + AssociationType.MinimumCardinality
				+ ", " + _resMgr.GetString("lbMaximum") + " "
				+ ((AssociationType.MaximumCardinality == -1) ? _resMgr.GetString("lbUnlimited") : AssociationType.MaximumCardinality.ToString());
			cell.Controls.Add(lb);
		}

		private void ShowResourceTypeDetails(string itemGuid)
		{
			ResourceTypeItem ResourceType	= Item.GetItem(new Guid(itemGuid)) as ResourceTypeItem;
			if (ResourceType == null)
			{
				return;
			}
			lbPgTitle.Text = _resMgr.GetString("lbResTypeTitle");
			TableRow row = new TableRow();
			row.CssClass = "RowAltLight";
			tblDetails.Rows.Add(row);

			TableCell cell = new TableCell();
			row.Cells.Add(cell);

			Label lb = new Label();
			lb.Text = _resMgr.GetString("lbResTypeName");
			lb.Style[HtmlTextWriterStyle.FontWeight] = "bold";
			cell.Controls.Add(lb);

			cell = new TableCell();
			row.Cells.Add(cell);

			lb = new Label();
			lb.Text = Escaping.Escape(ResourceType.Name);
			cell.Controls.Add(lb);

			// For a resource type, the attributes area holds a single row with one checkbox that
			// controls whether this type is in the picker selection.
			lblAttributesList.Text = _resMgr.GetString("lbResTypePermissionStr");

			tblAttributesList.CellSpacing = 0;
			row = new TableRow();
			row.CssClass = "RowAltLight";
			tblAttributesList.Rows.Add(row);

			cell = new TableCell();
			cell.Wrap = false;
			cell.Width = Unit.Parse("1%");
			row.Cells.Add(cell);
			CheckBox chkbox = new CheckBox();
			chkbox.Text = _resMgr.GetString("lbCheckBoxStr");
			// AutoPostBack makes each tick or untick submit the page, which the postback branch of
			// Page_Load handles.
			chkbox.AutoPostBack = true;
			// The ID is also the form field name that Page_Load looks up by the rtid text.
			// itemGuid has already parsed as a Guid, so HtmlEncode leaves it unchanged.
			chkbox.ID = HttpUtility.HtmlEncode(itemGuid);
			cell.Controls.Add(chkbox);
			//check the existing resource types
			if (Session["PickerResourceTypes"] != null)
			{
				Set<Guid> ResourceTypes = (Set<Guid>) Session["PickerResourceTypes"];
				// The initial tick comes from the session set and is matched against the item's
				// own Guid, not the query-string text.
				if (ResourceTypes.Contains(ResourceType.Guid))
				{
					chkbox.Checked = true;
				}
			}
		}

		private void ShowDataClassDetails(string itemGuid)
		{
			// Uses the same lookup rule as the other builders: an item that is not a
			// ResourceDataClass adds nothing.
			ResourceDataClass dataClass	= Item.GetItem(new Guid(itemGuid)) as ResourceDataClass;
			if (dataClass == null)
			{
				return;
			}
			lbPgTitle.Text = _resMgr.GetString("lbDataClassTitle");
			TableRow row = new TableRow();
			tblDetails.Rows.Add(row);
			row.CssClass = "RowAltLight";
			TableCell cell = new TableCell();
			row.Cells.Add(cell);

			Label lb = new Label();
			lb.Text = _resMgr.GetString("lbDataClassName");
			lb.Style[HtmlTextWriterStyle.FontWeight] = "bold";
			cell.Controls.Add(lb);

			cell = new TableCell();
			row.Cells.Add(cell);

			lb = new Label();
			lb.Text = Escaping.Escape(dataClass.Name);
			cell.Controls.Add(lb);
			row = new TableRow();
			row.CssClass = "RowAltLight";
			tblDetails.Rows.Add(row);

			cell = new TableCell();
			row.Cells.Add(cell);

			lb = new Label();
			lb.Text = _resMgr.GetString("lbMultiRow");
			lb.Style[HtmlTextWriterStyle.FontWeight] = "bold";
			cell.Controls.Add(lb);

			cell = new TableCell();
			row.Cells.Add(cell);

			lb = new Label();
			// The item is cast to DataClass for MultiRow and Attributes, and this row shows the
			// lbYes or lbNo text.
			lb.Text = ((dataClass as DataClass).MultiRow ? _resMgr.GetString("lbYes") : _resMgr.GetString("lbNo"));
			cell.Controls.Add(lb);


			lblAttributesList.Text = _resMgr.GetString("lbDCDetailsSubtitle");
            BrarezaResourceManager AttributeResource = new BrarezaResourceManager(GetType().BaseType);
			// RowColor is reassigned to the same class inside the loop, so the header and every
			// attribute row get RowAltLight.
			string RowColor = "RowAltLight";
			row = new TableRow();
			row.CssClass = RowColor;
			tblAttributesList.Rows.Add(row);

			cell = new TableCell();
			cell.Wrap = false;
			cell.Width = Unit.Parse("1%");
			row.Cells.Add(cell);

			lb = new Label();
			lb.Text = Escaping.Escape(_resMgr.GetString("lbColumnName"));
			lb.CssClass = "txtFldLabel";
			lb.Style[HtmlTextWriterStyle.FontWeight] = "bold";
			cell.Controls.Add(lb);

			cell = new TableCell();
			cell.Wrap = false;
			cell.Width = Unit.Parse("1%");
			row.Cells.Add(cell);

			lb = new Label();
			lb.Text = Escaping.Escape(_resMgr.GetString("lbDataType"));
			lb.CssClass = "txtFldValue";
			lb.Style[HtmlTextWriterStyle.FontWeight] = "bold";
			cell.Controls.Add(lb);

			// The list holds the data class's Guid followed by the localization fallback Guid.
			// Both are passed to StringManager.GetString for each column's display name.
			GuidCollection guidList = new GuidCollection();

			guidList.Add(dataClass.Guid);
			guidList.Add(Brareza.NS.Configuration.Core.NSLocalizationFallbackGuid);

			string strName;

			foreach (DataClassAttribute attr in (dataClass as DataClass).Attributes)
			{
				strName = attr.columnName;
				row = new TableRow();
				row.CssClass = RowColor;
				RowColor = "RowAltLight";
				tblAttributesList.Rows.Add(row);

				cell = new TableCell();
				cell.Wrap = false;
				cell.Width = Unit.Parse("1%");
				row.Cells.Add(cell);

				// The key is "column." plus the raw column name; a column named Serial is looked
				// up as column.Serial, and the result is escaped before display.
				strName = StringManager.GetString(guidList,
						"column." + strName);

				lb = new Label();
				lb.Text = Escaping.Escape(strName);
				lb.CssClass = "txtFldLabel";
				cell.Controls.Add(lb);

				cell = new TableCell();
				cell.Wrap = false;
				cell.Width = Unit.Parse("1%");
				row.Cells.Add(cell);

				lb = new Label();
				// The SQL type is shown as stored on the attribute, escaped but not localized.
				lb.Text = Escaping.Escape(attr.sqlType);
				lb.CssClass = "txtFldValue";
				cell.Controls.Add(lb);
			}

		}

	}
}

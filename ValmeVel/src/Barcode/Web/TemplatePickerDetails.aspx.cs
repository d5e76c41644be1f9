/*
 * Shows the details of one resource association type or one data class, chosen by the first query
 * string key, and lets the user tick that association or the data class's fields. The selection
 * lives in Session as a dictionary from item GUID string to a set of field short names. Page_Load
 * reads it and rebuilds the tables and checkboxes on every request, so ASP.NET has the controls it
 * needs to raise CheckedChanged on a postback. The two handlers then change the dictionary and
 * write it back to Session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Console.WebControls;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.WebControls;

using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.Base.SharedData;

namespace ValmeVel.Barcode.Web
{
    [Guid("f85c6a0f-ebdf-4fec-b82a-b2cbf06015ff")]
    public class TemplatePickerDetails : BarcodeSolutionPage
    {
        /// <summary>
        /// Session key for the selection dictionary; when that entry is absent the page shows only
        /// a timeout notice.
        /// </summary>
        public static string FieldsKey = "Picker.Fields";
        protected BrarezaResourceManager m_resMgr;
        /// <summary>
        /// Selection loaded from Session in Page_Load. It stays null when the session entry is
        /// missing or the query string is empty, but no checkbox is created in those cases, so the
        /// handlers never run against it.
        /// </summary>
        private Dictionary<string, Set<string>> _fields;
        /// <summary>
        /// Raw query string value for the shown item; the checkbox handlers use this, not the
        /// control IDs, as the dictionary key.
        /// </summary>
        protected string asdcId = "";
        protected HtmlForm form1;
        protected HelpControl helpControl;
        protected Label lbPgTitle;
        protected Table tblDetails;
        protected Label lblAttributesList;
        protected Table tblAttributesList;
        protected StatusPanelControl statusPanel;

        protected override void OnInit(EventArgs e)
        {
            HelpControlExtensionHelper.SetupHelp(helpControl, "templatepicker_aspx");
            base.OnInit(e);
            // Created here, before Page_Load, because Page_Load and both Show methods read their
            // localized captions through it.
            this.m_resMgr = new BrarezaResourceManager(typeof(TemplatePickerDetails));
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // With no session dictionary nothing is rendered, so no checkbox exists and no change
            // can be recorded against a lost selection.
            if (Session[FieldsKey] == null)
            {
                statusPanel.AddMessage(m_resMgr.GetString("info.IsSessionTimeout"), StatusType.Info);
                return;
            }
            if (Request.QueryString.Keys.Count > 0)
            {
                _fields = (Dictionary<string, Set<string>>)this.Session[FieldsKey];
                // Only the first query key decides the view: asid shows an association and dcid a
                // data class. Any other first key renders nothing, and any later keys are ignored.
                switch (Request.QueryString.Keys[0])
                {
                    case "asid":
                        {
                            // The unencoded value is kept for the handlers, while the HTML-encoded
                            // value becomes the lookup GUID and the checkbox ID.
                            asdcId = Request.QueryString["asid"];
                            ShowAssociationDetails(Server.HtmlEncode(Request.QueryString["asid"]));
                            break;
                        }
                    case "dcid":
                        {
                            asdcId = Request.QueryString["dcid"];
                            ShowDataClassDetails(Server.HtmlEncode(Request.QueryString["dcid"]));
                            break;
                        }
                }
            }
        }

        private void ShowAssociationDetails(string itemGuid)
        {
            // new Guid throws FormatException when the value is not a GUID; an item that exists
            // but is not an association type leaves the page empty.
            ResourceAssociationType associationType = Item.GetItem(new Guid(itemGuid)) as ResourceAssociationType;
            if (associationType == null) { return; }
            this.lbPgTitle.Text = m_resMgr.GetString("lbAssociationTitle");

            // Each details row pairs a bold localized caption cell with a value cell, for name,
            // from-type, to-type and cardinality in that order.
            TableRow tr = new TableRow();
            this.tblDetails.Rows.Add(tr);
            tr.CssClass = "RowAltLight";

            TableCell tc = new TableCell();
            tr.Cells.Add(tc);
            Label lbl = new Label();
            lbl.Text = m_resMgr.GetString("lbAssociationName");
            lbl.Style[HtmlTextWriterStyle.FontWeight] = "bold";
            tc.Controls.Add(lbl);

            tc = new TableCell();
            tr.Cells.Add(tc);
            lbl = new Label();
            lbl.Text = Escaping.Escape(associationType.Name);
            tc.Controls.Add(lbl);

            tr = new TableRow();
            this.tblDetails.Rows.Add(tr);
            tr.CssClass = "RowAltLight";
            tc = new TableCell();
            tr.Cells.Add(tc);
            lbl = new Label();
            lbl.Text = m_resMgr.GetString("lbFromType");
            lbl.Style[HtmlTextWriterStyle.FontWeight] = "bold";
            tc.Controls.Add(lbl);

            tc = new TableCell();
            tr.Cells.Add(tc);
            lbl = new Label();
            // Related types are shown by their item.name strings, escaped before they reach the
            // label.
            lbl.Text = Escaping.Escape(StringManager.GetString(associationType.ParentResourceType, "item.name"));
            tc.Controls.Add(lbl);

            tr = new TableRow();
            this.tblDetails.Rows.Add(tr); ;
            tr.CssClass = "RowAltLight";
            tc = new TableCell();
            tr.Cells.Add(tc);
            lbl = new Label();
            lbl.Text = m_resMgr.GetString("lbToType");
            lbl.Style[HtmlTextWriterStyle.FontWeight] = "bold";
            tc.Controls.Add(lbl);

            tc = new TableCell();
            tr.Cells.Add(tc);
            lbl = new Label();
            lbl.Text = Escaping.Escape(StringManager.GetString(associationType.ChildResourceType, "item.name"));
            tc.Controls.Add(lbl);

            tr = new TableRow();
            this.tblDetails.Rows.Add(tr); ;
            tr.CssClass = "RowAltLight";
            tc = new TableCell();
            tr.Cells.Add(tc);
            lbl = new Label();
            lbl.Text = m_resMgr.GetString("lbCardinality");
            lbl.Style[HtmlTextWriterStyle.FontWeight] = "bold";
            tc.Controls.Add(lbl);

            tc = new TableCell();
            tr.Cells.Add(tc);
            lbl = new Label();
            // A MaximumCardinality of -1 is shown with the unlimited caption. For example, a
            // minimum of 1 and a maximum of -1 renders the minimum caption, 1, the maximum caption
            // and the unlimited caption, while a maximum of 3 prints 3.
            lbl.Text = m_resMgr.GetString("lbMinimum") + " " + associationType.MinimumCardinality + ", " +
                       m_resMgr.GetString("lbMaximum") + " " + (associationType.MaximumCardinality == -1 ?
                                                            m_resMgr.GetString("lbUnlimited") : associationType.MaximumCardinality.ToString());
            tc.Controls.Add(lbl);

            // fileds in association
            this.tblAttributesList.Width = new Unit("100%");
            tr = new TableRow();
            this.tblAttributesList.Rows.Add(tr);
            tr.CssClass = "RowAltLight";
            tc = new TableCell();
            tr.Cells.Add(tc);
            tc.Wrap = false;
            tc.Width = new Unit("100%");
            lbl = new Label();
            lbl.Text = Escaping.Escape(m_resMgr.GetString("lblSelect"));
            lbl.Style[HtmlTextWriterStyle.FontWeight] = "bold";
            tc.Controls.Add(lbl);
            TableRow tr1 = new TableRow();
            this.tblAttributesList.Rows.Add(tr1);
            tr1.CssClass = "RowAltLight";
            TableCell tc1 = new TableCell();
            tr1.Cells.Add(tc1);
            tc1.Wrap = false;
            tc1.Width = new Unit("100%");

            // An association has a single checkbox whose ID is its GUID. It is selected as a
            // whole, with an empty field set, and shows ticked whenever the dictionary holds that
            // key.
            CheckBox chkBx = new CheckBox();
            chkBx.ID = itemGuid;
            chkBx.AutoPostBack = true;
            chkBx.CausesValidation = true;
            // AutoPostBack posts the form on each click so the change reaches
            // chkBoxAS_CheckedChanged straight away; the onclick script runs in the browser first.
            chkBx.Attributes.Add("onclick", "showConfirmation(event)");
            chkBx.CheckedChanged += new EventHandler(chkBoxAS_CheckedChanged);
            if (_fields.ContainsKey(itemGuid))
            {
                chkBx.Checked = true;
            }
            tc1.Controls.Add(chkBx);
        }

        private void ShowDataClassDetails(string itemGuid)
        {
            // Same lookup as for associations: a non-GUID value throws, and an item that is not a
            // data class leaves the page empty.
            ResourceDataClass dataClass = Item.GetItem(new Guid(itemGuid)) as ResourceDataClass;
            if (dataClass == null) { return; }
            tblDetails.Width = new Unit("100%");
            this.lbPgTitle.Text = m_resMgr.GetString("lbDataClassTitle");
            TableRow tr = new TableRow();
            tblDetails.Rows.Add(tr);
            tr.CssClass = "RowAltLight";
            TableCell tc = new TableCell();
            tr.Cells.Add(tc);
            tc.Width = new Unit("15%");
            Label lbl = new Label();
            lbl.Text = m_resMgr.GetString("lbDataClassName");
            lbl.Style[HtmlTextWriterStyle.FontWeight] = "bold";
            tc.Controls.Add(lbl);

            tc = new TableCell();
            tr.Cells.Add(tc);
            lbl = new Label();
            lbl.Text = Escaping.Escape(dataClass.Name);
            tc.Controls.Add(lbl);

            TableRow tr1 = new TableRow();
            this.tblDetails.Rows.Add(tr1);
            tr1.CssClass = "RowAltLight";
            TableCell tc1 = new TableCell();
            tr1.Cells.Add(tc1);
            tc1.Width = new Unit("15%");
            Label lbl1 = new Label();
            lbl1.Text = m_resMgr.GetString("lbMultiRow");
            lbl1.Style[HtmlTextWriterStyle.FontWeight] = "bold";
            tc1.Controls.Add(lbl1);

            tc1 = new TableCell();
            tr1.Cells.Add(tc1);
            lbl1 = new Label();
            // MultiRow is shown as the localized yes or no caption.
            lbl1.Text = dataClass.MultiRow ? m_resMgr.GetString("lbYes") : m_resMgr.GetString("lbNo");
            tc1.Controls.Add(lbl1);

            lblAttributesList.Text = m_resMgr.GetString("lbDCDetailsSubtitle");
            // fileds in data class
            TableRow tr2;
            TableCell tc2;
            CheckBox chkBx;
            Label lblName;
            BrarezaResourceManager localResMgr = new BrarezaResourceManager(this.GetType().BaseType);

            string css = "RowAltLight";
            tblAttributesList.Width = new Unit("100%");

            // Header row of the attributes table: select, column name and data type at 10%, 45%
            // and 45% width, matching the cells of each field row below.
            tr2 = new TableRow();
            tblAttributesList.Rows.Add(tr2);
            tr2.CssClass = css;

            tc2 = new TableCell();
            tr2.Cells.Add(tc2);
            tc2.Wrap = false;
            tc2.Width = new Unit("10%");
            lbl1 = new Label();
            lbl1.Text = Escaping.Escape(m_resMgr.GetString("lblSelect"));
            lbl1.Style[HtmlTextWriterStyle.FontWeight] = "bold";
            tc2.Controls.Add(lbl1);

            tc2 = new TableCell();
            tr2.Cells.Add(tc2);
            tc2.Wrap = false;
            tc2.Width = new Unit("45%");
            lbl1 = new Label();
            lbl1.Text = Escaping.Escape(m_resMgr.GetString("lbColumnName"));
            lbl1.Style[HtmlTextWriterStyle.FontWeight] = "bold";
            lbl1.CssClass = "txtFldLabel";
            tc2.Controls.Add(lbl1);

            tc2 = new TableCell();
            tr2.Cells.Add(tc2);
            tc2.Wrap = false;
            tc2.Width = new Unit("45%");
            lbl1 = new Label();
            lbl1.Text = Escaping.Escape(m_resMgr.GetString("lbDataType"));
            lbl1.Style[HtmlTextWriterStyle.FontWeight] = "bold";
            lbl1.CssClass = "txtFldValue";
            tc2.Controls.Add(lbl1);
            // Column captions are looked up using the data class's own GUID and the localization
            // fallback GUID, added in that order.
            GuidCollection locales = new GuidCollection();
            locales.Add(dataClass.Guid);
            locales.Add(Core.NSLocalizationFallbackGuid);
            foreach (DataClassAttribute dataClassAttribute in dataClass.Attributes)
            {
                string colName2 = dataClassAttribute.columnName;
                css = "RowAltLight";
                tr2 = new TableRow();
                tblAttributesList.Rows.Add(tr2);
                tr2.CssClass = css;
                tc2 = new TableCell();
                tr2.Cells.Add(tc2);
                tc2.Wrap = false;
                tc2.Width = new Unit("10%");

                chkBx = new CheckBox();
                // The short name is both the checkbox ID and the value stored in the data class's
                // set, so the tick state and the stored selection line up by short name.
                chkBx.ID = dataClassAttribute.shortName;
                chkBx.AutoPostBack = true;
                chkBx.CausesValidation = true;
                chkBx.Attributes.Add("onclick", "showConfirmation(event)");
                // In the barcode data class, the field with short name c2 is rendered disabled so
                // the user cannot toggle it; whether it shows ticked depends only on the session
                // set.
                if ((dataClass.Guid == Guids.DataClass.Barcode) && (dataClassAttribute.shortName == "c2"))
                {
                    chkBx.Enabled = false;
                }
                chkBx.CheckedChanged += new EventHandler(chkBox_CheckedChanged);
                // A field shows ticked only if its data class has an entry and that entry's set
                // holds the short name.
                if (_fields.ContainsKey(itemGuid) && _fields[itemGuid].Contains(chkBx.ID))
                {
                    chkBx.Checked = true;
                }
                tc2.Controls.Add(chkBx);

                tc2 = new TableCell();
                tr2.Cells.Add(tc2);
                tc2.Wrap = false;
                tc2.Width = new Unit("45%");
                // The column label is the localized column.<columnName> string rather than the raw
                // database column name.
                colName2 = StringManager.GetString(locales, "column." + colName2);
                lblName = new Label();
                lblName.Text = Escaping.Escape(colName2);
                lblName.CssClass = "txtFldLabel";
                tc2.Controls.Add(lblName);

                tc2 = new TableCell();
                tr2.Cells.Add(tc2);
                tc2.Wrap = false;
                tc2.Width = new Unit("45%");
                lblName = new Label();
                // Data type cell: the column's SQL type name, resolved through the data class as
                // an EditableResourceDataClass and then localized.
                lblName.Text = Escaping.Escape(SMPEnvironment.GetLocalizedSQLTypeName(SMPEnvironment.GetTypeNameFromDataClass(dataClass as EditableResourceDataClass, dataClassAttribute.columnName, dataClassAttribute.shortName), m_resMgr));
                lblName.CssClass = "txtFldValue";
                tc2.Controls.Add(lblName);
            } // fileds in data class
        }

        /// <summary>
        /// Ticking the association adds its key with an empty set; unticking removes the key,
        /// together with any set it held.
        /// </summary>
        private void chkBoxAS_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chkBx = (CheckBox)sender;
            if (chkBx.Checked)
            {
                if (!_fields.ContainsKey(asdcId))
                {
                    _fields.Add(asdcId, new Set<string>());
                    // Storing the dictionary in Session again keeps the session entry in step with
                    // the change.
                    this.Session[FieldsKey] = _fields;
                }
            }
            else
            {
                if (_fields.ContainsKey(asdcId))
                {
                    _fields.Remove(asdcId);
                    this.Session[FieldsKey] = _fields;
                }
            }
        }

        /// <summary>
        /// Adds or removes one field short name in the set for the current data class, creating the
        /// set on the first tick. For example, with c1 and c3 ticked, unticking c1 leaves {c3}, and
        /// unticking c3 then removes the data class entry altogether.
        /// </summary>
        private void chkBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chkBx = (CheckBox)sender;
            if (chkBx.Checked)
            {
                if (_fields.ContainsKey(asdcId))
                {
                    _fields[asdcId].Add(chkBx.ID);
                    this.Session[FieldsKey] = _fields;
                }
                else
                {
                    Set<string> s = new Set<string>();
                    s.Add(chkBx.ID);
                    _fields.Add(asdcId, s);
                    this.Session[FieldsKey] = _fields;
                }
            }
            else
            {
                if (_fields.ContainsKey(asdcId))
                {
                    _fields[asdcId].Remove(chkBx.ID);
                    // An empty set is removed, so a data class key always means at least one field
                    // is chosen, unlike an association key, which carries an empty set.
                    if (_fields[asdcId].Count == 0)
                    {
                        _fields.Remove(asdcId);
                    }
                    this.Session[FieldsKey] = _fields;
                }
            }
        }
    }
}

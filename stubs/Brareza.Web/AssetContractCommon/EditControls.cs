/*
 * Stands in for the asset solution's resource edit controls
 * (Brareza.AssetContractCommon.Controls.EditControls): the contracts of the data class and
 * association editors an edit form hosts, the collections that hold them, and the plain editors
 * the platform creates by class Guid: a single-row data class as label and text box pairs, a
 * multi-row data class as a table, an association as the list of associated resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.WebControls;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
    public class DataClassEditControlCollection : Hashtable
    {
    }

    public class AssociationTypeEditControlCollection : Hashtable
    {
    }

    public interface IDataClassEditControl
    {
        EditableResourceDataClass ResourceDataClass { get; set; }
        ResourceItem ResourceItem { get; set; }
        bool ReadOnly { get; set; }
        DataTable AttribValues { get; set; }
        NameValueCollection DefaultValues { get; set; }
        AssociationTypeEditControlCollection AssociationTypeEditControlCollection { get; set; }
        DataClassEditControlCollection DataClassEditControlCollection { get; set; }
    }

    public interface IAssociationTypeEditControl
    {
        bool ReadOnly { get; set; }
        ResourceItem ResourceItem { get; set; }
        ResourceAssociationType ResourceAssociationType { get; set; }
        event EventHandler Change;
        List<Guid> AssociationsList { get; set; }
        NameValueCollection DefaultAssociations { get; set; }
        AssociationTypeEditControlCollection AssociationTypeEditControlCollection { get; set; }
        DataClassEditControlCollection DataClassEditControlCollection { get; set; }
    }

    public interface ISpecialisedReverseAssociationEditControl
    {
        bool IsReverseAssociation { get; set; }
    }

    public interface IPersistPresentation
    {
        void SetPresentationState(string state);
    }

    public interface ICommandButtonStatusPage
    {
        StatusPanelControl GetCommandButtonStatusControl();
    }

    public static class EditControlHelper
    {
        /// <summary>
        /// Writes the resource strings the edit controls' scripts read as a JavaScript object.
        /// </summary>
        public static void JavaScriptRenderResourceStringsNVC(BrarezaResourceManager resMgr, Page page, string jsVariableName)
        {
            string[] keys = { "Required", "InvalidValue", "InvalidDate" };
            var script = new System.Text.StringBuilder("var " + jsVariableName + " = {");
            foreach (string key in keys)
                script.Append(key + ": '" + HttpUtility.JavaScriptStringEncode(resMgr.GetString(key) ?? key) + "',");
            script.Append("};");
            page.ClientScript.RegisterClientScriptBlock(page.GetType(), jsVariableName, script.ToString(), true);
        }
    }

    /// <summary>
    /// What the data class editors share: the values they edit and how they render them.
    /// </summary>
    public abstract class DataClassEditControlBase : WebControl, IDataClassEditControl
    {
        protected DataClassEditControlBase() : base(HtmlTextWriterTag.Div)
        {
        }

        public EditableResourceDataClass ResourceDataClass { get; set; }
        public ResourceItem ResourceItem { get; set; }
        public bool ReadOnly { get; set; }
        public DataTable AttribValues { get; set; }
        public NameValueCollection DefaultValues { get; set; }
        public AssociationTypeEditControlCollection AssociationTypeEditControlCollection { get; set; }
        public DataClassEditControlCollection DataClassEditControlCollection { get; set; }

        protected string Caption
        {
            get { return ResourceDataClass == null ? ID : ResourceDataClass.Name; }
        }
    }
}

namespace Brareza.AssetContractCommon.Controls.EditControls.AttributeControls
{
    [Guid("0c6f0d0e-8f6b-4d5e-9a2e-3f1f4a1b7c01")]
    public class SingleRowDataClassControl : DataClassEditControlBase
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<fieldset><legend>" + HttpUtility.HtmlEncode(Caption ?? string.Empty) + "</legend>");
            if (AttribValues != null)
            {
                DataRow row = AttribValues.Rows.Count > 0 ? AttribValues.Rows[0] : null;
                foreach (DataColumn column in AttribValues.Columns)
                {
                    if (column.ColumnName.StartsWith("_"))
                        continue;
                    string value = row == null ? (DefaultValues == null ? null : DefaultValues[column.ColumnName]) : Convert.ToString(row[column]);
                    writer.Write("<label>" + HttpUtility.HtmlEncode(column.ColumnName) + " <input type=\"text\" name=\"" + UniqueID + "$" + column.ColumnName
                        + "\" value=\"" + HttpUtility.HtmlAttributeEncode(value ?? string.Empty) + "\"" + (ReadOnly ? " readonly=\"readonly\"" : "") + "/></label><br/>");
                }
            }
            writer.Write("</fieldset>");
        }
    }

    [Guid("0c6f0d0e-8f6b-4d5e-9a2e-3f1f4a1b7c02")]
    public class MultiRowDataClassControl : DataClassEditControlBase
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<fieldset><legend>" + HttpUtility.HtmlEncode(Caption ?? string.Empty) + "</legend><table>");
            if (AttribValues != null)
            {
                writer.Write("<tr>");
                foreach (DataColumn column in AttribValues.Columns)
                    writer.Write("<th>" + HttpUtility.HtmlEncode(column.ColumnName) + "</th>");
                writer.Write("</tr>");
                foreach (DataRow row in AttribValues.Rows)
                {
                    writer.Write("<tr>");
                    foreach (DataColumn column in AttribValues.Columns)
                        writer.Write("<td>" + HttpUtility.HtmlEncode(Convert.ToString(row[column])) + "</td>");
                    writer.Write("</tr>");
                }
            }
            writer.Write("</table></fieldset>");
        }
    }

    public class DropdownListAttributeControl : WebControl
    {
        public class ValNotInDropDownListException : Exception
        {
        }
    }

    public class DateTimeNullableCtrl : WebControl
    {
        public class InvalidDateTimeRangeException : Exception
        {
        }
    }
}

namespace Brareza.AssetContractCommon.Controls.EditControls.AssociationControls
{
    [Guid("0c6f0d0e-8f6b-4d5e-9a2e-3f1f4a1b7c03")]
    public class GenericResourceAssociationEditControl : WebControl, IAssociationTypeEditControl, ISpecialisedReverseAssociationEditControl
    {
        public GenericResourceAssociationEditControl() : base(HtmlTextWriterTag.Div)
        {
            AssociationsList = new List<Guid>();
        }

        public bool ReadOnly { get; set; }
        public ResourceItem ResourceItem { get; set; }
        public ResourceAssociationType ResourceAssociationType { get; set; }
        public event EventHandler Change;
        public List<Guid> AssociationsList { get; set; }
        public NameValueCollection DefaultAssociations { get; set; }
        public AssociationTypeEditControlCollection AssociationTypeEditControlCollection { get; set; }
        public DataClassEditControlCollection DataClassEditControlCollection { get; set; }
        public bool IsReverseAssociation { get; set; }

        protected virtual void OnChange()
        {
            if (Change != null)
                Change(this, EventArgs.Empty);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            string caption = ResourceAssociationType == null ? ID : ResourceAssociationType.Name;
            writer.Write("<fieldset><legend>" + HttpUtility.HtmlEncode(caption ?? string.Empty) + "</legend><ul>");
            foreach (Guid resource in AssociationsList)
                writer.Write("<li>" + HttpUtility.HtmlEncode(Item.GetName(resource) ?? resource.ToString()) + "</li>");
            writer.Write("</ul></fieldset>");
        }
    }
}

/*
 * Stands in for the platform console's resource pickers (Brareza.WebControls): the resource
 * selector (a tree of types from its provider's tree provider beside a grid of resources from its
 * grid provider, with an OK button that posts the checked resources), the resource target view
 * (the set of targets a profile holds) and the tree view control. All render as plain HTML.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
    public class TreeViewControl : ComponentArt.Web.UI.TreeView
    {
    }

    public class ResourceTargetViewControl : WebControl, IPostBackDataHandler
    {
        public ResourceTargetViewControl() : base(HtmlTextWriterTag.Div)
        {
            ResourceTargets = new Brareza.Common.Collections.Generic.Set<Guid>();
        }

        public IResourceTargetViewProvider DataProvider { get; set; }

        public bool IsCallback
        {
            get { return HttpContext.Current != null && HttpContext.Current.Request[ClientID + "_CallbackParameter"] != null; }
        }

        public ISet<Guid> ResourceTargets { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[UniqueID];
            if (posted != null)
                ResourceTargets = new Brareza.Common.Collections.Generic.Set<Guid>(
                    posted.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(g => new Guid(g)));
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" name=\"" + UniqueID + "\" value=\"" + string.Join(",", ResourceTargets) + "\"/>");
            writer.Write("<ul class=\"ResourceTargets\">");
            foreach (Guid target in ResourceTargets)
                writer.Write("<li>" + HttpUtility.HtmlEncode(Brareza.NS.ItemManagement.Item.GetName(target) ?? target.ToString()) + "</li>");
            writer.Write("</ul>");
        }
    }

    public class ResourceSelectorControl : WebControl, IPostBackDataHandler
    {
        private string[] selected;

        public ResourceSelectorControl() : base(HtmlTextWriterTag.Div)
        {
            CssClass = "ResourceSelector";
        }

        public ISelectorProvider DataProvider { get; set; }

        public bool EnableOpenSave { get; set; }

        public event EventHandler<SelectorEventArgs> OkClicked;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (postCollection[UniqueID + "$ok"] == null)
                return false;
            selected = (postCollection[UniqueID + "$selected"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            if (OkClicked != null)
                OkClicked(this, new SelectorEventArgs { selectedGuids = selected });
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (DataProvider == null)
                return;
            writer.Write("<div class=\"SelectorTree\">");
            if (DataProvider.TreeDataProvider != null)
                RenderNodes(writer, DataProvider.TreeDataProvider.GetTreeNodes());
            writer.Write("</div><div class=\"SelectorGrid\"><table>");
            DataSet data = DataProvider.GridDataProvider == null ? null : DataProvider.GridDataProvider.GetGridData();
            if (data != null && data.Tables.Count > 0)
            {
                DataTable table = data.Tables[0];
                foreach (DataRow row in table.Rows)
                {
                    string guid = Convert.ToString(row[0]);
                    writer.Write("<tr><td><input type=\"checkbox\" name=\"" + UniqueID + "$selected\" value=\"" + HttpUtility.HtmlAttributeEncode(guid) + "\"/></td>");
                    foreach (DataColumn column in table.Columns)
                    {
                        if (column.Ordinal > 0)
                            writer.Write("<td>" + HttpUtility.HtmlEncode(Convert.ToString(row[column])) + "</td>");
                    }
                    writer.Write("</tr>");
                }
            }
            writer.Write("</table></div><input type=\"submit\" name=\"" + UniqueID + "$ok\" value=\"OK\"/>");
        }

        private static void RenderNodes(HtmlTextWriter writer, IEnumerable<ITreeViewNode> nodes)
        {
            if (nodes == null)
                return;
            writer.Write("<ul>");
            foreach (ITreeViewNode node in nodes)
            {
                if (node == null)
                    continue;
                writer.Write("<li data-id=\"" + HttpUtility.HtmlAttributeEncode(node.Id ?? string.Empty) + "\">" + HttpUtility.HtmlEncode(node.Text ?? string.Empty));
                RenderNodes(writer, node.ChildNodes);
                writer.Write("</li>");
            }
            writer.Write("</ul>");
        }
    }
}

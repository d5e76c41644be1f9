/*
 * Stands in for ComponentArt.Web.UI's TreeView and its nodes. The tree renders as nested plain
 * HTML lists: each node its image, then its text (a link when it has a NavigateUrl), then its
 * child nodes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
    public class TreeViewNodeCollection : IEnumerable
    {
        private readonly List<TreeViewNode> nodes = new List<TreeViewNode>();

        public TreeViewNode this[int index]
        {
            get { return nodes[index]; }
        }

        public int Count
        {
            get { return nodes.Count; }
        }

        public int Add(TreeViewNode node)
        {
            nodes.Add(node);
            return nodes.Count - 1;
        }

        public IEnumerator GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        internal void Render(HtmlTextWriter writer)
        {
            if (nodes.Count == 0)
                return;
            writer.Write("<ul>");
            foreach (TreeViewNode node in nodes)
                node.Render(writer);
            writer.Write("</ul>");
        }
    }

    public class TreeViewNode
    {
        private readonly TreeViewNodeCollection nodes = new TreeViewNodeCollection();

        public string Text { get; set; }

        public string Value { get; set; }

        public string ImageUrl { get; set; }

        public string CssClass { get; set; }

        public string NavigateUrl { get; set; }

        public string Target { get; set; }

        public bool ExtendNodeCell { get; set; }

        public bool Selectable { get; set; }

        public TreeViewNodeCollection Nodes
        {
            get { return nodes; }
        }

        internal void Render(HtmlTextWriter writer)
        {
            writer.Write("<li");
            if (!string.IsNullOrEmpty(CssClass))
                writer.Write(" class=\"" + HttpUtility.HtmlAttributeEncode(CssClass) + "\"");
            if (!string.IsNullOrEmpty(Value))
                writer.Write(" data-value=\"" + HttpUtility.HtmlAttributeEncode(Value) + "\"");
            writer.Write(">");
            if (!string.IsNullOrEmpty(ImageUrl))
                writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(ImageUrl) + "\" alt=\"\"/> ");
            string text = HttpUtility.HtmlEncode(Text ?? string.Empty);
            if (!string.IsNullOrEmpty(NavigateUrl))
                writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(NavigateUrl) + "\""
                    + (string.IsNullOrEmpty(Target) ? "" : " target=\"" + HttpUtility.HtmlAttributeEncode(Target) + "\"") + ">" + text + "</a>");
            else
                writer.Write("<span>" + text + "</span>");
            nodes.Render(writer);
            writer.Write("</li>");
        }
    }

    public class TreeView : WebControl
    {
        private readonly TreeViewNodeCollection nodes = new TreeViewNodeCollection();

        public TreeView() : base(HtmlTextWriterTag.Div)
        {
        }

        public TreeViewNodeCollection Nodes
        {
            get { return nodes; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            nodes.Render(writer);
        }
    }
}

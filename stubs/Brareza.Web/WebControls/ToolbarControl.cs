/*
 * Stands in for the platform console's toolbar (Brareza.WebControls.ToolbarControl) and its
 * buttons. The toolbar renders as a plain row: its left controls, its buttons, its right controls.
 * A button renders as an HTML button running its client script; one that posts back submits the
 * form with the button's ID as the event argument. A button with child buttons renders them as a
 * list beside it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
    public class ToolbarButtonCollection : IEnumerable
    {
        private readonly List<ToolbarButtonControl> buttons = new List<ToolbarButtonControl>();

        public ToolbarButtonControl this[int index]
        {
            get { return buttons[index]; }
        }

        public int Count
        {
            get { return buttons.Count; }
        }

        public void Add(ToolbarButtonControl button)
        {
            buttons.Add(button);
        }

        public IEnumerator GetEnumerator()
        {
            return buttons.GetEnumerator();
        }
    }

    public class ToolbarSeparatorControl : WebControl
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<span class=\"ToolbarSeparator\"> | </span>");
        }
    }

    public class ToolbarButtonControl : WebControl
    {
        private readonly ToolbarButtonCollection buttons = new ToolbarButtonCollection();

        public string Text { get; set; }
        public string ClientSideOnClick { get; set; }
        public bool EnablePostBack { get; set; }
        public string IconUrl { get; set; }
        public string DisabledIconUrl { get; set; }
        public string LeftIconUrl { get; set; }
        public string LeftIconHoverUrl { get; set; }
        public string RightIconUrl { get; set; }

        public ToolbarButtonCollection ToolbarButtons
        {
            get { return buttons; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!Visible)
                return;
            string onClick = ClientSideOnClick ?? string.Empty;
            if (EnablePostBack && Page != null)
                onClick += (onClick.Length > 0 && !onClick.TrimEnd().EndsWith(";") ? ";" : "") + Page.ClientScript.GetPostBackEventReference(this, ID);
            writer.Write("<button type=\"button\" class=\"ToolbarButton\"");
            if (!string.IsNullOrEmpty(ID))
                writer.Write(" id=\"" + HttpUtility.HtmlAttributeEncode(ID) + "\"");
            if (!Enabled)
                writer.Write(" disabled=\"disabled\"");
            if (!string.IsNullOrEmpty(ToolTip))
                writer.Write(" title=\"" + HttpUtility.HtmlAttributeEncode(ToolTip) + "\"");
            if (onClick.Length > 0)
                writer.Write(" onclick=\"" + HttpUtility.HtmlAttributeEncode(onClick) + "\"");
            writer.Write(">");
            string icon = Enabled ? IconUrl ?? LeftIconUrl : DisabledIconUrl ?? IconUrl ?? LeftIconUrl;
            if (!string.IsNullOrEmpty(icon))
                writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(icon) + "\" alt=\"\"/> ");
            writer.Write(HttpUtility.HtmlEncode(Text ?? string.Empty) + "</button>");
            if (buttons.Count > 0)
            {
                writer.Write("<span class=\"ToolbarMenu\">");
                foreach (ToolbarButtonControl button in buttons)
                {
                    if (button.Page == null && Page != null)
                        button.Page = Page;
                    button.Render(writer);
                }
                writer.Write("</span>");
            }
        }
    }

    public class ToolbarControl : WebControl
    {
        private readonly ToolbarButtonCollection buttons = new ToolbarButtonCollection();
        private readonly PlaceHolder left = new PlaceHolder { ID = "Left" };
        private readonly PlaceHolder right = new PlaceHolder { ID = "Right" };

        public ToolbarControl() : base(HtmlTextWriterTag.Div)
        {
            CssClass = "Toolbar";
        }

        public ToolbarButtonCollection ToolbarButtons
        {
            get { return buttons; }
        }

        public ControlCollection LeftControls
        {
            get { return left.Controls; }
        }

        public ControlCollection RightControls
        {
            get { return right.Controls; }
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            Controls.Add(left);
            Controls.Add(right);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            left.RenderControl(writer);
            foreach (ToolbarButtonControl button in buttons)
            {
                button.Page = Page;
                button.RenderControl(writer);
            }
            right.RenderControl(writer);
        }
    }
}

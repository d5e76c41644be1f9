/*
 * Stands in for the platform console's page furniture (Brareza.WebControls): the breadcrumb and
 * page title that frame a console page, the help link, the virtual window manager (the dialog
 * windows' script), the expandable sections, headings and tabs that group a page's controls, the
 * OK / Apply / Cancel bar and the page-dirty flag. Each renders as plain HTML; the confirmation
 * bar's buttons submit the form and raise ClickOK (ClickApply on a page that handles only Apply),
 * ClickApply (shown when a page handles it) or ClickCancel on the server.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
    public class BreadCrumbControl : WebControl
    {
        public BreadCrumbControl() : base(HtmlTextWriterTag.Div)
        {
            CssClass = "BreadCrumb";
        }

        public IBreadCrumbProvider DataProvider { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<span>Console</span>");
            if (DataProvider == null)
                return;
            foreach (string name in DataProvider.GetPath())
                writer.Write(" &gt; <span>" + HttpUtility.HtmlEncode(name) + "</span>");
        }
    }

    public class PageTitleControl : WebControl
    {
        public PageTitleControl() : base(HtmlTextWriterTag.Div)
        {
            CssClass = "PageTitle";
        }

        public IPageTitleProvider DataProvider { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (DataProvider == null)
                return;
            writer.Write("<h1>");
            if (!string.IsNullOrEmpty(DataProvider.IconUrl))
                writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(DataProvider.IconUrl) + "\" alt=\"\"/> ");
            writer.Write(HttpUtility.HtmlEncode(DataProvider.Title ?? string.Empty) + "</h1>");
            if (!string.IsNullOrEmpty(DataProvider.Description))
                writer.Write("<p>" + HttpUtility.HtmlEncode(DataProvider.Description) + "</p>");
        }
    }

    public class HelpControl : WebControl
    {
        public IHelpProvider DataProvider { get; set; }
        public string ProductID { get; set; }
        public string PageID { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (DataProvider == null)
                return;
            writer.Write("<a class=\"Help\" target=\"_blank\" href=\"" + HttpUtility.HtmlAttributeEncode(DataProvider.GetHelpUrl(ProductID, PageID)) + "\">Help</a>");
        }
    }

    /// <summary>
    /// Opens console dialogs as browser windows and gives a dialog its title; closing a dialog
    /// posts its opener's page back, so that the opener shows what the dialog changed. Nothing of
    /// it shows on the page.
    /// </summary>
    public class VirtualWindowManagerControl : WebControl
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<script type=\"text/javascript\">function openVirtualWindow(url, name) { return window.open(url, name); }"
                + " window.setDialogWindowTitle = function (title) { document.title = title; };"
                + " window.closeDialogWindow = function () {"
                + " if (window.opener && !window.opener.closed && window.opener.document.forms.length > 0) window.opener.document.forms[0].submit();"
                + " window.close(); };</script>");
        }
    }

    [ParseChildren(false)]
    [PersistChildren(true)]
    public class ExpandableSectionControl : WebControl, INamingContainer
    {
        public ExpandableSectionControl() : base(HtmlTextWriterTag.Div)
        {
            CssClass = "ExpandableSection";
        }

        public string HeaderText { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<h3>" + HttpUtility.HtmlEncode(HeaderText ?? string.Empty) + "</h3>");
            base.RenderContents(writer);
        }
    }

    public class DialogTitleControl : WebControl
    {
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<h2 class=\"DialogTitle\">" + HttpUtility.HtmlEncode(Text ?? string.Empty) + "</h2>");
        }
    }

    public class SectionHeadingControl : WebControl
    {
        public string Text { get; set; }
        public string SummaryText { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!Visible)
                return;
            writer.Write("<h4 class=\"SectionHeading\">" + HttpUtility.HtmlEncode(Text ?? string.Empty) + "</h4>");
            if (!string.IsNullOrEmpty(SummaryText))
                writer.Write("<p>" + HttpUtility.HtmlEncode(SummaryText) + "</p>");
        }
    }

    [ParseChildren(false)]
    [PersistChildren(true)]
    public class TabHostControl : WebControl
    {
        public TabHostControl() : base(HtmlTextWriterTag.Div)
        {
            CssClass = "TabHost";
        }

        public int SelectedTab { get; set; }
    }

    [ParseChildren(false)]
    [PersistChildren(true)]
    public class TabControl : WebControl
    {
        public TabControl() : base(HtmlTextWriterTag.Div)
        {
            CssClass = "Tab";
        }

        public string Text { get; set; }
        public string ClientSideOnSelect { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"TabTitle\"" + (string.IsNullOrEmpty(ClientSideOnSelect) ? "" : " onclick=\"" + HttpUtility.HtmlAttributeEncode(ClientSideOnSelect) + "\"")
                + ">" + HttpUtility.HtmlEncode(Text ?? string.Empty) + "</div>");
            base.RenderContents(writer);
        }
    }

    public class PageConfirmationButton : WebControl
    {
        public string Text { get; set; }
        public string ClientSideOnClick { get; set; }
    }

    public class PageConfirmationControl : WebControl, IPostBackDataHandler
    {
        private readonly PageConfirmationButton ok = new PageConfirmationButton { Text = "OK" };
        private readonly PageConfirmationButton apply = new PageConfirmationButton { Text = "Apply" };
        private readonly PageConfirmationButton cancel = new PageConfirmationButton { Text = "Cancel" };
        private EventHandler clicked;

        public PageConfirmationControl() : base(HtmlTextWriterTag.Div)
        {
            CssClass = "PageConfirmation";
        }

        public PageConfirmationButton ButtonOK
        {
            get { return ok; }
        }

        public PageConfirmationButton ButtonApply
        {
            get { return apply; }
        }

        public PageConfirmationButton ButtonCancel
        {
            get { return cancel; }
        }

        public event EventHandler ClickOK;
        public event EventHandler ClickApply;
        public event EventHandler ClickCancel;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (postCollection[UniqueID + "$ok"] != null)
                clicked = ClickOK ?? ClickApply;
            else if (postCollection[UniqueID + "$apply"] != null)
                clicked = ClickApply ?? ClickOK;
            else if (postCollection[UniqueID + "$cancel"] != null)
                clicked = ClickCancel;
            return clicked != null;
        }

        public void RaisePostDataChangedEvent()
        {
            if (clicked != null)
                clicked(this, EventArgs.Empty);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderButton(writer, ok, "ok");
            if (ClickApply != null)
                RenderButton(writer, apply, "apply");
            RenderButton(writer, cancel, "cancel");
        }

        private void RenderButton(HtmlTextWriter writer, PageConfirmationButton button, string name)
        {
            if (!button.Visible)
                return;
            writer.Write("<input type=\"submit\" name=\"" + UniqueID + "$" + name + "\" value=\"" + HttpUtility.HtmlAttributeEncode(button.Text ?? name) + "\""
                + (Enabled && button.Enabled ? "" : " disabled=\"disabled\"")
                + (string.IsNullOrEmpty(button.ClientSideOnClick) ? "" : " onclick=\"" + HttpUtility.HtmlAttributeEncode(button.ClientSideOnClick) + "\"") + "/> ");
        }
    }

    /// <summary>
    /// A hidden field that client script sets when the user changes something on the page.
    /// </summary>
    public class PageDirtyControl : WebControl, IPostBackDataHandler
    {
        public bool Dirty { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            Dirty = postCollection[UniqueID] == "1";
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" id=\"" + ClientID + "\" name=\"" + UniqueID + "\" value=\"" + (Dirty ? "1" : "0") + "\"/>");
            writer.Write("<script type=\"text/javascript\">function setPageDirtyCtrl() { document.getElementById('" + ClientID + "').value = '1'; }</script>");
        }
    }
}

/*
 * Stands in for the platform console's status panel (Brareza.WebControls.StatusPanelControl): the
 * messages a page adds, each rendered as a plain line marked with its type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
    public enum StatusType
    {
        Error,
        ERROR,
        Info,
        INFO,
        Information,
        Warning,
        Success,
        Notification,
        Confirmation
    }

    public class StatusPanelControl : WebControl
    {
        private readonly List<KeyValuePair<StatusType, string>> messages = new List<KeyValuePair<StatusType, string>>();

        public StatusPanelControl() : base(HtmlTextWriterTag.Div)
        {
            CssClass = "StatusPanel";
        }

        public void AddMessage(string message, StatusType type)
        {
            messages.Add(new KeyValuePair<StatusType, string>(type, message));
        }

        public void RemoveAllMessages()
        {
            messages.Clear();
        }

        public void RemoveAllMessages(StatusType type)
        {
            messages.RemoveAll(m => m.Key == type);
        }

        public int Count()
        {
            return messages.Count;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (KeyValuePair<StatusType, string> message in messages)
                writer.Write("<div class=\"Status" + message.Key.ToString().ToLowerInvariant() + "\"><b>" + message.Key + ":</b> "
                    + HttpUtility.HtmlEncode(message.Value) + "</div>");
        }
    }
}

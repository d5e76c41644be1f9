/*
 * Stands in for the platform's message panel (Brareza.Common.UI.Controls.MessagePanel): the error
 * messages a page collects, rendered as a plain list.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.Common.UI.Controls
{
    public class MessagePanel : WebControl
    {
        private readonly List<string> errorMessages = new List<string>();

        public IList<string> ErrorMessages
        {
            get { return errorMessages; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (errorMessages.Count == 0)
                return;
            writer.Write("<ul class=\"MessagePanel\">");
            foreach (string message in errorMessages)
                writer.Write("<li>" + HttpUtility.HtmlEncode(message) + "</li>");
            writer.Write("</ul>");
        }
    }
}

/*
 * Stands in for the console's help provider (Brareza.Console.WebControls.HelpProvider): the help
 * page of a product's page lies under the console's help folder, by product and page id.
 */
using Brareza.WebControls;

namespace Brareza.Console.WebControls
{
    public class HelpProvider : IHelpProvider
    {
        public string GetHelpUrl(string productId, string pageId)
        {
            return "/Brareza/Help/" + productId + "/" + pageId + ".htm";
        }
    }
}

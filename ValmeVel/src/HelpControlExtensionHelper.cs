/*
 * Adds a SetupHelp extension method that points a HelpControl at a new HelpProvider, the barcode
 * solution's product ID and the given page ID.
 */
using Brareza.Console.WebControls;
using Guids_Solution = ValmeVel.Barcode.Base.SharedData.Guids;

namespace ValmeVel
{
    public static class HelpControlExtensionHelper
    {
        public static void SetupHelp(this Brareza.WebControls.HelpControl helpControl, string pageId)
        {
            helpControl.DataProvider = new HelpProvider();
            helpControl.ProductID = Guids_Solution.BarcodeSolution.Product.ToString();
            helpControl.PageID = pageId;
        }
    }
}

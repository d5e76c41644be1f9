/*
 * The licensing items' console links: the solution opens the licence manager, the usage item the
 * licence view of the barcode application; the solution is found by the product Guid.
 */
using BarcodeEssentials.Licensing;
using BarcodeEssentials.Licensing.Constants;
using Brareza.NS.ItemManagement;
using Xunit;

namespace Server.Base.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void ItemsLeadToTheLicencePages()
        {
            var solution = new LicensingSolution { Guid = Guids.Product };
            solution.Save();

            Assert.Same(solution, LicensingSolution.Solution);
            Assert.Equal("/Brareza/Licensing/Default.aspx", solution.GetBaseUrl(null));
            Assert.Equal("/Brareza/images/icn20Tasks.gif", solution.GetTreeNodeImage(TreeNodeImage.Closed));
            Assert.Equal("/Brareza/BarcodeEssentials/ViewLicensePage.aspx", new LicenseUsageItem().GetBaseUrl(null));
        }
    }
}

/*
 * Shows four license counts from LicenseFileManager in labels, computed again on every load,
 * postbacks included.
 */
using System;
using ValmeVel.BLL;

namespace ValmeVel.Controls
{
    public partial class LicensesSummary : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            var fileManager = new LicenseFileManager();

            // Each count comes from its own call on the same manager instance.
            NumberOfAvailableDeviceLicensesLabel.Text = fileManager.NumberOfAvailableDeviceLicense().ToString();
            NumberOfInUseDeviceLicensesLabel.Text = fileManager.NumberOfActiveDeviceLicense().ToString();
            NumberOfExpiredLicensesLabel.Text = fileManager.NumberOfExpiredLicenseFiles().ToString();
            NumberOfValidLicensesLabel.Text = fileManager.NumberOfValidLicenseFiles().ToString();
        }
    }
}

namespace ValmeVel.Controls
{
    public partial class LicensesSummary
    {
        protected global::System.Web.UI.WebControls.Label NumberOfValidLicensesLabel;

        protected global::System.Web.UI.WebControls.Label NumberOfExpiredLicensesLabel;

        protected global::System.Web.UI.WebControls.Label NumberOfInUseDeviceLicensesLabel;

        protected global::System.Web.UI.WebControls.Label NumberOfAvailableDeviceLicensesLabel;
    }
}

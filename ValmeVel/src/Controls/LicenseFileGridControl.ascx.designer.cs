namespace ValmeVel.Controls
{
    public partial class LicenseFileGridControl
    {
        protected global::System.Web.UI.WebControls.Label LicenseFileCountLabel;

        protected global::System.Web.UI.WebControls.Label LicenseFileCount;

        protected global::System.Web.UI.WebControls.Label TotalLicenseCountLabel;

        protected global::System.Web.UI.WebControls.Label TotalLicenseCount;

        protected global::Brareza.WebControls.GridControl GridControl;

        protected global::Brareza.WebControls.GridControlColumn colLicenseFileDbId;

        protected global::Brareza.WebControls.GridControlColumn colLicenseFileId;

        protected global::Brareza.WebControls.GridControlColumn colInstalledDate;

        protected global::Brareza.WebControls.GridControlColumn colExpiryDate;

        protected global::Brareza.WebControls.GridControlColumn colMaxClientNumber;

        protected global::Brareza.WebControls.GridControlColumn colStatusString;

        protected global::Brareza.WebControls.GridControlColumn colInstalledDateString;

        protected global::Brareza.WebControls.GridControlColumn colExpiryDateString;

        protected global::Brareza.WebControls.GridControlColumn colMaxClientNumberString;

        protected global::Brareza.WebControls.GridControlColumn colStyleByStatus;

        protected global::Brareza.WebControls.GridControlServerTemplate installedDateTemplate;

        protected global::Brareza.WebControls.GridControlServerTemplate expiryDateTemplate;

        protected global::Brareza.WebControls.GridControlServerTemplate maxClientNumberTemplate;

        protected global::Brareza.WebControls.GridControlServerTemplate statusStringTemplate;
    }
}

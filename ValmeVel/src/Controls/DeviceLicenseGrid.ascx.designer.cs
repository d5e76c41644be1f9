namespace ValmeVel.Controls
{
    public partial class DeviceLicenseGrid
    {
        protected global::System.Web.UI.WebControls.Label UsedDeviceLicenseCountLabel;
        protected global::System.Web.UI.WebControls.Label UsedDeviceLicenseCount;
        protected global::System.Web.UI.WebControls.Label AvailableDeviceLicenseCountLabel;
        protected global::System.Web.UI.WebControls.Label AvailableDeviceLicenseCount;
        protected global::System.Web.UI.WebControls.Label TotalDeviceLicenseCountLabel;
        protected global::System.Web.UI.WebControls.Label TotalDeviceLicenseCount;
        protected global::Brareza.WebControls.GridControl GridControl;
        protected global::Brareza.WebControls.GridControlColumn colDeviceId;
        protected global::Brareza.WebControls.GridControlColumn GridControlColumn1;
        protected global::Brareza.WebControls.GridControlColumn GridControlColumn2;
        protected global::Brareza.WebControls.GridControlColumn GridControlColumn3;
        protected global::Brareza.WebControls.GridControlColumn GridControlColumn4;
        protected global::Brareza.WebControls.GridControlColumn GridControlColumn5;
        protected global::Brareza.WebControls.GridControlColumn GridControlColumn6;
        protected global::Brareza.WebControls.GridControlColumn GridControlColumn7;
        protected global::Brareza.WebControls.GridControlColumn GridControlColumn8;
        protected global::Brareza.WebControls.GridControlColumn GridControlColumn9;
        protected global::Brareza.WebControls.GridControlColumn GridControlColumn10;
        protected global::Brareza.WebControls.GridControlColumn GridControlColumn11;
        protected global::Brareza.WebControls.GridControlServerTemplate deviceIdTemplate;
        protected global::Brareza.WebControls.GridControlServerTemplate deviceNameTemplate;
        protected global::Brareza.WebControls.GridControlServerTemplate usernameTemplate;
        protected global::Brareza.WebControls.GridControlServerTemplate createdDateTemplate;
        protected global::Brareza.WebControls.GridControlServerTemplate accessedDateTemplate;
        protected global::Brareza.WebControls.GridControlServerTemplate statusTemplate;
    }
}

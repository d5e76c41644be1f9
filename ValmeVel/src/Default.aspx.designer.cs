namespace ValmeVel
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Brareza.WebControls.VirtualWindowManagerControl virtualWindowManager;

        protected global::Brareza.WebControls.ExpandableSectionControl ExpandableSectionControl1;

        protected global::ValmeVel.Controls.LicensesSummary LicensesSummary;
    }
}

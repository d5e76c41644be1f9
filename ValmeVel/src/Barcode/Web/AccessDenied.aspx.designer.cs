namespace ValmeVel.Barcode.Web {
    
    
    public partial class AccessDenied {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        protected global::Brareza.WebControls.HelpControl helpControl;
        
        protected global::Brareza.WebControls.BreadCrumbControl BreadCrumbControl1;
        
        protected global::Brareza.WebControls.PageTitleControl PageTitleControl1;
        
        protected global::Brareza.WebControls.ExpandableSectionControl ExpandableSectionControl1;
        
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl contentFrame;
    }
}

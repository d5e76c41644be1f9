namespace ValmeVel {
    
    
    public partial class ImportLicenseFile {
        
        /// <summary>
        /// form1 control.
        /// </summary>
        /// <remarks>
        /// 자동 생성된 필드입니다.
        /// 수정하려면 디자인 파일에서 필드 선언을 이동하십시오.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        /// <summary>
        /// virtualWindowManager 컨트롤입니다.
        /// </summary>
        /// <remarks>
        /// 자동 생성된 필드입니다.
        /// 수정하려면 디자인 파일에서 필드 선언을 이동하십시오.
        /// </remarks>
        protected global::Brareza.WebControls.VirtualWindowManagerControl virtualWindowManager;
        
        /// <summary>
        /// ImportWizardControl 컨트롤입니다.
        /// </summary>
        /// <remarks>
        /// 자동 생성된 필드입니다.
        /// 수정하려면 디자인 파일에서 필드 선언을 이동하십시오.
        /// </remarks>
        protected global::ValmeVel.Controls.ImportWizardControl ImportWizardControl;
    }
}

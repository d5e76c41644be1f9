/*
 * Shows the access-denied page. At init it connects the breadcrumb, title and help controls. On
 * load it reads an error code that the base pages left in session, maps it to a localized message
 * and writes that message into the content frame. A missing, unknown or unreadable code leaves the
 * message empty, so the page still renders but shows no text.
 */
using System;
using ValmeVel.Barcode.SharedData.Constants;
using System.Runtime.InteropServices;
using Brareza.NS.Utilities;
using Brareza.NS.UI;
using Brareza.NS.UI.DataProviders;
using ValmeVel;
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel.Barcode.Web
{ 
    [Guid("5d41ca00-39c6-4320-be45-7fcb95dc206b")]
    public partial class AccessDenied : BrarezaPage
    {
        /// <summary>
        /// The code is stored in session as a plain int, so member order sets the values:
        /// NoPermissionToViewPage is 0, NoPermissionToLoadItem is 1 and None is 2. Reordering the
        /// members changes what stored values mean.
        /// </summary>
        public enum ErrorMessage
        {
            NoPermissionToViewPage,
            NoPermissionToLoadItem,
            None
        }
    
        protected BrarezaResourceManager mResMgr = new BrarezaResourceManager(typeof(AccessDenied));

        protected string GetTitle()
        {
            string value = mResMgr.GetString("pgTitle");
            
            return value;
        }

        protected override void OnInit(EventArgs e)
        {
            // Both providers are keyed by the GUID in this class's Guid attribute, and both are
            // set before base.OnInit runs.
            BreadCrumbControl1.DataProvider = new NSBreadCrumbProvider(typeof(AccessDenied).GUID);
            PageTitleControl1.DataProvider = new NSPageTitleProvider(typeof(AccessDenied).GUID);

            HelpControlExtensionHelper.SetupHelp(helpControl, "accessdenied_aspx");

            base.OnInit(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            ExpandableSectionControl1.HeaderText = "";
            String mMsg = "";
            ErrorMessage mMsgType = ErrorMessage.None;
            try
            {
                // The session value is unboxed to int and then cast, so a stored 0 becomes
                // NoPermissionToViewPage. A value that is not a boxed int throws here and goes to
                // the catch below.
                if (this.Session[Asstd.AccessDeniedMessageName] != null)
                    mMsgType = (ErrorMessage)(int)this.Session[Asstd.AccessDeniedMessageName];

                switch (mMsgType)
                {
                    case ErrorMessage.NoPermissionToLoadItem:
                        mMsg = mResMgr.GetString("NO_PERMISSION_TO_LOAD_ITEM");
                        break;
                    case ErrorMessage.NoPermissionToViewPage:
                        mMsg = mResMgr.GetString("NO_PERMISSION_TO_VIEW_PAGE");
                        break;
                    // None and any number not listed here leave mMsg empty.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfoToBrarezaLog(String.Format("SUPPRESSED: Cannot get error message value from the session. {0}", ex.Message));
            }
            // This runs after the try, so an empty message is still added when reading the session
            // failed.
            contentFrame.Controls.Add(new System.Web.UI.LiteralControl(mMsg));
        }
    }
}

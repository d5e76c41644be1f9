/*
 * Backs a console page: OnInit points the breadcrumb, title and help controls at providers and
 * creates the page's resource manager, and Page_Load sets ControlCulture from the thread's UI
 * culture. The remaining helpers each return one value as a string: the assembly version with
 * commas, a resource string from the InstallABM resources, and the authenticated user name with
 * backslashes doubled. OnInit has to run before GetStringInstallABMFromResource, which replaces
 * the manager it creates.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Threading;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using ComponentArt.Web.UI;

using Brareza.Console.WebControls;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Alt = Brareza.NS.UI;
using SharedData = ValmeVel.Barcode.Base.SharedData;
using CodeQuality = ValmeVel.Barcode.Base.CodeQuality;
using SMPIntegration = ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SMPIntegration;


namespace ValmeVel.Barcode.Web
{
    [Guid("e54eb896-0fbb-4123-8bce-5ee1edfa7d90")]
    public class ConsoleApplication : BarcodeSolutionPage 
    {
        protected BrarezaResourceManager mResMgr;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Brareza.WebControls.HelpControl helpControl;
        protected Brareza.WebControls.BreadCrumbControl BreadCrumbControl1;
        protected Brareza.WebControls.PageTitleControl PageTitleControl1;
        protected Brareza.WebControls.StatusPanelControl statusPanel;
        
        /// <summary>
        /// Starts as en-US for every request; Page_Load overwrites it only when the UI culture
        /// gives another choice.
        /// </summary>
        protected string ControlCulture = DefaultCulture;
        const string DefaultCulture = "en-US";
 
        protected override void OnInit(EventArgs e)
        {
            // typeof(ConsoleApplication).GUID returns the value of the Guid attribute on the
            // class, so both providers are keyed by that fixed value.
            BreadCrumbControl1.DataProvider = new NSBreadCrumbProvider(typeof(ConsoleApplication).GUID);
            PageTitleControl1.DataProvider = new NSPageTitleProvider(typeof(ConsoleApplication).GUID);
            
            helpControl.DataProvider = new Brareza.Console.WebControls.HelpProvider();
            helpControl.ProductID = Base.SharedData.Guids.BarcodeSolution.Product.ToString();
            // Help lookups use the Barcode Solution product id together with this page id.
            helpControl.PageID = "consoleapplication_aspx";
            
            base.OnInit(e);

            mResMgr = new BrarezaResourceManager(typeof(ConsoleApplication));
        }
        

        protected void Page_Load(object sender, System.EventArgs e)
        {

            // Maps the UI culture to one full culture per language for the page controls; a bare
            // language name is used as it is.
            var cultureName = Thread.CurrentThread.CurrentUICulture.Name;
            // For example "de-AT" splits into "de" and "AT", and the switch below picks "de-DE".
            // The invariant culture has an empty name, which also gives one part, so
            // ControlCulture becomes an empty string.
            var lang = cultureName.Split('-');
            if (lang.Length == 1)
            {
                ControlCulture = cultureName;
                // Returning here is safe because it is the last step of the method.
                return;
            }
            // Languages not listed keep the default en-US set in the field initialiser.
            switch (lang[0])
            {
                case "en":
                    {
                        ControlCulture = DefaultCulture;
                        break;
                    }
                case "de":
                    {
                        ControlCulture = "de-DE";
                        break;
                    }
                case "es":
                    {
                        ControlCulture = "es-ES";
                        break;
                    }
                case "fr":
                    {
                        ControlCulture = "fr-FR";
                        break;
                    }
                case "it":
                    {
                        ControlCulture = "it-IT";
                        break;
                    }
                case "ja":
                    {
                        ControlCulture = "ja-JP";
                        break;
                    }
                case "ko":
                    {
                        ControlCulture = "ko-KR";
                        break;
                    }
                case "pt":
                    {
                        // Only the language part is checked, so "pt-BR" is also mapped to "pt-PT".
                        ControlCulture = "pt-PT";
                        break;
                    }
                case "ru":
                    {
                        ControlCulture = "ru-RU";
                        break;
                    }
                case "zh":
                    {
                        ControlCulture = "zh-CN";
                        break;
                    }
            }
        }

        protected string GetVersionWithComma()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(".", ",");
        }
        
        protected string GetStringInstallABMFromResource(string str)
        {
            // Replaces the page's resource manager, so later mResMgr lookups in this request read
            // InstallABM strings.
            mResMgr = new BrarezaResourceManager(typeof(InstallABM));
            return mResMgr.GetString(str);
        }

        protected string SafeUserName()
        {
            // A missing or empty auth_user server variable gives an empty string, never null.
            if (string.IsNullOrEmpty(Request.ServerVariables["auth_user"]))
            {
                return "";
            }
            return Request.ServerVariables["auth_user"].Replace(@"\", @"\\");
        }

    }
}

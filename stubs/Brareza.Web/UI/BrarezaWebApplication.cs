/*
 * Stands in for the platform console's web application (Brareza.NS.UI.BrarezaWebApplication): the
 * HttpApplication every console web application derives from. At start it loads the console's
 * items (App_Data/Items) and starts the platform's event queue; each request runs in the culture of
 * the browser's first language.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using Brareza.NS.StandardItems.Messaging;

namespace Brareza.NS.UI
{
    public class BrarezaWebApplication : HttpApplication
    {
        public override void Init()
        {
            base.Init();
            BeginRequest += (sender, args) => SetRequestCulture();
        }

        // Its second parameter is an object: Mono's application factory fires the first
        // Application_Start(object, EventArgs) it meets, and a derived application's private one
        // comes after this protected one, which it calls.
        protected void Application_Start(object sender, object e)
        {
            ConsoleItems.Load(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "Items"));
            EventQueue.Start();
        }

        private void SetRequestCulture()
        {
            string[] languages = Request.UserLanguages;
            if (languages == null || languages.Length == 0)
                return;
            try
            {
                CultureInfo culture = CultureInfo.GetCultureInfo(languages[0].Split(';')[0]);
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (CultureNotFoundException)
            {
                // An unknown language keeps the server's culture.
            }
        }
    }
}

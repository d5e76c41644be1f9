using System;
using System.Text;
using System.Web.Services.Protocols;

using System.Security.Cryptography;
using FenriNor.Application;

namespace Brareza.Barcoder.CYDETORLicensing
{
    internal class Util
    {
        public static string LicensingURL()
        {
            StringBuilder sBuilder = new StringBuilder();
            FenriNor.Configuration.ConfigurationManager config = Program.ConfigurationManager;
            if (config.AppSettings["SyncSecureMode"].Equals("true", System.StringComparison.InvariantCultureIgnoreCase)) {
                sBuilder.Append("https://");
            }
            else {
                sBuilder.Append("http://");
            }
            sBuilder.Append(config.AppSettings["SyncServerName"]).Append("/");
            sBuilder.Append(config.AppSettings["CYDETORLicensingWebService"]);
            return sBuilder.ToString();

        }


    }
}

/*
 * Static helpers for a web application. They build URLs from the current HTTP request and return
 * fixed license-service links, resolving redirect links by reading the Location header of a HEAD
 * response. They also insert spaces into identifiers, read the assembly version and decrypt the
 * PFX password from configuration.
 */
using System;
using System.IO;
using System.Net;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.UI;
using System.Text.RegularExpressions;
using System.Security;
using System.Configuration;

namespace ValmeVel.Common
{
    public class Utility
    {
        public static string GetCurrentURLPath()
        {
            var request = System.Web.HttpContext.Current.Request;

            var baseUrl = new Uri(request.Url.ToString());

            var fullUrl = string.Format("{0}{1}{2}{3}", baseUrl.Scheme, Uri.SchemeDelimiter, baseUrl.Authority, baseUrl.AbsolutePath);

            return fullUrl.Substring(0, fullUrl.LastIndexOf('/')) + "/";
        }

        /// <summary>
        /// Returns only the scheme and authority of the current request, with no path.
        /// </summary>
        public static string GetFullRootUrl()
        {
            return System.Web.HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>
        /// Each access makes a network HEAD request, and a failure propagates because
        /// rethrowException is true.
        /// </summary>
        public static string LicenseManagerDownloadLicenseFileUrl
        {
            get { return resolveUrlRedirection("http://go.licensing.example/bcelm/svc/dllf", true); }
        }

        public static string LicenseManagerDownloadEulaUrl
        {
       	    get { return resolveUrlRedirection("http://go.licensing.example/bcelm/svc/dleula", true); }
        }

        public static string LicenseManagerCheckRedemptionCodeUrl
        {
            get { return resolveUrlRedirection("http://go.licensing.example/bcelm/svc/crc", true); }
        }

        public static string LicenseManagerManualRedemptionUrl
        {
            // With rethrowException false, a failed lookup returns the unresolved link instead of
            // throwing.
            get { return resolveUrlRedirection("http://go.licensing.example/bcelm/activate", false); }
        }

	    /// <summary>
	    /// The support, website and EULA links are returned as-is, with no network access.
	    /// </summary>
	    public static string LicenseManagerSupportUrl
	    {
		    get { return "http://go.licensing.example/bcels/support"; }
	    }

	    public static string CydetorWebsiteUrl
	    {
		    get { return "http://www.licensing.example"; }
	    }

	    public static string LicensingSolutionEulaUrl
	    {
		    get { return "http://go.licensing.example/bcels/legal"; }
	    }

        // Inserts a space between a lowercase letter and a following uppercase letter, e.g. "MaxClients" becomes "Max Clients".
        public static string ToSentenceCase(string str)
        {
            return Regex.Replace(str, "[a-z][A-Z]", m => m.Value[0] + " " + m.Value[1]);
        }

        /// <summary>
        /// Decrypts the "PfxHash" app setting with EncryptionUtil into a SecureString;
        /// LicensingSolutionDigitalSignatureProvider uses it as the PFX password.
        /// </summary>
        public static SecureString PfxHash()
        {
            var encUtil = new EncryptionUtil();
            return encUtil.Decrypt(ConfigurationManager.AppSettings["PfxHash"]);
        }

        public static string GetAssemblyVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Resolves only links that start with the redirect host prefix; any other link is returned
        /// unchanged. It sends a HEAD request and returns the Location header. HTTP error statuses
        /// surface as WebException from GetResponse, which is rethrown or swallowed according to
        /// rethrowException.
        /// </summary>
        private static String resolveUrlRedirection(String fromUrl, bool rethrowException)
        {
            var toUrl = fromUrl;
            if (fromUrl.StartsWith("http://go.licensing.example"))
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(fromUrl);
                    request.Method = "HEAD";
                    // Turning off automatic redirects keeps the redirect response itself, so its
                    // Location header can be read instead of followed.
                    request.AllowAutoRedirect = false;

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        toUrl = response.GetResponseHeader("Location");
                    }
                }
                catch (Exception)
                {
                    if (rethrowException)
                        throw;
                }
            }
            return toUrl;
        }
    }
}

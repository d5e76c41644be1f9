/*
 * An HTTP handler dispatches on the action query value to one of two static routines, kept in a
 * dictionary that the static constructor builds once. One relays EULA text fetched from a
 * configured URL. The other checks a redemption code's checksum and imports a license file for a
 * server ID. Results go back as plain-text bodies prefixed Ok:, Error: or Unknown:, while missing
 * or unregistered actions get status 400.
 */
using ValmeVel.BLL;
using ValmeVel.Common;
using Properties=ValmeVel.Properties;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace ValmeVel.Services
{
    /// <summary>
    /// LicensingManager manages the license related tasks that originates from Licensing site and provides the necessary information to process it
    /// </summary>
    public class LicensingManager : IHttpHandler
    {
        private enum HandlerCommand
        {
            downloadEula,
            redeemLicense
        }

        private enum QueryKey
        {
            redemptionCode,
            serverId,
            action
        }

        /// <summary>
        /// Keys are the enum member names, and the default comparer is case-sensitive, so the query
        /// must match exactly. For example, action=redeemLicense is found but action=RedeemLicense
        /// gets 400.
        /// </summary>
        private static Dictionary<string, Action<HttpContext>> _commandHandlers;

        static LicensingManager()
        {
            _commandHandlers = new Dictionary<string, Action<HttpContext>>();
            _commandHandlers.Add(HandlerCommand.downloadEula.ToString(), HandleDownloadEula);
            _commandHandlers.Add(HandlerCommand.redeemLicense.ToString(), HandleLicenseRedemption);
        }

        public void ProcessRequest(HttpContext context)
        {                        
            String action = getQuery(QueryKey.action);

            if (validateQueryInput(action))
            {
                try
                {
                    // If the handler is registered, handle it.
                    // Otherwise, return a 400 (Bad Request) error.

                    if (_commandHandlers.ContainsKey(action))
                    {
                        _commandHandlers[action](context);
                    }
                    else
                    {
                        context.Response.StatusCode = 400;
                    }
                }
                catch (Exception ex)
                {
                    // Failures that a handler does not catch itself, such as a failed EULA
                    // download, still return the default status with an Error: text body, unlike
                    // the 400 given for bad input.
                    context.Response.Write("Error:" + ex.Message);
                }
            }
            else
            {
                context.Response.StatusCode = 400;
            }

            // This is required when using handler.
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
        }

        private static bool validateQueryInput(string action)
        {
            // Null, empty and whitespace-only values all fail. For example, a value of a single
            // space trims to empty and leads to a 400.
            return action != null && action.Trim() != string.Empty;
        }

        private static void HandleDownloadEula(HttpContext context)
        {
            using (WebClient w = new WebClient())
            {
                // The fetched bytes are always decoded as UTF-8, whatever charset the remote
                // server declared, then written as text.
                byte[] data = w.DownloadData(Utility.LicenseManagerDownloadEulaUrl);
                string downloadString = Encoding.UTF8.GetString(data);
                context.Response.Write(downloadString);
            }
        }

        private static string getQuery(QueryKey key)
        {
            // Values come from HttpContext.Current rather than a passed context, so this only
            // works while a current request exists.
            return HttpContext.Current.Request.QueryString[key.ToString()];
        }

        private static void HandleLicenseRedemption(HttpContext context)
        {
            String redemptionCode = getQuery(QueryKey.redemptionCode);
            String serverId = getQuery(QueryKey.serverId);


            if (validateQueryInput(redemptionCode) && validateQueryInput(serverId))
            {
                var licenseFileManager = new LicenseFileManager();
                try
                {
                    // The checksum is tested locally first, so a malformed code fails with the
                    // InvalidRedemptionCode message and never reaches the import call.
                    if (!RedemptionCode.ValidateCheckSum(redemptionCode))
                    {
                        throw new KnownAppException(Properties.Resources.InvalidRedemptionCode);
                    }
                    var licenseFile = licenseFileManager.ImportLicenseFileFromWebCall(redemptionCode, serverId);
                    context.Response.Write("Ok: " + licenseFile.LicenseFileId);
                }
                catch (KnownAppException kex_)
                {
                    string errorMsg = kex_.Message;
                    // The prefix is added only when missing, so the body starts with Error: either
                    // way. For example, "bad code" becomes "Error: bad code".
                    if (!kex_.Message.StartsWith("Error:")) errorMsg = "Error: " + kex_.Message;
                    context.Response.Write(errorMsg);
                }
                catch (Exception ex)
                {
                    // Unexpected failures get a separate Unknown: prefix, so a caller can tell
                    // them apart from known application errors.
                    context.Response.Write("Unknown: " + ex.Message);
                }
            }
            else
            {
                context.Response.StatusCode = 400;
            }
        }

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET create a new handler instance for each request;
                // the only shared state is the static dictionary.
                return false;
            }
        }
    }
}

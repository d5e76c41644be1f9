/*
 * Serves a plain-text resource count for a barcode sync profile in answer to an HTTP request.
 * ProcessRequest reads the Action query value, and GetAction maps it to an action; only the count
 * action does any work, and any other value leaves the response empty. RunResourceCount checks its
 * query values and loads the profile as writable. It sets the requested level of association on
 * the profile's model, then writes a localized message that holds the profile's complete resource
 * count and, optionally, the number of user-added resources.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;
using Brareza.NS.Utilities;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;

namespace ValmeVel.Barcode.Web
{
    [WebService(Namespace= "http://www.vendor.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class AjaxActionHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        private enum Actions
        {
            Unknown,
            ResourceCount
        }

        private static Actions GetAction()
        {
            HttpRequest request = HttpContext.Current.Request;
            if (!string.IsNullOrEmpty(request.QueryString["Action"]))
            {
                // Only the value "1" is recognized; anything else, including a missing value,
                // falls through to Unknown.
                switch (request.QueryString["Action"].ToLower())
                {
                    case "1":
                        return Actions.ResourceCount;
                }
            }

            return Actions.Unknown;
        }


        public void RunResourceCount(HttpContext context)
        {
            // All three query values are required; if any is missing or empty, the response ends
            // with no body.
            if (string.IsNullOrEmpty(context.Request.QueryString["ProfileGuid"]) || string.IsNullOrEmpty(context.Request.QueryString["Level"]) || string.IsNullOrEmpty(context.Request.QueryString["AllowUserAndResources"]))
            {
                context.Response.End();
                return;
            }

            BrarezaResourceManager mResMgr = new BrarezaResourceManager(typeof(SyncProfile));
            try
            {
                context.Response.ContentType = "text/plain";
                // A malformed ProfileGuid makes the Guid constructor throw, and the general catch
                // below handles it.
                BarcodeSyncProfile profile = Brareza.NS.ItemManagement.Item.GetItem(new Guid(context.Request["ProfileGuid"]), Brareza.NS.ItemManagement.ItemLoadFlags.WriteableIgnoreAll) as BarcodeSyncProfile;
                // A non-numeric Level makes Convert.ToInt32 throw, which also lands in the general
                // catch.
                profile.Model.LevelOfAssociation = Convert.ToInt32(context.Request.QueryString["Level"]);
                // Only "true" in any letter case counts as true; "yes" or "1" are false, so the
                // second placeholder gets "0".
                var allowUserAndResources = bool.TrueString.Equals(context.Request.QueryString["AllowUserAndResources"], StringComparison.OrdinalIgnoreCase);
                context.Response.Write(string.Format(mResMgr.GetString("labelDownloadConfigurationCount.Text"),
                    profile.CompleteResourceCount,
                    allowUserAndResources ? UserProfileManager.GetResources(profile.Guid).Count.ToString() : "0"
                    ));
                context.Response.End();
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Response.End aborts the thread with ThreadAbortException, so it is rethrown here
                // to keep the general catch from logging a normal end as an error.
                throw;
            }
            catch (Exception ex)
            {
                string sErrorText1 = mResMgr.GetString("ErrorLoadingResourceCount");
                Logger.LogExceptionToBrarezaLog(sErrorText1, ex);
                // On any other failure the client gets an empty body, and the error is only
                // written to the log.
                context.Response.Write("");
                context.Response.End();
            }
        }
        public void ProcessRequest (HttpContext context)
        {
            Actions action = GetAction();

            switch (action)
            {
                case Actions.ResourceCount:
                    RunResourceCount(context);
                    break;
                default:
                    break;
            }

        }
 
        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET create a new handler instance for each request.
                return false;
            }
        }
      
    }

}

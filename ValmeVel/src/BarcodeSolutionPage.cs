/*
 * Pages that derive from this class get a read-permission check on their own code-behind GUID
 * during PreInit, after the base PreInit has run. If the current user lacks Read, the view-page
 * denial code goes into session and the request is redirected to the access-denied URL. The thread
 * abort raised by that redirect is caught and only logged. Any other error is logged and leads to
 * the same denial redirect.
 */
using System;
using System.Web.UI;

using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.Web;
using ValmeVel.Barcode.Web.ActiveDirectory;
using ValmeVel.Barcode.Web.Configuration;
using ComponentArt.Web.UI;
using System.ComponentModel;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.Logging;
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel
{
    /// <summary>
    /// Provides page level functionality
    /// </summary>
    public class BarcodeSolutionPage : BrarezaPage
    {
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);

            try
            {
                Brareza.Common.Collections.Generic.Set<Guid> userRights = new Brareza.Common.Collections.Generic.Set<Guid>();
                Guid pageGuid = Guid.Empty;

                // Only the generated _aspx class qualifies, and its base type is the code-behind
                // class whose Guid attribute identifies the page. For any other type, pageGuid
                // stays empty and no check runs.
                if (GetType().Name.Contains("_aspx"))
                {
                    pageGuid = GetType().BaseType.GUID;
                }

                if (pageGuid != Guid.Empty)
                {
                    userRights.Add(Brareza.NS.Security.SecurityPermissionConstant.Read);

                    Brareza.Common.Collections.Generic.Set<Guid> targetGuids = new Brareza.Common.Collections.Generic.Set<Guid> { pageGuid };
                    bool access = Utils.CheckHasRequiredPermissions(Brareza.NS.Security.SecurityContextManager.GetAuthenticationNameFromContext(), targetGuids, userRights);

                    if (!access)
                    {
                        // The code is set before the redirect because Response.Redirect ends the
                        // request with a thread abort, and nothing after it runs.
                        Session[Asstd.AccessDeniedMessageName] = (int)AccessDenied.ErrorMessage.NoPermissionToViewPage;
                        Response.Redirect(Asstd.AccessDeniedURL);
                    }
                }
            } 
            catch (System.Threading.ThreadAbortException taEx)
            {
                Logger.LogInfoToBrarezaLog(String.Format("SUPPRESSED: Thread was aborted! Unable to check license and permissions. {0}", taEx.Message));
            }
            catch (Exception ex)
            {
                Logger.LogExceptionToBrarezaLog("Error performing License Expiry Check:" + ex.Message, ex);

                Session[Asstd.AccessDeniedMessageName] = (int)AccessDenied.ErrorMessage.NoPermissionToViewPage;
                // This redirect is thrown from inside a catch block, so its thread abort leaves
                // OnPreInit instead of reaching the handler above.
                Response.Redirect(Asstd.AccessDeniedURL);
            }
        }
      }
}

/*
 * Pages that derive from this class get two read-permission checks during PreInit, after the base
 * PreInit has run. The first check targets the GUID of the page's code-behind class, and the
 * second targets the GUID of the loaded page item. If either check fails, the item GUID is empty,
 * or the item check throws, the view-page denial code is stored in session and the request is
 * redirected to the access-denied URL. Errors outside the item check are logged and also lead to
 * that redirect.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.Web;
using ValmeVel.Barcode.Web.ActiveDirectory;
using ValmeVel.Barcode.Web.Configuration;
using Brareza.NS.UI;
using Brareza.NS;
using Brareza.NS.Logging;
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel
{
    public class BarcodeSolutionItemPage : ItemPage
    {
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);

            try
            {

                Brareza.Common.Collections.Generic.Set<Guid> userRights = new Brareza.Common.Collections.Generic.Set<Guid>();
                Guid pageGuid = Guid.Empty;

                // ASP.NET compiles each .aspx into a generated class whose name contains _aspx and
                // which derives from the code-behind class. BaseType is therefore the code-behind
                // class, and its Guid attribute identifies the page. For any other type, pageGuid
                // stays empty and the page check is skipped.
                if (GetType().Name.Contains("_aspx"))
                {
                    pageGuid = GetType().BaseType.GUID;
                }

                if (pageGuid != Guid.Empty)
                {
                    userRights.Add(Brareza.NS.Security.SecurityPermissionConstant.Read);

                    Brareza.Common.Collections.Generic.Set<Guid> targetGuids = new Brareza.Common.Collections.Generic.Set<Guid> { pageGuid };
                    // Asks whether the current authenticated user holds Read on this single page
                    // GUID.
                    bool access = Utils.CheckHasRequiredPermissions(Brareza.NS.Security.SecurityContextManager.GetAuthenticationNameFromContext(), targetGuids, userRights);

                    if (!access)
                    {
                        // Response.Redirect raises a thread abort here, so the item check is
                        // skipped and control goes to the outer catch.
                        RedirectToAccessDenied();
                    }
                }


                try
                {

                    // If reading PageItem throws, the general catch below logs the error and
                    // denies access.
                    pageGuid = PageItem.Guid;

                    if (pageGuid != Guid.Empty)
                    {
                        userRights.Add(Brareza.NS.Security.SecurityPermissionConstant.Read);
                        Brareza.Common.Collections.Generic.Set<Guid> targetGuids = new Brareza.Common.Collections.Generic.Set<Guid> { pageGuid };
                        bool access = Utils.CheckHasRequiredPermissions(Brareza.NS.Security.SecurityContextManager.GetAuthenticationNameFromContext(), targetGuids, userRights);
                        if (!access)
                        {
                            RedirectToAccessDenied();
                        }
                    }
                    else
                    {
                        // An item with an empty GUID cannot be checked, so it is treated as
                        // denied.
                        RedirectToAccessDenied();
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // The abort is rethrown so that an item-level redirect is not taken for a
                    // check error, which would cause a second redirect.
                    throw;
                }
                catch (Exception taEx)
                {
                    Logger.LogExceptionToBrarezaLog("Error performing Item Permission Check:" + taEx.Message, taEx);

                    RedirectToAccessDenied();
                }
            } 
            catch (System.Threading.ThreadAbortException taEx)
            {
                // Thread aborts raised by the page-level or item-level redirect end up here and are only logged,
                // letting the redirect finish.
                Logger.LogInfoToBrarezaLog(String.Format("SUPPRESSED: Thread was aborted! Unable to check license and permissions. {0}", taEx.Message));
            }
            catch (Exception ex)
            {
                Logger.LogExceptionToBrarezaLog("Error performing License Expiry Check:" + ex.Message, ex);

                RedirectToAccessDenied();
            }
        }

        /// <summary>
        /// Stores the code 0 (NoPermissionToViewPage), which the access-denied page maps to its
        /// view-page message. The code is set before the redirect because Response.Redirect ends
        /// the request and nothing after it runs.
        /// </summary>
        private void RedirectToAccessDenied()
        {
            Session[Asstd.AccessDeniedMessageName] = (int)AccessDenied.ErrorMessage.NoPermissionToViewPage;
            Response.Redirect(Asstd.AccessDeniedURL);
        }
    }
}

/*
 * Serves a license page with two grids, one for license files and one for device licenses. Every
 * request first verifies table signatures; if any fail, it records an incursion and throws.
 * Requests with an ajaxCommand query value get an object-literal reply, and the response ends
 * before the grids are set up. Postbacks with an event argument run a CMD_X_ command to download a
 * file or refresh the page. Other postbacks, and first loads that are not grid callbacks, rebind
 * both grids.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Brareza.NS;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.UI;
using Brareza.WebControls;
using ValmeVel.Common;
using ValmeVel.Common.TamperDetection;
using ValmeVel.Controls;
using System.Collections.Generic;
using ValmeVel.Properties;

namespace ValmeVel
{
	/// <summary>
	/// ViewLicensePage displays LicenseFileGridControl Grid(Grid displays the List Of Imported License Files. ) 
	/// and DeviceLicenseGrid Grid(Grid displays the List Of Device which a re consuming or not, consuming the License).
	/// </summary>
	[GuidAttribute("3204EA0D-70D3-456B-9B21-08239B86B87D")]	
	public class ViewLicensePage : ItemPage
	{
        protected HtmlForm form1;
        protected BreadCrumbControl BreadCrumbControl1;
        protected PageTitleControl PageTitleControl1;
        protected VirtualWindowManagerControl virtualWindowManager;
        protected ExpandableSectionControl ExpandableSectionControl1;
        protected ValmeVel.Controls.LicenseFileGridControl LicenseFileGridControl;
        protected ExpandableSectionControl ExpandableSectionControl2;
        protected ValmeVel.Controls.DeviceLicenseGrid DeviceLicenseGridControl;

        private class Constants
        {
            public static string CommandPrefix { get { return "CMD_X_"; } }
            public static string RedirectUrl { get { return "~/ViewLicensePage.aspx"; } }
            public static string AjaxCommand { get { return "ajaxCommand"; } }
            public static string RequestEventArgument { get { return "__EVENTARGUMENT"; } }
        }

        protected string GetCurrentURLPath()
        {
            return Utility.GetCurrentURLPath();
        }

		/// <summary>
		/// ExecuteCommand method is for performing operation on Either One(LicenseFileGridControl) or Both(DeviceLicenseGrid) Grids.
		/// </summary>
		/// <param name="command">Command is the Operation which is required to perform.</param>
		private void ExecuteCommand(string command)
		{	
			// Replace removes every occurrence of the prefix, not just a leading one. For example,
			// CMD_X_DWS becomes DWS, and a value without the prefix is matched as it stands.
			string commandName = command.Replace(Constants.CommandPrefix, "");

			// Unrecognised command names match no case and do nothing.
			switch (commandName)
			{
                case "DWS":
					byte[] docBytes = LicenseFileGridControl.DownloadLicensefile();
					// If the download returns null, the postback finishes normally and no file is
					// sent.
					if (docBytes != null)
					{
						Response.ContentType="application/octet-stream";
						Response.AppendHeader("content-length", docBytes.Length.ToString());
						Response.AppendHeader("content-Disposition", "attachment;filename=LicenseFile.lic");
						Response.BinaryWrite(docBytes);
						// Flush then End sends the bytes and stops the page, so no page markup is
						// appended to the file.
						Response.Flush();
						Response.End();
					}
					break;

				case "REFRESH":
					// The redirect makes the browser issue a fresh GET, so the next load is not a
					// postback and rebinds both grids.
					Response.Redirect(Constants.RedirectUrl);
					break;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // This check runs on every request, Ajax ones included. The incursion is recorded
            // first, then the exception carries the same resource text that ErrorPage compares
            // against.
            if (!TableSignature.ValidateAll())
            {
                //handle incursion
                EventJournalManager.Instance.AddIncursion(IncursionType.TamperDetected);
                throw new KnownAppException(Resources.TamperDetectedMessage);
            }

            if(Request.QueryString[Constants.AjaxCommand] != null) // this is not a postback
            {
                Response.Clear();
                // The reply is always an object literal, empty braces for an unknown command, and
                // End skips the rest of the page lifecycle.
                Response.Write(HandleAjaxCommand(Request.QueryString[Constants.AjaxCommand]));
                Response.End();
            }

            // These are client-side script expressions, passed to the grid controls as strings.
            LicenseFileGridControl.ClientSideOnImportClick = "ImportButtonClicked()";
            LicenseFileGridControl.ClientSideOnDeleteSelectedClick = "DeleteSelButtonClicked()";
            LicenseFileGridControl.ClientSideOnDeleteAllClick = "DeleteAllButtonClicked()";
            LicenseFileGridControl.ClientSideOnDownloadClick = "DownloadSelButtonClicked()";

			DeviceLicenseGridControl.ClientSideOnRecycleAllClick = "RecycleAllButtonClicked()";
			DeviceLicenseGridControl.ClientSideOnRecycleSelectedClick = "RecycleSelButtonClicked()";

            PageTitleControl1.DataProvider = new ValmeVel.Common.CustomPageTitleProvider()
            {
                Title = "View Licenses",
                Description = "View and manage license files and device licenses here",
                IconUrl = "/Brareza/Images/icn20Tasks.gif"
            };
            BreadCrumbControl1.DataProvider = new NSBreadCrumbProvider(PageItem.Guid);

			// Each flag detects a grid callback by a request parameter named after the controls'
			// generated client IDs. Renaming a control or its container changes that name and
			// breaks the check.
			bool isDeviceLicenseGridControlCallBack = Request["Cart_ExpandableSectionControl2_DeviceLicenseGridControl_GridControl_CAGrid_CallbackParameter"] != null;
			bool isLicenseFileGridControlCallBack = Request["Cart_ExpandableSectionControl1_LicenseFileGridControl_GridControl_CAGrid_CallbackParameter"] != null;

			if (Page.IsPostBack == false)
			{
				// On a first load that is a grid callback, the rebind is skipped.
				if (isDeviceLicenseGridControlCallBack == false && isLicenseFileGridControlCallBack == false)
				{
					RefreshGrids();
				}
			}
			else
			{
                // A postback with an event argument runs a command and skips the rebind; one
                // without an argument rebinds both grids.
                if (Request[Constants.RequestEventArgument] != null)
                {
                    string command = Request[Constants.RequestEventArgument];
                    ExecuteCommand(command);
                }
                else
                {
                    RefreshGrids();
                }
			}
		}

        protected RecycleWarningStatus GetRecycleWarningStatus()
        {
            return EventJournalManager.GetRecycleWarningStatus();
        }

        private void RefreshGrids()
        {
            LicenseFileGridControl.DataBind();
            DeviceLicenseGridControl.DataBind();
        }        
        
        private string HandleAjaxCommand(string commandName)
        {
            // The result stays null for unknown command names, which serialise as empty braces.
            Dictionary<string, string> result = null;
            switch (commandName)
            {
                case "refreshDeviceUsageTable":
                    // The identity converter passes the control's dictionary through, so the
                    // success entry is added to that same dictionary.
                    result = wrapAndExecuteFunc<Dictionary<string, string>>(() => {
                        return DeviceLicenseGridControl.GetTableHeaderContentFromAjax();
                    }, s => { 
                        return s; 
                    });
                    break;
                case "refreshLicenseList":
                    result = wrapAndExecuteFunc<Dictionary<string, string>>(() => {
                        return LicenseFileGridControl.GetTableHeaderContentFromAjax();
                    }, s => { 
                        return s; 
                    });
                    break;
                case "deleteSelected":
                    result = wrapAndExecuteAction(() =>
                    {
                        // The selection comes from the posted form field args, while the command
                        // name comes from the query string.
                        LicenseFileGridControl.DeleteSelectedFiles(Request.Form["args"]);
                    });
                    break;
                case "deleteAll":
                    result = wrapAndExecuteAction(() =>
                    {
                        LicenseFileGridControl.DeleteAllFiles();
                    });
                    break;
                case "recycleSelected":
                    result = wrapAndExecuteAction(() =>
                    {
                        DeviceLicenseGridControl.RecycleSelectedDeviceLicenses(Request.Form["args"]);
                    });
                    break;
                case "recycleAll":
                    result = wrapAndExecuteAction(() =>
                    {
                        DeviceLicenseGridControl.RecycleAllDeviceLicenses();
                    });
                    break;                
                case "getRecycleWarningStatus":
                    // The warning status becomes two string entries. For example, an
                    // IncursionsLeft of 3 becomes incursionsLeft '3'.
                    result = wrapAndExecuteFunc<RecycleWarningStatus>(() =>
                    {
                        return GetRecycleWarningStatus();
                    },s => {
                        return new Dictionary<string, string>{
                           {"incursionsLeft", s.IncursionsLeft.ToString()},
                           {"message", s.Message}
                        };
                    });
                    break;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("{ ");

            if (result != null)
            {
                foreach (var keyValuePair in result)
                {
                    // Keys are written unquoted and values single-quoted after JavaScript
                    // escaping, and a comma follows every pair. For example, one success entry
                    // yields "{ success:'true',  } ".
                    sb.AppendFormat("{0}:'{1}', ", keyValuePair.Key, HttpUtility.JavaScriptStringEncode(keyValuePair.Value));
                }                
            }
            sb.Append(" } ");

            return sb.ToString();            
        }

        /// <summary>
        /// Runs func, then the converter, then adds success=true to the converter's dictionary, so
        /// that dictionary must not already hold success or error keys. If func or the converter
        /// throws, success=false and the full exception text go into the empty dictionary created
        /// first.
        /// </summary>
        private Dictionary<string, string> wrapAndExecuteFunc<TReturnValue>(Func<TReturnValue> func, Func<TReturnValue, Dictionary<string, string>> converter)
        {
            var dictResult = new Dictionary<string, string>();
            try
            {
                var result = func.Invoke();
                dictResult = converter(result);
                dictResult.Add("success", "true");
            }
            catch (Exception ex)
            {
                dictResult.Add("success", "false");
                dictResult.Add("error", ex.ToString());
            }
            return dictResult;
        }

        /// <summary>
        /// Reports success=true when the action completes. A KnownAppException whose message equals
        /// Warning_RefreshBeforeRecycle also counts as success, with its message returned under
        /// messageToShow. Any other KnownAppException is rethrown and escapes HandleAjaxCommand.
        /// All other exceptions are reported as success=false with the exception text.
        /// </summary>
        private Dictionary<string, string> wrapAndExecuteAction(Action action)
        {
            var result = new Dictionary<string, string>();
            try
            {
                action();
                result.Add("success", "true");
            }
            catch (KnownAppException knownAppException)
            {
                if (knownAppException.Message.Equals(Resources.Warning_RefreshBeforeRecycle))
                {
                    result.Add("success", "true");
                    result.Add("messageToShow", knownAppException.Message);
                }
                else
                {
                    result.Add("success", "false");
                    result.Add("error", knownAppException.ToString());
                    throw;
                }
            }
            catch (Exception ex)
            {
                result.Add("success", "false");
                result.Add("error", ex.ToString());
            }
            return result;
        }
    }
}

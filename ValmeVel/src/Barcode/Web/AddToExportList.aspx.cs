using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;

namespace ValmeVel.Barcode.Web
{
    [Guid("f7761286-3c1d-42be-a7b7-a2a3bf17938a")]
    public class AddToExportList : BarcodeSolutionPage
    {
        protected BrarezaResourceManager mResMgr;
        protected DataTable m_profileTable; //a place to save the gotten profile table
        protected string[] m_resourceGuids; //given resource guids
        protected System.Web.UI.WebControls.Literal LiteralTitel;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Brareza.WebControls.HelpControl helpControl;
        protected Brareza.WebControls.DialogTitleControl dialogTitle;
        protected System.Web.UI.WebControls.Label LabelResources;
        protected System.Web.UI.WebControls.Label LabelProfile;
        protected System.Web.UI.WebControls.DropDownList DropDownListProfile;
        protected Brareza.WebControls.PageConfirmationControl PageConfirmation;
        protected Brareza.WebControls.StatusPanelControl StatusPanel;

        /// <summary>
        /// Page Initialization
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Init(object sender, EventArgs e)
        {
            HelpControlExtensionHelper.SetupHelp(helpControl, "addtoexportlist_aspx");
            mResMgr = new BrarezaResourceManager(typeof(AddToExportList));
        }

        /// <summary>
        /// On Page Load control setup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
				// First load reads the posted guids and profiles and keeps them in session, since
				// a postback no longer carries the posted data.
				if (!Page.IsPostBack)
				{
					LiteralTitel.Text = Brareza.NS.ItemManagement.Item.GetName(new Guid("557d230b-9fd3-4a62-bcba-d5529c5aefe1"));
					dialogTitle.Text = LiteralTitel.Text;
					LabelProfile.Text = mResMgr.GetString("LabelProfile.Text");

                    //1. Get A Resource Lists
                    GetAllEditableResourcesFromRequest();
                    ////place an gotten resource guid lists into the Session and doesn't loss during post back
                    Session["ResourceGuids"] = m_resourceGuids;
                    //verify resource count =0
                    if (m_resourceGuids.Length <= 0)
                    {
                        //invalid to export profile lists
                        PageConfirmation.ButtonOK.Enabled = false;
                        string sInfoText = mResMgr.GetString("Info.ResourceCount");
                        StatusPanel.AddMessage(sInfoText, StatusType.INFO);
                        Logger.LogInfoToBrarezaLog(sInfoText);                     
                    }
                    //2. Get All Editable Profile List
                    m_profileTable = new DataTable();
                    // Errors inside are shown and logged there, leaving the table empty rather
                    // than throwing here.
                    GetAllEditableProfilesFromDB();
                    Session["ProfileTable"] = m_profileTable;
                    if (m_profileTable.Rows.Count > 0)
                    {
                        //we got some editable profile(s)                        
                        DropDownListProfile.DataSource = m_profileTable;
                        DropDownListProfile.DataTextField = "Name";
                        DropDownListProfile.DataValueField = "Guid";
                        DropDownListProfile.DataBind();
                    }
                    else
                    {
                        //we have no editable profile(s) 
                        string noItem = mResMgr.GetString("DropDownListProfile.NoItem");
                        // A plain text item with no guid value; OK is disabled so it is never
                        // parsed as a profile guid.
                        DropDownListProfile.Items.Add(noItem);
                        DropDownListProfile.Enabled = false;
                        PageConfirmation.ButtonOK.Enabled = false;
                        //state info
                        string sInfoText = mResMgr.GetString("Info.ProfileCount");
                        StatusPanel.AddMessage(sInfoText, StatusType.INFO);
                        Logger.LogInfoToBrarezaLog(sInfoText);                                  
                    }
                    //3. Label Display
                    LabelResources.Text = string.Format(mResMgr.GetString("LabelResources.Text"), m_resourceGuids.Length);
				}
				else
				{
					// On postback both values come from session; if the session has expired they
					// are null and the OK click fails into its catch.
					m_resourceGuids = Session["ResourceGuids"] as string[];
					m_profileTable = Session["ProfileTable"] as DataTable;
				}
            }
            catch (Exception ex)
            {
                //error state
                PageConfirmation.ButtonOK.Enabled = false;
                string sErrorText = mResMgr.GetString("Error.PageLoad");
                StatusPanel.AddMessage(sErrorText, StatusType.ERROR);
                Logger.LogExceptionToBrarezaLog(sErrorText, ex);
            }
        }

        /// <summary>
        /// Setup a m_resourceGuids which came from url
        /// </summary>
        protected void GetAllEditableResourcesFromRequest()
        {
            if (!string.IsNullOrEmpty(Request.Form["PostData"]))
				m_resourceGuids = HttpUtility.HtmlEncode(Request.Form["PostData"]).Split(',');
			else
				m_resourceGuids = new string[0];
        }
        
        /// <summary>
        /// Setup a table of returned full editable sync profile list from DB
        /// </summary>
        protected void GetAllEditableProfilesFromDB()
        {
            try
            {
                using (DatabaseContext context = DatabaseContext.GetContext())
                {
                    //get all profiles
                    SqlCommand cmd = (SqlCommand)context.CreateCommand("spBCESGetSyncProfiles");
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Culture", SqlDbType.NVarChar, 10).Value = CultureInfo.CurrentUICulture.Name;                    
					SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    // Culture is passed so profile names come back localised for the current UI
                    // culture.
                    adapter.Fill(m_profileTable);
                }
                //demanded all profile lists
                foreach (DataRow row in m_profileTable.Rows)
                {
                    if (!SecurityCache.Demand((Guid)row["Guid"], SecurityPermissionConstant.Read))
                    {
                        // Delete only marks the row, so the enumeration can go on; AcceptChanges
                        // below removes marked rows.
                        row.Delete(); //remove no permssion guid
                        continue;
                    }

                    //get by itemmanagement
                    BarcodeSyncProfile profile = Brareza.NS.ItemManagement.Item.GetItem((Guid)row["Guid"]) as BarcodeSyncProfile;
                    // A non-profile item or missing item makes profile null and throws, which the
                    // catch logs as a load error.
                    if (!profile.Model.AllowUserToAddResources)
                    {
                        row.Delete(); //remove if is not allow user to add resources
                        continue;
                    }
                    //valid profile guid
                }                            
                // Removes rows marked deleted so Rows.Count and binding see only profiles the user
                // may read and add to.
                m_profileTable.AcceptChanges();
            }
            catch (Exception ex)
            {
                m_profileTable.Clear();
                string sErrorText = mResMgr.GetString("Error.GetAllEditableProfiles");
                StatusPanel.AddMessage(sErrorText, StatusType.ERROR);
                Logger.LogExceptionToBrarezaLog(sErrorText, ex);
            }

        }

        /// <summary>
        /// OK Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void PageConfirmation_ClickOK(object sender, EventArgs e)
        {
            try
            {
                //get selected profile
                Guid selectedProfileGuid = new Guid(DropDownListProfile.SelectedValue);
                //get all currenct resources belongs to such profile
                Set<Guid> hsGuids = UserProfileManager.GetResources(selectedProfileGuid);
                //add all resource to this profile, duplicated ones will be ignored by Set 
                foreach (string stringGuid in m_resourceGuids)
                {
                    //invalid one will raising exception
                    hsGuids.Add(new Guid(stringGuid));
                }
                // The whole merged set is written, not only the new guids.
                UserProfileManager.AddResources(selectedProfileGuid, hsGuids);
				// The key check keeps the close script from being registered twice in one request.
				if (!Page.ClientScript.IsStartupScriptRegistered(GetType(), "CloseDialogWindow"))
				{
					Page.ClientScript.RegisterStartupScript(GetType(), "CloseDialogWindow", "window.close();", true);
				}
			}
            catch (Exception ex)
            {
                PageConfirmation.ButtonOK.Enabled = false;
                string sErrorText = mResMgr.GetString("Error.AddResources");
                StatusPanel.AddMessage(sErrorText, StatusType.ERROR);
                Logger.LogExceptionToBrarezaLog(sErrorText, ex);
            }

        }
        /// <summary>
        /// Cancel Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void PageConfirmation_ClickCancel(object sender, System.EventArgs e)
        {
			if (!Page.ClientScript.IsStartupScriptRegistered(GetType(), "CloseDialogWindow"))
			{
				Page.ClientScript.RegisterStartupScript(GetType(), "CloseDialogWindow", "window.close();", true);
			}
		}

    }

}

/*
 * Provides the server side of a page that edits one stored sync profile: which users, departments,
 * cost centers, locations and, where the procurement feature exists, purchase orders, invoices and
 * stock rooms it covers, plus its resource targets, association depth, data classes, resource
 * types, templates, auto-populate mode, flags and a per-profile list of user-specific resources.
 * Page_Init builds the pickers on every request, and the first Page_Load reads the profile and its
 * lookup tables from the database and parks them in Session under "DownloadProfile" and
 * "ProfileDataSet". Later postbacks restore both from Session, run the grid action posted in a
 * hidden field and react to "confirmed" flags that other requests leave in Session. Apply copies
 * the UI back into the model and saves it, Cancel reloads everything from the database, and
 * OnPreRender adds client script that resets emptied pickers after a cancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.UI.WebControls.Comparers;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using ValmeVel.Barcode.Base;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SMPIntegration.DAL;
using ValmeVel.Barcode.SyncProfiles;
using ValmeVel.Barcode.Templates;
using ValmeVel.Barcode.Web.Controls;

namespace ValmeVel.Barcode.Web
{
    /// <summary>
    /// Code-behind page for one profile, addressed by the "ItemGuid" request parameter. Its model
    /// object and lookup tables live in Session between requests, so every postback handler depends
    /// on ValidateAndLoadSessionState having run first in Page_Load.
    /// </summary>
    [Guid("c3a038d6-0850-43da-883c-e1a3a30dbb0c")]
    public class SyncProfile : BarcodeSolutionItemPage
    {
        #region private attributs
        /// <summary>
        /// Reads this page's localized strings; created in Page_Init, so nothing that calls
        /// GetLocalResourceString may run before Page_Init.
        /// </summary>
        protected BrarezaResourceManager mResMgr;
        /// <summary>
        /// Profile being edited; read from the database on the first request and taken from
        /// Session["DownloadProfile"] on every later one, so changes made to it persist across
        /// postbacks until Apply saves them or Cancel reloads them.
        /// </summary>
        protected BarcodeSyncProfile _Profile;
        /// <summary>
        /// Lookup tables for data classes, associations and resource types, plus the
        /// ResourceDetails table behind the user resources grid; kept in Session["ProfileDataSet"],
        /// so deleted grid rows stay pending across postbacks.
        /// </summary>
        protected SyncProfileDataSet _ProfileDataSet;
        protected GenericPicker genericPickerUsers;
        protected GenericPicker genericPickerDepartments;
        protected GenericPicker genericPickerCostCenters;
        protected GenericPicker genericPickerLocations;
        /// <summary>
        /// The three procurement pickers are only created when the procurement feature is available
        /// and stay null otherwise, which is why every use of them sits behind the same feature
        /// check.
        /// </summary>
        protected GenericPicker genericPickerPOs;
        protected GenericPicker genericPickerInvoices;
        protected GenericPicker genericPickerStockRooms;
        /// <summary>
        /// Set by PageConfirmation_ClickCancel during postback event handling and read in
        /// OnPreRender later in the same request; the page instance is new on each request, so the
        /// flag never carries over.
        /// </summary>
        private bool isCanceled;
        #endregion

        #region Controls
        protected System.Web.UI.HtmlControls.HtmlHead head1;
        protected System.Web.UI.WebControls.Literal literalTitel;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Brareza.WebControls.HelpControl helpControl;
        protected Brareza.WebControls.BreadCrumbControl breadCrumb;
        protected Brareza.WebControls.PageTitleControl pageTitle;
        protected System.Web.UI.WebControls.Literal literalPageHelp;
        protected Brareza.WebControls.TabHostControl tabHostSyncProfile;
        protected Brareza.WebControls.TabControl tabResources;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingOrganization;
        protected System.Web.UI.WebControls.Label labelPickerUsers;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdPickerUsers;
        protected System.Web.UI.WebControls.Label labelPickerDepartments;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdPickerDepartments;
        protected System.Web.UI.WebControls.Label labelPickerCostCenters;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdPickerCostCenters;
        protected System.Web.UI.WebControls.Label labelPickerLocations;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdPickerLocations;
        protected Brareza.WebControls.SectionHeadingControl shProcurementTypes;
        protected System.Web.UI.HtmlControls.HtmlTable procurementPickersContainer;
        protected System.Web.UI.WebControls.Label lblPurchaseOrders;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdPurchaseOrders;
        protected System.Web.UI.WebControls.Label lblInvoices;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdInvoices;
        protected System.Web.UI.WebControls.Label lblStockRooms;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdStockRooms;
        protected System.Web.UI.WebControls.Label procurementNotAvailableNote;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingProfileResources;
        protected Brareza.WebControls.ResourceTargetViewControl resourceTargetViewProfileResources;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingAssociatedResources;
        protected System.Web.UI.WebControls.CheckBox checkBoxSynchronizeAssociatedResources;
        protected System.Web.UI.WebControls.Panel pnlAssociatedResources;
        protected System.Web.UI.WebControls.Label labelLevelOfAssociation;
        protected System.Web.UI.WebControls.DropDownList ddlLevelOfAssociation;
        protected System.Web.UI.WebControls.HyperLink hyperLinkProfileDownloadImpact;
        protected Brareza.WebControls.TabControl tabResourceTypes;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingDataClassAssociationPicker;
        protected System.Web.UI.WebControls.Button buttonDataClassAssociationPicker;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingDataClasses;
        protected System.Web.UI.WebControls.DataList repeatedDataClasses;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingAssociations;
        protected System.Web.UI.WebControls.DataList repeatedAssociations;
        protected Brareza.WebControls.TabControl tabPermissions;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingResourceTypes;
        protected GroupedCheckBoxList groupedResourceTypes;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingAvailableTemplates;
        protected GroupedCheckBoxList groupedStandardTemplates;
        protected GroupedCheckBoxList groupedCustomTemplates;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingAutoPopulate;
        protected System.Web.UI.WebControls.CheckBox checkBoxAutoPopulate;
        protected System.Web.UI.WebControls.Panel panelAutoPopulate;
        protected System.Web.UI.WebControls.RadioButton radioButtonBarcodeToSystem;
        protected System.Web.UI.WebControls.CheckBox checkBoxHideSystem;
        protected System.Web.UI.WebControls.RadioButton radioButtonSystemToBarcode;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingUploadVerification;
        protected System.Web.UI.WebControls.CheckBox checkBoxUploadVerification;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingAllowAddResources;
        protected System.Web.UI.WebControls.CheckBox checkBoxAllowAddResources;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingUpdateResourceTargets;
        protected System.Web.UI.WebControls.CheckBox checkBoxUpdateResourceTargets;
        protected Brareza.WebControls.TabControl tabInstallation;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingInstallation;
        protected System.Web.UI.WebControls.Label labelDownloadConfigurationCount;
        protected System.Web.UI.WebControls.Button buttonInstallation;
        protected System.Web.UI.WebControls.Label labelInstallation;
        protected System.Web.UI.WebControls.Panel panelUserResourcesAllowed;
        protected Brareza.WebControls.SectionHeadingControl sectionHeadingUserResources;
        protected Brareza.WebControls.ToolbarButtonControl toolbarButtonUserResourcesAdd;
        protected Brareza.WebControls.ToolbarButtonControl toolbarButtonUserResourcesRemove;
        protected Brareza.WebControls.ToolbarButtonControl toolbarButtonUserResourcesRemoveAll;
        protected Brareza.WebControls.GridControl gridUserResources;
        protected Brareza.WebControls.GridControlColumn gridColumnUserResourcesGuid;
        protected Brareza.WebControls.GridControlColumn gridColumnUserResourcesType;
        protected Brareza.WebControls.GridControlColumn gridColumnUserResourcesName;
        protected Brareza.WebControls.GridControlColumn gridColumnUserResourcesSystemNumber;
        protected Brareza.WebControls.GridControlColumn gridColumnUserResourcesSerialNumber;
        protected Brareza.WebControls.GridControlColumn gridColumnUserResourcesBarcode;
        protected Brareza.WebControls.GridControlColumn gridColumnUserResourcesStatus;
        protected System.Web.UI.WebControls.Button SaveUserSpecificResourcesButton;
        protected System.Web.UI.WebControls.Button CancelUserSpecificResourcesButton;
        protected Brareza.WebControls.PageConfirmationControl pageConfirmation;
        protected Brareza.WebControls.StatusPanelControl statusPanel;
        protected Brareza.WebControls.PageDirtyControl pageDirty;
        protected Brareza.WebControls.VirtualWindowManagerControl virtualWindowManager;
        /// <summary>
        /// Carries the name of a grid action from the browser (written by the SetHidAction script
        /// registered in Page_Load) to ProcessAction on the next postback.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hidRequestAction;
        #endregion Controls

        #region Functions
        /// <summary>
        /// Compress all ids to keep Http header size under the IIS limit of 8KB.
        /// </summary>
        private void CompressIDs()
        {
            // Client IDs are built from the IDs of every parent control, so shortening these
            // container IDs shortens the ID and name of each control nested inside them.
            tabHostSyncProfile.ID = "tab";
            tabInstallation.ID = "tab1";
            tabResources.ID = "tab2";
            tabResourceTypes.ID = "tab3";
            tabPermissions.ID = "tab4";
            gridUserResources.ID = "grd1";
            resourceTargetViewProfileResources.ID = "RTVPR";
        }
        #endregion Functions

        #region On Init events
        /// <summary>
        /// Handle the Init event
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Help is tied to the page key "syncprofile_aspx".
            HelpControlExtensionHelper.SetupHelp(this.helpControl, "syncprofile_aspx");

            // Must exist before LoadGenericPickerInto below, which reads picker texts through
            // GetLocalResourceString.
            mResMgr = new BrarezaResourceManager(typeof(ValmeVel.Barcode.Web.SyncProfile));

            breadCrumb.DataProvider = new NSBreadCrumbProvider(PageItem.Guid);
            pageTitle.DataProvider = new NSPageTitleProvider(PageItem.Guid);

            resourceTargetViewProfileResources.DataProvider = new ResourceTargetViewProvider();
            // The three toolbar buttons are declared on the page but only become part of the
            // grid's toolbar by being added here.
            gridUserResources.Toolbar.ToolbarButtons.Add(toolbarButtonUserResourcesAdd);
            gridUserResources.Toolbar.ToolbarButtons.Add(toolbarButtonUserResourcesRemove);
            gridUserResources.Toolbar.ToolbarButtons.Add(toolbarButtonUserResourcesRemoveAll);

            // The pickers are loaded as user controls at run time, so they are created in Init on
            // every request; this lets ASP.NET match them with their posted values and saved state
            // before Page_Load reads SelectedItems.
            genericPickerUsers = LoadGenericPickerInto(tdPickerUsers, Guids.ResourceType.User, "Users");
            genericPickerDepartments = LoadGenericPickerInto(tdPickerDepartments, Guids.ResourceType.Department, "Departments");
            genericPickerCostCenters = LoadGenericPickerInto(tdPickerCostCenters, Guids.ResourceType.CostCenter, "CostCenters");
            genericPickerLocations = LoadGenericPickerInto(tdPickerLocations, Guids.ResourceType.Location, "Locations");

            // When procurement is unavailable these three pickers are never created and their
            // fields stay null.
            if (SMPEnvironment.IsProcurementFeatureAvailable())
            {
                genericPickerPOs = LoadGenericPickerInto(tdPurchaseOrders, Guids.ResourceType.Purchase, "PO");
                genericPickerInvoices = LoadGenericPickerInto(tdInvoices, Guids.ResourceType.Invoice, "Inv");
                genericPickerStockRooms = LoadGenericPickerInto(tdStockRooms, Guids.ResourceType.StockRoom, "StockRoom");

            }

        }

        

        /// <summary>
        /// Loads one picker user control, sets it up for a resource type and adds it to the given
        /// table cell. Texts come from keys built from stringNameType, so "Users" reads
        /// "genericPickerUsers.NoItemString" and "genericPickerUsers.ItemsSelectedText".
        /// </summary>
        private GenericPicker LoadGenericPickerInto(HtmlTableCell container, Guid resType, string stringNameType)
        {
            GenericPicker pickerItem = (GenericPicker)LoadControl("Controls/GenericPicker.ascx");
            pickerItem.ResourceType = resType;
            pickerItem.NoItemString = GetLocalResourceString(string.Format("genericPicker{0}.NoItemString",stringNameType));
            pickerItem.ItemsSelectedText = GetLocalResourceString(string.Format("genericPicker{0}.ItemsSelectedText", stringNameType));
            // Changes made in the picker mark the page dirty through the client function
            // SetPageDirtyManually.
            pickerItem.PageDirtyJSMethod = "SetPageDirtyManually();";
            pickerItem.ByPassAWCPageDirty = true;
            // Adding to the cell is what places the picker in the control tree, and so in the
            // rendered page.
            container.Controls.Add(pickerItem);
            return pickerItem;
        }
        #endregion On Init events

        /// <summary>
        /// Get the culture for the current server thread according to HTTP headers
        /// </summary>
        /// <returns>Culture for the current server thread o <c>en</c> if fails</returns>
        protected static string ResolveCulture()
        {
            // Takes the first Accept-Language entry, makes a specific culture from it and returns
            // the lower-case name of its parent culture. "fr-CA" gives culture fr-CA whose parent
            // is "fr"; a plain "de" becomes de-DE and also gives "de".
            string[] _userLanguages = HttpContext.Current.Request.UserLanguages;
            // No header or an empty list falls through to the default "en".
            if (_userLanguages != null && _userLanguages.Length > 0)
            {
                try
                {
                    string _language = _userLanguages[0].ToLowerInvariant().Trim();
                    // A tag that is no known culture, or that still carries a quality suffix such
                    // as ";q=0.8", makes CreateSpecificCulture throw; CultureNotFoundException
                    // derives from ArgumentException, so the catch below returns "en".
                    CultureInfo info = CultureInfo.CreateSpecificCulture(_language);
                    if (info != null && info.Parent != null)
                        return info.Parent.ToString().ToLowerInvariant();
                }
                catch (ArgumentException)
                {
                    return "en";
                }
            }
            return "en";
        }

        /// <summary>
        /// Creates a JS code to reinit empty textbox value, if and only if, there are no elements in the selected list
        /// </summary>
        /// <param name="genericPickerInvoices"></param>
        /// <returns></returns>
        private string CreateJsToClearBuggyTextBoxs(GenericPicker genericPickerInvoices)
        {
            // Builds script only for a picker with no selected items; for any other picker it
            // returns null, and StringBuilder.Append adds nothing for a null string.
            if (genericPickerInvoices.SelectedItems.Count == 0)
            {

                // Turning the client ID's underscores into dollar signs gives the form used in the
                // name attribute, so a client ID "a_b" becomes "a$b" and the script looks up the
                // element named "a$b$ssc$textBox".
                string TextBoxName = genericPickerInvoices.ClientID.Replace("_", "$");
                string variablePrefix = "obj";
                Guid randomGuid = Guid.NewGuid();
                // Each snippet gets a variable name from "obj" plus six characters of a fresh
                // GUID, so several snippets joined into one script do not declare the same
                // variable twice.
                string variableName=variablePrefix + randomGuid.ToString().Substring(0, 6);
                return string.Format(@"var {0} = document.getElementsByName('{1}$ssc$textBox')[0];{0}.focus();",variableName,TextBoxName,variableName,variableName);
            }
            return null;
        }

        /// <summary>
        /// Executed by all the events below Page_Load
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                // Each time the resources tab is selected, the browser sets the container div to
                // 800px high and restores its old height 100 ms later; a failure while setting
                // this property is ignored so that rendering continues.
                tabResources.ClientSideOnSelect = "function(e){ var div = document.getElementById('tabControlParentDiv'); var oldHeight = div.style.height;   div.style.height = '800px'; setTimeout(function(){div.style.height = oldHeight;} , 100)   } ";
            }
            catch { }
            //Pickers do not clear all text on cancel
            ReInitSelectedValueWhenCancelBecausePickerDoesnotClearValues();
            // The reset script has to be registered before base.OnPreRender, which is where the
            // page starts building its output.
            base.OnPreRender(e);
        }

        /// <summary>
        /// Pickers do not forget selected items and go back to the actual value in DB.
        /// Textboxs do no go back to the empty value, so clear the selected value.
        /// This method has limits (Bugged method). In cases like (add an item, do not save myProfile then cancel), 
        /// the textbox value will stay not empty. I think it is not a big issue because GroupedComboBox which reeinit values like that, 
        /// has the same behaviour too in that kind of situation.
        /// </summary>
        private void ReInitSelectedValueWhenCancelBecausePickerDoesnotClearValues()
        {
            // Runs only in a postback where the cancel handler set isCanceled in the same request,
            // so a plain load or an Apply never adds the reset script.
            if (Page.IsPostBack && isCanceled)
            {
                StringBuilder script = new StringBuilder();
                script.Append(CreateJsToClearBuggyTextBoxs(genericPickerUsers));
                script.Append(CreateJsToClearBuggyTextBoxs(genericPickerDepartments));
                script.Append(CreateJsToClearBuggyTextBoxs(genericPickerCostCenters));
                script.Append(CreateJsToClearBuggyTextBoxs(genericPickerLocations));
                if (SMPEnvironment.IsProcurementFeatureAvailable())
                {
                    script.Append(CreateJsToClearBuggyTextBoxs(genericPickerPOs));
                    script.Append(CreateJsToClearBuggyTextBoxs(genericPickerInvoices));
                    script.Append(CreateJsToClearBuggyTextBoxs(genericPickerStockRooms));
                }
                // If every picker still has items, each call returned null, the builder stays
                // empty and no script is registered.
                if (script.ToString().Length > 0)
                {
                    // The snippets run inside a function with a try block, so an element that
                    // cannot be found stops the remaining snippets without raising a script error
                    // on the page.
                    string finalJs = "function resetAllPicker(){try {" + script.ToString() + "}catch(e){} } resetAllPicker(); ";
                    Page.ClientScript.RegisterStartupScript(GetType(), "reset", finalJs, true);
                }
            }
        }

        #region On Load events
        protected void Page_Load(object sender, EventArgs e)
        {
            // The install button is made visible on every request, whatever the last request left.
            buttonInstallation.Visible = true;
            // Messages from an earlier request are cleared, so the panel shows only what this
            // request reports.
            this.statusPanel.RemoveAllMessages();

            if (!Page.IsPostBack)
            {
                // A non-empty "redirected" parameter opens the page on tab index 3; the same tab
                // is chosen below for users who may not modify the profile.
                if (!String.IsNullOrEmpty( Page.Request.QueryString["redirected"]))
                {
                    this.tabHostSyncProfile.SelectedTab = 3;
                }
                // During a callback from the target view control the database load is skipped and
                // the state saved by the first request is reused.
                if (!resourceTargetViewProfileResources.IsCallback)
                {

                    try
                    {
                        // ItemGuid comes from the request; a missing profile, or an item that is
                        // not a BarcodeSyncProfile (the cast gives null and the next line throws),
                        // ends in the InvalidProfileGuid message.
                        _Profile = Item.GetItem(GetParamGuid("ItemGuid"), ItemLoadFlags.Full) as BarcodeSyncProfile;
                        _Profile.Model.UserSpecificResources = UserProfileManager.GetResources(_Profile.Guid);
                    }
                    catch (Exception ex)
                    {
                        HandleError(ex, "error.InvalidProfileGuid");
                        // Returning here skips the setup below, so the rest of this load does not
                        // run on a profile that was not read.
                        return;
                    }
                    // Every later postback reads the profile back from this Session entry.
                    Session["DownloadProfile"] = _Profile;
                    // Without modify rights the profile settings are locked, but the user-specific
                    // resources grid stays usable: the page-wide Apply/Cancel is hidden and the
                    // separate Save/Cancel buttons for those resources are shown.
                    if (!_Profile.CanModify())
                    {
                        this.tabHostSyncProfile.SelectedTab = 3;

                        this.genericPickerUsers.Enabled = false;
                        this.genericPickerDepartments.Enabled = false;
                        this.genericPickerCostCenters.Enabled = false;
                        this.genericPickerLocations.Enabled = false;
                        // Only touched when the feature is available, because otherwise these
                        // picker fields are null.
                        if (SMPEnvironment.IsProcurementFeatureAvailable())
                        {
                            this.genericPickerStockRooms.Enabled = false;
                            this.genericPickerPOs.Enabled = false;
                            this.genericPickerInvoices.Enabled = false;
                        }
                        this.resourceTargetViewProfileResources.Enabled = false;
                        this.checkBoxAllowAddResources.Enabled = false;
                        this.checkBoxUpdateResourceTargets.Enabled = false;
                        this.tabResourceTypes.Enabled = false;
                        this.tabPermissions.Enabled = false;
                        this.pageConfirmation.Visible = false;
                        this.SaveUserSpecificResourcesButton.Visible = true;
                        this.CancelUserSpecificResourcesButton.Visible = true;
                        this.checkBoxSynchronizeAssociatedResources.Enabled = false;
                        this.ddlLevelOfAssociation.Enabled = false;
                    }
                    else
                    {
                        this.SaveUserSpecificResourcesButton.Visible = false;
                        this.CancelUserSpecificResourcesButton.Visible = false;
                    }

                    string resultText = GetLocalResourceString("labelDownloadConfigurationCount.Text");
                    // Shows zero counts for now; LocaliseText, which runs later in this same load,
                    // replaces the label text with the "LoadingResourceCount" message.
                    this.labelDownloadConfigurationCount.Text = string.Format(resultText, 0, 0);

                    LoadProfileDataSet();

                }
                else
                {
                    // A callback reuses the profile and data set kept in Session instead of
                    // reading them again.
                    ValidateAndLoadSessionState();
                }
                if (!SMPEnvironment.IsProcurementFeatureAvailable())
                {
                    procurementNotAvailableNote.Visible = true;
                    procurementPickersContainer.Visible = false;
                }
                // The lists have to be filled before LoadSettings, which on a first request marks
                // their items as selected by GUID; an item added later would not be marked.
                SetupResourceTypeList();
                SetupStandardTemplateList();
                SetupCustomTemplateList();
                LoadSettings();
                // true makes the grid read the user-specific resources from the database before
                // binding.
                UpdateUserResourcesGrid(true);
            }
            else
            {
                // Restores _Profile and _ProfileDataSet; every step below uses them.
                ValidateAndLoadSessionState();
                // Handles the grid action posted in the hidden field before the Session flags
                // below are checked.
                ProcessAction();
                // Both picker flags are reset to "undefined" near the end of every load, so
                // "confirmed" is seen only if it was written after the previous request finished.
                if (this.Session["ResourcePickerState"].ToString() == "confirmed")
                {
                    // false rebinds from rows already in the data set instead of reading them from
                    // the database again.
                    UpdateUserResourcesGrid(false);
                }
                if (this.Session["DataClassAssociationPickerState"].ToString() == "confirmed")
                {
                    // Reloads the data class and association lists from the model and marks the
                    // page dirty so the user is reminded to apply.
                    LoadSettings();
                    pageDirty.Dirty = true;
                   
                }
                // The association level can only be changed while the check box is ticked;
                // clearing the box also puts the list back to level 0.
                if (this.checkBoxSynchronizeAssociatedResources.Checked)
                {
                    pnlAssociatedResources.Enabled = true;
                }
                else
                {
                    pnlAssociatedResources.Enabled = false;
                    ddlLevelOfAssociation.SelectedIndex = 0;
                }
            }

            LocaliseText();

            // Clean updates tags in session
            Session["ResourcePickerState"] = "undefined";
            Session["DataClassAssociationPickerState"] = "undefined";

            // Exposes the profile GUID to the browser as gsProfileGuid; registered once per
            // request.
            if (!Page.ClientScript.IsClientScriptBlockRegistered("RegisterProfileGuid"))
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "RegisterProfileGuid", string.Format("var gsProfileGuid = '{0}';", _Profile.Guid), true);

            // The remove-all confirmation text goes to the browser as gsConfirmRemoveAll,
            // HTML-encoded by GetLocalResourceString and placed between double quotes.
            if (!Page.ClientScript.IsClientScriptBlockRegistered("LocalizedText"))
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "LocalizedText", string.Format("var gsConfirmRemoveAll = \"{0}\";", GetLocalResourceString("gsConfirmRemoveAll")), true);


            if (!Page.ClientScript.IsStartupScriptRegistered("SetHidAction"))
            {
                // SetHidAction writes an action name into hidRequestAction, which ProcessAction
                // reads on the next postback.
                string script = string.Format(@"function SetHidAction(action) {{document.getElementById(""{0}"").value = action;}}", hidRequestAction.ClientID);
                Page.ClientScript.RegisterStartupScript(this.GetType(), "SetHidAction", script, true);
            }

            if (!Page.ClientScript.IsStartupScriptRegistered("GetResourcesCount"))
            {
                // Asks the browser to call GetResourcesCount once the page has loaded.
                Page.ClientScript.RegisterStartupScript(this.GetType(), "GetResourcesCount", "GetResourcesCount();", true);
            }
        }

        /// <summary>
        /// Shows the localized message for the key as an error in the status panel and logs the
        /// exception together with that same message.
        /// </summary>
        private void HandleError(Exception ex, string errorMsgKey)
        {
            string errorMsg = GetLocalResourceString(errorMsgKey);
            statusPanel.AddMessage(errorMsg, StatusType.Error);
            Logger.LogExceptionToBrarezaLog(errorMsg, ex);
        }

        /// <summary>
        /// Fills the three lookup tables for the current UI culture. Each load has its own error
        /// handling, so one failure shows its message while the others still run, and the data set
        /// is stored in Session even when a table stayed empty.
        /// </summary>
        private void LoadProfileDataSet()
        {
            _ProfileDataSet = new SyncProfileDataSet();

            // Load all the available resource providers
            LoadProfileDataWithErrorHandling(() =>
                SyncProfileDAL.LoadAllEditableResourceDataClasses(_ProfileDataSet.AllEditableResourceDataClasses, CultureInfo.CurrentCulture.Name),
                "error.GetAllEditableDataClasses");

            LoadProfileDataWithErrorHandling(() =>
                SyncProfileDAL.LoadAllEditableResourceAssociations(_ProfileDataSet.AllEditableResourceAssociations, CultureInfo.CurrentCulture.Name),
                "error.GetAllEditableAssociations");

            LoadProfileDataWithErrorHandling(() =>
                SyncProfileDAL.GetAllEditableResourceTypes(_ProfileDataSet.AllEditableResourceTypes, CultureInfo.CurrentCulture.Name),
                "error.GetAllEditableResourceTypes");

            Session["ProfileDataSet"] = _ProfileDataSet;
        }

        /// <summary>
        /// Restores the state saved in Session by the first request. If either entry is gone, the
        /// request moves to SessionTimeOut.aspx; Server.Transfer ends the response, so no code
        /// after it runs on this page.
        /// </summary>
        private void ValidateAndLoadSessionState()
        {
            _Profile = Session["DownloadProfile"] as BarcodeSyncProfile;
            _ProfileDataSet = Session["ProfileDataSet"] as SyncProfileDataSet;
            if (_Profile == null || _ProfileDataSet == null)
            {
                Server.Transfer("SessionTimeOut.aspx", false);
            }
        }
        #endregion On Load events

        #region HTML control load/save
        /// <summary>
        /// Get a localized string of this page
        /// </summary>
        protected string GetLocalResourceString(string resourcekey)
        {
            // Every string from this method is HTML-escaped, which is right for page text and
            // labels.
            return mResMgr.GetString(resourcekey, EscapeFor.Html);
        }

        /// <summary>
        /// Localize all texts in this page
        /// </summary>
        protected void LocaliseText()
        {
            // Runs on every request, so localized texts are set again after each postback.
            this.buttonDataClassAssociationPicker.Text = GetLocalResourceString("buttonDataClassAssociationPicker.Text");
            this.buttonDataClassAssociationPicker.ToolTip = GetLocalResourceString("buttonDataClassAssociationPicker.ToolTip");
            this.buttonInstallation.Text = GetLocalResourceString("buttonInstallation.Text");
            this.buttonInstallation.ToolTip = GetLocalResourceString("buttonInstallation.ToolTip");
            this.checkBoxAllowAddResources.Text = GetLocalResourceString("checkBoxAllowAddResources.Text");
            this.checkBoxAutoPopulate.Text = GetLocalResourceString("checkBoxAutoPopulate.Text");
            this.checkBoxAutoPopulate.ToolTip = GetLocalResourceString("checkBoxAutoPopulate.ToolTip");
            this.checkBoxUpdateResourceTargets.Text = GetLocalResourceString("checkBoxUpdateResourceTargets.Text");
            this.checkBoxUpdateResourceTargets.ToolTip = GetLocalResourceString("checkBoxUpdateResourceTargets.ToolTip");
            this.checkBoxHideSystem.Text = GetLocalResourceString("checkBoxHideSystem.Text");
            this.checkBoxHideSystem.ToolTip = GetLocalResourceString("checkBoxHideSystem.ToolTip");
            this.checkBoxUploadVerification.Text = GetLocalResourceString("checkBoxUploadVerification.Text");
            this.checkBoxSynchronizeAssociatedResources.Text = GetLocalResourceString("checkBoxSynchronizeAssociatedResources");
            this.gridColumnUserResourcesBarcode.HeadingText = GetLocalResourceString("gridColumnUserResourcesBarcode.HeadingText");
            this.gridColumnUserResourcesName.HeadingText = GetLocalResourceString("gridColumnUserResourcesName.HeadingText");
            this.gridColumnUserResourcesSerialNumber.HeadingText = GetLocalResourceString("gridColumnUserResourcesSerialNumber.HeadingText");
            this.gridColumnUserResourcesStatus.HeadingText = GetLocalResourceString("gridColumnUserResourcesStatus.HeadingText");
            this.gridColumnUserResourcesSystemNumber.HeadingText = GetLocalResourceString("gridColumnUserResourcesSystemNumber.HeadingText");
            this.gridColumnUserResourcesType.HeadingText = GetLocalResourceString("gridColumnUserResourcesType.HeadingText");
            this.gridUserResources.EmptyGridText = GetLocalResourceString("gridUserResources.EmptyGridText");
            this.groupedStandardTemplates.GroupHeader = GetLocalResourceString("groupedAvailableTemplates.GroupHeader");
            this.groupedCustomTemplates.GroupHeader = GetLocalResourceString("groupedCustomTemplates.GroupHeader");
            this.groupedResourceTypes.GroupHeader = GetLocalResourceString("groupedResourceTypes.GroupHeader");
            this.hyperLinkProfileDownloadImpact.Text = GetLocalResourceString("hyperLinkProfileDownloadImpact.Text");
            this.labelInstallation.Text = GetLocalResourceString("labelInstallation.Text");
            this.labelPickerCostCenters.Text = GetLocalResourceString("labelPickerCostCenters.Text");
            this.labelPickerDepartments.Text = GetLocalResourceString("labelPickerDepartments.Text");
            this.labelPickerLocations.Text = GetLocalResourceString("labelPickerLocations.Text");
            this.labelPickerUsers.Text = GetLocalResourceString("labelPickerUsers.Text");
            this.labelLevelOfAssociation.Text = GetLocalResourceString("labelLevelOfAssociation.Text");
            this.literalPageHelp.Text = GetLocalResourceString("literalPageHelp.Text");
            this.literalTitel.Text = GetLocalResourceString("literalTitel.Text");
            this.radioButtonBarcodeToSystem.Text = GetLocalResourceString("radioButtonBarcodeToSystem.Text");
            this.radioButtonBarcodeToSystem.ToolTip = GetLocalResourceString("radioButtonBarcodeToSystem.ToolTip");
            this.radioButtonSystemToBarcode.Text = GetLocalResourceString("radioButtonSystemToBarcode.Text");
            this.radioButtonSystemToBarcode.ToolTip = GetLocalResourceString("radioButtonSystemToBarcode.ToolTip");
            this.sectionHeadingOrganization.Text = GetLocalResourceString("sectionHeadingOrganization.Text");
            this.sectionHeadingOrganization.SummaryText = GetLocalResourceString("sectionHeadingOrganization.SummaryText");
            this.sectionHeadingProfileResources.Text = GetLocalResourceString("sectionHeadingProfileResources.Text");
            this.sectionHeadingAssociatedResources.Text = GetLocalResourceString("sectionHeadingAssociatedResources.Text");
            this.sectionHeadingAssociatedResources.SummaryText = GetLocalResourceString("sectionHeadingAssociatedResources.SummaryText");
            this.sectionHeadingProfileResources.SummaryText = GetLocalResourceString("sectionHeadingProfileResources.SummaryText");
            this.sectionHeadingAllowAddResources.Text = GetLocalResourceString("sectionHeadingAllowAddResources.Text");
            this.sectionHeadingAllowAddResources.SummaryText = GetLocalResourceString("sectionHeadingAllowAddResources.SummaryText");
            this.sectionHeadingUpdateResourceTargets.Text = GetLocalResourceString("sectionHeadingUpdateResourceTargets.Text");
            this.sectionHeadingDataClassAssociationPicker.Text = GetLocalResourceString("sectionHeadingDataClassAssociationPicker.Text");
            this.sectionHeadingDataClassAssociationPicker.SummaryText = GetLocalResourceString("sectionHeadingDataClassAssociationPicker.SummaryText");
            this.sectionHeadingDataClasses.Text = GetLocalResourceString("sectionHeadingDataClasses.Text");
            this.sectionHeadingDataClasses.SummaryText = GetLocalResourceString("sectionHeadingDataClasses.SummaryText");
            this.sectionHeadingAssociations.Text = GetLocalResourceString("sectionHeadingAssociations.Text");
            this.sectionHeadingAssociations.SummaryText = GetLocalResourceString("sectionHeadingAssociations.SummaryText");
            this.sectionHeadingResourceTypes.Text = GetLocalResourceString("sectionHeadingResourceTypes.Text");
            this.sectionHeadingResourceTypes.SummaryText = GetLocalResourceString("sectionHeadingResourceTypes.SummaryText");
            this.sectionHeadingAvailableTemplates.Text = GetLocalResourceString("sectionHeadingAvailableTemplates.Text");
            this.sectionHeadingAvailableTemplates.SummaryText = GetLocalResourceString("sectionHeadingAvailableTemplates.SummaryText");
            this.sectionHeadingAutoPopulate.Text = GetLocalResourceString("sectionHeadingAutoPopulate.Text");
            this.sectionHeadingInstallation.Text = GetLocalResourceString("sectionHeadingInstallation.Text");
            this.sectionHeadingInstallation.SummaryText = GetLocalResourceString("sectionHeadingInstallation.SummaryText");
            this.sectionHeadingUserResources.Text = GetLocalResourceString("sectionHeadingUserResources.Text");
            this.sectionHeadingUserResources.SummaryText = GetLocalResourceString("sectionHeadingUserResources.SummaryText");
            this.sectionHeadingUploadVerification.Text = GetLocalResourceString("sectionHeadingUploadVerification.Text");
            this.tabInstallation.Text = GetLocalResourceString("tabInstallation.Text");
            this.tabPermissions.Text = GetLocalResourceString("tabPermissions.Text");
            this.tabResources.Text = GetLocalResourceString("tabResources.Text");
            this.tabResourceTypes.Text = GetLocalResourceString("tabResourceTypes.Text");
            this.toolbarButtonUserResourcesAdd.Text = GetLocalResourceString("toolbarButtonUserResourcesAdd.Text");
            this.toolbarButtonUserResourcesAdd.ToolTip = GetLocalResourceString("toolbarButtonUserResourcesAdd.ToolTip");
            this.toolbarButtonUserResourcesRemove.Text = GetLocalResourceString("toolbarButtonUserResourcesRemove.Text");
            this.toolbarButtonUserResourcesRemove.ToolTip = GetLocalResourceString("toolbarButtonUserResourcesRemove.ToolTip");
            this.toolbarButtonUserResourcesRemoveAll.Text = GetLocalResourceString("toolbarButtonUserResourcesRemoveAll.Text");
            this.toolbarButtonUserResourcesRemoveAll.ToolTip = GetLocalResourceString("toolbarButtonUserResourcesRemoveAll.ToolTip");
            // The procurement section heading is set even when the feature is unavailable; only
            // the picker labels or the "not available" note depend on it.
            this.shProcurementTypes.Text = GetLocalResourceString("SectionHeadingProcurementTypes");
            shProcurementTypes.SummaryText = GetLocalResourceString("SectionHeadingSummaryProcurementTypes");
            if (SMPEnvironment.IsProcurementFeatureAvailable())
            {
                lblInvoices.Text = GetLocalResourceString("lblInvoices");
                lblPurchaseOrders.Text = GetLocalResourceString("lblPOs");
                lblStockRooms.Text = GetLocalResourceString("lblStockRoom");
            }
            else
            {
                procurementNotAvailableNote.Text = GetLocalResourceString("ProcurementNotAvailableNoteText");
            }
            // Overwrites any count in this label; the count is filled in by the cancel handler, or
            // by the GetResourcesCount script registered in Page_Load.
            this.labelDownloadConfigurationCount.Text = GetLocalResourceString("LoadingResourceCount");
            SaveUserSpecificResourcesButton.Text = GetLocalResourceString("SaveUserSpecificResourcesButton.Text");
            CancelUserSpecificResourcesButton.Text = GetLocalResourceString("CancelUserSpecificResourcesButton.Text");
        }

        /// <summary>
        /// Load the stored configuration to the UI
        /// </summary>
        protected void LoadSettings()
        {
            try
            {
                genericPickerUsers.SelectedItems = _Profile.Model.Users;
                genericPickerDepartments.SelectedItems = _Profile.Model.Departments;
                genericPickerCostCenters.SelectedItems = _Profile.Model.CostCenters;
                genericPickerLocations.SelectedItems = _Profile.Model.Locations;
                if (SMPEnvironment.IsProcurementFeatureAvailable())
                {
                    genericPickerPOs.SelectedItems = _Profile.Model.PurchaseOrders;
                    genericPickerInvoices.SelectedItems = _Profile.Model.Invoices;
                    genericPickerStockRooms.SelectedItems = _Profile.Model.StockRooms;

                }
                // The target view is not reset during its own callback, so the callback works on
                // the targets it already holds.
                if (!resourceTargetViewProfileResources.IsCallback)
                {
                    resourceTargetViewProfileResources.ResourceTargets = _Profile.Model.Targets;
                }
                ddlLevelOfAssociation.Items.Clear();
                // The list holds levels 0 to MaxLevelOfAssociations inclusive, so an item's index
                // equals its level; with a maximum of 3 the items are 0, 1, 2, 3 and level 2 is
                // index 2.
                for (int i = 0; i <= Properties.Settings.Default.MaxLevelOfAssociations; i++)
                {
                    ddlLevelOfAssociation.Items.Add(new ListItem(i.ToString(), i.ToString()));
                }
                // A level above zero means associated resources are synchronized; zero leaves the
                // check box clear and the panel disabled.
                if (_Profile.Model.LevelOfAssociation > 0)
                {
                    checkBoxSynchronizeAssociatedResources.Checked = true;
                    pnlAssociatedResources.Enabled = true;
                    ddlLevelOfAssociation.SelectedIndex = _Profile.Model.LevelOfAssociation;
                }
                else
                {
                    checkBoxSynchronizeAssociatedResources.Checked = false;
                    pnlAssociatedResources.Enabled = false;
                    ddlLevelOfAssociation.SelectedIndex = 0;
                }

                // Both lists show only the rows of the full lookup tables whose GUID the profile
                // holds.
                UpdateDataListBinding(_Profile.Model.DataClasses, _ProfileDataSet.AllEditableResourceDataClasses, repeatedDataClasses);
                UpdateDataListBinding(_Profile.Model.Associations, _ProfileDataSet.AllEditableResourceAssociations, repeatedAssociations);

                if (!Page.IsPostBack)
                {
                    // The items must already be in place (see Page_Load); each is selected only if
                    // its GUID is in the profile's set.
                    UpdateUISelectionFromSet(_Profile.Model.ResourceTypes, groupedResourceTypes.Items);
                    UpdateUISelectionFromSet(_Profile.Model.SelectedStandardTemplates, groupedStandardTemplates.Items);
                    UpdateUISelectionFromSet(_Profile.Model.SelectedCustomTemplates, groupedCustomTemplates.Items);
                    checkBoxUploadVerification.Checked = _Profile.Model.AutoUpload;
                    checkBoxUpdateResourceTargets.Checked = _Profile.Model.AutoUpdateResourceTargets;
                    checkBoxAllowAddResources.Checked = _Profile.Model.AllowUserToAddResources;
                    LoadAutoPopulateSettings();
                }

                // Pickers keep a data error instead of throwing it; the first one found is
                // rethrown here so the catch block below reports it.
                if (genericPickerCostCenters.HasException()) { throw genericPickerCostCenters.GetDataException(); }
                if (genericPickerDepartments.HasException()) { throw genericPickerDepartments.GetDataException(); }
                if (genericPickerLocations.HasException()) { throw genericPickerLocations.GetDataException(); }
                if (genericPickerUsers.HasException()) { throw genericPickerUsers.GetDataException(); }
                if (SMPEnvironment.IsProcurementFeatureAvailable())
                {
                    if (genericPickerPOs.HasException()) { throw genericPickerPOs.GetDataException(); }
                    if (genericPickerInvoices.HasException()) { throw genericPickerInvoices.GetDataException(); }
                    if (genericPickerStockRooms.HasException()) { throw genericPickerStockRooms.GetDataException(); }
                }
            }
            catch (Exception e)
            {
                HandleError(e, "error.LoadSettings");
                // With loading failed, Apply and Cancel are turned off so settings that were only
                // partly loaded cannot be saved.
                pageConfirmation.Enabled = false;
            }
        }

        /// <summary>
        /// Load the settings to UI based on Profile
        /// </summary>
        private void LoadAutoPopulateSettings()
        {
            // Each stored mode maps to one fixed state of the check box, the two radio buttons and
            // "hide system". An unknown value is shown as None.
            switch ( _Profile.Model.AutoPopulateSystemNumber)
            {
                // Copying the system number into the barcode leaves nothing to hide, so "hide
                // system" is cleared and locked.
                case SyncProfileModel.AutoPopulate.SystemNumberToBarcode:
                    this.checkBoxAutoPopulate.Checked = true;
                    this.panelAutoPopulate.Enabled = true;
                    this.radioButtonSystemToBarcode.Checked = true;
                    this.radioButtonBarcodeToSystem.Checked = false;
                    this.checkBoxHideSystem.Enabled = false;
                    this.checkBoxHideSystem.Checked = false;
                    break;
                case SyncProfileModel.AutoPopulate.BarcodeToSystemNumber:
                    this.checkBoxAutoPopulate.Checked = true;
                    this.panelAutoPopulate.Enabled = true;
                    this.radioButtonSystemToBarcode.Checked = false;
                    this.radioButtonBarcodeToSystem.Checked = true;
                    this.checkBoxHideSystem.Enabled = true;
                    this.checkBoxHideSystem.Checked = false;
                    break;
                case SyncProfileModel.AutoPopulate.BarcodeHideSystemNumber:
                    this.checkBoxAutoPopulate.Checked = true;
                    this.panelAutoPopulate.Enabled = true;
                    this.radioButtonSystemToBarcode.Checked = false;
                    this.radioButtonBarcodeToSystem.Checked = true;
                    this.checkBoxHideSystem.Enabled = true;
                    this.checkBoxHideSystem.Checked = true;
                    break;
                case SyncProfileModel.AutoPopulate.None:
                default:
                    this.checkBoxAutoPopulate.Checked = false;
                    this.panelAutoPopulate.Enabled = false;
                    // In the None state the barcode-to-system button is preselected, so ticking
                    // the check box later starts from that choice.
                    this.radioButtonBarcodeToSystem.Checked = true;
                    this.radioButtonSystemToBarcode.Checked = false;
                    this.checkBoxHideSystem.Enabled = false;
                    this.checkBoxHideSystem.Checked = false;
                    break;
            }
        }

        /// <summary>
        /// Save the profile settings
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                _Profile.Model.Users = genericPickerUsers.SelectedItems;
                _Profile.Model.Departments = genericPickerDepartments.SelectedItems;
                _Profile.Model.CostCenters = genericPickerCostCenters.SelectedItems;
                _Profile.Model.Locations = genericPickerLocations.SelectedItems;
                if (SMPEnvironment.IsProcurementFeatureAvailable())
                {

                    _Profile.Model.PurchaseOrders = genericPickerPOs.SelectedItems;
                    _Profile.Model.Invoices = genericPickerInvoices.SelectedItems;
                    _Profile.Model.StockRooms = genericPickerStockRooms.SelectedItems;
                }
                // The cast gives null if the control returns a collection that is not this Set
                // type.
                _Profile.Model.Targets = resourceTargetViewProfileResources.ResourceTargets as Brareza.Common.Collections.Generic.Set<Guid>;
                if (this.checkBoxSynchronizeAssociatedResources.Checked)
                {
                    // Since each list index equals its level (see LoadSettings), the selected
                    // index is stored as the level.
                    _Profile.Model.LevelOfAssociation = ddlLevelOfAssociation.SelectedIndex;
                    pnlAssociatedResources.Enabled = true;
                }
                else
                {
                    _Profile.Model.LevelOfAssociation = 0;
                    pnlAssociatedResources.Enabled = false;
                    ddlLevelOfAssociation.SelectedIndex = 0;
                }
                // Each set is cleared and refilled from the enabled, selected list items.
                UpdateSetFromUISelection(groupedResourceTypes.Items, _Profile.Model.ResourceTypes);
                UpdateSetFromUISelection(groupedStandardTemplates.Items, _Profile.Model.SelectedStandardTemplates);
                UpdateSetFromUISelection(groupedCustomTemplates.Items, _Profile.Model.SelectedCustomTemplates);
                _Profile.Model.AutoUpload = checkBoxUploadVerification.Checked;
                _Profile.Model.AutoUpdateResourceTargets = checkBoxUpdateResourceTargets.Checked;
                _Profile.Model.AllowUserToAddResources = checkBoxAllowAddResources.Checked;
                SaveAutoPopulateSettings();
                // Old counts no longer match the edited settings, so the label goes back to the
                // loading message.
                labelDownloadConfigurationCount.Text = GetLocalResourceString("LoadingResourceCount");
            }
            catch (Exception e)
            {
                HandleError(e, "error.SaveSettings");
            }
        }

        /// <summary>
        /// Turns the auto-populate controls into one stored mode: unticked gives None; ticked with
        /// system-to-barcode gives SystemNumberToBarcode; otherwise "hide system" picks between
        /// BarcodeHideSystemNumber and BarcodeToSystemNumber.
        /// </summary>
        private void SaveAutoPopulateSettings()
        {
            if (this.checkBoxAutoPopulate.Checked)
            {
                if (this.radioButtonSystemToBarcode.Checked)
                {
                    _Profile.Model.AutoPopulateSystemNumber = SyncProfileModel.AutoPopulate.SystemNumberToBarcode;
                }
                else
                {
                    if (this.checkBoxHideSystem.Checked)
                    {
                        _Profile.Model.AutoPopulateSystemNumber = SyncProfileModel.AutoPopulate.BarcodeHideSystemNumber;
                    }
                    else
                    {
                        _Profile.Model.AutoPopulateSystemNumber = SyncProfileModel.AutoPopulate.BarcodeToSystemNumber;
                    }
                }
            }
            else
            {
                _Profile.Model.AutoPopulateSystemNumber = SyncProfileModel.AutoPopulate.None;
            }
        }

        /// <summary>
        /// Update a datalist by using a collection of identifier, and a selected items table
        /// </summary>
        /// <param name="values"></param>
        /// <param name="selectedData"></param>
        /// <param name="boundControl"></param>
        private static void UpdateDataListBinding(ICollection<Guid> values, DataTable selectedData, BaseDataList boundControl)
        {
            // Works on a copy so the shared lookup table kept in Session keeps every row.
            DataTable workTable = selectedData.Copy();
            foreach (DataRow row in workTable.Rows)
            {
                if (!values.Contains((Guid)row["Guid"]))
                {
                    // Deleting only marks the row; AcceptChanges below removes all marked rows
                    // before binding, so only rows whose GUID is in values are shown.
                    row.Delete();
                }
            }
            workTable.AcceptChanges();
            boundControl.DataSource = workTable;
            boundControl.DataBind();
        }

        /// <summary>
        /// Set the selected state if a collection of items depending from a collection of identifiers
        /// </summary>
        /// <param name="values"></param> set of identifiers
        /// <param name="items"></param> list of items with identifiers in the Value attribute
        private static void UpdateUISelectionFromSet(ICollection<Guid> values, IEnumerable items)
        {
            foreach (ListItem item in items)
            {
                // Item values must parse as GUIDs; the braces format used by the standard template
                // list parses as well. A GUID in the set with no matching item is ignored.
                item.Selected = values.Contains(new Guid(item.Value));
            }
        }

        /// <summary>
        /// Update a ICollection of Guid values from the selection state in a collection of items
        /// </summary>
        /// <param name="items"></param>
        /// <param name="values"></param>
        private static void UpdateSetFromUISelection(IEnumerable items, ICollection<Guid> values)
        {
            // The set is cleared first, so the result holds exactly the GUIDs of items that are
            // both enabled and selected; a disabled item is left out even when selected.
            values.Clear();
            foreach (ListItem item in items.Cast<ListItem>().Where(item => item.Enabled && item.Selected))
            {
                values.Add(new Guid(item.Value));
            }
        }

        /// <summary>
        /// Performs the specified load operation catching the exception if fails
        /// </summary>
        /// <param name="loadMethod">Method that performs load</param>
        /// <param name="errorMessageKey">Error message if fails</param>
        private void LoadProfileDataWithErrorHandling(Action loadMethod, string errorMessageKey)
        {
            try
            {
                loadMethod();
            }
            catch (Exception ex)
            {
                HandleError(ex, errorMessageKey);
            }
        }

        /// <summary>
        /// Load the ResourceTypes into the UI
        /// </summary>
        protected void SetupResourceTypeList()
        {
            try
            {
                // Clearing first means repeated calls do not add the same resource type twice.
                groupedResourceTypes.Items.Clear();
                foreach (SyncProfileDataSet.AllEditableResourceTypesRow resourceType in _ProfileDataSet.AllEditableResourceTypes)
                {
                    groupedResourceTypes.Items.Add(new ListItem(resourceType.Name, resourceType.Guid.ToString()));
                }
            }
            catch (Exception e)
            {
                HandleError(e, "error.ResourceTypeList");
            }
        }

        /// <summary>
        /// Load the standard template list
        /// </summary>
        protected void SetupStandardTemplateList()
        {
            try
            {
                // The list is sized from the template count, and each item shows the localized
                // "tmpl." plus template name while its value is the template id in braces format.
                List<ListItem> stdTemplateItems = new List<ListItem>(SyncProfileHelper.GetAllStandardTemplates().Count);
                stdTemplateItems.AddRange(from template in SyncProfileHelper.GetAllStandardTemplates().Values 
                                          select new ListItem(GetLocalResourceString("tmpl." + template.Name), template.Id.ToString("B")));
                // Sorted by the localized text, so the order follows the user's language rather
                // than template names.
                stdTemplateItems.Sort((item1, item2) => item1.Text.CompareTo(item2.Text));
                // This list is not cleared first; it is only filled from the first-request branch
                // of Page_Load.
                groupedStandardTemplates.Items.AddRange(stdTemplateItems.ToArray());
            }
            catch (Exception e)
            {
                HandleError(e, "error.SetupAvailableTemplateList");
            }
        }

        /// <summary>
        /// Load the custom template list
        /// </summary>
        protected void SetupCustomTemplateList()
        {
            try
            {
                groupedCustomTemplates.Items.Clear();
                foreach (CustomTemplatesDataSet.CustomTemplateRow template in CustomTemplatesDAL.GetAllCustomTemplates())
                {
                    groupedCustomTemplates.Items.Add(new ListItem(template.Name, template.Guid.ToString()));
                }
            }
            catch (Exception e)
            {
                HandleError(e, "error.SetupCustomTemplateList");
            }
        }
        #endregion

        #region User Resources

        /// <summary>
        /// Replaces nothing by itself: it reads the GUIDs of the profile's user-specific resources
        /// and loads their details into the ResourceDetails table for the current culture.
        /// </summary>
        private void LoadResourceDetailsFromDb()
        {
            Set<Guid> resources = UserProfileManager.GetResources(_Profile.Guid);
            SyncProfileDAL.LoadResourceDetails(_ProfileDataSet.ResourceDetails, resources, CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// Optionally refreshes the rows from the database, drops every row the current user has no
        /// Write permission on and rebinds the grid.
        /// </summary>
        protected void UpdateUserResourcesGrid(bool reloadResourceDetailsFromDb)
        {
            try
            {
                if (reloadResourceDetailsFromDb)
                {
                    LoadResourceDetailsFromDb();
                }

                foreach (SyncProfileDataSet.ResourceDetailsRow row in _ProfileDataSet.ResourceDetails)
                {
                    // Checks Write permission on each resource; a row that fails is dropped.
                    bool rightsToRead = SecurityCache.Demand(row._ResourceGuid, SecurityPermissionConstant.Write);
                    if (!rightsToRead)
                    {
                        row.Delete();
                    }
                }
                // AcceptChanges removes the dropped rows outright, so they are no longer in the
                // table when SaveUserSpecificResources looks for deleted rows.
                _ProfileDataSet.ResourceDetails.AcceptChanges();

                DatabindUserResourcesGrid();
            }
            catch (Exception ex)
            {
                HandleError(ex, "error.UpdateUserResourcesGrid");
            }
        }

        protected void CancelUserSpecificResourcesButton_Click(object sender, EventArgs e)
        {
            // Reuses the page-wide cancel, so these resources and the rest of the profile are
            // reloaded from the database.
            PageConfirmation_ClickCancel(sender, e);
        }

        /// <summary>
        /// Stores only the user-specific resources, for users who cannot use the page-wide Apply;
        /// the success message follows because SaveUserSpecificResources clears the status panel at
        /// its end.
        /// </summary>
        protected void SaveUserSpecificResourcesButton_Click(object sender, EventArgs e)
        {
            SaveUserSpecificResources();
            statusPanel.AddMessage(GetLocalResourceString("Error.Success"), StatusType.Notification);
        }

        private void DatabindUserResourcesGrid()
        {
            // Make sure cache is cleared.
            gridUserResources.ClearGridDataCache();
            // The data key is the resource GUID column, so SelectedKeys on the grid return
            // resource GUIDs as strings.
            gridUserResources.DataSource = _ProfileDataSet.ResourceDetails;
            gridUserResources.DataKeyField = _ProfileDataSet.ResourceDetails._ResourceGuidColumn.ColumnName;
            gridUserResources.DataBind();
        }

        /// <summary>
        /// Runs the grid action named in the hidden field, except during a callback, where the
        /// field is left unread.
        /// </summary>
        private void ProcessAction()
        {
            if (!IsCallback)
            {
                string action = hidRequestAction.Value;
                if (action == "toolbarButtonUserResourcesRemove")
                {
                    RemoveSingleResource();
                }
                else if (action == "toolbarButtonUserResourcesRemoveAll")
                {
                    RemoveAllResources();
                }
                else if (action == "newResources")
                {
                    // The set of newly picked resources is handed over in
                    // Session["UserProfileManager"]; null means there is nothing to add.
                    Set<Guid> newResources = (Set<Guid>)Session["UserProfileManager"];
                    if (newResources != null)
                    {
                        // To keep order.
                        foreach (Guid item in
                            _ProfileDataSet.ResourceDetails.Where(x1 => x1.RowState != DataRowState.Deleted).Select(
                                x => x._ResourceGuid))
                        {
                            // Resources already in the grid, other than deleted ones, are added to
                            // the new set so that loading the details again keeps them.
                            newResources.Add(item);
                        }
                        SyncProfileDAL.LoadResourceDetails(_ProfileDataSet.ResourceDetails, newResources,
                                                           CultureInfo.CurrentCulture.Name);
                        UpdateUserResourcesGrid(false);
                        // Clearing the entry stops the same resources from being added on a later
                        // postback.
                        Session["UserProfileManager"] = null; // Needed  in the PopupPage to Load new resources again.
                    }
                }
                // prepare for next round
                hidRequestAction.Value = "";
            }
        }

        /// <summary>
        /// Marks the rows of the first selected grid key as deleted; the resource leaves the
        /// profile only when SaveUserSpecificResources runs. With nothing selected it shows a
        /// notice instead.
        /// </summary>
        private void RemoveSingleResource()
        {
            // Get selected item (assumes single select grid / cleans this up when done)
            if (gridUserResources.SelectedItems.Count > 0)
            {
                Guid resourceToRemove = new Guid(gridUserResources.SelectedKeys[0]);
                foreach (SyncProfileDataSet.ResourceDetailsRow row in _ProfileDataSet.ResourceDetails.Where(
                    x => x.RowState != DataRowState.Deleted && resourceToRemove == x._ResourceGuid))
                {
                    row.Delete();
                }

                DatabindUserResourcesGrid();
            }
            else
            {
                statusPanel.AddMessage(GetLocalResourceString("info.NoResourcesSelected"), StatusType.Notification);
            }
        }

        /// <summary>
        /// Marks every row as deleted without removing it, so SaveUserSpecificResources can still
        /// read each row's original GUID; nothing leaves the profile until then.
        /// </summary>
        private void RemoveAllResources()
        {
            foreach (DataRow row in _ProfileDataSet.ResourceDetails.Rows)
            {
                row.Delete();
            }

            DatabindUserResourcesGrid();
        }
        #endregion User Resources

        #region Page Confirmation

        /// <summary>
        /// Order matters: user-specific resources are stored first, the status panel is then
        /// cleared, the settings are copied into the model and the profile is saved. The success
        /// message appears only if nothing was reported after the panel was cleared.
        /// </summary>
        protected void PageConfirmation_ClickApply(object sender, EventArgs e)
        {
            try
            {
                SaveUserSpecificResources();
                statusPanel.RemoveAllMessages();
                SaveSettings();
                _Profile.Save();
                pageDirty.Dirty = false;
                // An error that SaveSettings reported without throwing leaves a message in the
                // panel, so no success message is added.
                if (statusPanel.Count() == 0)
                {
                    statusPanel.AddMessage(GetLocalResourceString("Error.Success"), StatusType.Notification);
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "error.SaveSettings");
            }
        }

        /// <summary>
        /// Removes each resource whose row is marked deleted, then commits the deletions and passes
        /// the GUIDs of the rows that remain, together with the profile GUID, to AddResources.
        /// </summary>
        private void SaveUserSpecificResources()
        {
            foreach (SyncProfileDataSet.ResourceDetailsRow row in
                _ProfileDataSet.ResourceDetails.Where(x => x.RowState == DataRowState.Deleted))
            {
                // A deleted row has no current version, so its GUID is read from the original
                // version.
                Guid resourceGuid = (Guid)row[_ProfileDataSet.ResourceDetails._ResourceGuidColumn, DataRowVersion.Original];
                UserProfileManager.RemoveResources(resourceGuid);
            }
            // After this the table holds only rows that were not deleted, which are the GUIDs
            // passed on below.
            _ProfileDataSet.ResourceDetails.AcceptChanges();

            List<Guid> resources = (from x in _ProfileDataSet.ResourceDetails select x._ResourceGuid).ToList();
            UserProfileManager.AddResources(_Profile.Guid, resources);

            statusPanel.RemoveAllMessages();
        }

        /// <summary>
        /// Counts rows not marked deleted, so resources removed in the grid but not yet saved are
        /// not counted.
        /// </summary>
        private int UserSpecificResourceCount()
        {
            return _ProfileDataSet.ResourceDetails.Where(x => x.RowState != DataRowState.Deleted).Count();
        }

        protected void PageConfirmation_ClickCancel(object sender, EventArgs e)
        {
            try
            {
                // Registers browser script that, if the target view grid element exists, hides it,
                // reads the selected view value and, after 500 ms, switches the target view to
                // that value and shows the grid again.
                string script = @"var gridDivId= 'tabHostSyncProfile_tabResources_resourceTargetViewProfileResources_tabHostSyncProfile_tabResources_resourceTargetViewProfileResources_ResourceTargetViewGrid_caCallback';" +
                @"var gridDiv =document.getElementById(gridDivId);" +
                    @"if (gridDiv){" + //because id is only generated after RTVP has loads the first time
                    @"   gridDiv.style.display='none';" +
                    @"   var comboboxSelectedValue = document.getElementsByName('tabHostSyncProfile$tabResources$resourceTargetViewProfileResources$tabHostSyncProfile_tabResources_resourceTargetViewProfileResources_ResourceTargetViewGrid$ctl00$ctl15')[0].value;" +
                    @"   setTimeout(function(){ tabHostSyncProfile_tabResources_resourceTargetViewProfileResources.changeView(comboboxSelectedValue); gridDiv.style.display='inline';},500);}";
                Page.ClientScript.RegisterStartupScript(GetType(), "CancelScript", script, true);
                // OnPreRender reads this flag later in the same request and adds the script that
                // resets empty pickers.
                isCanceled = true;
                // order of reset important
                statusPanel.RemoveAllMessages();
                // The model is reset before loading by GUID, so nothing edited in memory survives
                // the reload.
                this._Profile.InitModel();
                _Profile.Load(_Profile.Guid);
                // The user resources grid is rebuilt from the database, so pending deletions and
                // unsaved additions are dropped.
                LoadResourceDetailsFromDb();
                DatabindUserResourcesGrid();
                // Because this is a postback, LoadSettings resets pickers, targets, association
                // level and data lists, while the check-box lists and check boxes it sets only on
                // a first request keep their posted state.
                LoadSettings();
                // Placeholder 0 gets the profile's full resource count, placeholder 1 the count of
                // user-specific rows not marked deleted, or "0" when users may not add resources;
                // with 120 resources and 5 such rows it shows 120 and 5.
                this.labelDownloadConfigurationCount.Text = string.Format(GetLocalResourceString("labelDownloadConfigurationCount.Text"), _Profile.CompleteResourceCount.ToString(), _Profile.Model.AllowUserToAddResources ? UserSpecificResourceCount().ToString() : "0");
                pageDirty.Dirty = false;
                // The cancelled notice is shown only if the reload reported no error.
                if (statusPanel.Count() == 0)
                {
                    statusPanel.AddMessage(GetLocalResourceString("Error.Cancelled"), StatusType.Notification);
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "error.LoadSettings");
            }
        }
        #endregion Page Confirmation
    }
}

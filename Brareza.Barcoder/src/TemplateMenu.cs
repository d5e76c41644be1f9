/*
 * Provides the templates menu. On first opening it builds six fixed group entries and fills them
 * from the menu rows that DataManager.GetMenuItems returns for the current profile. Every leaf
 * entry's Name holds the state to enter, so a click registers that state if needed and enters it,
 * either directly or by returning home first. The sync entry instead runs DoSyncLogin, which
 * authenticates, reads the server's profile list, updates and saves the profile, and moves to the
 * sync settings state. Initialize must run before any click, because it supplies the BarcodeState
 * the handlers use and adds the home button to the owning strip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Brareza.Barcoder;
using Brareza.Barcoder.Synchronization;
using System.Net;
using FenriNor.Forms;
using System.Threading;
using System.Xml;
using System.Data.SqlServerCe;

namespace Brareza.Barcoder
{
    public class TemplateMenu : ToolStripMenuItem, IInitializable
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer
        private void InitializeComponent()
        {
        }
        #endregion

        private System.ComponentModel.IContainer components = new System.ComponentModel.Container();

        /// <summary>
        /// This is set after the first build, so later openings reuse the built items; calling
        /// LoadMenu directly rebuilds regardless.
        /// </summary>
        bool loaded;
        /// <summary>
        /// Supplied by Initialize and used by both click handlers to reach the state manager.
        /// </summary>
        private BarcodeState m_state;
        private ToolStripButton tsBtn;
        /// <summary>
        /// Negative values are failures, zero is success and one is a user cancel.
        /// </summary>
        public enum SyncLoginResult
        {
            Error = -2,
            ProfileError = -1,
            Cancelled = 1,
            Success = 0
        }
        public TemplateMenu()
        {
            InitializeComponent();
            this.DropDownOpening += new EventHandler(TemplateMenu_DropDownOpening);
        }

        void TemplateMenu_DropDownOpening(object sender, EventArgs e)
        {
            if (!loaded)
            {
                LoadMenu();
                loaded = true;
            }
        }

        public void LoadMenu()
        {
            // The menu is cleared and GetTemplateMenu creates fresh items on every call, so click
            // handlers are never attached twice to the same item.
            this.DropDownItems.Clear();
            List<ToolStripMenuItem> itemList = GetTemplateMenu();
            foreach (ToolStripMenuItem btn in itemList)
            {
                // Groups with children get the handler on each child, so clicking a group only
                // opens it; entries with no children, such as sync and search, are clickable
                // themselves.
                if (btn.DropDownItems.Count > 0)
                {
                    foreach (ToolStripItem tt in btn.DropDownItems)
                    {
                        tt.Click += new EventHandler(TemplateMenuItem_Click);
                    }
                }
                else
                    btn.Click += new EventHandler(TemplateMenuItem_Click);
                this.DropDownItems.Add(btn);
            }
        }

        public static SyncLoginResult DoSyncLogin(Object stateObj)
        {

            BarcodeState state = null;
            string sServer = "";
            bool bSecure = false;
            FenriNor.Configuration.ConfigurationManager config = null;
            SyncController sc = null;
            Profile mobileProfile = null;
            DataManager dm = null;
            // The wait cursor is created before the try so the finally block disposes it on every
            // return path, including the early returns inside the try.
            FenriNor.Forms.WaitCursor wc = new FenriNor.Forms.WaitCursor();
            
            XmlDocument xmlProfileList;
            List<ListItem<Guid>> pList;
            Guid pGuid = Guid.Empty;
            string pName = "";
            bool found = false;
            bool bFirstTime;
            try
            {
                state = stateObj as BarcodeState;
                string user = Program.Host.UserName;
                sServer = Program.Host.Server;
                bSecure = Program.Host.SecureMode;
                config = Program.ConfigurationManager;
                sc = Program.SyncController;
                mobileProfile = Program.Profile;
                dm = Program.DataManager;

                // The server settings are applied before authenticating, but they are persisted
                // only by the Save further down, which is reached after the profile list has been
                // read.
                config.AppSettings[SyncController.SETTING_SYNC_SERVER_NAME] = sServer;
                config.AppSettings[SyncController.SETTING_SYNC_SECURE_MODE] = bSecure.ToString();

                // bFirstTime holds IsAuthorized as it was before this login; the profile is marked
                // authorized later regardless of its value.
                bFirstTime = Program.Profile.IsAuthorized;

                // The existing connection is closed so authentication starts a new session with
                // the host's current credentials.
                sc.CloseConnection();
                if (!sc.Authenticate(Program.Host.UserName, Program.Host.Password))
                    throw new SynchronizationException(Properties.Resources.Sync_Message_SyncAuthenticationFailed);

                mobileProfile.UserName = Program.Host.UserName;
                mobileProfile.Password = Program.Host.Password;
                mobileProfile.ServerName = sServer;
                mobileProfile.SecureMode = bSecure;

                xmlProfileList = sc.GetProfileList();
                if (xmlProfileList == null)
                    throw new SynchronizationException(Properties.Resources.SyncLogin_Error_GetProfilesFailed);

                pList = new List<ListItem<Guid>>();

                // Each profile node supplies its guid attribute and its text as the name. A
                // missing attribute or a malformed guid throws and ends in the general catch with
                // the connection-failed message.
                foreach (XmlNode n in xmlProfileList.SelectNodes("/data/profiles/profile"))
                {
                    pGuid = new Guid(n.Attributes["guid"].Value);
                    pName = n.InnerText;
                    pList.Add(new ListItem<Guid>(pName, pGuid));
                    // found records whether the profile already stored on the device is still
                    // offered by the server.
                    if (pGuid == mobileProfile.ProfileId)
                    {
                        //Prevent Changing the profiles for the application
                        found = true;
                    }
                }
                if (pList.Count == 0)
                {
                    sc.CloseConnection();
                    Program.ShowErrorDialog(Properties.Resources.SyncLogin_Error_NoProfileAvailable);
                    return SyncLoginResult.ProfileError;

                }
                // When the stored profile is no longer offered, the device binding is cleared; the
                // error dialog appears only when bFirstTime is false.
                if (!found)
                {
                    if (!bFirstTime)
                    {
                        Program.ShowErrorDialog(Properties.Resources.SyncLogin_Error_NoProfilesAvailable);
                    }
                    mobileProfile.Device = null;
                }
                if (mobileProfile.ProfileId != Guid.Empty)
                {
                    // The download profile is created once; every login refreshes its connection
                    // details and ProfileId.
                    if (sc.DownloadProfile == null)
                    {
                        Profile p = new Profile();
                        sc.DownloadProfile = p;
                    }
                    sc.DownloadProfile.ServerName = mobileProfile.ServerName;
                    sc.DownloadProfile.UserName = mobileProfile.UserName;
                    sc.DownloadProfile.SecureMode = mobileProfile.SecureMode;
                    sc.DownloadProfile.ProfileId = mobileProfile.ProfileId;
                }

                config.AppSettings[SyncController.SETTING_SYNC_SERVER_NAME] = sServer;
                config.AppSettings[SyncController.SETTING_SYNC_SECURE_MODE] = bSecure.ToString();
                config.Save();


                // The device hash is written and the profile saved when bFirstTime is true or the
                // stored profile was found; otherwise Device stays null from the step above.
                if (bFirstTime || found)
                {
                    mobileProfile.Device = Profile.GetDeviceHash();
                    dm.SaveProfile(mobileProfile);
                }


                // This is set before the confirmation below, so it stays true even when the user
                // declines.
                mobileProfile.IsAuthorized = true;

                if (!bFirstTime)
                {
                    if (Program.ShowConfirmationDialog(Properties.Resources.SyncLogin_Error_SyncRecommended) != DialogResult.Yes)
                    {
                        return SyncLoginResult.Cancelled;
                    }
                }


                // The profile list is handed over through a static on SyncState so the sync
                // settings state can offer it.
                SyncState.ProfileList = pList;

                // The sync settings state is always entered from the home state.
                if (!state.Manager.AtHome())
                    state.Manager.ReturnHome();

                state.Manager.Enter("SyncSettingState", null);

            }
            catch (SyncLicenseException pe)
            {
                // Each handled failure logs the exception, closes the connection, shows a message
                // and returns Error.
                LogFile.Write("SyncLogin", pe);
                sc.CloseConnection();
                Program.ShowErrorDialog(pe.Message);
                return SyncLoginResult.Error;
            }
            catch (SynchronizationException ex)
            {
                LogFile.Write("SyncLogin", ex);
                sc.CloseConnection();
                Program.ShowErrorDialog(ex.Message);
                return SyncLoginResult.Error;
            }
            catch (WebException ew)
            {
                LogFile.Write("SyncLogin", ew);
                sc.CloseConnection();
                // Timeouts get their own message; every other web failure shows the generic
                // connection-failed text.
                if (ew.Status == WebExceptionStatus.Timeout)
                    Program.ShowErrorDialog(Properties.Resources.SyncLogin_Error_ConnectionTimeout);
                else
                    Program.ShowErrorDialog(Properties.Resources.SyncLogin_Error_ConnectionFailed);
                return SyncLoginResult.Error;
            }
            catch (Exception e)
            {
                LogFile.Write("SyncLogin", e);
                // sc may still be null here, since this catch also covers failures while reading
                // the Program settings before sc was assigned.
                if (sc != null)
                    sc.CloseConnection();
                Program.ShowErrorDialog(Properties.Resources.SyncLogin_Error_ConnectionFailed);
                return SyncLoginResult.Error;
            }
            finally
            {
                if (wc != null)
                {
                    wc.Dispose();
                    wc = null;
                }
            }
            return SyncLoginResult.Success;
        }

        private void TemplateMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem btn = (ToolStripMenuItem)sender;
            if (btn != null)
            {
                // The sync entry is recognised by its fixed Name, compared in lower case; its
                // login result is not used here.
                if (btn.Name.ToLower() == "c75dad28-cc78-47bb-87b7-6c7ffaef0db6")
                {
                    DoSyncLogin(m_state);
                    return;
                }
                // Template entries carry the state name in Name and the row's XPD in Tag; the
                // search entry, whose Tag is never set, registers with null.
                if (!Program.ApplicationManager.IsRegisteredState(btn.Name))
                    Program.ApplicationManager.RegisterState(btn.Name, btn.Tag as String);
                // Outside the home state, the manager is asked to return home and go on to the
                // chosen state.
                if (m_state.Manager.AtHome())
                {
                    m_state.Manager.Enter(btn.Name);
                }
                else
                {
                    m_state.Manager.ReturnHome(btn.Name);
                }
            }
        }

        public static System.Drawing.Image GetEmbeddedImage(string imgPath)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            // imgPath must be the full manifest resource name, including the namespace prefix, as
            // in the calls in this class.
            return System.Drawing.Image.FromStream(asm.GetManifestResourceStream(imgPath));
        }

        private ToolStripMenuItem GetToolStripItem(string text, bool visible, string name, string imagePath)
        {
            return new ToolStripMenuItem(text)
            {
                Font = new System.Drawing.Font("Verdana", 10F),
                Name = name,
                Image = GetEmbeddedImage(imagePath),
                Visible = visible
            };
        }

        private void SetChildStyle(ToolStripItem item)
        {

        }

        private List<ToolStripMenuItem> GetTemplateMenu()
        {
            DataTable dt = Program.DataManager.GetMenuItems(Program.Profile, Guid.Empty);
            List<ToolStripMenuItem> result = new List<ToolStripMenuItem>();

            result.Add(GetToolStripItem(Properties.Resources.TemplateMenu_View, false, "08870c44-1785-421b-892c-0169132002c3", "Brareza.Barcoder.Images.view.jpg"));
            result.Add(GetToolStripItem(Properties.Resources.TemplateMenu_Update, false, "eb4ab1bf-251f-4963-8fa1-ab59709a4bbd", "Brareza.Barcoder.Images.update.jpg"));
            result.Add(GetToolStripItem(Properties.Resources.TemplateMenu_Create, false, "5eec5f5c-bf2e-4e51-a6b0-fee436d2f731", "Brareza.Barcoder.Images.createreceive.jpg"));
            // The sync entry is the only one visible from the start; it reads as unlock until the
            // profile is authorized and has a device set.
            result.Add(GetToolStripItem(
                !Program.Profile.IsAuthorized || Program.Profile.Device == null ?
                    Properties.Resources.SyncLogin_Title_Unlock :
                    Properties.Resources.TemplateMenu_Sync
                    , true, "c75dad28-cc78-47bb-87b7-6c7ffaef0db6", "Brareza.Barcoder.Images.sync.jpg"));
            result.Add(GetToolStripItem(Properties.Resources.TemplateMenu_Search, false, "46ba4806-0f25-4dc6-b4f0-26bf8c2d3a65", "Brareza.Barcoder.Images.search.jpg"));
            result.Add(GetToolStripItem(Properties.Resources.TemplateMenu_Audit, false, "8f4b15b6-0cf5-4d19-985f-88e8c97f550f", "Brareza.Barcoder.Images.audit.jpg"));

            ToolStripItem childItem = null;
            string curId;
            int i;
            // Each row is placed by comparing its GroupId, ignoring case, with the Names of the
            // fixed entries, and a group becomes visible once it gets a row. For example, a row
            // whose GroupId equals the update entry's Name and whose Name is Move adds a Move
            // child under Update, named with the row's Id.
            foreach (DataRow row in dt.Rows)
            {
                for (i = 0; i < result.Count; i++)
                {
                    curId = row["GroupId"].ToString();
                    if (curId.Equals(result[i].Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (curId.Equals("46ba4806-0f25-4dc6-b4f0-26bf8c2d3a65", StringComparison.InvariantCultureIgnoreCase))
                        {
                            result[i].Visible = true;
                            // The search entry itself takes the row Id as its Name, so a click
                            // enters that state. After the rename it no longer matches the search
                            // GroupId, so only the first search row is used.
                            result[i].Name = row["Id"].ToString();
                            //Search is of type Form and hence there is nothing you need to do, unlike all others being the child menu
                        }
                        else
                        {
                            result[i].Visible = true;
                            result[i].DropDownItems.Add(row["Name"].ToString());
                            // The item just added is fetched back by index so its Name, Text and
                            // Tag can be set.
                            childItem = result[i].DropDownItems[result[i].DropDownItems.Count - 1];
                            childItem.Name = row["Id"].ToString();
                            childItem.Text = row["Name"].ToString();
                            childItem.Tag = row["XPD"].ToString();
                            SetChildStyle(childItem);
                        }
                    }
                }
            }

            return result;
        }

        public void Initialize(object controller)
        {
            m_state = controller as BarcodeState;
            // The home button is 39 by 39 pixels with AutoSize off so it keeps that size.
            tsBtn = new ToolStripButton(GetEmbeddedImage("Brareza.Barcoder.Images.btn_home.png"));
            tsBtn.Click += new EventHandler(tsBtn_Click);
            tsBtn.AutoSize = false;
            tsBtn.Height = 39;
            tsBtn.Width = 39;
            // Owner must already be set, so the menu has to be placed on its strip before
            // Initialize runs.
            Owner.Items.Add(tsBtn);
            this.Text = Properties.Resources.TemplateMenu_Text;
            // Keeps the home button's enabled state in step with this menu.
            this.EnabledChanged += new EventHandler(TemplateMenu_EnabledChanged);
        }

        void TemplateMenu_EnabledChanged(object sender, EventArgs e)
        {
            if (tsBtn != null)
                tsBtn.Enabled = this.Enabled;
        }

        void tsBtn_Click(object sender, EventArgs e)
        {
            ToolStripButton tsBtn = (ToolStripButton)sender;
            // The local tsBtn is the clicked button. Home is entered only when Initialize has
            // supplied a state and an item named mnuTemplate on the same strip is enabled.
            if (m_state != null && tsBtn.Owner.Items["mnuTemplate"].Enabled)
                m_state.Manager.ReturnHome();
        }
    }
}

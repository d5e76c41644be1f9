/*
 * Sync setup screen that decides which profiles Program.SyncController uploads and downloads
 * before handing control to SyncProgressState. When credentials are stored, a forward entry skips
 * the screen and syncs the logon profile both ways. Otherwise the user picks a download profile
 * and language, and Next_Click saves them, checks device memory for that profile and moves on
 * unless the user declines or a connection error occurs. The profile list's SelectedIndexChanged
 * handler is attached when controls are fetched and detached in Leave, and it keeps Next enabled
 * only while a profile is selected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Brareza.Barcoder.Synchronization;
using FenriNor.Application;
using FenriNor.Forms;

namespace Brareza.Barcoder
{
    internal class SyncSettingState : SyncState
    {
        private ListBox listBoxProfile;
        private ComboBox cmbLanguage;
        private Button miNext;

        public List<ListItem<Guid>> ProfileList
        {
            get { return s_profileList; }
        }

        public List<ListItem<string>> LanguageList
        {
            get
            {
                return Preferences.Languages;
            }
        }

        /// <summary>
        /// Backward entries, and entries without credentials, do nothing here, so the selection
        /// screen is shown.
        /// </summary>
        protected override void Enter(StateEnterArgs args)
        {
            if (args.Reason == StateTransitionReason.Forward && this.HasCredentials)
            {
                SetProfiles(true);
                Manager.Enter("SyncProgressState", null);
            }
        }
        /// <summary>
        /// Preselects the logon profile, or a download profile already set on the controller with a
        /// non-empty id, along with the saved language. Any exception while doing so is ignored, so
        /// the screen still opens with its defaults.
        /// </summary>
        protected override void UIInstantiated()
        {
            GetControls();

            SyncController syncController = Program.SyncController;
            Profile profile = Program.Profile;
            Preferences preferences = Program.Preferences;
            // kind of an odd approach here, have to pick a profile before continuing
            try
            {
                //By default, set the SELECTED profile to teh one that matched the profile we logged on with
                Guid selected = profile.ProfileId;

                //Check to see if the user selected a profile from a hyper link
                if (syncController.DownloadProfile != null && syncController.DownloadProfile.ProfileId != Guid.Empty)
                    selected = syncController.DownloadProfile.ProfileId;

                listBoxProfile.SelectedValue = selected;

                cmbLanguage.SelectedValue = preferences.Language;

            }
            catch (Exception)
            {
            }

            base.UIInstantiated();
        }

        /// <summary>
        /// The order matters: the controller's profile list and Upload/Download profiles are set,
        /// and the language saved, before memory validation, because validation reads
        /// DownloadProfile.ProfileId.
        /// </summary>
        public void Next_Click(object sender, EventArgs e)
        {
            // hanlde setting download profile (requires validation)
            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            SyncController syncController = Program.SyncController;
            // Every profile shown in the list is copied, not only the selected one.
            syncController.ListOfProfiles.Clear();
            foreach (ListItem<Guid> item in listBoxProfile.Items)
            {
                syncController.ListOfProfiles.Add(item.Value);
            }
            // SetProfiles(false) builds DownloadProfile from the selected list item, which the
            // SelectedIndexChanged handler requires before Next is enabled.
            SetProfiles(false);
            Program.Preferences.Language = (string)cmbLanguage.SelectedValue;
            Program.Preferences.Save();

            //try to connect
            try
            {
                //Tell the controller we want to validate the device memory
                MemoryValidationStatus status = syncController.ValidateDeviceMemoryCanFitProfileData(syncController.DownloadProfile.ProfileId);
                // The cursor is restored before any dialog so that no wait cursor shows over it.
                Cursor.Current = cursor;

                // Statuses other than the two handled here reach Manager.Enter below with no
                // prompt.
                switch (status)
                {
                    case MemoryValidationStatus.InsufficentMemory:

                        // Answering No returns and leaves the user on this screen; Yes syncs
                        // anyway.
                        if (MessageBox.Show(Brareza.Barcoder.Properties.Resources.SyncSetting_Error_MemoryWarning, Brareza.Barcoder.Properties.Resources.Dialog_Title_Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                            return;

                        break;
                    // After this message the flow still continues to SyncProgressState, because
                    // the case only breaks.
                    case MemoryValidationStatus.Error:

                        MessageBox.Show(Brareza.Barcoder.Properties.Resources.SyncSetting_Error_ValidateMemoryError, Brareza.Barcoder.Properties.Resources.Dialog_Title_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                        break;
                }
            }
            catch (SynchronizationException se)
            {
                // Each failure path closes the controller's connection, restores the cursor and
                // returns, so the user stays on this screen and can retry.
                LogFile.Write("SyncProfile", se);
                syncController.CloseConnection();

                Cursor.Current = cursor;
                MessageBox.Show(se.Message, Brareza.Barcoder.Properties.Resources.Dialog_Title_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                return;
            }
            catch (WebException we)
            {
                syncController.CloseConnection();

                Cursor.Current = cursor;

                // A timeout gets its own message and log text; any other WebException status is
                // reported as a failed connection.
                if (we.Status == WebExceptionStatus.Timeout)
                {
                    LogFile.Write("SyncProfile", we, "Connection Timeout");
                    MessageBox.Show(Brareza.Barcoder.Properties.Resources.SyncSetting_Error_ConnectionTimeout, Brareza.Barcoder.Properties.Resources.Dialog_Title_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
                else
                {
                    LogFile.Write("SyncProfile", we, "Connection Failed");
                    MessageBox.Show(Brareza.Barcoder.Properties.Resources.SyncSetting_Error_ConnectionFailed, Brareza.Barcoder.Properties.Resources.Dialog_Title_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }

                return;
            }
            catch (Exception ex)
            {
                LogFile.Write("SyncProfile", ex);

                syncController.CloseConnection();

                Cursor.Current = cursor;
                MessageBox.Show(Brareza.Barcoder.Properties.Resources.SyncSetting_Error_ConnectionFailed, Brareza.Barcoder.Properties.Resources.Dialog_Title_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                return;
            }

            this.Manager.Enter("SyncProgressState", null);
        }

        /// <summary>
        /// Get references to controls
        /// </summary>
        private void GetControls()
        {
            listBoxProfile = ((ListBox)this["profileListBox"]);
            listBoxProfile.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            cmbLanguage = ((ComboBox)this["cmbLanguage"]);
            miNext = ((Button)this["mnuNext"]);

            m_eventManager.Attach(listBoxProfile, "SelectedIndexChanged", new EventHandler(listBoxProfile_SelectedIndexChanged));
        }

        void listBoxProfile_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBoxProfile.SelectedItems.Count > 0)
                miNext.Enabled = true;
            else
                miNext.Enabled = false;
        }

        /// <summary>
        /// Upload always uses the logon profile, and with downloadCurrent the same object also
        /// becomes the download profile. Otherwise a new Profile takes its id and name from the
        /// selected list item and its language from the combo box. Its password, server, user name
        /// and secure mode come from the logon profile.
        /// </summary>
        private void SetProfiles(Boolean downloadCurrent)
        {
            Profile profile = Program.Profile;
            SyncController syncController = Program.SyncController;

            //By default, upload and download are the same
            syncController.UploadProfile = profile;

            //Check to see if we should use the download and upload as the same profile
            if (downloadCurrent)
            {
                syncController.DownloadProfile = syncController.UploadProfile;
                return;
            }

            //Get the NEW download profile (the one chosen) - fill in the info it may not have from the
            //original list from DCS
            ListItem<Guid> selProfile = (ListItem<Guid>)listBoxProfile.SelectedItem;
            Profile downloadProfile = new Profile();
            downloadProfile.Name = selProfile.Name;
            downloadProfile.ProfileId = selProfile.Value;
            downloadProfile.Password = profile.Password;
            downloadProfile.ServerName = profile.ServerName;
            downloadProfile.UserName = profile.UserName;
            downloadProfile.Language = (string)cmbLanguage.SelectedValue;
            downloadProfile.SecureMode = profile.SecureMode;
            syncController.DownloadProfile = downloadProfile;

        }

        /// <summary>
        /// Detaches the handler attached in GetControls, using an equal delegate for the same
        /// method.
        /// </summary>
        protected override void Leave(StateLeaveArgs args)
        {
            m_eventManager.Detach(listBoxProfile, "SelectedIndexChanged", new EventHandler(listBoxProfile_SelectedIndexChanged));

            base.Leave(args);
        }
    }
}

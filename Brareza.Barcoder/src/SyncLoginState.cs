/*
 * Login screen state. It collects the user name, password, server and secure mode, authenticates
 * against the sync controller and loads the server's profile list. On Enter it copies the values
 * from Program.Host and may skip straight to the sync settings state when the stored profile
 * already has credentials. Login_Click authenticates, copies the credentials into the profile, and
 * checks that the profile appears in the server list. It then records the connection settings in
 * the configuration file, binds the device hash when the profile is known, and returns to the
 * previous state. Errors close the connection, restore the cursor and show a message, with a
 * friendly text for web failures.
 */
using System;
using System.Xml;
using System.Net;
using System.Collections.Generic;
using System.Windows.Forms;
using FenriNor.Application;
using FenriNor.Forms;
using System.ComponentModel;
using Brareza.Barcoder.Synchronization;
using TextBox = FenriNor.Forms.TextBox;
using CheckBox = FenriNor.Forms.CheckBox;

namespace Brareza.Barcoder {
	/// <summary>
	/// Prompts for username, password and server to start synchronization.
	/// </summary>
	internal class SyncLoginState : SyncState, INotifyPropertyChanged  {
		// UI components for data-binding.
		private TextBox txtUserName;
		private TextBox txtPassword;
		private TextBox txtServer;
		private CheckBox cbSecureConnection;
		private NavigationMenu mnuBack;
		private Button ctrlLogin;
		/// <summary>
		/// Guid.Empty means no profile was passed in. Login_Click hands a non-empty value to the
		/// controller's DownloadProfile.
		/// </summary>
		private Guid m_profileId = Guid.Empty;

		private string m_userName;
		private string m_password;
		private string m_server;
		private bool m_secureConnection;
		/// <summary>
		/// Static, so it is shared by every instance of this state. It starts at DateTime.MinValue,
		/// which means the password is cleared on the first forward visit.
		/// </summary>
		private static DateTime m_lastVisit;

		/// <summary>
		/// Set from a bool passed on Enter. When true, a forward entry with credentials stays on
		/// this screen instead of moving on to sync settings, and the user name field is disabled.
		/// </summary>
		private bool m_isAuthenticationOnly;

		/// <summary>
		/// Username
		/// </summary>
		public string UserName {
			get { return m_userName; }
			set {
				m_userName = value;
				NotifyPropertyChanged("UserName");
			}
		}

		/// <summary>
		/// Password
		/// </summary>
		public string Password {
			get { return m_password; }
			set {
				m_password = value;
				NotifyPropertyChanged("Password");
			}
		}

		/// <summary>
		/// Server name
		/// </summary>
		public string Server {
			get { return m_server; }
			set {
				m_server = value;
				NotifyPropertyChanged("Server");
			}
		}

		/// <summary>
		/// Secure connection mode
		/// </summary>
		public bool SecureMode {
			get { return m_secureConnection; }
			set {
				m_secureConnection = value;
				NotifyPropertyChanged("SecureMode");
			}
		}
		
		/// <summary>
		/// Unlike the other properties, this one raises no PropertyChanged event.
		/// </summary>
		public Guid ProfileId {
			get {
				return m_profileId;
			}
			set {
				m_profileId = value;
			}
		}
		
		// INotifyPropertyChanged implementation
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(String info) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		protected override void Enter(StateEnterArgs args) {
			base.Enter(args);
			
			// A bool passed as the data sets authentication-only mode. A string is read as a
			// profile GUID further down, so the data is only ever one or the other.
			if (args.Data != null && args.Data is bool) {
				m_isAuthenticationOnly = (bool)args.Data;
			}

			Profile profile = Program.Profile; 
			m_password = Program.Host.Password;
			m_userName = Program.Host.UserName;
			m_server = Program.Host.Server;
			m_secureConnection = Program.Host.SecureMode;
			
			if (args.Reason == StateTransitionReason.Forward) {
				if (args.Data != null && args.Data is string) {
					// new Guid throws on a string that is not a valid GUID. An all-zero GUID
					// leaves ProfileId unchanged.
					if (new Guid(args.Data.ToString()) != Guid.Empty) {
						ProfileId = new Guid(args.Data.ToString());
					}
				}
				// Clear password if data is older than 1 hour
				if (m_lastVisit.AddHours(1) <= DateTime.Now) {
					profile.Password = String.Empty;
					m_password = profile.Password;
				}

				m_lastVisit = DateTime.Now;
				// Credentials count as present only when user name, password and server are all
				// non-empty and a profile id is set.
				HasCredentials = !(String.IsNullOrEmpty(profile.UserName) ||
							   String.IsNullOrEmpty(profile.Password) ||
							   String.IsNullOrEmpty(profile.ServerName) || 
			                   Program.Profile.ProfileId == Guid.Empty);
				
				// With full credentials, and outside authentication-only mode, the login screen is
				// skipped and control moves straight to the sync settings state.
				if (HasCredentials && !m_isAuthenticationOnly) {
					Manager.Enter(typeof(SyncSettingState).Name);
					return;
				}
				
			}
			else if (args.Reason == StateTransitionReason.Backward) {
				// Returning to this state from a later screen always marks the credentials as
				// missing.
				HasCredentials = false;
			}
		}

		// Allow the user to advance to another page with the use of the Enter key.
		private void txtPassword_KeyPress(object sender, KeyPressEventArgs e) {
			if (e.KeyChar == '\r') {
				ctrlLogin.Focus();
				ctrlLogin.PerformClick();
			}
		}

		// Init UI
		protected override void UIInstantiated() {
			base.UIInstantiated();
			GetControls();
			
			Profile profile = Program.Profile;
			// The title tells apart syncing an authorized profile from unlocking one that is not
			// yet authorized.
			if (profile.IsAuthorized) {
				this.Text = Properties.Resources.SyncLogin_Title_Sync;
			} else {
				this.Text = Properties.Resources.SyncLogin_Title_Unlock;
			}

			cbSecureConnection.Checked = m_secureConnection;
			m_eventManager.Attach(cbSecureConnection, "CheckStateChanged", new EventHandler(cbSecureConnection_CheckStateChanged));
		}

		private void cbSecureConnection_CheckStateChanged(object sender, EventArgs e) {
			CheckBox senderCheckBox = sender as CheckBox;
			if (senderCheckBox != null) {
				m_secureConnection = senderCheckBox.Checked;   
			}
		}

		protected override void Leave(StateLeaveArgs args) {
			m_eventManager.Detach(cbSecureConnection, "CheckStateChanged", new EventHandler(cbSecureConnection_CheckStateChanged));
			base.Leave(args);
		}


		// Validate login info and start synchronization
		protected void TextBox_KeyUp(object sender, KeyEventArgs e) {
			// If user presses enter try to login
			if (e.KeyCode == Keys.Return) {
				ctrlLogin.Focus();
				ctrlLogin.PerformClick();
			}
		}

		// Returns false if the field is blank and shows an error message.
		private static bool IsValidFieldValue(Control field, string errorMessage) {
			// Only an empty string fails. The callers have already trimmed the user name, while
			// the password is checked untrimmed.
			if (field.Text.Length == 0) {
				Program.ShowErrorDialog(errorMessage);
				field.Focus();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Performed when the 'Login' button is clicked.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Event arguments.</param>
		public void Login_Click(object sender, EventArgs e) {

			// Set values from fields
			txtUserName.Text = txtUserName.Text.Trim();
			txtServer.Text = txtServer.Text.Trim();
			// Validate all form fields.
			if (!IsValidFieldValue(txtUserName, Properties.Resources.SyncLogin_Error_UserName)) {
				return;
			}
			if (!IsValidFieldValue(txtPassword, Properties.Resources.SyncLogin_Error_Password)) {
				return;
			}

			Cursor cursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			// Sync references
			SyncController controller = Program.SyncController;
			Profile profile = Program.Profile;
			DataManager dm = Program.DataManager;
			FenriNor.Configuration.ConfigurationManager config = Program.ConfigurationManager;
			
			// add in new changes to config file
			config.AppSettings[SyncController.SETTING_SYNC_SERVER_NAME] = m_server;
			config.AppSettings[SyncController.SETTING_SYNC_SECURE_MODE] = m_secureConnection.ToString();

			// Captured before the try block because profile.IsAuthorized is set to true further
			// down, and the later checks need the value from before the login.
			bool isAuthorizedAtStart = Program.Profile.IsAuthorized;
			try {
				// Closing first means authentication always starts on a fresh connection.
				controller.CloseConnection();

				if (!controller.Authenticate(m_userName, m_password)) {
					throw new SynchronizationException(Properties.Resources.Sync_Message_SyncAuthenticationFailed);
				}

				// The credentials are copied into the profile only after authentication succeeds.
				profile.UserName = m_userName;
				profile.Password = m_password;
				profile.ServerName = m_server;
				profile.SecureMode = m_secureConnection;

				// Show profiles
				XmlDocument xml = controller.GetProfileList();
				if (xml == null) {
					throw new SynchronizationException(Properties.Resources.SyncLogin_Error_GetProfilesFailed);
				}
				bool matchProfile = false;
				s_profileList = new List<ListItem<Guid>>();
				// Each profile node supplies a GUID attribute and a display name. The stored
				// profile counts as matched if its id appears anywhere in the list.
				foreach (XmlNode profileNode in xml.SelectNodes("/data/profiles/profile")) {
					Guid profileId = new Guid(profileNode.Attributes["guid"].Value);
					string profileName = profileNode.InnerText;
					s_profileList.Add(new ListItem<Guid>(profileName, profileId));
					if (profileId == profile.ProfileId) {
						matchProfile = true;
					}
				}
				// An empty list ends the login without marking the profile authorized and without
				// saving the configuration.
				if (s_profileList.Count == 0) {
					controller.CloseConnection();
					Cursor.Current = cursor;
					Program.ShowErrorDialog(Properties.Resources.SyncLogin_Error_NoProfileAvailable);
					return;

				} else if (!matchProfile) {
					// A stored profile that is missing from the server's list loses its device
					// binding. A message is shown only if the profile was not already authorized.
					if (!isAuthorizedAtStart) {					
						// Show no profiles found
						Cursor.Current = cursor;
						Program.ShowErrorDialog(Properties.Resources.SyncLogin_Error_NoProfilesAvailable);
						Cursor.Current = Cursors.WaitCursor;
					}
					profile.Device = null;
				}
				
				// The download profile is created once; every login refreshes its server, user name
				// and secure mode, not the password. The profile id chosen on Enter is then set on it.
				if (ProfileId != Guid.Empty) {
					if (controller.DownloadProfile == null) {
						Profile profileLogin = new Profile();
						controller.DownloadProfile = profileLogin;
					}
					controller.DownloadProfile.ServerName = profile.ServerName;
					controller.DownloadProfile.UserName = profile.UserName;
					controller.DownloadProfile.SecureMode = profile.SecureMode;
					controller.DownloadProfile.ProfileId = ProfileId;
				}

				// add in new changes to config file
				config.AppSettings[SyncController.SETTING_SYNC_SERVER_NAME] = txtServer.Text;
				config.AppSettings[SyncController.SETTING_SYNC_SECURE_MODE] = cbSecureConnection.Checked.ToString();

				config.Save();

				// The device hash is stored and the profile saved only when the profile was
				// already authorized or was found in the server list.
				if (isAuthorizedAtStart || matchProfile) {
					// The profile should be already downloaded
                    
					// Store device ID along with profile
					profile.Device = Profile.GetDeviceHash();
					dm.SaveProfile(profile);
				}

				Cursor.Current = cursor;

				// The profile is marked authorized even when the user then declines the
				// recommended sync.
				profile.IsAuthorized = true;

				// For a first authorization, declining the confirmation leaves this screen open.
				// The host password is not updated in that case.
				if (!isAuthorizedAtStart 
					&& Program.ShowConfirmationDialog(Properties.Resources.SyncLogin_Error_SyncRecommended) != DialogResult.Yes) {
					return;
				}

				// Only a completed login copies the password back to the host before returning to
				// the previous state.
				Program.Host.Password = m_password;   				
				Manager.Return();

			} catch (SyncLicenseException ex) {
				LogFile.Write("SyncLogin", ex);
				controller.CloseConnection();
				Cursor.Current = cursor;
				Program.ShowErrorDialog(ex.Message);

			} catch (Exception ex) {
				LogFile.Write("SyncLogin", ex);
				
				// ** Error! Close the connection
				controller.CloseConnection();
				Cursor.Current = cursor;

				// Handle web exceptions
				WebException webEx = null;
				// A WebException is looked for at the top level and one inner level only. Any
				// other failure gets the generic connection message.
				webEx = ex as WebException;
				if (webEx == null && ex.InnerException != null) {
					webEx = ex.InnerException as WebException;
				}

				if (webEx != null) {
					string friendlyMessage = SupportErrorMessageFormatter.GetFriendlyErrorMessage(webEx);
					Program.ShowErrorDialog(friendlyMessage);
				} else {
					Program.ShowErrorDialog(Properties.Resources.SyncLogin_Error_ConnectionFailed);
				}

			}
		}

		// Gets references to the controls in the designer
		private void GetControls() {
			txtUserName = (TextBox)this["txtUserName"];
			txtPassword = (TextBox)this["txtPassword"];
			txtPassword.KeyPress += new KeyPressEventHandler(txtPassword_KeyPress);
			cbSecureConnection = (CheckBox)this["cbSecureConnection"];
			txtServer = (TextBox)this["txtServer"];
			ctrlLogin = (Button)this["login"];

			// In authentication-only mode the user name cannot be edited.
			if (m_isAuthenticationOnly) {
				txtUserName.Enabled = false;
			}
		}
	}
}

/*
 * Runs the synchronization screen. It shows the profile's user, server and profile name, lets the
 * user choose upload, download or full sync, and runs that operation on a background thread while
 * two bars and labels mirror the controller's progress and status. Enter subscribes to the
 * controller's events and Leave removes them. GetControls must run from UIInstantiated before any
 * handler touches a control. One button toggles between starting a run and asking for cancellation
 * (tracked by m_isSync), while m_bIsComplete records whether the last run has ended. Cross-thread
 * updates are marshalled through the upload bar's Invoke.
 */
using System;
using System.Windows.Forms;
using FenriNor.Application;
using FenriNor.Forms;
using FenriNor.Configuration;
using System.Threading;
using Brareza.Barcoder.Properties;
using Brareza.Barcoder.Synchronization;
using Label=FenriNor.Forms.Label;
using Panel = FenriNor.Forms.Panel;

namespace Brareza.Barcoder
{
   internal class SyncProgressState : SyncState
   {
      /// <summary>
      /// The synchronization controller.
      /// </summary>
      private SyncController m_syncController;
      private ProgressBar m_uploadProgress;
      private Label m_uploadStatus;
      private ProgressBar m_downloadProgress;
      private Label m_downloadStatus;
      private System.Windows.Forms.Label m_uploadPercent;
      private System.Windows.Forms.Label m_downloadPercent;
      private System.Windows.Forms.Button m_mnuSync;
      private ToolStripMenuItem m_back;
      private ToolStripMenuItem m_Template;
      private System.Windows.Forms.Label m_lblAbout;
      private Thread m_syncWorker;

      // user credentials
      private Label m_userName;
      private Label m_serverName;
      private Label m_profileName;
      private Profile m_profile;
      private bool m_bIsComplete;

      /// <summary>
      /// Read from the program-wide configuration when the state is constructed; GetBatchSize looks
      /// up the batch settings in it.
      /// </summary>
      private ConfigurationManager m_configManager = Program.ConfigurationManager;
      /// <summary>
      /// Full synchronization is used until a radio button click replaces it with the operation
      /// stored in that button's Tag.
      /// </summary>
      private Synchronization.SyncOperations syncOperation = Synchronization.SyncOperations.Synchronize;

      #region NAVIGATION MENU

      public SyncProgressState()
      {
         // The shared controller from Program; the same instance receives the event subscriptions,
         // authentication, the sync run and cancellation.
         m_syncController = Program.SyncController;
      }

      /// <summary>
      /// True while the button means start. SetMenuText sets it to false when a run begins and back
      /// to true when the run ends.
      /// </summary>
      private bool m_isSync = true;

      protected override void Enter( StateEnterArgs args )
      {
         // Read on every entry, so the credentials displayed and those later used for
         // authentication both come from the controller's current download profile.
         m_profile = m_syncController.DownloadProfile;


         // Triggered when upload bytes are sent.
         m_eventManager.Attach( m_syncController, "UploadProgressChanged", (EventHandler<SyncProgressChangedEventArgs>)OnUploadProgressChanged );
         // Triggered when download bytes are received.
         m_eventManager.Attach( m_syncController, "DownloadProgressChanged", (EventHandler<SyncProgressChangedEventArgs>)OnDownloadProgressChanged );
         // Triggered when Upload messages are changed. (e.g. Logging in.  Please wait.. )
         m_eventManager.Attach( m_syncController, "UploadStatusChanged", (EventHandler<SyncStatusChangedEventArgs>)OnUploadStatusChanged );
         // Triggered when Download messages are changed. (e.g. Downloading Asset Types.  Please wait.. )
         m_eventManager.Attach( m_syncController, "DownloadStatusChanged", (EventHandler<SyncStatusChangedEventArgs>)OnDownloadStatusChanged );
         // A user cancel is completed by this event; mnuSync_Click only requests the cancel.
         m_eventManager.Attach( m_syncController, "CancelAcknowledged", (EventHandler)OnCancelAcknowledged );
      }

      protected override void Leave( StateLeaveArgs args )
      {
         // An ObjectDisposedException during detaching is swallowed, so leaving the state does not
         // fail for that reason.
         try
         {
            m_eventManager.Detach( m_syncController, "UploadProgressChanged", (EventHandler<SyncProgressChangedEventArgs>)OnUploadProgressChanged );
            m_eventManager.Detach( m_syncController, "DownloadProgressChanged", (EventHandler<SyncProgressChangedEventArgs>)OnDownloadProgressChanged );
            m_eventManager.Detach( m_syncController, "UploadStatusChanged", (EventHandler<SyncStatusChangedEventArgs>)OnUploadStatusChanged );
            m_eventManager.Detach( m_syncController, "DownloadStatusChanged", (EventHandler<SyncStatusChangedEventArgs>)OnDownloadStatusChanged );
            m_eventManager.Detach( m_syncController, "CancelAcknowledged", (EventHandler)OnCancelAcknowledged );
         }
         catch ( ObjectDisposedException )
         {
         }
      }

      /// <summary>
      /// m_profile must already have been set by Enter, because the credential labels are filled
      /// from it here.
      /// </summary>
      protected override void UIInstantiated()
      {
         base.UIInstantiated();
         GetControls();

         // display credentials
         m_userName.Text = m_profile.UserName;
         m_serverName.Text = m_profile.ServerName;
         m_profileName.Text = m_profile.Name;
      }

      private void GetControls()
      {
         // Credentials
         m_userName = (Label) this["lblUserNameValue"];

         m_serverName = (Label) this["lblServerValue"];

         m_profileName = (Label) this["lblProfileValue"];

         m_uploadStatus = (Label) this["lblUploadStatus"];

         m_downloadStatus = (Label) this["lblDownloadStatus"];


         // Progress bars
         m_uploadProgress = (ProgressBar) this["UploadProgress"];

         m_downloadProgress = (ProgressBar) this["DownloadProgress"];

         m_uploadPercent = (System.Windows.Forms.Label) this["lblUploadPercent"];

         m_downloadPercent = (System.Windows.Forms.Label) this["lblDownloadPercent"];


         m_userName = (Label) this["lblUserNameValue"];
         m_serverName = (Label) this["lblServerValue"];
         m_profileName = (Label) this["lblProfileValue"];

         RadioButton rbUpload = (RadioButton) this["rdBtnUpload"];
         RadioButton rbDownload = (RadioButton) this["rdBtnDownload"];
         RadioButton rbSynchronize = (RadioButton) this["rdBtnSynchronize"];

         // Each radio button carries its operation in Tag. RadioSyncOptionClick casts the Tag
         // back, so any button wired to that handler needs one.
         rbUpload.Tag = Synchronization.SyncOperations.Upload;
         rbDownload.Tag = Synchronization.SyncOperations.Download;
         rbSynchronize.Tag = Synchronization.SyncOperations.Synchronize;
         m_back = (ToolStripMenuItem)this["mnuBack"];
         m_Template = (ToolStripMenuItem)this["mnuTemplate"];
         m_lblAbout = (System.Windows.Forms.Label)this["lblAbout"];
         m_mnuSync = (System.Windows.Forms.Button)this["mnuSync"];
      }

      private void ClearProgressBars()
      {
         // A Position of -1 with Length 1 takes the handlers' reset path: Maximum becomes 1, Value
         // becomes 0, and the percent label goes blank.
         OnUploadProgressChanged( null, new Synchronization.SyncProgressChangedEventArgs( -1, 1 ) );
         OnDownloadProgressChanged( null, new Synchronization.SyncProgressChangedEventArgs( -1, 1 ) );
      }

      private void ClearStatus()
      {
         OnUploadStatusChanged( null, new SyncStatusChangedEventArgs( "" ) );
         OnDownloadStatusChanged( null, new SyncStatusChangedEventArgs( "" ) );
      }

      /// <summary>
      /// Runs on the worker thread that mnuSync_Click starts. Upload and download batch sizes come
      /// from settings, defaulting to 50 and 100. Failed authentication throws
      /// SynchronizationException, which the general catch reports. Every caught error shows a
      /// dialog, and on every path the connection is closed and the controls return to idle.
      /// </summary>
      public void StartSync()
      {
         try
         {
            // Get User Batch Size
            m_syncController.UploadBatchSize = GetBatchSize( "SyncUploadBatchSize", 50 );
            m_syncController.DownloadBatchSize = GetBatchSize( "SyncDownloadBatchSize", 100 );

            AuthenticateUser();
            m_syncController.Synchronize( syncOperation );
         }
         catch ( ThreadAbortException )
         {
            // Rethrow this exception by default.
            throw;
         }
         catch ( SyncLicenseException ex )
         {
            LogFile.Write( "SyncProgress", ex );
            Program.ShowErrorDialog( ex.Message );
            m_bIsComplete = true;
         }
         catch ( System.Net.WebException webEx )
         {
            string message = SupportErrorMessageFormatter.GetFriendlyErrorMessage( webEx );

            LogFile.Write( "SyncProgress", webEx, message );
            Program.ShowErrorDialog( message );
            m_bIsComplete = true;
         }
         catch ( SyncInvalidPOException ex )
         {
            LogFile.Write( "SyncProgress", ex, ex.Message );
            Program.ShowErrorDialog( Properties.Resources.Sync_Message_Invalid_PO );
            m_bIsComplete = true;
         }
         catch ( SyncNoTemplatesAvailableException ex )
         {
            LogFile.Write( "SyncProgress", ex, ex.Message );
            Program.ShowErrorDialog( Properties.Resources.Sync_Message_No_Templates_Available );
            m_bIsComplete = true;
         }
         catch ( Exception ex )
         {
            LogFile.Write( "SyncProgress", ex, "Connection Failed" );

            string friendlyMessage = string.Empty;

            if ( ex != null && ex.Message != null )
            {
               friendlyMessage = ex.Message;
            }

            // Error_General is always shown, with the exception's own message on the line below
            // it.
            Program.ShowErrorDialog( Properties.Resources.Error_General + "\n" + friendlyMessage );
            m_bIsComplete = true;
         }

         // m_bIsComplete is true here only if a catch ran or a cancel was acknowledged in the
         // meantime, so a successful run leaves its final progress and status on screen.
         if ( m_bIsComplete )
         {
            ClearProgressBars();
            ClearStatus();
         }

         m_syncController.CloseConnection();
         // Set after the check above, so that SetMenuText below reloads the template menu after
         // both successful and failed runs.
         m_bIsComplete = true;

         // Enable all controls when done
         EnableMenuItems( true );
         EnableRadioButtons( true );
         SetMenuText( true );
      }
      #endregion

      /// <summary>
      /// Any exception from reading or parsing the setting falls back to defaultValue. For example,
      /// a value of "abc" for SyncUploadBatchSize gives 50.
      /// </summary>
      private int GetBatchSize( string applicationSettingName, int defaultValue )
      {
         int returnResult;

         try
         {
            returnResult = int.Parse( m_configManager.AppSettings[applicationSettingName] );
         }
         catch ( Exception )
         {
            returnResult = defaultValue;
         }

         return returnResult;
      }

      /// <summary>
      /// Shared by the bool setters so each can re-invoke itself on the UI thread.
      /// </summary>
      private delegate void EnableDelegate( bool value );

      /// <summary>
      /// Safely sets the text value based on if this has been started by the user or not.
      /// </summary>
      /// <param name="value">true sets the text to Sync; false sets the text to Cancel</param>
      private void SetMenuText( bool value )
      {
         // m_uploadProgress serves as the marshalling control here and in the other setters.
         // Invoke blocks the worker until the UI thread has run the call.
         if ( m_uploadProgress.InvokeRequired )
         {
            m_uploadProgress.Invoke( new EnableDelegate( SetMenuText ), value );
         }
         else
         {
            m_mnuSync.Text = value ? Properties.Resources.SyncProgress_Caption_Sync : Properties.Resources.SyncProgress_Caption_Cancel;
            m_isSync = value;

            // The template menu is reloaded only once a run has ended, and only if the form
            // defines mnuTemplate.
            if ( m_bIsComplete )
            {
               if ( !Resources.ContainsKey( "mnuTemplate" ) )
                  return;

               TemplateMenu templateMenu = (TemplateMenu) this["mnuTemplate"];
               templateMenu.LoadMenu();
            }
         }
      }

      private void EnableMenuItems( bool value )
      {
         if ( m_uploadProgress.InvokeRequired )
         {
            m_uploadProgress.Invoke( new EnableDelegate( EnableMenuItems ), value );
         }
         else
         {
            m_Template.Enabled = value;
            m_back.Enabled = value;
            m_lblAbout.Enabled = value;
         }
      }

      private void EnableMenuSync( bool value )
      {
         if ( m_uploadProgress.InvokeRequired )
         {
            m_uploadProgress.Invoke( new EnableDelegate( EnableMenuSync ), value );
         }
         else
         {
            m_mnuSync.Enabled = value;
         }
      }

      private void EnableRadioButtons( bool value )
      {
         if ( m_uploadProgress.InvokeRequired )
         {
            m_uploadProgress.Invoke( new EnableDelegate( EnableRadioButtons ), value );
         }
         else
         {
            // Forms without a radioOptions resource are skipped. The loop casts every child of the
            // panel, so the panel may hold only RadioButtons.
            if ( !Resources.ContainsKey( "radioOptions" ) )
               return;

            Panel panel = (Panel) this["radioOptions"];
            foreach ( RadioButton radioButton in panel.Controls )
            {
               radioButton.Enabled = value;
            }
         }
      }

      private void AuthenticateUser()
      {
         // A false result throws before Synchronize is called, so no sync work happens with
         // rejected credentials.
         if ( !m_syncController.Authenticate( m_profile.UserName, m_profile.Password ) )
         {
            throw new SynchronizationException( Properties.Resources.Sync_Message_SyncAuthenticationFailed );
         }
      }

      private int CalculatePercentage( ProgressBar progressBar )
      {
         // Divides Value by the bar's range and rounds up. For example, Value 3 with Maximum 7 and
         // Minimum 0 gives 42.86, shown as 43%.
         if ( progressBar.Maximum == progressBar.Minimum )
            return 0;
         return (int) Math.Ceiling( ( (double) progressBar.Value / ( progressBar.Maximum - progressBar.Minimum ) ) * 100 );
      }

      #region Control Events

      // Override Installed Credentials
      public void NavigationMenu_Popup( object sender, EventArgs e )
      {
         // When HasCredentials is true the first navigation item is disabled; which item that is
         // depends on the menu's order.
         if ( HasCredentials )
         {
            // NavigationMenu lists the earlier steps as plain tool strip items.
            ToolStripItem firstMenuItem = ((NavigationMenu)sender).MenuItems[0];
            firstMenuItem.Enabled = false;
         }
      }

      /// <summary>
      /// Acts as start while m_isSync is true and as cancel otherwise. A download-only run needs a
      /// Yes confirmation; the other operations need the controller to find the previous profile in
      /// its list.
      /// </summary>
      public void mnuSync_Click( object sender, EventArgs e )
      {
         if ( m_isSync )
         {
            if ( syncOperation == SyncOperations.Download )
            {
               System.Windows.Forms.DialogResult result = Program.ShowConfirmationDialog( Properties.Resources.Sync_Confirmation_DownloadOnly );
               if ( result != System.Windows.Forms.DialogResult.Yes )
               {
                  return;
               }
            }
            else 
            {
               if ( !m_syncController.IsPreviousProfileIntheList() )
               {
                  Program.ShowErrorDialog( Properties.Resources.Sync_Message_ProfileGuidNotFound );
                  return;
               }
            }

            // Reset before the worker starts, so that a SetMenuText call during the run does not
            // reload templates and StartSync's later check sees only this run's failures.
            m_bIsComplete = false;
            ClearProgressBars();
            ClearStatus();

            // Disable things when the user starts the Sync
            EnableMenuItems( false );
            EnableRadioButtons( false );
            SetMenuText( false );

            // A background thread does not keep the process alive if the application exits during
            // a sync.
            m_syncWorker = new Thread( StartSync );
            m_syncWorker.IsBackground = true;
            m_syncWorker.Start();
         }
         else
         {
            // Cancel
            //Re-enable the main menu
            m_Template.Enabled = true;
            m_back.Enabled = true;
            m_lblAbout.Enabled = true;

            // This handler runs on the UI thread, so the menu items above are set directly. Radio
            // buttons, the button and the displays are restored later by OnCancelAcknowledged.
            m_syncController.Cancel();

            // Disabled while the cancel is pending so it cannot be clicked again;
            // OnCancelAcknowledged enables it once more.
            EnableMenuSync( false );

            /* 
                Need to wait for m_syncController.CancelAcknowledged from 
                SyncController.Cancel before doing the rest of the cleanup
            */
         }
      }

      protected void mnuSettings_Click( object sender, EventArgs e )
      {
         // The sync login is registered under the sync menu id, not under its class name.
         Manager.Enter( STATE_SYNCHRONIZE, null );
      }
      #endregion

      #region Event Handlers
      private void OnUploadProgressChanged( object sender, SyncProgressChangedEventArgs e )
      {
         if ( m_uploadProgress.InvokeRequired )
         {
            m_uploadProgress.Invoke( new EventHandler<SyncProgressChangedEventArgs>( OnUploadProgressChanged ), sender, e );
         }
         else
         {
            // Maximum is set before Value so the new position fits. A negative Position shows an
            // empty bar and a blank percent.
            m_uploadProgress.Maximum = e.Length;
            m_uploadProgress.Value = e.Position >= 0 && e.Position <= m_uploadProgress.Maximum ? e.Position : 0;
            m_uploadPercent.Text = ( e.Position >= 0 ? CalculatePercentage( m_uploadProgress ) + "%" : "" );
            // Refresh repaints the label at once instead of waiting for the next paint cycle.
            m_uploadPercent.Refresh();
         }
      }

      private void OnDownloadProgressChanged( object sender, SyncProgressChangedEventArgs e )
      {
         if ( m_downloadProgress.InvokeRequired )
         {
            m_downloadProgress.Invoke( new EventHandler<SyncProgressChangedEventArgs>
                                          ( OnDownloadProgressChanged ), sender, e );
         }
         else
         {
            m_downloadProgress.Maximum = e.Length;

            // Positions outside 0..Length show an empty bar instead of being passed to the bar.
            // Only negative positions blank the label, so Position 120 with Length 100 shows 0%.
            if ( e.Position >= 0 && e.Position <= m_downloadProgress.Maximum )
            {
               m_downloadProgress.Value = e.Position;
            }
            else
            {
               m_downloadProgress.Value = 0;
            }

            m_downloadPercent.Text= ( e.Position >= 0 ? CalculatePercentage( m_downloadProgress ) + "%" : "" ); 
            m_downloadPercent.Refresh();
         }
      }

      private void OnUploadStatusChanged( object sender, SyncStatusChangedEventArgs e )
      {
         if ( m_uploadStatus.InvokeRequired )
         {
            m_uploadStatus.Invoke( new EventHandler<SyncStatusChangedEventArgs>( OnUploadStatusChanged ), sender, e );
         }
         else
         {
            m_uploadStatus.Text = e.StatusText;
            m_uploadStatus.Refresh();
         }
      }

      private void OnDownloadStatusChanged( object sender, SyncStatusChangedEventArgs e )
      {
         if ( m_downloadStatus.InvokeRequired )
         {
            m_downloadStatus.Invoke( new EventHandler<SyncStatusChangedEventArgs>( OnDownloadStatusChanged ), 
               sender, e );
         }
         else
         {
            m_downloadStatus.Text = e.StatusText;
            m_downloadStatus.Refresh();
         }
      }

      private void RadioSyncOptionClick(object sender, EventArgs e)
      {
         RadioButton rb = (RadioButton) sender;

         // The operation is read from the Tag set in GetControls and takes effect at the next
         // start.
         syncOperation = (SyncOperations)rb.Tag;
      }

      private void OnCancelAcknowledged( object sender, EventArgs e )
      {
         // Raised by the controller; each setter marshals to the UI thread itself. The button text
         // is not reset here, because StartSync does that when the worker returns.
         m_bIsComplete = true;
         EnableMenuItems( true );
         EnableRadioButtons( true );
         EnableMenuSync( true );
         ClearProgressBars();
         ClearStatus();
      }
      #endregion
   }
}

/*
 * Starts the app and holds the state every screen shares. Main takes a single-instance lock and
 * calls InitAndStart. That method builds the managers, fills in any missing settings, loads
 * preferences, finds or creates the per-user database and connects to it, loads the profile,
 * registers the screens and runs the home screen. The managers live in static fields behind
 * read-only properties, and ShutDown sets them all back to null. The dialog helpers move calls
 * onto the host's UI thread, pause scanning, and keep StopCheckingLicense true while a box is
 * open. The order of steps matters: settings come before the data store, which must be connected
 * before the profile is loaded.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using FenriNor;
using FenriNor.Forms.Application;
using FenriNor.Configuration;
using FenriNor.Scanning;
using System.ComponentModel;
using System.Xml.XPath;
using Brareza.Barcoder.Synchronization;

namespace Brareza.Barcoder
{
    public static class Program
    {
        /// <summary>
        /// Lets ForceExit send itself to the host's UI thread through Invoke when a worker thread
        /// calls it.
        /// </summary>
        private delegate void ForceExitDelegate(String msg, ForceExitReason reason);

        /// <summary>
        /// Used in two places: as the prefix of the per-user database file name, and as the name of
        /// the blank template file that sits beside the executable.
        /// </summary>
        private const string STORAGE_NAME = "Barcoder";
        /// <summary>
        /// The live database is GetDataFileName() plus this extension; the blank template uses
        /// CLEAN_FILE_EXTENTION instead, so the two files are never confused.
        /// </summary>
        public const string STORE_FILE_EXTENTION = ".sdf";
        private const string CLEAN_FILE_EXTENTION = ".sdx";
        /// <summary>
        /// This path is relative; GetDefaultPathToDataFiles adds BARCODE_DATA_FOLDER and places the
        /// result under the common application data folder.
        /// </summary>
        private const string DEFAULT_RELATIVE_PATH_TO_BARCODE = @"Barcode Essentials\Barcode Manager";
        private const string BARCODE_DATA_FOLDER = @"Data";

        /// <summary>
        /// A single instance that InitAndStart installs process-wide on ServicePointManager, so
        /// every outgoing connection's untrusted certificate reaches the same prompt.
        /// </summary>
        private static readonly SslCertificatePolicy s_cerificatePolicy = new SslCertificatePolicy();

        /// <summary>
        /// InitAndStart assigns these fields and ShutDown sets them back to null, so the properties
        /// below return null after shutdown.
        /// </summary>
        private static FormsApplicationManager s_appManager;
        private static ConfigurationManager s_configManager;
        private static ScanManager s_scanManager;
        private static DataManager s_dataManager;
        private static Profile s_profile;
        private static Preferences s_preferences;
        private static SyncController s_syncController;

        private static int m_timerInterval = 60000;
        private static int m_retryCount = 3;
        private const int MAX_RETRIES = 3;

        private static System.Threading.Timer m_timer;
        /// <summary>
        /// ForceExit sets this before asking the host to exit, so code that runs during that exit
        /// can read IsForceExit to tell a forced exit from a normal one.
        /// </summary>
        private static bool s_isForceExit;

        private static ProgramHost s_ProgramHost;
        /// <summary>
        /// Main creates this before any start-up work; Exit disposes it before asking the
        /// application manager to exit.
        /// </summary>
        static private SingleGlobalInstance applicationMutex;
        internal static FormsApplicationManager ApplicationManager { get { return s_appManager; } }
        internal static ConfigurationManager ConfigurationManager { get { return s_configManager; } }
        internal static ScanManager ScanManager { get { return s_scanManager; } }
        internal static DataManager DataManager { get { return s_dataManager; } }
        internal static Profile Profile { get { return s_profile; } }
        internal static Preferences Preferences { get { return s_preferences; } set { s_preferences = value; } }
        /// <summary>
        /// Built on first read; ShutDown nulls the field, so the next read creates a new
        /// controller.
        /// </summary>
        internal static SyncController SyncController { get { if (s_syncController == null) { s_syncController = new SyncController(); } return s_syncController; } }
        public static ProgramHost Host { get { return s_ProgramHost; } }
        /// <summary>
        /// Reads the host directly; this is the same value InitAndStart uses to set the culture of
        /// the resource strings.
        /// </summary>
        public static string Culture { get { return s_ProgramHost.Culture; } }

        /// <summary>
        /// Gets the name (without a file extension) of the Barcoder database file for this platform. It should be unique per user.
        /// </summary>
        /// <returns>The name of the Barcoder database file for this platform.</returns>
        public static String GetDataFileName()
        {
            return Barcoder.Program.STORAGE_NAME + "_" + Barcoder.Program.Host.UserName.Replace(@"\", @"_");;
        }

        /// <summary>
        /// Gets the name of the Barcode Essentials Application.
        /// </summary>
        public static string Name { get { return "Barcode Essentials Console Application"; } }

        /// <summary>
        /// Gets the version of the Barcode Essentials Application.
        /// </summary>
        public static string Version { get { return typeof(Program).Assembly.GetName().Version.ToString(); } }

        public static void InitAndStart(ProgramHost host)
        {
            try
            {
                // The manager is created first because ShowMessageBox and ShowConfirmationDialog
                // return at once, without showing anything, while s_appManager is null.
                s_appManager = new FormsApplicationManager(host, Program.Name);
                s_ProgramHost = host;

                FenriNor.DeviceInfo.Initialize();

                // Every resource string used from here on, including the error dialogs in the
                // catch blocks, is looked up in the host's culture.
                Barcoder.Properties.Resources.Culture = new System.Globalization.CultureInfo(host.Culture);

                // The handler sets Cancel on every Exiting event the application manager raises.
                s_appManager.Exiting += new CancelEventHandler(ApplicationManager_Exiting);

                s_configManager = new ConfigurationManager();
                
                s_preferences = new Preferences();


                s_scanManager = new ScanManager();
                s_dataManager = new DataManager();

                // The defaults must be written before the data store is opened, because
                // InitializeDataStore reads DataMaxSize from the configuration.
                InitializeConfigurationSettings();
                s_preferences.Load();

                // InitializeDataStore returns false only when the user picks Cancel on the
                // missing-storage-card prompt; every other failure throws and lands in the catch
                // blocks below.
                if (InitializeDataStore() == false)
                {
                    host.SetErrorMessage(String.Format("{0}:\n{1}", Barcoder.Properties.Resources.Dialog_Title_Error, Barcoder.Properties.Resources.Program_error_duplicate));
                    Exit();
                    return;
                }

                // The profile is loaded through the data manager, so this call needs the
                // connection that InitializeDataStore made.
                Program.RefreshProfile();
                s_scanManager.Initialize();

                // Each key is the name other code uses to switch to a screen, whether it is a
                // readable name or a GUID string, so a key must keep its exact text. The value
                // names the embedded .xpd resource that defines the screen.
                s_appManager.RegisterState("AboutState"                         , "#Brareza.Barcoder.States.AboutState.xpd");
                s_appManager.RegisterState("PickerState"                        , "#Brareza.Barcoder.States.PickerState.xpd");
                s_appManager.RegisterState("OwnerPickerState"                   , "#Brareza.Barcoder.States.OwnerPickerState.xpd");
                s_appManager.RegisterState("ResultsState"                       , "#Brareza.Barcoder.States.ResultsState.xpd");
                s_appManager.RegisterState("PreferencesState"                   , "#Brareza.Barcoder.States.PreferencesState.xpd");
                s_appManager.RegisterState("DisambiguationState"                , "#Brareza.Barcoder.States.DisambiguationState.xpd");

                s_appManager.RegisterState("756ffffe-127f-4440-b9a3-427923618209", "#Brareza.Barcoder.States.NewState.xpd");
                s_appManager.RegisterState("AssetReplacementRetiredState"       , "#Brareza.Barcoder.States.AssetReplacementRetiredState.xpd");
                s_appManager.RegisterState("AssetReplacementReplacementState"   , "#Brareza.Barcoder.States.AssetReplacementReplacementState.xpd");
                s_appManager.RegisterState("c75dad28-cc78-47bb-87b7-6c7ffaef0db6", "#Brareza.Barcoder.States.SyncLoginState.xpd");
                s_appManager.RegisterState("SyncSettingState"                   , "#Brareza.Barcoder.States.SyncSettingState.xpd");
                s_appManager.RegisterState("SyncProgressState"                  , "#Brareza.Barcoder.States.SyncProgressState.xpd");

                s_appManager.RegisterState("efcdc10d-71c9-4405-b307-6265978f3ed5", "#Brareza.Barcoder.States.POListState.xpd");
                s_appManager.RegisterState("POReceivingState"                   , "#Brareza.Barcoder.States.POReceivingState.xpd");
                s_appManager.RegisterState("b40ee27d-7b25-4960-bc9e-4e44ac0965bb", "#Brareza.Barcoder.States.SearchState.xpd");
                s_appManager.RegisterState("fc366b24-35f5-4726-94da-be6180613bb3", "#Brareza.Barcoder.States.AssignBarcodeState.xpd");

                s_appManager.RegisterState("fde6cb04-63c2-4018-b16c-e8a759accaf0", "#Brareza.Barcoder.States.LocationAuditState.xpd");
                s_appManager.RegisterState("b424ac82-8ec6-40d9-895e-375a8f72cd87", "#Brareza.Barcoder.States.InventoryBrowseState.xpd");
                s_appManager.RegisterState("b3f49764-2477-47a2-9ef6-4309feedc361", "#Brareza.Barcoder.States.LocationScanState.xpd");
                s_appManager.RegisterState("39f6e6fd-da3f-4fec-bf45-b745e303c176", "#Brareza.Barcoder.States.OwnerScanState.xpd");
                s_appManager.RegisterState("ba67814f-df24-405c-999a-be1462d46f78", "#Brareza.Barcoder.States.QuickScanState.xpd");
                s_appManager.RegisterState("28ca6324-31a0-4a23-af32-faa24d6e0b19", "#Brareza.Barcoder.States.AssetScanState.xpd");
                s_appManager.RegisterState("c23d3745-2be5-4a62-8076-75ecdf4aeb52", "#Brareza.Barcoder.States.AssetReplacementState.xpd");
                s_appManager.RegisterState("497861ca-3255-4e2d-97ff-c7a415827459", "#Brareza.Barcoder.States.ReceivingState.xpd");

                // Installing the policy makes it apply to every ServicePointManager connection in
                // the process; the handler lets the user accept or reject each untrusted
                // certificate.
                System.Net.ServicePointManager.CertificatePolicy = s_cerificatePolicy;
                s_cerificatePolicy.UntrustedCertificateReceived += CerificatePolicy_UntrustedCertificateReceived;

                // These lines overwrite the sync server and secure mode with the host's values on
                // every start, but only in memory, since no Save follows. RefreshProfile has
                // already run above, so a profile filled from these settings got the values that
                // were stored before this point.
                s_configManager.AppSettings[SyncController.SETTING_SYNC_SERVER_NAME] = Host.Server;
                s_configManager.AppSettings[SyncController.SETTING_SYNC_SECURE_MODE] = Host.SecureMode.ToString();

                s_appManager.Run("HomeState", null, "#Brareza.Barcoder.States.HomeState.xpd");
            }
            catch (FenriNor.Security.LicenseException ex)
            {
                // Each step runs inside RunSafely, so a failure while reporting the error cannot
                // throw out of Main.
                RunSafely(() =>
                    {
                        host.SetErrorMessage(String.Format("{0}:\n{1}", Barcoder.Properties.Resources.BM_License_Exception_Title, Barcoder.Properties.Resources.CYDETORLicensing_Exception));
                        // Exit runs before the message box. ShutDown nulls s_appManager, but the
                        // five-argument ShowMessageBox does not check it, so the licence message
                        // still appears.
                        Exit(true);
                        ShowMessageBox(ex.Message, Barcoder.Properties.Resources.BM_License_Exception_Title, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        Logger.Write("Program", ex, "FenriNor Framework License Exception");
                    });
            }
            catch (IOException ioe)
            {
                // This catches IOException from GetDataPath, which wraps any failure to create the
                // folder or copy the template. The user only sees a dialog and the error is
                // logged; Exit is not called here.
                RunSafely(() =>
                    {
                        ShowMessageBox(Barcoder.Properties.Resources.BM_IO_Exception, Barcoder.Properties.Resources.BM_IO_Exception_Title, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        Logger.Write("Program", ioe, "IO Error");
                    });
            }
            catch (Exception e)
            {
                // The dialog and the log entry are wrapped separately, so the fatal error is still
                // logged even if the dialog itself throws.
                RunSafely(() =>
                {
                    UnhandledExceptionDialog.Show(e);
                });
                RunSafely(() =>
                {
                Logger.Write("Program", e, "Fatal Error");
                });
                
            }
        }

        public static void Main(ProgramHost host)
        {
            try
            {
                // The lock is taken before any start-up work. A MultiInstanceNotSupportedException
                // from here or from start-up only sets the host's error text, and nothing else
                // starts.
                applicationMutex = new SingleGlobalInstance();
                Program.InitAndStart(host);
            }
            catch (MultiInstanceNotSupportedException)
            {
                host.SetErrorMessage(String.Format("{0}:\n{1}", Barcoder.Properties.Resources.Dialog_Title_Error, Barcoder.Properties.Resources.Program_error_duplicate_sameprocess));


            }
        }

        private delegate void ToBeRunSafly();
        /// <summary>
        /// Swallows every exception the delegate throws. The catch blocks of InitAndStart use it so
        /// that a failing dialog or log write ends quietly.
        /// </summary>
        private static void RunSafely(ToBeRunSafly method)
        {
            try
            {
                method();
            }
            catch { }
        }

        private static void CerificatePolicy_UntrustedCertificateReceived(object sender, SslCertificatePolicy.UntrustedCertificateReceivedEventArgs e)
        {
            // Button2 is No, so accepting the default rejects the certificate; e.Accept is true
            // only when the user explicitly presses Yes.
            DialogResult result = ShowMessageBox(Barcoder.Properties.Resources.Program_Message_UntrustedSSLCertificatePrompt, Barcoder.Properties.Resources.Dialog_Title_Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            e.Accept = (result == DialogResult.Yes);
        }


        private delegate void HostSetEnabledDelegate(bool flag);
        /// <summary>
        /// When called off the UI thread, the method invokes itself on the host's thread; that
        /// second call has InvokeRequired false and sets Enabled.
        /// </summary>
        public static void HostSetEnabled(bool flag)
        {
            if (s_ProgramHost.InvokeRequired)
            {
                s_ProgramHost.Invoke(new Program.HostSetEnabledDelegate(HostSetEnabled), new object[] { flag });
            }
            else
            {
                Program.Host.Enabled = flag;
            }
        }

        private static void ApplicationManager_Exiting(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting Cancel here answers every Exiting event from the manager, whichever way the
            // exit was started.
            e.Cancel = true;
        }

        private static void InitializeConfigurationSettings()
        {
            //Validate configuration settings
            bool save = false;
            
            // SetDefault returns true only when it adds a key, and the |= chain collects these
            // results. Save therefore runs once if any key was missing, and not at all when every
            // key is already present.
            save |= SetDefault(SyncController.SETTING_SYNC_SERVER_NAME, "");
            save |= SetDefault(SyncController.SETTING_SYNC_SECURE_MODE, "False");
            save |= SetDefault(SyncController.SETTING_SYNC_SERVICE_URL, "Brareza/BarcodeEssentials/Synchronization.asmx");
            save |= SetDefault(SyncController.SETTING_BCELICENSING_SERVICE_URL, "Brareza/BarcodeEssentials/Services/DeviceLicenseService.asmx");
            save |= SetDefault(SyncController.SETTING_SYNC_TIMEOUT, "60000");
            save |= SetDefault(SyncController.SETTING_SYNC_UPLOAD_BATCH_SIZE, "50");
            save |= SetDefault(SyncController.SETTING_SYNC_DOWNLOAD_BATCH_SIZE, "200");
            save |= SetDefault("SyncLanguage", "~");
            save |= SetDefault("ScanSelection", "");
            save |= SetDefault("ScanTrigger", "0");
            // InitializeDataStore passes this value to DataManager.Connect as the maximum database
            // size.
            save |= SetDefault("DataMaxSize", "2048");

            if (save)
                s_configManager.Save();

        }

        /// <summary>
        /// Only a key whose value is null counts as missing. An empty string counts as set, so a
        /// value the user stored, even a blank one, is never overwritten.
        /// </summary>
        private static bool SetDefault(string name, string value)
        {
            if (s_configManager.AppSettings[name] == null)
            {
                s_configManager.AppSettings[name] = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// When a profile already exists, it is reloaded in place rather than replaced, so code
        /// that holds a reference to Program.Profile sees the new values.
        /// </summary>
        public static void RefreshProfile()
        {
            //Load the profile
            if (s_profile == null)
            {
                s_profile = s_dataManager.LoadProfile();
            }
            else
            {
                s_dataManager.LoadProfile(s_profile);
            }

            // With no server in the profile, the configured sync settings are used instead.
            // SecureMode is true only for the text "true" in any letter case, so the default
            // "False" gives false.
            if (String.IsNullOrEmpty(s_profile.ServerName))
            {
                s_profile.ServerName = s_configManager.AppSettings[SyncController.SETTING_SYNC_SERVER_NAME];
                s_profile.SecureMode = (s_configManager.AppSettings[SyncController.SETTING_SYNC_SECURE_MODE].Equals("true", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Same as Exit(false), the non-forced exit.
        /// </summary>
        public static bool Exit()
        {
            return Exit(false);
        }

        /// <summary>
        /// Returns true when the application manager agrees to exit, in which case ShutDown has
        /// released everything, or when no manager exists. It returns false when the manager
        /// refuses or when any step throws, because the catch swallows the exception.
        /// </summary>
        public static bool Exit(bool forceExit)
        {
            try
            {
                applicationMutex.Dispose();
                if (s_appManager != null)
                {
                    if (s_appManager.Exit(forceExit))
                    {
                        ShutDown();
                        return true;
                    }

                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                
            }
            return false;
        }

        /// <summary>
        /// Releases in a fixed order: timer, database connection, scanner, then the application
        /// manager, and finally clears the plain references. Each step checks for null first, so a
        /// second call does nothing.
        /// </summary>
        public static void ShutDown()
        {
            if (m_timer != null)
            {
                m_timer.Dispose();
                m_timer = null;
            }

            if (s_dataManager != null)
            {
                s_dataManager.Disconnect();
                s_dataManager = null;
            }

            if (s_scanManager != null)
            {
                s_scanManager.Uninitialize();
                s_scanManager = null;
            }
            if (s_appManager != null)
            {
                s_appManager.Dispose();
                s_appManager = null;
            }

            s_configManager = null;
            s_profile = null;
            s_preferences = null;
            s_syncController = null;
        }

        /// <summary>
        /// This function connects to the data store including possibility of creating an empty data store.
        /// </summary>
        /// <returns>True if Store was able to connect to the data store. False if Cancel button is clicked</returns>
        private static bool InitializeDataStore()
        {
            // Retries GetDataPath until it succeeds. If the chosen storage device is missing, the
            // user is asked: Yes clears the device preference, saves it and retries on the default
            // device; No retries with the same preference and asks again; Cancel returns false.
            // With no device chosen, the error is rethrown.
            string dataStorePath = "";
            string currentDeviceRoot = Preferences.DataDevice ?? "";
            // A leading backslash is removed; the value is used only to check whether a device was
            // chosen at all.
            if (currentDeviceRoot.StartsWith(@"\"))
            {
                currentDeviceRoot = currentDeviceRoot.Substring(1);
            }

            bool done = false;
            while (!done)
            {
                try
                {
                    dataStorePath = GetDataPath();
                    done = true;
                }
                catch (DirectoryNotFoundException)
                {
                    if (currentDeviceRoot != "")
                    {
                        switch (Program.ShowMessageBox(Barcoder.Properties.Resources.Program_Message_StorageCardNotAvailable, Barcoder.Program.Name, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
                        {
                            case DialogResult.Yes:
                                Preferences.DataDevice = "";
                                Preferences.Save();
                                break;
                            case DialogResult.Cancel:
                                return false;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // Calls GetDataPath a second time, which repeats the folder and file checks and yields
            // the same folder, so the log file is written next to the database.
            Logger.PhysicalPath = GetDataPath();
            // TryGetValue leaves a value untouched when its key is missing, so these keep -1 then.
            // DataMaxBufferSize and DataLockTimeout get no default in
            // InitializeConfigurationSettings.
            int maxSize = -1;
            s_configManager.TryGetValue("DataMaxSize", ref maxSize);
            int maxBufferSize = -1;
            s_configManager.TryGetValue("DataMaxBufferSize", ref maxBufferSize);
            int lockTimeout = -1;
            s_configManager.TryGetValue("DataLockTimeout", ref lockTimeout);

            try
            {
                // The database is named by the file name without extension plus the folder; the
                // file itself was created from the template in GetDataPath if it was missing.
                s_dataManager.Connect(GetDataFileName(), dataStorePath, maxSize, maxBufferSize, lockTimeout);
            }
            catch (Exception ex)
            {
                // When the device is cold booted, the /Temp directory is recreated which may still block other processes from
                // accessing the directory for some time. This check determines if this error has occurred and throws a more
                // informative exception
                if (ex.GetType().Name == "SqlCeException" && ex.Message.Contains("The path is not valid."))
                {
                    // The exception is matched by its type name rather than its type. The new
                    // exception includes the original message and wraps the original as its inner
                    // exception.
                    throw new Exception(String.Format(Barcoder.Properties.Resources.Program_Message_InternetSecurityZoneOrFilePermissionsException, ex.Message),ex);
                }
                else
                {
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// This function checks dataStorePath for the path presence. Creates the path and file if path does not exist.
        /// Throws DirectoryNotFoundException - if DataDevice path expected to work in MobileDevice but there is no suitable device.
        /// Throws IOException - if file path is right but the file does not exist or corrupted within the folder
        /// </summary>
        /// <returns></returns>
        private static string GetDataPath()
        {
            // Builds the data folder from the chosen device and path, falling back to the defaults
            // for either when blank. It then creates the folder if needed and copies in the blank
            // template when this user has no database yet.
            string deviceRoot = string.Empty;
            string pathToDataFiles = string.Empty;
            string dataStorePath = string.Empty;
            string cleanStorePath = string.Empty;
            string filter = "";

            // step 1: get the preferred storage location from preferences
            deviceRoot = Preferences.DataDevice ?? string.Empty;
            pathToDataFiles = Preferences.DataPath ?? string.Empty;

            // check the root device to see if it exists
            if (deviceRoot == string.Empty)
            {
                // No device was selected, use the default device and config path
                deviceRoot = Path.GetPathRoot(GetDefaultPathToDataFiles());
            }
            else
            {
                // Chop off any trailing backslash
                deviceRoot = deviceRoot.TrimEnd('\\');
            }

            // add in the closing folder separator, once
            deviceRoot = deviceRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // if no config was saved, use the default config path
            if (pathToDataFiles == string.Empty)
            {
                // Everything before the first folder separator, meaning the drive, is cut off, so
                // the default folder can be placed under whichever device root was chosen.
                pathToDataFiles = GetDefaultPathToDataFiles();
                // strip the device out of this prefered location
                pathToDataFiles = pathToDataFiles.Substring(pathToDataFiles.IndexOf(Path.DirectorySeparatorChar));
            }

            // combine the device and configuration paths to the suggested directory in question
            dataStorePath = Path.Combine(deviceRoot, pathToDataFiles);

            // check to see if the device exists (should always exist once it is selected during a previous session)
            // and see if the directory needs to be created.
            if (string.IsNullOrEmpty(deviceRoot) || Directory.Exists(deviceRoot))
            {

                // Any failure to create the folder or copy the template is rethrown as an
                // IOException. InitAndStart catches that as a storage error, and it does not
                // trigger the device prompt in InitializeDataStore.
                try
                {
                    // get the path this object should use for storage of the Store's data files
                    if (!Directory.Exists(dataStorePath))
                    {
                        Directory.CreateDirectory(dataStorePath);
                    }
                    filter = Path.Combine(dataStorePath, GetDataFileName() + Barcoder.Program.STORE_FILE_EXTENTION);
                    // An existing database is never overwritten; the template is copied only the
                    // first time a user's file is missing.
                    if (!(File.Exists(filter)))
                    {
                        File.Copy(GetPathToCleanDataFile(), filter);
                    }
                }
                catch (Exception ex)
                {
                    throw new IOException(String.Format(Barcoder.Properties.Resources.CreateStorageFailedException, dataStorePath), ex);
                }
            }
            else
            {
                // InitializeDataStore catches this exception to offer switching back to the
                // default device.
                throw new DirectoryNotFoundException(String.Format(Barcoder.Properties.Resources.Program_Error_PathNotFoundException, filter));
            }

            return dataStorePath;
        }

        /// <summary>
        /// Gets the default absolute path to data files based on the common application data folder (on a desktop platform, typically C:\Documents and Settings\All Users\Application Data)
        /// </summary>
        /// <returns></returns>
        private static string GetDefaultPathToDataFiles()
        {
            // Produces the relative path Barcode Essentials\Barcode Manager\Data.
            string fileBase = Path.Combine(DEFAULT_RELATIVE_PATH_TO_BARCODE, BARCODE_DATA_FOLDER);
            return Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), fileBase);
        }

        public static String GetPathToCleanDataFile()
        {
            // The blank template must sit in the application's startup folder; the method returns
            // null when the file is not there.
            string path = Path.Combine(FenriNor.Reflector.GetApplicationStartupPath(), Barcoder.Program.STORAGE_NAME + CLEAN_FILE_EXTENTION);
            return File.Exists(path) ? path : null;
        }

        public static DialogResult ShowConfirmationDialog(String confirmationMessage)
        {
            // Shows Yes and No, with No as the default button.
            return ShowConfirmationDialog(confirmationMessage, false);
        }

        public static DialogResult ShowConfirmationDialog(String confirmationMessage, Boolean withCancel)
        {
            // The default is always the least committing answer: Cancel (Button3) when Cancel is
            // offered, otherwise No (Button2).
            if (withCancel)
                return ShowConfirmationDialog(confirmationMessage, MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button3);
            else
                return ShowConfirmationDialog(confirmationMessage, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2);
        }

        private delegate DialogResult ShowConfirmationDialogDelegate(string confirmationMessage, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButon);
        /// <summary>
        /// Returns Cancel without showing anything when there is no application manager, for
        /// example after ShutDown. Off the UI thread it invokes itself on the host's thread; on the
        /// UI thread it pauses scanning and the wait cursor, and the finally block restores both
        /// even if the box throws.
        /// </summary>
        public static DialogResult ShowConfirmationDialog(String confirmationMessage, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButon)
        {
            if (s_appManager == null)
                return DialogResult.Cancel;

            if (s_ProgramHost.InvokeRequired)
            {
                // The flag is raised around the cross-thread call as well as inside it, but the
                // inner call resets it to false before Invoke returns.
                Program.StopCheckingLicense = true;
                DialogResult ret = (DialogResult)s_ProgramHost.Invoke(new Program.ShowConfirmationDialogDelegate(ShowConfirmationDialog), new object[] { confirmationMessage, buttons, defaultButon });
                Program.StopCheckingLicense = false;
                return ret;
            }
            else
            {
                bool wasScanning = s_scanManager.IsActive;
                bool wasWaiting = Cursor.Current == Cursors.WaitCursor;

                try
                {
                    if (wasScanning)
                        s_scanManager.Stop();
                    if (wasWaiting)
                        Cursor.Current = Cursors.Default;
                    Program.StopCheckingLicense = true;
                    // The box shows the question icon and the confirmation title with whatever
                    // buttons and default button the caller passed.
                    DialogResult result = MessageBox.Show(confirmationMessage, Barcoder.Properties.Resources.Program_MsgBox_Title_Confirmation, buttons, MessageBoxIcon.Question, defaultButon);
                    Program.StopCheckingLicense = false;
                    return result;
                }
                finally
                {
                    if (wasWaiting)
                        Cursor.Current = Cursors.WaitCursor;
                    if (wasScanning)
                        s_scanManager.Start();
                }
            }
        }

        public static DialogResult ShowErrorDialog(String errorMessage)
        {
            // Shows a box with only an OK button and the error icon.
            return ShowMessageBox(errorMessage, MessageBoxIcon.Error, Barcoder.Properties.Resources.Dialog_Title_Error);
        }

        public static DialogResult ShowWarningDialog(String warningMessage)
        {
            return ShowMessageBox(warningMessage, MessageBoxIcon.Warning, Barcoder.Properties.Resources.Dialog_Title_Warning);
        }

        public static DialogResult ShowMessageDialog(String message)
        {
            return ShowMessageBox(message, MessageBoxIcon.Information, Barcoder.Properties.Resources.Program_MsgBox_Title_Info);
        }

        /// <summary>
        /// This overload does no thread marshalling, does not pause the scanner and does not check
        /// the application manager. That is why start-up, the certificate prompt and the licence
        /// error can use it before the managers exist or after ShutDown.
        /// </summary>
        private static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButon)
        {
            DialogResult result;
            StopCheckingLicense = true;
            result = MessageBox.Show(text, caption, buttons, icon, defaultButon);
            StopCheckingLicense = false;

            return result;
        }

        private static DialogResult ShowDetailMessgaBox()
        {
            return DialogResult.None;
        }

        private delegate DialogResult ShowMessageBoxDelegate(String message, MessageBoxIcon icon, String dialogTitle);
        /// <summary>
        /// Returns OK without showing anything when there is no application manager; otherwise it
        /// works like ShowConfirmationDialog, with only an OK button.
        /// </summary>
        private static DialogResult ShowMessageBox(String message, MessageBoxIcon icon, String dialogTitle)
        {
            if (s_appManager == null)
                return DialogResult.OK;

            if (s_ProgramHost.InvokeRequired)
            {
                Program.StopCheckingLicense = true;
                DialogResult ret = (DialogResult)s_ProgramHost.Invoke(new Program.ShowMessageBoxDelegate(ShowMessageBox), new object[] { message, icon, dialogTitle });
                Program.StopCheckingLicense = false;
                return ret;
            }

                bool wasScanning = s_scanManager.IsActive;
                bool wasWaiting = Cursor.Current == Cursors.WaitCursor;

                try
                {
                    if (wasScanning)
                        s_scanManager.Stop();
                    if (wasWaiting)
                        Cursor.Current = Cursors.Default;
                    Program.StopCheckingLicense = true;
                    DialogResult result =  MessageBox.Show(message, dialogTitle, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1);
                    Program.StopCheckingLicense = false;
                    return result;
                }
                finally
                {
                    if (wasWaiting)
                        Cursor.Current = Cursors.WaitCursor;
                    if (wasScanning)
                        s_scanManager.Start();
                }
            
        }

        /// <summary>
        /// Set only by ForceExit and never cleared.
        /// </summary>
        public static bool IsForceExit { get { return s_isForceExit; } }

        /// <summary>
        /// True while any dialog from this class is open; the private setter means only this class
        /// changes it.
        /// </summary>
        public static bool StopCheckingLicense { get; private set; }

        /// <summary>
        /// Runs on the host's UI thread. Each known reason gives the host two versions of the same
        /// message: a plain one joined with a newline, and one for the page joined with
        /// &lt;br/&gt;, along with the reason as a number. Any other reason shows no message but
        /// still exits.
        /// </summary>
        public static void ForceExit(String msg, ForceExitReason reason)
        {
            if (s_ProgramHost.InvokeRequired)
                s_ProgramHost.Invoke(new Program.ForceExitDelegate(ForceExit), new object[] { msg, reason });
            else
            {
                switch (reason)
                {
                    case ForceExitReason.LicenseExpired :
                        Program.Host.SetErrorMessage(String.Format("{0}:\n{1}", Barcoder.Properties.Resources.Dialog_Title_Error, Barcoder.Properties.Resources.Program_Msg_LicenseExpired));
                        Program.Host.SendErrorToPage(String.Format("{0}:<br/>{1}", Barcoder.Properties.Resources.Dialog_Title_Error, Barcoder.Properties.Resources.Program_Msg_LicenseExpired), (Int32)reason);
                        break;
                    case ForceExitReason.LicenseCountExceeded :
                        Program.Host.SetErrorMessage(String.Format("{0}:\n{1}", Barcoder.Properties.Resources.Dialog_Title_Error, Barcoder.Properties.Resources.Program_Msg_LicenseExceeded));
                        Program.Host.SendErrorToPage(String.Format("{0}:<br/>{1}", Barcoder.Properties.Resources.Dialog_Title_Error, Barcoder.Properties.Resources.Program_Msg_LicenseExceeded), (Int32)reason);
                        break;
                    case ForceExitReason.GeneralLicenseError:
                        Program.Host.SetErrorMessage(String.Format("{0}:\n{1}", Barcoder.Properties.Resources.Dialog_Title_Error, Barcoder.Properties.Resources.Program_Msg_LicenseError));
                        Program.Host.SendErrorToPage(String.Format("{0}:<br/>{1}", Barcoder.Properties.Resources.Dialog_Title_Error, Barcoder.Properties.Resources.Program_Msg_LicenseError), (Int32)reason);
                        break;
                }

                // The flag is set before Host.Exit, so code that runs during the exit already sees
                // IsForceExit as true.
                s_isForceExit = true;
                Program.Host.Exit();
            }
        }
    }
}

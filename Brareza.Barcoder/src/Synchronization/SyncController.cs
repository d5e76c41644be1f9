/*
 * Drives one synchronization run for the handheld. It signs in to the sync server, asks the server
 * whether the device has room for the chosen profile, and then builds and runs an upload task list
 * followed by a download task list. Every task gets the same m_parameters dictionary, so earlier
 * tasks leave values such as the upload, download and procurement manifests, and later task lists
 * are built from them. Task status and progress events are routed through this controller, which
 * turns each task step into a running batch count for the UI. Cancel sets a flag that RunTasks
 * checks before each task and also forwards to the running task; Synchronize clears the flag and
 * raises CancelAcknowledged when it winds down.
 */
using Brareza.Barcoder.CYDETORLicensing;
using FenriNor;
using FenriNor.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Brareza.Barcoder.Synchronization {
    public class SyncController {
        /// <summary>
        /// Keys into the application's AppSettings; SyncURL and StartServer read the server name,
        /// secure mode, service path and timeout through these names.
        /// </summary>
        public static string SETTING_SYNC_SERVER_NAME = "SyncServerName";
        public static string SETTING_SYNC_SECURE_MODE = "SyncSecureMode";
        public static string SETTING_SYNC_SERVICE_URL = "SyncWebService";
        public static string SETTING_BCELICENSING_SERVICE_URL = "CYDETORLicensingWebService";
        public static string SETTING_SYNC_TIMEOUT = "SyncTimeout";
        public static string SETTING_SYNC_UPLOAD_BATCH_SIZE = "SyncUploadBatchSize";
        public static string SETTING_SYNC_DOWNLOAD_BATCH_SIZE = "SyncDownloadBatchSize";

        private readonly DataManager m_dataManager;
        private readonly FenriNor.Configuration.ConfigurationManager m_configurationManager;

        /// <summary>
        /// Set by Cancel and checked by RunTasks before each task and by Synchronize between
        /// phases; only Synchronize resets it, after acknowledging the cancel.
        /// </summary>
        private bool m_isCancelled = false;

        /// <summary>
        /// Created on first need by StartServer and released by CloseConnection. While it is null
        /// there is no server session, and ValidateDeviceMemoryCanFitProfileData then authenticates
        /// before sending its command.
        /// </summary>
        private ISyncServer m_dataServer;
        /// <summary>
        /// The task currently inside Run, so Cancel can forward to it; RunTasks clears it only
        /// after every task has succeeded.
        /// </summary>
        private SynchronizationTask m_currentTask;
        /// <summary>
        /// Passed by reference to every task. It holds the device id and name, thread pool, sync
        /// id, profile id and name, batch sizes, and the manifests that tasks store for later
        /// steps.
        /// </summary>
        private readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
        /// <summary>
        /// Reused for each pass of a phase; it is cleared before each new set of tasks is added.
        /// </summary>
        private readonly List<SynchronizationTask> m_tasks = new List<SynchronizationTask>();

        /// <summary>
        /// Both sizes stay -1 until the caller sets them; Synchronize copies them into m_parameters
        /// at the start of every run.
        /// </summary>
        private int m_iUploadBatchSize = -1;
        private int m_iDownloadBatchSize = -1;

        /// <summary>
        /// The To* totals are the sum of task lengths, at least 1. The AlreadyUploaded and
        /// AlreadyDownloaded counts rise by one for each progress event a subscribed task raises.
        /// </summary>
        private int m_NumBatchesToUpload;
        private int m_NumBatchesToDownload;
        private int m_NumBatchesAlreadyUploaded;
        private int m_NumBatchesAlreadyDownloaded;
        private string m_sSyncServerUrl;

        /// <summary>
        /// Profile of the last completed sync, exposed as UploadProfile. After a run that was not
        /// cancelled, its id and name are overwritten with those of the download profile.
        /// </summary>
        private Profile m_previousProfile;
        /// <summary>
        /// Synchronize reads this without a null check, so DownloadProfile must be set before a
        /// run.
        /// </summary>
        private Profile m_downloadProfile;
        private List<Guid> m_listOfProfiles;

        /// <summary>
        /// Takes the shared data and configuration managers from Program, so those must exist
        /// before a controller is created.
        /// </summary>
        public SyncController() {
            m_dataManager = Program.DataManager;
            m_configurationManager = Program.ConfigurationManager;
        }

        public Profile DownloadProfile {
            get {
                return m_downloadProfile;
            }
            set {
                m_downloadProfile = value;
            }
        }

        public List<Guid> ListOfProfiles {
            get {
                // Created on first read, so callers never get null even after assigning null.
                if (m_listOfProfiles == null) {
                    m_listOfProfiles = new List<Guid>();
                }
                return m_listOfProfiles;
            }
            set {
                m_listOfProfiles = value;
            }
        }

        /// <summary>
        /// Returns true when there is no current profile or its id is Guid.Empty. Otherwise it
        /// returns true only if ListOfProfiles holds Program.Profile's id, so an empty list with a
        /// set profile gives false.
        /// </summary>
        public bool IsPreviousProfileIntheList() {
            bool bresult = false;
            if ((Program.Profile == null) || (Program.Profile.ProfileId == null) || (Program.Profile.ProfileId.Equals(Guid.Empty))) {
                return true;
            }
            // check all the profile ids in the list if it contains the previous profile id
            foreach (Guid g in ListOfProfiles) {
                if (g == Program.Profile.ProfileId) {
                    bresult = true;
                }
            }

            // return result
            return bresult;
        }

        public Profile UploadProfile {
            get {
                return m_previousProfile;
            }
            set {
                m_previousProfile = value;
            }
        }

        public int UploadBatchSize {
            get {
                return m_iUploadBatchSize;
            }
            set {
                m_iUploadBatchSize = value;
            }
        }

        public int DownloadBatchSize {
            get {
                return m_iDownloadBatchSize;
            }
            set {
                m_iDownloadBatchSize = value;
            }
        }

        public bool Synchronize() {
            return Synchronize(SyncOperations.Synchronize);
        }

        /// <summary>
        /// Runs the memory check, the optional upload, the optional download, and then either
        /// acknowledges a cancel or, when no task failed, records the downloaded profile as the
        /// previous one. It returns true on every path, including when the user declines at the
        /// memory warning.
        /// </summary>
        public bool Synchronize(SyncOperations operation) {
            // Reset our progress counters
            m_NumBatchesAlreadyDownloaded = 0;
            // Totals start at 1 rather than 0, so any progress reported before tasks are counted
            // has a non-zero length.
            m_NumBatchesToDownload = 1;
            m_NumBatchesAlreadyUploaded = 0;
            m_NumBatchesToUpload = 1;

            // Validate if the device will have enough memory to hold the data
            if (!m_isCancelled) {
                // The check may authenticate first when no server session exists. An Error result
                // only shows a message and the run continues. InsufficentMemory asks the user, and
                // answering No ends the run before anything is uploaded.
                var status = ValidateDeviceMemoryCanFitProfileData(m_downloadProfile.ProfileId);
                switch (status) {
                    case MemoryValidationStatus.InsufficentMemory:
                        var dlgResult = MessageBox.Show(global::Brareza.Barcoder.Properties.Resources.Sync_Message_MemoryWarning, global::Brareza.Barcoder.Properties.Resources.Dialog_Title_Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        if (dlgResult == DialogResult.No) {
                            return true;
                        }
                        break;
                    case MemoryValidationStatus.Error: {
                            MessageBox.Show(global::Brareza.Barcoder.Properties.Resources.Sync_Message_MemoryError, global::Brareza.Barcoder.Properties.Resources.Dialog_Title_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                            break;
                        }
                }
            }

            // A fresh pool of three workers for each run, handed to the tasks through
            // m_parameters.
            m_parameters["ThreadPool"] = new FenriNor.CustomThreadPool(3);

            // A new identifier for each run, stored for the tasks of this run to read.
            Guid syncId = Guid.NewGuid();
            m_parameters["SynchronizationId"] = syncId;
            // The upload runs under the previous profile's id and name. These entries are replaced
            // with the download profile's values before the download phase starts.
            m_parameters["ProfileId"] = m_previousProfile.ProfileId;
            m_parameters["ProfileName"] = m_previousProfile.Name;
            m_parameters["UploadBatchSize"] = m_iUploadBatchSize;
            // Audit rows are batched five times larger than resources. For example, an upload
            // batch size of 20 gives 100 audit rows per batch, while the unset default of -1 gives
            // -5.
            m_parameters["UploadAuditBatchSize"] = m_iUploadBatchSize * 5;


            // A task that fails without a cancel ends the run there: it is not reported complete,
            // the download does not purge what was not uploaded, and the previous profile stays.
            bool completed = true;

            // SyncOperations is tested as bit flags, and the upload phase runs only when the Upload
            // bit is present in operation.
            if (!m_isCancelled && ((int) operation & (int) SyncOperations.Upload) > 0) {
                completed = SyncUp();

                if (m_isCancelled) {
                    OnUploadStatusChanged(null, new SyncStatusChangedEventArgs(global::Brareza.Barcoder.Properties.Resources.Sync_Message_CancelledStatus));
                    // A position of -1 with a length of 1 is how this class reports a cancelled
                    // phase.
                    OnUploadProgressChanged(new SyncProgressChangedEventArgs(-1, 1));
                } else if (completed) {
                    OnUploadStatusChanged(null, new SyncStatusChangedEventArgs(global::Brareza.Barcoder.Properties.Resources.Sync_Message_UploadComplete));
                    // Reports the position equal to the total so the bar ends full even if tasks
                    // raised fewer progress events than their lengths.
                    OnUploadProgressChanged(new SyncProgressChangedEventArgs(m_NumBatchesToUpload, m_NumBatchesToUpload));
                }
            }

            m_parameters["ProfileId"] = m_downloadProfile.ProfileId;
            m_parameters["ProfileName"] = m_downloadProfile.Name;
            m_parameters["DownloadBatchSize"] = m_iDownloadBatchSize;

            if (completed && !m_isCancelled && ((int) operation & (int) SyncOperations.Download) > 0) {
                // A delta download is chosen only when the target profile has the same id on the
                // same server as the previous sync. A change of either forces the full path
                // through PurgeDataTask and DownloadResourceManifestTask.
                bool deltaDownload = m_downloadProfile.ServerName == m_previousProfile.ServerName && m_downloadProfile.ProfileId == m_previousProfile.ProfileId;
                completed = SyncDown(deltaDownload);

                if (m_isCancelled) {
                    OnDownloadStatusChanged(null, new SyncStatusChangedEventArgs(global::Brareza.Barcoder.Properties.Resources.Sync_Message_CancelledStatus));
                    OnDownloadProgressChanged(new SyncProgressChangedEventArgs(-1, 1));
                } else if (completed) {
                    OnDownloadStatusChanged(null, new SyncStatusChangedEventArgs(global::Brareza.Barcoder.Properties.Resources.Sync_Message_DownloadComplete));
                    OnDownloadProgressChanged(new SyncProgressChangedEventArgs(m_NumBatchesToDownload, m_NumBatchesToDownload));
                }
            }

            // Check if we were cancelled, in which case, we want to throw away the results garnered so far
            // This doesn't undo anything that synced that was truly done, but doesn't show the results of a partially downloaded 
            // Profile or REsource set.
            if (m_isCancelled) {
                // Clearing the flag here lets the same controller run again after a cancel.
                m_isCancelled = false;
                OnCancelAcknowledged();
            } else if (completed) {
                // Only a run that was neither cancelled nor failed advances the previous profile,
                // so the next run decides between delta and full download against the profile just
                // fetched.
                m_previousProfile.ProfileId = m_downloadProfile.ProfileId;
                m_previousProfile.Name = m_downloadProfile.Name;
            }

            return true;
        }

        public static string SyncURL() {
            // Cache the reference to the configuration manager, for cleaner code
            var httpPrefix = new StringBuilder();
            FenriNor.Configuration.ConfigurationManager cm = Program.ConfigurationManager;

            // Construct the sync URL from the configuration settings
            if (cm.AppSettings[SETTING_SYNC_SECURE_MODE].Equals("true", StringComparison.InvariantCultureIgnoreCase)) {
                httpPrefix.Append("https://");
            } else {
                httpPrefix.Append("http://");
            }

            httpPrefix.Append(cm.AppSettings[SETTING_SYNC_SERVER_NAME]).Append("/");
            httpPrefix.Append(cm.AppSettings[SETTING_SYNC_SERVICE_URL]);
            return httpPrefix.ToString();
        }

        private void StartServer() {
            // The session is created once; later calls keep the existing one until CloseConnection
            // clears it.
            if (m_dataServer == null) {
                // This default is kept when the timeout setting is empty or is not parseable as an
                // integer.
                int timeout = 100000;

                // Make sure the timeout setting is set correctly
                if (!string.IsNullOrEmpty(m_configurationManager.AppSettings[SETTING_SYNC_TIMEOUT])) {
                    try {
                        timeout = int.Parse(m_configurationManager.AppSettings["SyncTimeout"]);
                    } catch (FormatException) { }
                }

                m_sSyncServerUrl = SyncURL();
                // The server object is wrapped in SyncServerConcurrencyManager and is given the
                // user's language code from preferences.
                m_dataServer = new SyncServerConcurrencyManager(new SyncServer(m_sSyncServerUrl, timeout, Program.Preferences.GetLanguageCode()));
            }
        }

        /// <summary>
        /// After this, the next Authenticate or memory check starts a new session.
        /// </summary>
        public void CloseConnection() {
            if (m_dataServer != null) {
                m_dataServer.Dispose();
                m_dataServer = null;
            }
        }

        /// <summary>
        /// Upload runs in two passes. PrepareUploadTask runs alone first and stores
        /// m_parameters["UploadManifest"], and the second task list is built from that manifest's
        /// keys.
        /// </summary>
        private bool SyncUp() {
            m_tasks.Clear();
            OnUploadStatusChanged(null, new SyncStatusChangedEventArgs(global::Brareza.Barcoder.Properties.Resources.Sync_Message_UploadInitialStatus));

            // Create the task list for this operation
            m_tasks.Add(new PrepareUploadTask(m_dataServer, m_parameters));

            // The prepare pass has no event subscriptions, so its steps are not counted toward the
            // upload progress.
            if (!RunTasks()) {
                return false;
            }

            m_tasks.Clear();

            // Create a task to upload each batch of resources
            foreach (Guid rootGuid in ((UploadManifest) m_parameters["UploadManifest"]).Keys) {
                m_tasks.Add(new UploadResourcesTask(m_dataServer, m_parameters, rootGuid));
            }

            // Create tasks to upload our audit data per batch
            m_tasks.Add(new UploadAuditDataTask(m_dataServer, m_parameters, "AuditLocation"));
            m_tasks.Add(new UploadAuditDataTask(m_dataServer, m_parameters, "AuditRFID"));
            m_tasks.Add(new UploadAuditDataTask(m_dataServer, m_parameters, "AuditUnknown"));

            // Create a one-sot task to clean-up staging tables
            m_tasks.Add(new UploadCompleteTask(m_dataServer, m_parameters));

            // subscribe events
            foreach (SynchronizationTask task in m_tasks) {
                task.StatusChanged += OnUploadStatusChanged;
                task.ProgressChanged += OnUploadProgressChanged;
            }

            // Save the number of steps for this sync operation (for sync progress purposes)
            m_NumBatchesToUpload = GetTotalTaskLength();
            m_NumBatchesAlreadyUploaded = 0;
            OnUploadProgressChanged(new SyncProgressChangedEventArgs(m_NumBatchesAlreadyUploaded, m_NumBatchesToUpload));

            // Runs the procedures within the task.
            return RunTasks();
        }

        /// <summary>
        /// Download runs in up to three passes. For a delta download, the device's resource
        /// manifest is first uploaded on its own. Next the delta or full resource manifest is
        /// fetched along with the procurement and template manifests. Finally a task list is built
        /// from those manifests and run.
        /// </summary>
        private bool SyncDown(bool doDeltaDownload) {
            m_tasks.Clear();

            // Create the task list for this operation.
            if (doDeltaDownload) {
                // now goes first, to ensure proper response selection from the time of the call to the client side caching
                m_tasks.Add(new UploadDeviceResourceManifestTask(m_dataServer, m_parameters));

                // subscribe events, so we can post-calculate how many steps there will be
                foreach (SynchronizationTask task in m_tasks) {
                    task.StatusChanged += OnDownloadStatusChanged;
                    task.ProgressChanged += OnDownloadProgressChanged;
                }
                // save the number of steps for this sync operation (for sync progress purposes)
                m_NumBatchesToDownload = GetTotalTaskLength();

                // Runs the procedures within the task.
                // We run it here in order to create a window for the possibility that the server has some data we need.
                if (!RunTasks()) {
                    return false;
                }

                m_tasks.Clear();
                m_NumBatchesAlreadyDownloaded = 0;
                m_NumBatchesToDownload = 1;
                OnDownloadProgressChanged(new SyncProgressChangedEventArgs(0, 1));
                OnDownloadStatusChanged(null, new SyncStatusChangedEventArgs(global::Brareza.Barcoder.Properties.Resources.Sync_Message_DeltaDownloadInitialStatus));

                m_tasks.Add(new DownloadDeltaManifestTask(m_dataServer, m_parameters));
            } else {
                OnDownloadStatusChanged(null, new SyncStatusChangedEventArgs(global::Brareza.Barcoder.Properties.Resources.Sync_Message_FullDownloadInitialStatus));
                // see UploadDeviceResourceManifestTask above, now goes first within delta-downlaod case 
                m_tasks.Add(new DownloadResourceManifestTask(m_dataServer, m_parameters));
            }

            // These run in the same pass as the resource manifest task. The procurement manifest
            // they leave in m_parameters is read back below to create line-item tasks.
            m_tasks.Add(new DownloadProcurementManifestTask(m_dataServer, m_parameters));
            m_tasks.Add(new DownloadTemplateManifestTask(m_dataServer, m_parameters));

            // Runs the procedures within the task.
            if (!RunTasks()) {
                return false;
            }

            m_tasks.Clear();

            // Based off the manifest we just retrieved, we need to create a bunch of tasks to download ALL
            // the resources, sequentially.
            var resourceManifest = (XmlDocument) m_parameters["DownloadManifest"];

            // Nothing to download without a manifest
            if (resourceManifest == null) {
                return false;
            }

            // Clean old data if any
            if (doDeltaDownload) {
                m_tasks.Add(new CleanDbDataTask(m_dataServer, m_parameters));
            } else {
                m_tasks.Add(new PurgeDataTask(m_dataServer, m_parameters));
            }

            m_tasks.Add(new DownloadFolderHierarchyTask(m_dataServer, m_parameters));

            // Download (or request and receive) the resource hierarchy information
            m_tasks.Add(new DownloadResourceHierarchyTask(m_dataServer, m_parameters));
            // Resource batches are skipped only when a delta manifest lists no resources at all; a
            // full download always builds them.
            if (!doDeltaDownload || resourceManifest.SelectNodes("/rs/t/r").Count > 0) {
                // Create tasks to download child resources per group GUID
                foreach (XmlNode node in resourceManifest.SelectNodes("rs/t[r[@state!='d']]")) {
                    m_tasks.Add(new DownloadResourcesTask(m_dataServer, m_parameters, new Guid(node.Attributes["guid"].Value)));
                }
            }

            // Download the purchase order information
            foreach (XmlNode node in ((XmlDocument) m_parameters["ProcurementManifest"]).SelectNodes("/p/t[l]")) {
                m_tasks.Add(new DownloadProcurementLineItemsTask(m_dataServer, m_parameters, new Guid(node.Attributes["guid"].Value)));
            }

            // Download the template information
            m_tasks.Add(new DownloadTemplatesTask(m_dataServer, m_parameters));

            // Download the permissions
            m_tasks.Add(new DownloadPermissionsTask(m_dataServer, m_parameters));

            // subscribe events
            foreach (SynchronizationTask task in m_tasks) {
                task.StatusChanged += OnDownloadStatusChanged;
                task.ProgressChanged += OnDownloadProgressChanged;
            }

            // Save the number of steps for this sync operation (for sync progress purposes)
            m_NumBatchesToDownload = GetTotalTaskLength();

            // Runs the procedures within the task.
            return RunTasks();
        }

        /// <summary>
        /// Sums Length over m_tasks and returns at least 1. For example, two tasks of length 0 give
        /// 1 rather than 0, so a progress total is never zero.
        /// </summary>
        protected int GetTotalTaskLength() {
            int totalLength = 0;
            foreach (SynchronizationTask task in m_tasks) {
                totalLength = totalLength + task.Length;
            }

            if (totalLength <= 0) {
                return 1;
            }

            return totalLength;
        }

        /// <summary>
        /// Runs the tasks one after another in list order. It returns false at the first cancel or
        /// the first task whose Run returns false, leaving the remaining tasks unstarted.
        /// </summary>
        protected bool RunTasks() {
            bool state = false;

            foreach (SynchronizationTask task in m_tasks) {
                if (m_isCancelled) {
                    return false;
                }

                m_currentTask = task;
                state = task.Run();

                if (!state) {
                    return false;
                }
            }

            m_currentTask = null;
            return true;
        }

        /// <summary>
        /// The flag is set first so RunTasks starts no further task, and then the running task is
        /// asked to stop. Work already finished is kept.
        /// </summary>
        public void Cancel() {
            m_isCancelled = true;

            if (m_currentTask != null) {
                m_currentTask.Cancel();
            }
        }

        /// <summary>
        /// Starts the server session, requests a license for this device and user from the
        /// licensing service, stores the device id and name in m_parameters, and then authenticates
        /// against the sync server. A refused license throws SyncLicenseException with the service
        /// reply as the inner exception.
        /// </summary>
        public bool Authenticate(string sUserName, string sPassword) {
            StartServer();

            string sRes = "";
            var m_commManager = new CommManager(Util.LicensingURL());
            if (!m_commManager.RequestLicense(DeviceInfo.Id, DeviceInfo.Name, sUserName, false, out sRes)) {
                throw new SyncLicenseException(global::Brareza.Barcoder.Properties.Resources.CYDETORLicensing_Exception, new Exception(sRes));
            }

            String sId = DeviceInfo.Id;
            String sName = DeviceInfo.Name;

            m_parameters["DeviceId"] = sId;
            m_parameters["DeviceName"] = sName;

            // A device id of "error" aborts the call before the sync server is contacted.
            if (sId == "error") {
                throw new Exception("Error getting Device Id");
            }

            // Sync, license and authentication exceptions pass through. Any other exception is
            // wrapped in SynchronizationException with the authentication-failed message.
            try {
                return m_dataServer.Authenticate(sUserName, sPassword, sId, sName);
            } catch (SyncLicenseException license) {
                throw license;
            } catch (SynchronizationException synchronizationException) {
                throw synchronizationException;
            } catch (AuthenticationException authenticationException) {
                throw authenticationException;
            } catch (Exception e) {
                throw new SynchronizationException(global::Brareza.Barcoder.Properties.Resources.Sync_Message_SyncAuthenticationFailed, e);
            }
        }

        /// <summary>
        /// Sends a GetProfileList command with no body and returns the server's XML reply.
        /// Authenticate must have run first because it creates m_dataServer. Failures are logged
        /// and rethrown.
        /// </summary>
        public XmlDocument GetProfileList() {
            try {
                XmlDocument doc;

                using (var cmdStream = new MemoryStream()) {
                    m_dataServer.StartCommand("GetProfileList", cmdStream);
                    m_dataServer.EndCommand(cmdStream);
                    doc = m_dataServer.RunCommandOnServer(cmdStream);
                }

                return doc;
            } catch (Exception ex) {
                LogFile.Write("Synchronization", ex, "Command GetProfileList failed.");
                throw ex;
            }
        }

        /// <summary>
        /// Validate if the device will have enough memory to hold the data in a profile.
        /// </summary>
        /// <param name="profileID">Profile identifier</param>
        /// <returns>The status of the validation operation</returns>
        public MemoryValidationStatus ValidateDeviceMemoryCanFitProfileData(Guid profileId) {
            try {
                // Opens a session with the stored profile credentials when none exists. This also
                // fills the DeviceId entry that the request below reads.
                if (m_dataServer == null) {
                    Authenticate(Program.Profile.UserName, Program.Profile.Password);
                }


                XmlDocument doc;

                using (var cmdStream = new MemoryStream()) {
                    m_dataServer.StartCommand("CheckDeviceMemory", cmdStream);

                    // The memory element is written into the same stream right after the command
                    // header, in the server's encoding. Flush pushes it into the stream before
                    // EndCommand.
                    var writer = new XmlTextWriter(cmdStream, m_dataServer.Encoding);
                    writer.WriteStartElement("memory");
                    writer.WriteAttributeString("device-id", m_parameters["DeviceId"].ToString());
                    writer.WriteAttributeString("profile-guid", profileId.ToString());

                    var storageDevice = Program.Preferences.DataDevice;
                    // An empty DataDevice preference means the device's local storage; any other
                    // value names the drive to measure.
                    var drive = (storageDevice == "") ? DeviceInfo.LocalStorage : new DriveInfo(storageDevice); //get driverInfo on storage data
                    // Drive total, free space and the data store file size are all sent in bytes.
                    writer.WriteAttributeString("total", drive.TotalSize.ToString());
                    writer.WriteAttributeString("available", drive.AvailableFreeSpace.ToString());

                    var fileInfo = new FileInfo(m_dataManager.DataStoreFullName);
                    writer.WriteAttributeString("file-size", fileInfo.Length.ToString());

                    writer.WriteEndElement();
                    writer.Flush();

                    m_dataServer.EndCommand(cmdStream);
                    doc = m_dataServer.RunCommandOnServer(cmdStream);
                }

                // An empty reply gives Error, a reply of true in any letter case gives Success,
                // and any other text gives InsufficentMemory. Any exception, including a failed
                // Authenticate, also ends as Error.
                if (doc == null || string.IsNullOrEmpty(doc.InnerText)) {
                    LogFile.Write("Synchronization", "Command CheckDeviceMemory returned no data.");
                    return MemoryValidationStatus.Error;
                }

                if (doc.InnerText.Equals("true", StringComparison.InvariantCultureIgnoreCase)) {
                    return MemoryValidationStatus.Success;
                } else {
                    return MemoryValidationStatus.InsufficentMemory;
                }
            } catch (Exception ex) {
                LogFile.Write("Synchronization", ex, "Command CheckDeviceMemory failed.");
                return MemoryValidationStatus.Error;
            }
        }

        /// <summary>
        /// All events are raised with this controller as the sender; task events reach subscribers
        /// only through the handlers below.
        /// </summary>
        public event EventHandler<SyncProgressChangedEventArgs> UploadProgressChanged;

        public event EventHandler<SyncStatusChangedEventArgs> UploadStatusChanged;

        public event EventHandler<SyncProgressChangedEventArgs> DownloadProgressChanged;

        public event EventHandler<SyncStatusChangedEventArgs> DownloadStatusChanged;

        public event EventHandler CancelAcknowledged;

        /// <summary>
        /// The private overloads pass an explicit position and length through unchanged.
        /// </summary>
        private void OnUploadProgressChanged(SyncProgressChangedEventArgs e) {
            EventHandler<SyncProgressChangedEventArgs> handler = UploadProgressChanged;
            if (handler != null) {
                var args = new SyncProgressChangedEventArgs(e.Position, e.Length);
                handler(this, args);
            }
        }

        /// <summary>
        /// Subscribed to task events, this handler ignores the task's own values and advances the
        /// shared counter by one. For example, the third event of a 12-step upload reports 3 of 12.
        /// </summary>
        protected void OnUploadProgressChanged(object sender, SyncProgressChangedEventArgs e) {
            EventHandler<SyncProgressChangedEventArgs> handler = UploadProgressChanged;
            if (handler != null) {
                var args = new SyncProgressChangedEventArgs(++m_NumBatchesAlreadyUploaded, m_NumBatchesToUpload);
                handler(this, args);
            }
        }

        /// <summary>
        /// Only the status text is copied before the event is re-raised with the controller as
        /// sender.
        /// </summary>
        protected void OnUploadStatusChanged(object sender, SyncStatusChangedEventArgs e) {
            EventHandler<SyncStatusChangedEventArgs> handler = UploadStatusChanged;
            if (handler != null) {
                var args = new SyncStatusChangedEventArgs(e.StatusText);
                handler(this, args);
            }
        }

        private void OnDownloadProgressChanged(SyncProgressChangedEventArgs e) {
            EventHandler<SyncProgressChangedEventArgs> handler = DownloadProgressChanged;
            if (handler != null) {
                var args = new SyncProgressChangedEventArgs(e.Position, e.Length);
                handler(this, args);
            }
        }

        /// <summary>
        /// Works like the upload handler, counting one download step per task event against
        /// m_NumBatchesToDownload.
        /// </summary>
        protected void OnDownloadProgressChanged(object sender, SyncProgressChangedEventArgs e) {
            EventHandler<SyncProgressChangedEventArgs> handler = DownloadProgressChanged;
            if (handler != null) {
                var args = new SyncProgressChangedEventArgs(++m_NumBatchesAlreadyDownloaded, m_NumBatchesToDownload);
                handler(this, args);
            }
        }

        protected void OnDownloadStatusChanged(object sender, SyncStatusChangedEventArgs e) {
            EventHandler<SyncStatusChangedEventArgs> handler = DownloadStatusChanged;
            if (handler != null) {
                var args = new SyncStatusChangedEventArgs(e.StatusText);
                handler(this, args);
            }
        }

        /// <summary>
        /// Raised once Synchronize has finished after a cancel and cleared the flag.
        /// </summary>
        protected void OnCancelAcknowledged() {
            EventHandler handler = CancelAcknowledged;
            if (handler != null) {
                var args = new EventArgs();
                handler(this, args);
            }
        }
    }
}

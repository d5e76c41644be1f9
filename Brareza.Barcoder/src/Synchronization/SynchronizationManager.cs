/*
 * Runs the synchronization steps that upload local resources and download permissions, each as a
 * task whose Run reports status text and progress through events. ConcurrentSynchronizationTask
 * queues its subtasks on the shared CustomThreadPool from the parameters dictionary, waits once
 * per subtask, and turns each subtask's progress report into a running count. UploadTask reads
 * rows from a local reader into batches, writes each batch as an XML command to the ISyncServer,
 * checks the reply, and then lets its subclass update local data. Cancel only sets a flag that Run
 * checks at fixed points, and the shared dictionary must hold every key a constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using FenriNor;

namespace Brareza.Barcoder.Synchronization
{
    /// <summary>
    /// Run implementations poll isCancelled; Cancel only sets it and does not interrupt a Run
    /// already in progress.
    /// </summary>
    public abstract class SynchronizationTaskBase
    {
        #region Protected fields
        protected Boolean isCompleted = false;
        protected Boolean isCancelled = false;
        #endregion

        #region Run Abstract Method
        public abstract Boolean Run();
        #endregion

        #region Constructor
        public SynchronizationTaskBase()
        {
            // Every task constructor sets the shared resources' Culture from Program.Culture, so
            // status strings looked up later use that culture whatever thread runs the task.
            Brareza.Barcoder.Properties.Resources.Culture = new System.Globalization.CultureInfo(Program.Culture);
        }
        #endregion

        #region Public fields
        public Boolean IsCompleted
        {
            get { return isCompleted; }
        }
        #endregion

        #region Public methods
        public void Cancel()
        {
            this.isCancelled = true;
        }
        #endregion
    }

    public abstract class SynchronizationTask : SynchronizationTaskBase
    {
        #region Protected fields
        protected ISyncServer m_server;
        protected Dictionary<string, object> m_parameters;
        /// <summary>
        /// The number of progress steps the task reports, 1 unless a subclass changes it; every
        /// progress event carries it as the total.
        /// </summary>
        protected int m_iLength = 1;
        #endregion

        #region Constructor
        public SynchronizationTask(ISyncServer server, Dictionary<string, object> parameters)
        {
            m_server = server;
            this.m_parameters = parameters;
        }
        #endregion

        #region Public fields
        public int Length
        {
            get { return m_iLength; }
        }
        #endregion

        #region Events
        public event EventHandler<SyncProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<SyncStatusChangedEventArgs> StatusChanged;
        #endregion

        #region Protected methods
        protected void OnProgressChanged(int iPosition)
        {
            // Copies the delegate before the null check, so a handler removed on another thread
            // between check and call cannot cause a null call.
            EventHandler<SyncProgressChangedEventArgs> progressChanged = ProgressChanged;
            if (progressChanged != null) {
                SyncProgressChangedEventArgs e = new SyncProgressChangedEventArgs(iPosition, m_iLength);
                progressChanged(this, e);
            }
        }

        protected void OnStatusChanged(string sStatusText)
        {
            EventHandler<SyncStatusChangedEventArgs> statusChanged = StatusChanged;
            if (statusChanged != null)
            {
                SyncStatusChangedEventArgs e = new SyncStatusChangedEventArgs(sStatusText);
                statusChanged(this, e);
            }
        }
        #endregion

        #region Public methods
        /// Public implementation of Cancel Method
        new public virtual void Cancel()
        {
            // The new modifier hides the base Cancel instead of overriding it, so a call through a
            // SynchronizationTaskBase reference sets the flag without raising the cancelling
            // status.
            base.Cancel();
            OnStatusChanged(Brareza.Barcoder.Properties.Resources.Sync_Message_SyncCancellingStatus);
        }
        #endregion
    }

    #region Abstract Classes
    /// <summary>
    /// Runs every queued subtask on the shared pool and blocks the calling thread until all have
    /// finished, or until cancellation has flushed the rest.
    /// </summary>
    abstract class ConcurrentSynchronizationTask : SynchronizationTask
    {
        #region Protected fields
        /// <summary>
        /// Reset by Run and raised with Interlocked by task_ProgressChanged, because several
        /// subtasks can report from pool threads at once.
        /// </summary>
        protected int m_iPosition = 0;
        protected Queue<SynchronizationTask> m_tasksToBeExecuted = new Queue<SynchronizationTask>();

        private readonly CustomThreadPool m_threadPool;
        #endregion

        #region Constructor
        public ConcurrentSynchronizationTask(ISyncServer server, Dictionary<string, object> parameters)
            : base(server, parameters)
        {
            // The ThreadPool entry must exist and hold a CustomThreadPool, or the constructor
            // throws.
            m_threadPool = (CustomThreadPool)m_parameters["ThreadPool"];
        }
        #endregion

        #region Public methods
        /// "Run" implementation for synchronization task
        public override bool Run()
        {
            CustomThreadPool.WorkerItem[] rejectedItems = null;

            m_iPosition = 0;
            int iWorkLoad = m_tasksToBeExecuted.Count;

            // With no subtasks the task reports all its steps at once by sending progress equal to
            // its length.
            if (iWorkLoad > 0)
            {
                foreach (SynchronizationTask task in m_tasksToBeExecuted)
                {
                    // ProcessSubTask is the callback of each item, so the subtasks run on pool
                    // threads while this thread only waits.
                    m_threadPool.QueueWorkerItem(m_threadPool.CreateWorkerItem(new WaitCallback(ProcessSubTask), task));
                }

                do
                {
                    m_threadPool.WaitForItemCompletion();

                    if (this.isCancelled)
                    {
                        m_threadPool.Flush(out rejectedItems);

                        // Example: with 10 subtasks, if cancellation is seen on the third wait and
                        // Flush rejects 5 queued items, the workload falls from 8 to 2,
                        // subtracting the five rejected items and the one just finished, and the
                        // loop waits twice more for items still running.
                        iWorkLoad -= rejectedItems.Length + 1;
                    }
                    else iWorkLoad--;
                } while (iWorkLoad > 0);

                // Checked only after every item has finished and only when not cancelled; the
                // first item in CompletedItems holding an exception has it rethrown on this
                // thread, while a cancelled run skips the check and returns false.
                if (!this.isCancelled)
                {
                    foreach (CustomThreadPool.WorkerItem workItem in m_threadPool.CompletedItems)
                    {
                        if (workItem.Exception != null)
                            throw workItem.Exception;
                    }
                }
            }
            else OnProgressChanged(m_iLength);

            return !isCancelled;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// The subtask's Run result is discarded; only an exception, read back through
        /// CompletedItems in Run, changes the outcome.
        /// </summary>
        protected void ProcessSubTask(Object task)
        {
            ((SynchronizationTask)task).Run();
        }
        #endregion

        #region Event Handlers
        protected void task_ProgressChanged(object sender, SyncProgressChangedEventArgs e)
        {
            // The subtask's own position is ignored; each report from any subtask adds one to the
            // shared counter, which is sent against this task's Length.
            OnProgressChanged(Interlocked.Increment(ref m_iPosition));
        }
        #endregion
    }
    #endregion

    #region Upload Tasks
    class UploadResourcesTask : ConcurrentSynchronizationTask
    {
        #region Protected fields
        protected Guid m_resourceTypeId = Guid.Empty;
        #endregion

        #region Constructor Overload
        public UploadResourcesTask(ISyncServer server, Dictionary<string, object> parameters, Guid typeId)
            : base(server, parameters)
        {
            m_resourceTypeId = typeId;

            // Both entries are required, and UploadBatchSize must be positive, since the loop
            // below advances by it.
            int iBatchSize = (int)m_parameters["UploadBatchSize"];
            UploadManifest manifest = (UploadManifest)m_parameters["UploadManifest"];
            
            List<Guid> prefixesToUpload = manifest[typeId];
                        
            UploadResourceBatchTask subTask = null;
            
            // Example: 250 GUIDs with a batch size of 100 give three subtasks at offsets 0, 100
            // and 200; each gets the whole list and its start offset.
            for (int i = 0; i < prefixesToUpload.Count; i += iBatchSize)
            {
                subTask = new UploadResourceBatchTask(m_server, m_parameters, typeId, prefixesToUpload, i);
                subTask.ProgressChanged += new EventHandler<SyncProgressChangedEventArgs>(task_ProgressChanged);
                m_tasksToBeExecuted.Enqueue(subTask);
            }

            // With nothing to upload Length stays 1, so the base Run reports that single step at
            // once.
            if (m_tasksToBeExecuted.Count > 0)
                m_iLength = m_tasksToBeExecuted.Count;
        }
        #endregion

        #region Public methods
        public override bool Run()
        {
            OnStatusChanged(string.Format(Brareza.Barcoder.Properties.Resources.Sync_Message_UploadResourceStatus, Program.DataManager.GetResourceTypeName(m_resourceTypeId)));
            return base.Run();
        }
        #endregion
    }

    /// <summary>
    /// A subclass opens m_reader in GetLocalData and writes each row in WriteData; Run groups the
    /// rows into batches and sends each batch as one server command.
    /// </summary>
    abstract class UploadTask : SynchronizationTask
    {
        #region Constructor Overload
        public UploadTask(ISyncServer server, Dictionary<string, object> parameters)
            : base(server, parameters) { }
        #endregion

        #region Protected abstract methods
        protected abstract void WriteHeader(System.Xml.XmlWriter writer);
        protected abstract void WriteFooter(System.Xml.XmlWriter writer);
        #endregion

        #region Protected fields
        protected System.Data.SqlServerCe.SqlCeDataReader m_reader = null;
        protected System.IO.MemoryStream m_processStream = null;
        /// <summary>
        /// The base WriteData and UpdateLocalDataAfterUpload use this list, so a subclass relying
        /// on them must create it before Run.
        /// </summary>
        protected List<Guid> m_uploadedIdList = null;
        protected int m_iBatchPosition = 0;
        /// <summary>
        /// Rows per batch; zero or a negative value puts all rows in one batch.
        /// </summary>
        protected int m_ItemsInBatch = -1;
        protected string m_sAction = "";
        #endregion

        #region Protected methods
        protected int GetBatchRequired(int iResourceCount)
        {
            int iBatchesRequired = 0;
            if (iResourceCount != 0)
            {
                if (m_ItemsInBatch <= 0) iBatchesRequired = 1;
                else
                {
                    // Example: 250 rows at 100 per batch need Ceiling(2.5) = 3 batches; 0 rows
                    // need none, and any count with no batch limit needs one.
                    iBatchesRequired = (int)Math.Ceiling((double)iResourceCount / (double)m_ItemsInBatch);
                }
            }
            return iBatchesRequired;
        }
        #endregion

        #region Public methods
        /// Run Method Implementation for UploadTask
        public override bool Run()
        {
            // A task cancelled before it starts returns true, the same result as a finished run.
            if (isCancelled) return true;

            // Leaving m_reader null makes Run send nothing and return true.
            GetLocalData();

            if (m_reader != null)
            {
                Boolean alive = true;

                // Moves onto the first row so WriteData always sees a current row; an empty reader
                // sends no batch.
                if (!m_reader.Read()) alive = false;

                m_iBatchPosition = 0;
                while (alive)
                {
                    if (isCancelled)
                    {
                        return true;
                    }

                    // m_processStream is replaced for each batch and disposed when the batch ends,
                    // so the upload and local update must happen inside this block.
                    using (m_processStream = new System.IO.MemoryStream())
                    {
                        m_iBatchPosition++;
                        BeforeBatch();

                        m_server.StartCommand(m_sAction, m_processStream);

                        // Only flushed, not closed, since closing an XmlTextWriter also closes the
                        // stream that EndCommand and UploadData still use.
                        System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(m_processStream, m_server.Encoding);

                        WriteHeader(writer);

                        int iItemCount = 0;
                        Boolean keepGoing = true;

                        while (keepGoing)
                        {
                            if (isCancelled)
                            {
                                return true;
                            }

                            WriteData(writer);
                            iItemCount++;

                            // Reading ahead shows whether rows remain. Example: with 100 per batch
                            // and 150 rows, the first batch stops after 100 with the outer loop
                            // alive, and the second writes 50 and ends it.
                            if (m_reader.Read())
                            {
                                if (m_ItemsInBatch > 0 && iItemCount >= m_ItemsInBatch)
                                    keepGoing = false;
                            }
                            else
                            {
                                keepGoing = false;
                                alive = false;
                            }
                        }

                        WriteFooter(writer);
                        writer.Flush();

                        m_server.EndCommand(m_processStream);
                        if (isCancelled)
                        {
                            return true;
                        }
                        // The base UploadData either returns true or throws, so the else branch is
                        // reached only through an override that returns false.
                        if (UploadData())
                        {
                            UpdateLocalDataAfterUpload();
                        }
                        else throw new SynchronizationException(Brareza.Barcoder.Properties.Resources.Sync_Message_NoDataReceivedException);
                        AfterBatch();
                    }
                }
            }

            return true;
        }
        #endregion

        #region Protected virtual methods
        protected virtual bool UploadData()
        {
            System.Xml.XmlDocument doc = m_server.RunCommandOnServer(m_processStream);
            if (doc == null) throw new SynchronizationException(Brareza.Barcoder.Properties.Resources.Sync_Message_SyncNoResponse);

            // SelectSingleNode on the document finds only a root element named data; a null reply,
            // another root, or any text but true in any case throws SynchronizationException.
            System.Xml.XmlNode node = doc.SelectSingleNode("data");
            if (node == null) throw new SynchronizationException(Brareza.Barcoder.Properties.Resources.Sync_Message_SyncNoResponse);
            if (!node.InnerText.Equals("true", StringComparison.InvariantCultureIgnoreCase)) throw new SynchronizationException(Brareza.Barcoder.Properties.Resources.Sync_Message_UnknownError);

            return true;
        }

        protected virtual void GetLocalData() { }

        protected virtual void UpdateLocalDataAfterUpload()
        {
            m_uploadedIdList.Clear();
        }

        protected virtual void WriteData(System.Xml.XmlWriter writer)
        {
            // The Id column of the current row must hold a Guid, or the cast throws.
            m_uploadedIdList.Add((Guid)m_reader["Id"]);
        }

        protected virtual void BeforeBatch()
        {
        }

        protected virtual void AfterBatch()
        {
            OnProgressChanged(m_iBatchPosition);
        }
        #endregion
    }

    /// <summary>
    /// Overrides Run to send one command with no body, and only when the manifest has entries, so
    /// the batch loop of UploadTask is not used.
    /// </summary>
    class UploadCompleteTask : UploadTask
    {
        #region Constructor
        public UploadCompleteTask(ISyncServer server, Dictionary<string, object> parameters)
            : base(server, parameters)
        {
            m_sAction = "UploadComplete";
        }
        #endregion

        #region Public methods
        /// Run Method Implementation for UploadCompleteTask
        public override bool Run()
        {
            OnStatusChanged(Brareza.Barcoder.Properties.Resources.Sync_Message_UploadCompleting);
            if (((UploadManifest)m_parameters["UploadManifest"]).Count > 0)
            {
                using (m_processStream = new System.IO.MemoryStream())
                {
                    m_server.StartCommand(m_sAction, m_processStream);
                    m_server.EndCommand(m_processStream);
                    // A cancel seen after the command is built but before it is sent returns true
                    // without sending.
                    if (isCancelled){
                        return true;
                    }
                    if (!UploadData()) throw new SynchronizationException(Brareza.Barcoder.Properties.Resources.Sync_Message_NoDataReceivedException);
                }
            }

            // Reports its single step both after a successful command and when the manifest is
            // empty.
            OnProgressChanged(1);

            return true;
        }
        #endregion

        #region Protected methods
        protected override void WriteHeader(System.Xml.XmlWriter writer) { }

        protected override void WriteFooter(System.Xml.XmlWriter writer) { }
        #endregion
    }
    #endregion Upload Tasks

    public class SyncProgressChangedEventArgs : EventArgs
    {
        #region Private fields
        private readonly int m_iPosition;
        private readonly int m_iLength;
        #endregion

        #region Constructor
        public SyncProgressChangedEventArgs(int iPosition, int iLength)
        {
            m_iPosition = iPosition;
            m_iLength = iLength;
        }
        #endregion

        #region Public fields
        public int Position
        {
            get { return m_iPosition; }
        }

        public int Length
        {
            get { return m_iLength; }
        }
        #endregion
    }

    #region Download Tasks
    abstract class DownloadTask : SynchronizationTask
    {
        #region Protected fields
        protected int m_iBatchSize = 100;
        #endregion

        #region Constructor
        /// Constructor for DownloadTask
        /// Sync Server
        /// Dictionary of configuration, that needs to be passed to both "SynchronizationTask" and "SynchronizationTaskManager" classes on the Main Thread
        public DownloadTask(ISyncServer server, Dictionary<string, object> parameters)
            : base(server, parameters)
        {
            // The batch size stays 100 unless the parameters hold a DownloadBatchSize entry, which
            // must then be an int.
            if (m_parameters.ContainsKey("DownloadBatchSize"))
                m_iBatchSize = (int)this.m_parameters["DownloadBatchSize"];
        }
        #endregion
    }

    class DownloadPermissionsTask : DownloadTask
    {
        #region Protected fields
        protected string m_sAction;
        #endregion

        #region Constructor
        public DownloadPermissionsTask(ISyncServer server, Dictionary<string, object> parameters) : base(server, parameters)
        {
            m_sAction = "GetPermissions";
        }
        #endregion

        #region Public methods
        /// Public Implementation of Run
        public override bool Run()
        {
            OnStatusChanged(Brareza.Barcoder.Properties.Resources.Sync_Message_DownloadPermissions);
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                // The GetPermissions request has nothing written between StartCommand and
                // EndCommand.
                GenerateRequest(stream);

                // Unlike the upload tasks, a cancelled download returns false.
                if (isCancelled)
                {
                    return false;
                }

                System.Xml.XmlDocument xml = m_server.RunCommandOnServer(stream);

                if (xml == null) throw new SynchronizationException(Brareza.Barcoder.Properties.Resources.Sync_Message_NoDataReceivedException);
                StoreData(xml);
            }

            OnProgressChanged(1);

            return true;
        }
        #endregion

        #region Private methods
        private void GenerateRequest(System.IO.Stream output)
        {
            m_server.StartCommand(m_sAction, output);
            m_server.EndCommand(output);
        }

        private void StoreData(System.Xml.XmlDocument xmlData)
        {
            Profile profile = Program.Profile;
            FenriNor.Configuration.ConfigurationManager configurationManager = Program.ConfigurationManager;

            // Permissions are cleared before the reply is read, so a reply with no permissions
            // element leaves the profile with none, and that profile is still saved.
            profile.ClearAllPermissions();
            List<Guid> permissions = profile.Permissions;

            System.Xml.XmlNode permissionsNode = xmlData.SelectSingleNode("/data/permissions");
            if (permissionsNode != null)
            {
                foreach (System.Xml.XmlNode node in permissionsNode.SelectNodes("allow"))
                {
                    // Each allow element needs a guid attribute holding a valid GUID, or the
                    // lookup or Guid constructor throws before anything is saved.
                    permissions.Add(new Guid(node.Attributes["guid"].Value));
                }

                {
                    // Only the value attribute of the autopopulate element whose field attribute
                    // is SystemNumber is read.
                    System.Xml.XmlNode autopopulateNode = permissionsNode.SelectSingleNode("autopopulate[@field='SystemNumber']/@value");
                    if (autopopulateNode != null)
                    {
                        switch (autopopulateNode.Value)
                        {
                            // Example: BarcodeHideSystemNumber adds HideSystemNumberId and then,
                            // through the goto, AutoPopulateSystemNumberFromBarcodeId;
                            // AutoPopulateOff and any unknown value add nothing.
                            case "BarcodeHideSystemNumber":
                                permissions.Add(Profile.HideSystemNumberId);
                                //and continue with next permission addition...
                                goto case "BarcodeToSystemNumber";
                            case "BarcodeToSystemNumber":
                                permissions.Add(Profile.AutoPopulateSystemNumberFromBarcodeId);
                                break;
                            case "SystemNumberToBarcode":
                                permissions.Add(Profile.AutoPopulateBarcodeFromSystemNumberId);
                                break;
                            case "AutoPopulateOff":
                            default:
                                break;
                        }
                    }
                }
            }
            SnapshotProfileAndStoreInDb(profile, configurationManager);
        }

        private void SnapshotProfileAndStoreInDb(Profile profile, FenriNor.Configuration.ConfigurationManager configurationManager)
        {
            // ProfileId must be a Guid and ProfileName present in the parameters, or the cast or
            // lookup throws before the profile is saved.
            profile.ProfileId = (Guid)m_parameters["ProfileId"];
            profile.Name = m_parameters["ProfileName"].ToString();
            profile.ServerName = configurationManager.AppSettings[SyncController.SETTING_SYNC_SERVER_NAME];
            // Only the text true, in any case, turns secure mode on.
            profile.SecureMode = configurationManager.AppSettings[SyncController.SETTING_SYNC_SECURE_MODE].Equals("true", StringComparison.InvariantCultureIgnoreCase);
            profile.Language = Program.Preferences.GetLanguageCode();
            profile.Device = Profile.GetDeviceHash();
            profile.UserName = ((Program.SyncController.DownloadProfile.UserName));

            Program.DataManager.SaveProfile(profile);
        }
        #endregion
    }
    #endregion
}

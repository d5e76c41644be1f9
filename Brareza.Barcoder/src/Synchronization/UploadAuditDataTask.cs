/*
 * Splits the ids in one audit table into fixed-size chunks and queues one batch upload task per
 * chunk, choosing the task type by table name, for the concurrent base task to run. Run reports a
 * table-specific status and then hands over to the base Run.
 */
using System;
using System.Collections.Generic;
using Brareza.Barcoder;


namespace Brareza.Barcoder.Synchronization
{
    class UploadAuditDataTask : ConcurrentSynchronizationTask
    {
        protected String m_dataTable;

        #region Ctor
        public UploadAuditDataTask(ISyncServer server, Dictionary<string, object> parameters, String dataTable)
            : base(server, parameters)
        {

            // The batch size comes from the shared sync parameters; a missing key throws before
            // anything is queued.
            int chunkSize = (int)m_parameters["UploadAuditBatchSize"];

            m_dataTable = dataTable;

            List<Guid> ids = Program.DataManager.GetIdsFromTable(m_dataTable);

            SynchronizationTask task;
            // Each batch gets the full id list plus its start offset: 250 ids with a batch size of
            // 100 give tasks at offsets 0, 100 and 200.
            for (int i = 0; i < ids.Count; i += chunkSize)
            {
                switch (dataTable)
                {
                    case "AuditLocation":
                        task = new UploadAuditLocationBatchTask(m_server, m_parameters, ids, i);
                        break;
                    case "AuditRFID":
                        task = new UploadAuditRFIDBatchTask(m_server, m_parameters, ids, i);
                        break;
                    case "AuditUnknown":
                        task = new UploadAuditUnknownDataBatchTask(m_server, m_parameters, ids, i);
                        break;
                    default:
                        // An unrecognised table name ends construction here with nothing queued.
                        return;

                }
                // Batch progress is forwarded through this task's own handler.
                task.ProgressChanged += new EventHandler<SyncProgressChangedEventArgs>(task_ProgressChanged);
                m_tasksToBeExecuted.Enqueue(task);

            }

            // When there are no ids, no task is queued and m_iLength is left as it was.
            if (m_tasksToBeExecuted.Count > 0)
            {
                m_iLength = m_tasksToBeExecuted.Count;
            }
        }
        #endregion

        #region Public Methods
        public override bool Run()
        {

            switch (m_dataTable)
            {
                case "AuditLocation":
                    OnStatusChanged(Properties.Resources.Sync_Message_UploadAuditLocationStatus);
                    break;
                case "AuditRFID":
                    OnStatusChanged(Properties.Resources.Sync_Message_UploadAuditRFIDStatus);
                    break;
                case "AuditUnknown":
                    OnStatusChanged(Properties.Resources.Sync_Message_UploadAuditUnknownStatus);
                    break;
            }
            return base.Run();
        }
        #endregion
    }
}

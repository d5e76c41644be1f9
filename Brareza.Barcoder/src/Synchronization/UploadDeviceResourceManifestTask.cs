/*
 * Reads the GUIDs of all resources on the device and queues one UploadDeviceManifestBatchTask per
 * batch of UploadAuditBatchSize entries. Each batch reports progress through task_ProgressChanged,
 * and Run sets the status message before the base class runs the queue.
 */
using System;
using System.Collections.Generic;
using Brareza.Barcoder.Properties;

namespace Brareza.Barcoder.Synchronization
{
    class UploadDeviceResourceManifestTask : ConcurrentSynchronizationTask
    {
        public UploadDeviceResourceManifestTask(ISyncServer server, Dictionary<String, Object> parameters)
            : base(server, parameters)
        {
            // Example: 250 GUIDs with a batch size of 100 queue tasks starting at 0, 100 and 200.
            int batchSize = (int) m_parameters["UploadAuditBatchSize"];

            List<Guid> deviceManifest = Program.DataManager.GetAllResourcesOnDevice();

            UploadDeviceManifestBatchTask task = null;

            for (int start = 0; start < deviceManifest.Count; start += batchSize)
            {
                task = new UploadDeviceManifestBatchTask(m_server, m_parameters, deviceManifest, start);
                task.ProgressChanged += new EventHandler<SyncProgressChangedEventArgs>(task_ProgressChanged);
                m_tasksToBeExecuted.Enqueue(task);
            }

            if (m_tasksToBeExecuted.Count > 0)
            {
                // Set only when at least one batch was queued; with no resources on the device,
                // the base class value is kept.
                m_iLength = m_tasksToBeExecuted.Count;
            }
        }

        public override Boolean Run()
        {
            this.OnStatusChanged(Resources.Sync_Message_UploadResourceManifestStatus);
            return base.Run();
        }
    }
}

/*
 * Splits the download manifest's resource types into batches and queues one batch task per batch,
 * which the concurrent base task runs and whose progress it forwards through task_ProgressChanged.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web.Services.Protocols;
using Brareza.Barcoder.CYDETORLicensing;

namespace Brareza.Barcoder.Synchronization
{
    internal class DownloadResourceHierarchyTask : ConcurrentSynchronizationTask
    {
        protected const string RESOURCE_TYPES_XPATH = "/rs/t";
        
        public DownloadResourceHierarchyTask(ISyncServer server, Dictionary<string, object> parameters)
            : base(server, parameters)
        {

            // The parameters must hold "DownloadBatchSize" as an int and "DownloadManifest" as an
            // XmlDocument, or these casts throw.
            int iBatchSize = (int) m_parameters["DownloadBatchSize"];
            XmlDocument manifest = (XmlDocument)m_parameters["DownloadManifest"];
            XmlNodeList resourceTypes = manifest.SelectNodes(RESOURCE_TYPES_XPATH);
            DownloadResourceHierarchyBatchTask task = null;

            // Each task gets the full node list and its start index; with 25 types and a batch
            // size of 10 the starts are 0, 10 and 20, giving three tasks.
            for (int i = 0; i < resourceTypes.Count; i += iBatchSize)
            {
                task = new DownloadResourceHierarchyBatchTask(m_server, m_parameters, resourceTypes, i);
                task.ProgressChanged += new EventHandler<SyncProgressChangedEventArgs>(task_ProgressChanged);
                m_tasksToBeExecuted.Enqueue(task);
            }
            // Progress length counts batches, not resource types.
            m_iLength = m_tasksToBeExecuted.Count;
        }

        public override bool Run()
        {
            this.OnStatusChanged(Barcoder.Properties.Resources.Sync_Message_DownloadResourceHierarchy);

            return base.Run();
        }
    }
}

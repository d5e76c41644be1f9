/*
 * Splits one resource type's download into batches: the constructor selects that type's resource
 * nodes from the manifest and queues one batch task per DownloadBatchSize nodes, each reporting
 * progress to this task. Run then posts a status naming the type and lets the base class run the
 * queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brareza.Barcoder.Properties;

namespace Brareza.Barcoder.Synchronization
{
	class DownloadResourcesTask : ConcurrentSynchronizationTask
	{	
		#region "Constants/Members"
		/// <summary>
		/// Selects r elements under the t element whose guid matches the type, skipping those whose
		/// state is d.
		/// </summary>
		protected const string RESOURCES_XPATH = "/rs/t[@guid='{0}']/r[@state!='d']";
	  	protected Guid m_resourceTypeId;
		#endregion
		#region "Constructors"
		public DownloadResourcesTask(ISyncServer server, Dictionary<String, Object> parameters, Guid resourceTypeId)
			: base(server, parameters)
		{
			m_resourceTypeId = resourceTypeId;

			int downloadBatchSize = (int)m_parameters["DownloadBatchSize"];
			XmlDocument manifest = (XmlDocument)m_parameters["DownloadManifest"];

            XmlNodeList nodes = manifest.SelectNodes(string.Format(RESOURCES_XPATH, m_resourceTypeId));

			DownloadResourcesBatchTask newTask = null;
			int i = 0;
            while (i < nodes.Count)
            {
                newTask = new DownloadResourcesBatchTask(m_server, m_parameters, nodes, i);

                newTask.ProgressChanged += new EventHandler<SyncProgressChangedEventArgs>(task_ProgressChanged);
                m_tasksToBeExecuted.Enqueue(newTask);

                // Each task gets the whole node list plus a start index; 250 nodes with a batch
                // size of 100 give starts 0, 100 and 200, so three tasks.
                i += downloadBatchSize;
            }

            m_iLength = m_tasksToBeExecuted.Count;
		}
		#endregion
		#region "Methods"
        public override bool Run()
        {
            OnStatusChanged(string.Format(Resources.Sync_Message_DownloadResources, Program.DataManager.GetResourceTypeName(m_resourceTypeId)));

            return base.Run();
        }
		#endregion
	}
}

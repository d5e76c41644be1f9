/*
 * Splits the template manifest into batches and runs them as child tasks. The constructor selects
 * every /ts/t node from the manifest in the shared parameters and queues one
 * DownloadTemplatesBatchTask per DownloadBatchSize nodes, forwarding each batch's progress to this
 * task. Run reports its status, hands off to the base Run, and rethrows any failure as
 * SyncNoTemplatesAvailableException.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.Barcoder.Properties;
using Brareza.Barcoder;

namespace Brareza.Barcoder.Synchronization
{
	class DownloadTemplatesTask : ConcurrentSynchronizationTask
	{

		protected const string TEMPLATES_XPATH = "/ts/t";

		public DownloadTemplatesTask(ISyncServer server, Dictionary<string, object> parameters)
			: base(server, parameters)
		{
			int batchSize = (int)m_parameters["DownloadBatchSize"];
			XmlDocument manifest = (XmlDocument)m_parameters["TemplateManifest"];
			XmlNodeList resources = (XmlNodeList)manifest.SelectNodes(TEMPLATES_XPATH);
			DownloadTemplatesBatchTask batchTask = null;

			// Each batch gets the whole node list plus its start offset. With 45 nodes and a batch
			// size of 20, offsets 0, 20 and 40 make three tasks, and an empty manifest makes none.
			int i = 0;
			while (i < resources.Count)
			{
				batchTask = new DownloadTemplatesBatchTask(m_server, m_parameters, resources, i);
				batchTask.ProgressChanged += new EventHandler<SyncProgressChangedEventArgs>(this.task_ProgressChanged);
				m_tasksToBeExecuted.Enqueue(batchTask);
				i += batchSize;
			}

			// The length counts batches, not templates.
			m_iLength = m_tasksToBeExecuted.Count;
		}

		public override bool Run()
		{
			OnStatusChanged(Resources.Sync_Message_DownloadTemplates);

            try
            {
			    return base.Run();
            }
            catch(Exception ex)
            {
                throw new SyncNoTemplatesAvailableException(ex.Message, ex);
            }
		}
	}
}

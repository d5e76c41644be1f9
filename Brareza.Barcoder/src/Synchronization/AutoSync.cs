/*
 * Builds and runs the download steps of a synchronization. The manifest tasks send a request
 * naming the sync process, profile and language, then unpack a compressed XML reply and store it
 * in the shared parameters dictionary under "DownloadManifest". The line-item task splits the
 * resources of one type, as listed in a procurement manifest, into batch tasks and queues them for
 * its base class to run. Every task reads from the same parameters dictionary, so keys such as
 * "SynchronizationId", "ProfileId", "DownloadBatchSize" and "ProcurementManifest" must be filled
 * before the tasks are built or run.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using FenriNor.Configuration;
using System.Text;

namespace Brareza.Barcoder.Synchronization
{
    // Used (externally) for attaching listeners to the sync status change event.
    public class SyncStatusChangedEventArgs : EventArgs
    {
	    private readonly string m_sStatusText = "";
	    public SyncStatusChangedEventArgs( string sStatusText )
        {
		    this.m_sStatusText = sStatusText;
	    }
	    public string StatusText { get { return m_sStatusText; } }
    }

	internal class DownloadProcurementLineItemsTask : ConcurrentSynchronizationTask
	{
        /// <summary>
        /// The {0} placeholder takes the resource type id, so the query selects the l nodes under
        /// the t element whose guid matches.
        /// </summary>
        protected const string RESOURCES_XPATH = "/p/t[@guid='{0}']/l";

        protected Guid m_resourceTypeId;

		public DownloadProcurementLineItemsTask( ISyncServer server, Dictionary<string, object> parameters,
			                                     Guid resourceTypeId )
			: base( server, parameters )
		{
            m_resourceTypeId = resourceTypeId;

			// DownloadBatchSize must be positive, because with zero the loop below would never
			// advance. For example, 250 matching nodes and a batch size of 100 give start offsets
			// 0, 100 and 200, so three batch tasks are queued and m_iLength becomes 3. With no
			// matching nodes no tasks are queued and the length is 0.
			int iDownloadBatchSize = (int)m_parameters["DownloadBatchSize"];
			XmlDocument procurementManifest = (XmlDocument)m_parameters["ProcurementManifest"];
			XmlNodeList resources = procurementManifest.SelectNodes( string.Format( RESOURCES_XPATH,
                                                                                    m_resourceTypeId ) );

            DownloadProcurementLineItemsBatchTask batchTask = null;
			for(int index = 0; index < resources.Count; index += iDownloadBatchSize)
			{
				batchTask = new DownloadProcurementLineItemsBatchTask( m_server, m_parameters,
                                                                       resources, index );
				// Each batch reports its progress through this task's handler.
				batchTask.ProgressChanged += new EventHandler<SyncProgressChangedEventArgs>( task_ProgressChanged );
				m_tasksToBeExecuted.Enqueue( batchTask );
            }

			m_iLength = m_tasksToBeExecuted.Count;
		}

		public override bool Run()
		{
            // The status text names the resource type, which is looked up through the data
            // manager.
            OnStatusChanged( String.Format( Brareza.Barcoder.Properties.Resources.Sync_Message_DownloadLineItems,
                                            Program.DataManager.GetResourceTypeName( m_resourceTypeId ) ) );

			return base.Run();
		}
    }

	internal class DownloadResourceManifestTask : DownloadTask
	{
        protected string m_sAction;

		public DownloadResourceManifestTask( ISyncServer server, Dictionary<string, object> parameters )
			: base( server, parameters )
		{
            m_sAction = "GetResourceManifest";
		}

		public override bool Run()
		{
            OnStatusChanged( Brareza.Barcoder.Properties.Resources.Sync_Message_DownloadResourceManifest );

			XmlDocument downloadManifest = null;

			using(MemoryStream stream = new MemoryStream())
			{
				GenerateRequest( stream );
				downloadManifest = m_server.RunCommandOnServer( stream );
			}

			// The reply must carry a non-empty /data element holding base64 text of compressed
			// data. After decoding and decompressing, the same XmlDocument is reloaded with the
			// unpacked XML, so the stored manifest is the inner document rather than the wrapper.
			if(downloadManifest != null)
			{
				XmlNode dataNode = downloadManifest.SelectSingleNode( "/data" );
                if (dataNode != null && !string.IsNullOrEmpty(dataNode.InnerText))
                {
                    string data = dataNode.InnerText;
                    byte[] compressedData = Convert.FromBase64String(data);
                    byte[] decompressedData = DataManager.Decompress(compressedData);
                    data = DataManager.DataEncoding.GetString(decompressedData, 0, decompressedData.Length);
                    downloadManifest.LoadXml(data);

                    m_parameters["DownloadManifest"] = downloadManifest;

                    OnProgressChanged(1);

                    return true;
                }
			}

			// A null reply, a missing /data element and empty text all end here.
			throw new SynchronizationException( Brareza.Barcoder.Properties.Resources.Sync_Message_NoDataReceivedException );
		}

        protected virtual void GenerateRequest( Stream output )
		{
            m_server.StartCommand( m_sAction, output );

            XmlTextWriter writer = new XmlTextWriter( output, m_server.Encoding );
			writer.WriteStartElement( "manifest" );
			writer.WriteAttributeString( "process-guid", m_parameters["SynchronizationId"].ToString() );
            writer.WriteAttributeString( "profile-guid", m_parameters["ProfileId"].ToString() );
			writer.WriteAttributeString( "platform", 2.ToString() );
            writer.WriteAttributeString( "language", Program.Preferences.GetLanguageCode() );
			writer.WriteEndElement();
			// The writer is flushed but not closed, because closing it would also close the output
			// stream that EndCommand still writes to.
			writer.Flush();

			m_server.EndCommand( output );
		}
	}

	internal class DownloadDeltaManifestTask : DownloadResourceManifestTask
	{
		public DownloadDeltaManifestTask( ISyncServer server, Dictionary<string, object> parameters )
			: base( server, parameters )
		{
            // Only the command name differs; request building and reply handling are inherited.
            m_sAction = "GetResourceDeltaManifest";
		}
	}
}

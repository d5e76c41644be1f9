/*
 * Requests form templates from the server for one batch of manifest entries and stores the reply.
 * The base class builds the request by calling the header, item and footer methods in turn, which
 * produce a ts element holding one t element per template guid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.IO.Compression;
using System.Threading;
using FenriNor.Data;
using FenriNor.Forms;
using System.Data.SqlServerCe;
using System.Data.Common;
using DataTable=System.Data.DataTable;

namespace Brareza.Barcoder.Synchronization
{
	internal class DownloadTemplatesBatchTask : ChunkedBatchedDownloadTask
	{
		public DownloadTemplatesBatchTask( ISyncServer server, Dictionary<string, object> parameters,
			                               XmlNodeList resources, int startOffset )
			: base( server, parameters, resources, startOffset )
		{
			m_sAction = "GetTemplates";
		}

		/*
			<t guid="f037c2e1-9b06-4ed1-870d-9391629b2bcb" />
		*/

		protected override void GenerateRequestHeader( XmlWriter writer )
		{
			writer.WriteStartElement( "ts" );
		}

		protected override void GenerateRequestItem( XmlNode item, XmlWriter writer )
		{
			writer.WriteStartElement( "t" );
			// Every manifest entry must carry a guid attribute, or reading its Value throws.
			writer.WriteAttributeString( "guid", item.Attributes["guid"].Value );
			writer.WriteEndElement();
		}

		protected override void GenerateRequestFooter( XmlWriter writer )
		{
			writer.WriteEndElement();
		}

        protected override void SaveInDataStore( XmlDocument xmlData )
        {
            // The raw chunk is logged under a name that includes the thread id, which keeps chunks
            // written by different threads apart.
            LogFile.Write( "DownloadTemplatesChunk" +
                                Thread.CurrentThread.ManagedThreadId, xmlData.OuterXml );

            try
            {
                Program.DataManager.StoreTemplateItems( xmlData );
            }
            catch(Exception exc)
            {
                // Any storage failure is rethrown as a SynchronizationException, with the original
                // kept as the inner exception.
                throw new SynchronizationException( Brareza.Barcoder.Properties.Resources.Sync_Message_UnableToWriteData, exc );
            }
        }
    }
}

/*
 * Downloads a purchase manifest from the sync server and publishes it to the other sync tasks as
 * an XmlDocument under the ProcurementManifest key of the shared parameter dictionary. Run builds
 * a request in memory, sends it through m_server, and unpacks the base64, compressed text found in
 * the reply's /data node. It reports progress only after the manifest is stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using Brareza.Barcoder.Properties;

namespace Brareza.Barcoder.Synchronization
{
   internal class DownloadProcurementManifestTask : DownloadTask
   {
      protected string m_sAction;

      public DownloadProcurementManifestTask(ISyncServer server, Dictionary<string, object> parameters)
        : base(server, parameters)
      {
         // Command name that GenerateRequest writes. The field is protected, so a subclass
         // constructor can replace it after this one runs.
         m_sAction = "GetProcurementManifest";
      }

      public override bool Run()
      {
         OnStatusChanged( Resources.Sync_Message_DownloadProcurementManifest );
         XmlDocument response = null;

         using ( MemoryStream requestStream = new MemoryStream() )
         {
            GenerateRequest( requestStream );
            response = m_server.RunCommandOnServer( requestStream );
         }

         if ( response != null )
         {
            XmlNode dataNode = response.SelectSingleNode( @"/data" );
            //Check if any ProcurementManifest is sent from the Server, else throw a SynchronizationException. 
            if ( dataNode != null && !string.IsNullOrEmpty( dataNode.InnerText ) )
            {
               string data = DecompressString( dataNode.InnerText );
               // The reply document is reused: LoadXml swaps the server envelope for the unpacked
               // manifest, so the stored object is the manifest itself.
               response.LoadXml( data );
               m_parameters["ProcurementManifest"] = response;
               OnProgressChanged( 1 );
               return true;
            }
         }

         // Reached for a null reply and for a missing or empty /data node alike, so Run never
         // returns false.
         throw new SynchronizationException( Brareza.Barcoder.Properties.Resources.Sync_Message_NoDataReceivedException );
      }

      /// <summary>
      /// Undoes the server's packing in three steps: base64 decode, DataManager.Decompress, then
      /// text decoding with DataManager.DataEncoding.
      /// </summary>
      private static string DecompressString( string sData )
      {
         // decode from base64
         Byte[] bytes = Convert.FromBase64String( sData );

         // decompress the data
         byte[] decompressedBytes = DataManager.Decompress( bytes );

         // convert back into a string
         sData = DataManager.DataEncoding.GetString( decompressedBytes, 0, decompressedBytes.Length );

         return sData;
      }

      /// <summary>
      /// Writes request XML into the specified stream.
      /// </summary>
      /// <param name="output"></param>
      protected virtual void GenerateRequest( Stream output )
      {
         // Nothing is written between the two calls, so the request carries only the action name;
         // an override can add content there.
         m_server.StartCommand( m_sAction, output );
         m_server.EndCommand( output );
      }
   }
}

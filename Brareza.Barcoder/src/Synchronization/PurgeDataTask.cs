/*
 * Sync step that deletes everything in the local data store, then refreshes the profile so it
 * reflects the emptied store, reporting its single unit of progress once both are done.
 */
using System.Collections.Generic;
using Brareza.Barcoder;
using Brareza.Barcoder.Synchronization;
using Brareza.Barcoder.CYDETORLicensing;
using FenriNor.Scanning;
using System.Web.Services.Protocols;
using Brareza.Barcoder.Properties;

namespace Brareza.Barcoder.Synchronization
{
   internal class PurgeDataTask : SynchronizationTask
    {
       public PurgeDataTask(ISyncServer server, Dictionary<string, object> parameters)
           : base(server, parameters)
       {
           // One unit of work, matched by the single OnProgressChanged(1) in Run.
           m_iLength = 1;
       }

       public override bool Run()
       {
           this.OnStatusChanged(Resources.Sync_Message_PurgeData);
           Program.DataManager.DeleteAllFromDataStore();
           Program.RefreshProfile();
           
           OnProgressChanged(1);

           return true;
       }


              
    }

}

/*
 * Downloads the folder tree through the chunked batched base task using the "GetFolders" action
 * and appends each folder received to the local data store.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Brareza.Barcoder.Synchronization
{
    internal class DownloadFolderHierarchyTask : ChunkedBatchedDownloadTask
    {
        public DownloadFolderHierarchyTask(ISyncServer server, Dictionary<string, object> parameters)
            : base(server, parameters, null, 0)
        {
            // Action name that the base task sends to the sync server for this download.
            m_sAction = "GetFolders";
        }

        public override bool Run()
        {
            this.OnStatusChanged(Barcoder.Properties.Resources.Sync_Message_DownloadFolderHierarchy);

            return base.Run();
        }

        /// <summary>
        /// Each f node under fs must carry guid, name and prnt attributes; an empty prnt marks a
        /// root folder and is stored with the empty Guid as parent, which the root folder query
        /// looks for, while any other prnt value must parse as a Guid.
        /// </summary>
        protected override void SaveInDataStore(XmlDocument xmlData)
        {
            DataManager dataManager = Program.DataManager;
            string prnt = "";
            Guid guid;
            string name;
            Guid? parentId;

            foreach (XmlNode xnFolder in xmlData.SelectNodes("/fs/f"))
            {
                
                guid = new Guid(xnFolder.Attributes["guid"].Value);
                name = xnFolder.Attributes["name"].Value;
                parentId = Guid.Empty;
                prnt = xnFolder.Attributes["prnt"].Value;

                if (!string.IsNullOrEmpty(prnt))
                {
                    parentId = new Guid(xnFolder.Attributes["prnt"].Value);
                }
                
                dataManager.AppendFolder(guid, name, parentId, 0, 0);
            }
        }
    }
}

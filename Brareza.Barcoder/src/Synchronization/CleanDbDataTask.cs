/*
 * Clears local tables in seven fixed steps: the audit tables, profile permissions, procurement,
 * resources through the download manifest, resource types, folders and templates. Each step posts
 * its status message and does its clearing, then the cancel flag is checked and progress is
 * reported with the step number.
 */
using System.Collections.Generic;
using System.Xml;
using Brareza.Barcoder;
using Brareza.Barcoder.Properties;

namespace Brareza.Barcoder.Synchronization
{
    class CleanDbDataTask : SynchronizationTask
    {

        public CleanDbDataTask(ISyncServer server, Dictionary<string, object> parameters)
            : base(server, parameters)
        {
            // Total is equal to number of elements in the following switch statement
            m_iLength = 7;
        }

        public override bool Run()
        {
            // Step 1 - Clear Audit data
            // Step 2 - Clear User Profile Permissions data
            // Step 3 - Clear Procurement data
            // Step 4 - Clear Resource data not in manifest
            // Step 5 - Clear Types data
            // Step 6 - Clear Folder data
            // Step 7 - Clear Template data

            DataManager data = Program.DataManager;
            // Cancellation is checked only after a step finishes, so that step's deletions always
            // complete, and nothing cleared by earlier steps is restored.
            for (int step = 1; step <= this.m_iLength; step++)
            {
                switch (step)
                {
                    case 1:
                        OnStatusChanged(Resources.Sync_Message_CleanAuditData);
                        data.ClearDataFromTable("AuditUnknown");
                        data.ClearDataFromTable("AuditLocation");
                        data.ClearDataFromTable("AuditRFID");
                        break;

                    case 2:
                        OnStatusChanged(Resources.Sync_Message_CleanPermissions);
                        data.ClearDataFromTable("ProfilePermission");
                        // The profile is refreshed straight after its permission rows are removed.
                        Program.RefreshProfile();
                        break;

                    case 3:
                        OnStatusChanged(Resources.Sync_Message_CleanProcurement);
                        data.ClearDataFromTable("Procurement");
                        break;

                    case 4:
                        OnStatusChanged(Resources.Sync_Message_CleanResources);
                        // Resource rows are removed by DeleteResourceInManifest, using the
                        // DownloadManifest document from the shared parameters. The lookup throws
                        // if that key is absent.
                        data.DeleteResourceInManifest((XmlDocument)m_parameters["DownloadManifest"]);
                        break;

                    case 5:
                        OnStatusChanged(Resources.Sync_Message_CleanResourceHierarchy);
                        data.ClearDataFromTable("ResourceType");
                        break;

                    case 6:
                        OnStatusChanged(Resources.Sync_Message_CleanFolderHierarchy);
                        data.ClearDataFromTable("Folder");
                        break;

                    case 7:
                        OnStatusChanged(Resources.Sync_Message_CleanTemplates);
                        data.ClearDataFromTable("Template");
                        break;
                }

                // Returning false stops before this step's progress is reported, and the remaining
                // steps are skipped.
                if (isCancelled)
                    return false;
                OnProgressChanged(step);
            }
            return true;
        }
    }
}

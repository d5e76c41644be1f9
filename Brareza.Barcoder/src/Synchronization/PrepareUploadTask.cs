/*
 * Asks the DataManager for resources modified on the device and stores the resulting
 * UploadManifest in the shared parameter dictionary, where later tasks that share that dictionary
 * can read it.
 */
using System.Collections.Generic;

namespace Brareza.Barcoder.Synchronization
{
    /// <summary>
    /// Determines which resources exist on the device that have been modified since the last upload
    /// </summary>
    class PrepareUploadTask : SynchronizationTask
    {

        public PrepareUploadTask(ISyncServer server, Dictionary<string, object> parameters)
            : base(server, parameters)
        {
        }

        public override bool Run()
        {
            // Compile a list of resources that can, and should, be updated
            UploadManifest manifest = Program.DataManager.GetModifiedResourcesOnDevice();
            // This replaces any manifest left from an earlier run. Run always reports success.
            m_parameters["UploadManifest"] = manifest;

            return true;
        }
    }
}

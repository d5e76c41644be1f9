namespace ValmeVel.Barcode.Synchronization.Command
{
    using System;
    using System.Xml;
    using SMPIntegration;

    /// <summary>
    /// Checks whether the device has enough memory to download the requested profile
    /// </summary>
    public class CheckDeviceMemory: DownloadSynchronization
    {
        /// <summary>
        /// Attempting an estimate on a size of one resource. Since we don't know how much that will impact, this number
        /// will likely change when we have actual profiles.
        /// </summary>
        private const int AverageResourceSizeBytes = 5120; //5kb per resource in bytes

        #region SynchronizationCommandBase Members

        protected override string CommandName
        {
            get { return "CheckDeviceMemory"; }
        }

        protected override string CommandDescription
        {
            get { return "Device memory check"; }
        }

        protected override void ExecuteCommand()
        {
            // read the memory info upload from the device
            XmlElement memoryNode = (XmlElement)m_requestedXml.SelectSingleNode("sync/data/memory");

            Guid requestedProfileGuid = ValidateGuidAttribute(memoryNode, "profile-guid", "XmlNode [sync/data/memory]");
            Int64 totalMemory = ValidateLongAttribute(memoryNode, "total", "XmlNode [sync/data/memory]");
            Int64 availableMemory = ValidateLongAttribute(memoryNode, "available", "XmlNode [sync/data/memory]");
            Int64 resourceFileMemory = ValidateLongAttribute(memoryNode, "file-size", "XmlNode [sync/data/memory]");

            // The existing resource file size counts as free space, because the download replaces
            // that file. For example, 2000000 bytes available plus 500000 in the file gives
            // 2500000 bytes.
            Int64 totalAvailableMemoryBytes = availableMemory + resourceFileMemory;

            // get the request profile
            BarcodeSyncProfile requestedProfile = SyncHelper.GetDownloadProfile(requestedProfileGuid, false);

            // figure out if we have space on device to complete download process. return result in response xml
            ResponseXml = totalAvailableMemoryBytes > (AverageResourceSizeBytes * requestedProfile.CompleteResourceCount) ? "true" : "false";
        }

        #endregion
    }
}

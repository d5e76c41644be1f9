namespace ValmeVel.Barcode.Synchronization.Command
{
    using System;
    using System.Data;
    using System.Xml;
    using Base.Utilities;
    using Command;
    using SharedData;
    using SharedData.Constants;
    using SMPIntegration;
    using Brareza.Common.Collections.Generic;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.ItemManagement;
    using System.Threading;

    /// <summary>
    /// Supports barcode schema profile download commands
    /// </summary>
    public abstract class DownloadSynchronization : SynchronizationCommandBase
    {
        private const string BarcodeSchemaXmlSessionKey = "syncSchemaXml";
        private const string BarcodeHierarchyXmlSessionKey = "syncHierarchyXml";
        private const string DownloadProcessIdSessionKey = "syncDownloadProcessId";
        private const string IsInitialDeviceManifestUploadSessionKey = "syncIsInitialDeltaManifestUpload";
        private const string LanguageSessionKey = "syncLanguage";
        private const string ClientPlatformSessionKey = "syncClientPlatform";

        /// <summary>
        /// Inheritors should override this method containing the command specific behavior
        /// </summary>
        protected abstract override void ExecuteCommand();

        /// <summary>
        /// Gets / Sets the language string (the culture the inbox is in, e.g. "en-US")
        /// </summary>
        protected string Language
        {
            get
            {
                // Falls back to the UI culture of the request thread when no language has been
                // stored. An empty string from the device is stored as is and does not fall back.
                return (string)m_commandContext.SessionValues[LanguageSessionKey] ?? Thread.CurrentThread.CurrentUICulture.Name;
            }
            set
            {
                m_commandContext.SessionValues[LanguageSessionKey] = value;
            }
        }

        protected XmlDocument BarcodeSchemaXml
        {
            get { return m_commandContext.SessionValues[BarcodeSchemaXmlSessionKey] as XmlDocument; }
            set { m_commandContext.SessionValues[BarcodeSchemaXmlSessionKey] = value; }
        }

        protected XmlDocument BarcodeHierarchyXml
        {
            get { return m_commandContext.SessionValues[BarcodeHierarchyXmlSessionKey] as XmlDocument; }
            set { m_commandContext.SessionValues[BarcodeHierarchyXmlSessionKey] = value; }
        }

        protected Guid ProcessId
        {
            get
            {
                object val = m_commandContext.SessionValues[DownloadProcessIdSessionKey];
                
                if (val == null)
                {
                    return Guid.Empty;
                }

                // A stored Guid unboxes directly, and an absent one reads as Guid.Empty.
                return (Guid)val;
            }

            set { m_commandContext.SessionValues[DownloadProcessIdSessionKey] = value; }
        }

        protected ClientPlatform ClientPlatform
        {
            // Throws if no platform has been stored, because null cannot be unboxed to the enum.
            get { return (ClientPlatform)m_commandContext.SessionValues[ClientPlatformSessionKey]; }
            set { m_commandContext.SessionValues[ClientPlatformSessionKey] = value; }
        }

        private bool IsInitialDeviceManifestUpload
        {
            get
            {
                object val = m_commandContext.SessionValues[IsInitialDeviceManifestUploadSessionKey];

                // With no flag stored, the session counts as initial, so the first manifest
                // command fixes the process and profile.
                return (val == null) || (bool)val;
            }

            set { m_commandContext.SessionValues[IsInitialDeviceManifestUploadSessionKey] = value; }
        }

        /// <summary>
        /// Stores identified information on the current synchronization session. 
        /// This information is used to tie 
        /// together multiple commands from the same device.
        /// </summary>
        /// <param name="processId">The unique process id of the sync process</param>
        /// <param name="requestedProfileId">The requested profile unique identifier.</param>
        /// <returns>True if parameters are valid. False if upload will be rejected due to invalid parameters</returns>
        protected bool SetDownloadProcess(Guid processId, Guid requestedProfileId)
        {
            bool commitToContext = true;

            // The first call binds the session to this process and profile. Later calls must match
            // both, or they are rejected.
            if (IsInitialDeviceManifestUpload)
            {
                ProcessId = processId;
                // SetProfileGuid uses Add, so the flag must be cleared afterwards to keep the
                // profile keys from being added twice within one session.
                SetProfileGuid(requestedProfileId);
                IsInitialDeviceManifestUpload = false;
            }
            else if (ProcessId != processId || RequestedProfile.Guid != requestedProfileId)
            {
                // if this process id is different from that of the initial resource upload, don't support it
                commitToContext = false;
            }

            return commitToContext;
        }

        /// <summary>
        /// Appends the Barcode resource manifest xml XmlElements to the given XmlElement using the given XmlDocument
        /// </summary>
        /// <param name="resourcesElement">The resources element.</param>
        /// <param name="resourcesTypeGuids">The resources type guids.</param>
        /// <param name="resDoc">The res doc.</param>
        /// <param name="dtResource">The DT resource.</param>
        protected void AppendResourceManifestXml(DataTable dtResource, XmlElement resourcesElement, Set<Guid> resourcesTypeGuids, XmlDocument resDoc)
        {
            Set<Guid> notDownloadedResourceTypes=new Set<Guid>(resourcesTypeGuids);

            // organize by resource type 
            // the table structure is:
            // ResourceTypeGuid : resource type guid
            // ResourceGuid : resource guid
            // Action : resource state
            // arranged in ascending order by (resource type, resource guid)

            XmlElement resourcesOfTypeElement=null;

            if (dtResource.Rows.Count > 0)
            {
                Guid? currentResourceType = null;

                foreach(DataRow row in dtResource.Rows)
                {
                    Guid rowResourceType=(Guid)row["ResourceTypeGuid"];

                    // This relies on the rows being sorted by resource type. Unsorted rows would
                    // create a duplicate t element for a type that reappears.
                    if (!currentResourceType.HasValue || rowResourceType != currentResourceType.Value)
                    {
                        // create a new element node for this resource type, and create the first resource element
                        currentResourceType=rowResourceType;
                        notDownloadedResourceTypes.Remove(rowResourceType);
                        resourcesOfTypeElement = resDoc.CreateElement("t");
                        resourcesOfTypeElement.SetAttribute("guid", rowResourceType.ToString());
                        resourcesElement.AppendChild(resourcesOfTypeElement);
                    }
                    
                    XmlElement resourceElement=resDoc.CreateElement("r");
                    resourceElement.SetAttribute("guid", row["ResourceGuid"].ToString());
                    // Action must hold an int. Any other column type makes the cast throw.
                    resourceElement.SetAttribute("state", ValmeVel.Barcode.Base.Utilities.ResourceStateSerializer.IntToString((int)row["Action"]));

                    // append the resource element
                    resourcesOfTypeElement.AppendChild(resourceElement);
                }
            }

            // Types that had no rows still get an empty t element, so the device receives every
            // requested type. Rows of types not in the set are kept as well.
            foreach(Guid resourceTypeGuid in notDownloadedResourceTypes)
            {
                resourcesOfTypeElement = resDoc.CreateElement("t");
                resourcesOfTypeElement.SetAttribute("guid", resourceTypeGuid.ToString());
                resourcesElement.AppendChild(resourcesOfTypeElement);
            }
        }

        /// <summary>
        /// Sets the barcode schema.
        /// </summary>
        /// <param name="resourceTypeGuids">The resource type guids.</param>
        /// <param name="dataClassGuids">The data class guids.</param>
        /// <param name="editableAssocTypesGuids">The editable assoc types guids.</param>
        /// <param name="context">The context.</param>
        protected void SetBarcodeSchema(Set<Guid> resourceTypeGuids, Set<Guid> dataClassGuids, Set<Guid> editableAssocTypesGuids, DatabaseContext context)
        {
            BarcodeSchema schemaGenerator = new BarcodeSchema(context);
            
            // generate the barcode schema xml document
            XmlDocument barcodeSchemaDoc = schemaGenerator.GetSchemaForResourceTypes(resourceTypeGuids, dataClassGuids, editableAssocTypesGuids, Language);

            // set global variable
            BarcodeSchemaXml = barcodeSchemaDoc;

            // GetSchemaForResourceTypes returns a document or throws, so this check only guards
            // against a null return.
            if (barcodeSchemaDoc == null)
            {
                throw new ApplicationException("Failed to generate Barcode Schema XmlDocument for download.");
            }

            // generate the barcode hierarchy xml document
            XmlDocument barcodeHierarchyDoc = schemaGenerator.GetHierarchyTypeResource(barcodeSchemaDoc);

            // set global variable
            BarcodeHierarchyXml = barcodeHierarchyDoc;

            if (barcodeHierarchyDoc == null)
            {
                throw new ApplicationException("Failed to generate Barcode Hierarchy XmlDocument for download.");
            }
        }
    }
}

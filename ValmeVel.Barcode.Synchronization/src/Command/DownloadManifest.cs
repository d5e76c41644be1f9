namespace ValmeVel.Barcode.Synchronization.Command
{
    using System;
    using System.Data;
    using System.Xml;
    using SMPIntegration;
    using SharedData.Constants;
    using Brareza.Common.Collections.Generic;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.ItemManagement;

    /// <summary>
    /// Supports barcode download commands that fulfill the server-to-device download via chunked transfer
    /// </summary>
    public abstract class DownloadManifest : DownloadSynchronization
    {
        /// <summary>
        /// Inheritor implements the manifest query - the resources, the actions, and the resource types by which to group resources when
        ///   returning the manifest to the device for downloading
        /// </summary>
        /// <param name="downloadProfile">The profile to use in finding the manifest of resources</param>
        /// <param name="context">The context</param>
        /// <returns>The generated table schema</returns>
        protected abstract DataSet GetProfileManifest(BarcodeSyncProfile downloadProfile, DatabaseContext context);

        /// <summary>
        /// Inheritor specifies whether this is a full or delta download
        /// </summary>
        protected virtual bool IsDelta
        {
            get { return false; }
        }

        /// <summary>
        /// Prepares the download manifest and schema data and puts it in a session variable for later retrieval
        /// </summary>
        protected override void ExecuteCommand()
        {
            // start a database transaction for this process
            using (DatabaseContext context = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
            {
                string resourceManifest;

                try
                {
                    // The process and profile are bound first, because RequestedProfile reads the
                    // profile from the session.
                    GetContextFromRequest();

                    BarcodeSyncProfile syncProfile = RequestedProfile;

                    Set<Guid> uniqueResourceTypeGuids = 
                        new Set<Guid>(syncProfile.Model.ResourceTypes);

                    // call inheritor to get the data
                    DataSet profileManifest = GetProfileManifest(syncProfile, context);

                    // bail out if no data got returned
                    if (profileManifest.Tables[0] == null || (!IsDelta && profileManifest.Tables[0].Rows.Count == 0))
                    {
                        throw new ApplicationException("Failed to generate Barcode resource manifest for download.");
                    }

                    // For a delta download, Tables[1] must exist or this throws.
                    IfDeltaSyncDownloadResourceTypesToEnsureCreatePermissionsUpdated(uniqueResourceTypeGuids, profileManifest);

                    // The procurement types are added before the schema is built, so their schema
                    // is included.
                    AddProcurementResourceTypes(syncProfile, uniqueResourceTypeGuids);

                    // set the barcode schema information
                    SetBarcodeSchema(uniqueResourceTypeGuids, syncProfile.Model.DataClasses, syncProfile.Model.Associations, context);

                    // Types found in the hierarchy are added after the schema is built, so they
                    // appear in the manifest but not in the schema.
                    AppendAllResourceTypeGuidsFromHierarchyXMLDocument(uniqueResourceTypeGuids);

                    // create the xml
                    XmlDocument manifest = new XmlDocument();
                    XmlElement root = manifest.CreateElement("rs");
                    manifest.AppendChild(root);
                    AppendResourceManifestXml(profileManifest.Tables[0], root, uniqueResourceTypeGuids, manifest);
                    
                    // encode the manifest
                    resourceManifest = Chunk.Encode(manifest.OuterXml);
                   
                    // The commit comes only after encoding succeeds, so any earlier failure rolls
                    // back.
                    context.Commit();
                }
                catch
                {
                    context.Rollback();
                    throw;
                }

                // The response is set outside the try, so it is assigned only after a successful
                // commit.
                ResponseXml = resourceManifest;
            }
        }

        /// <summary>
        /// Tries to get the desired profile guid from the requested document. Tries to find the current
        ///   profile from the session to determine whether it matches the requested one.
        /// </summary>
        private void GetContextFromRequest()
        {
            // If the manifest node is missing, the cast yields null and attribute validation then
            // fails.
            XmlElement manifestNode = (XmlElement)m_requestedXml.SelectSingleNode("sync/data/manifest");

            ClientPlatform = (ClientPlatform)ValidateIntAttribute(manifestNode, "platform", "XmlNode [sync/data/manifest]");
            Language = manifestNode.GetAttribute("language");

            Guid processId = ValidateGuidAttribute(manifestNode, "process-guid", "XmlNode [sync/data/manifest]");
            Guid requestedProfileId = ValidateGuidAttribute(manifestNode, "profile-guid", "XmlNode [sync/data/manifest]");

            // this will check whether there currently exists a sync process that
            //   is not this one, and also whether the requested profile matches the one
            //   used to generate the current download profile
            if (!SetDownloadProcess(processId, requestedProfileId))
            {
                throw new ApplicationException("Inconsistant process/profile IDs uploaded");
            }
        }

        /// <summary>
        /// When performing an offline capturing of asset, we need to have the exact list of resource types that the profile has.
        /// But if we perform a delta sync and send the whole list of resource types, this will cause problems because
        /// certain resources will lose their create permission.
        /// So in order to fix this issue, we make sure to send resource types for which we downloaded resources.
        /// 
        /// Although overall it will send more resource types, but this should make sure that resources still have create permissions.
        /// 
        /// There's two stored procedures for sending resources, full and partial (aka delta).
        /// They both return data table #1 with data from hierarchy part of the profile. That is, the list of unique resource type guids.
        ///      So we always end up with this list in data table #1.
        ///      
        /// Delta sync returns an additional data table, #2, with the list of resource types for resources that it sent.
        /// 
        /// Thus for delta sync, we need to fetch both data tables #1 and #2 and to compile a union of resource type guids from both.
        /// Sending this union to the device ensures that create permissions are preserved.
        /// </summary>
        private void IfDeltaSyncDownloadResourceTypesToEnsureCreatePermissionsUpdated(Set<Guid> uniqueResourceTypeGuids,
            DataSet dsManifest)
        {
            // For a full download Tables[0] is used, and its rows are already the types used for
            // grouping.
            DataTable resourcesTypeManifestDataTable = IsDelta ? dsManifest.Tables[1] : dsManifest.Tables[0];

            foreach (DataRow row in resourcesTypeManifestDataTable.Rows)
            {
                // Set takes into account only unique elements
                uniqueResourceTypeGuids.Add((Guid)row["ResourceTypeGuid"]);
            }
        }

        private void AppendAllResourceTypeGuidsFromHierarchyXMLDocument(Set<Guid> uniqueResourceTypeGuids)
        {
            // Each sguidtype must hold Guid text, or the Guid constructor throws.
            XmlNodeList nodes=BarcodeHierarchyXml.SelectNodes("rows/row/sguidtype");

            foreach (XmlNode node in nodes)
            {
                // Set takes into account only unique elements
                uniqueResourceTypeGuids.Add(new Guid(node.InnerText));
            }
        }

        /// <summary>
        /// Procurement requires creating receiving slips and performing look ups on
        /// stock rooms, so these need to be added last in case this is a full download.
        /// </summary>
        private static void AddProcurementResourceTypes(BarcodeSyncProfile downloadProfile, Set<Guid> uniqueResourceTypeGuids)
        {
            // A purchase order receiving profile needs to also download
            // the receiving slip resource, and stock room, in order to accomplish
            // receiving of any purchase order in the system
            if (downloadProfile.Model.SelectedStandardTemplates.Contains(
                SyncProfiles.SyncProfileHelper.PURCHASE_ORDER_RECEIVING_TEMPLATE))
            {
                uniqueResourceTypeGuids.Add(ValmeVel.Barcode.Base.SharedData.Guids.ResourceType.ReceivingSlip);
                uniqueResourceTypeGuids.Add(ValmeVel.Barcode.Base.SharedData.Guids.ResourceType.StockRoom);
            }
        }
    }
}

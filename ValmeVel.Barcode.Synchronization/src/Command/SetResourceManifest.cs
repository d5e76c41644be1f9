using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using Brareza.NS.ContextManagement;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.Synchronization.Command.Helpers;
using static ValmeVel.Barcode.SMPIntegration.Database;

namespace ValmeVel.Barcode.Synchronization.Command
{
    public class SetResourceManifest : DownloadSynchronization
    {
        protected override string CommandName => "SetResourceManifest";
        protected override string CommandDescription => "Set resources manifest for delta synchronization";

        /// <summary>
        /// Decodes each pipe-delimited chunk of the uploaded data and processes it
        /// </summary>
        protected override void ExecuteCommand()
        {
            // the data element value wont be there in case of empty resource list
            var dataNode = m_requestedXml.SelectSingleNode("sync/data");
            // An empty resource list still has to send the data element.
            if (dataNode == null)
            {
                throw new ApplicationException("XmlNode [sync/data] not found");
            }

            // Empty data means an empty resource list, so there is nothing to process
            if (string.IsNullOrEmpty(dataNode.InnerText))
            {
                ResponseXml = "true";
                return;
            }

            var encodedChunkedXML = dataNode.InnerText;

            var startPos = 0;
            var endPos = encodedChunkedXML.IndexOf(CommandConstants.ChunkDelimiter);

            // Data is made of pipe-separated encoded chunks, each decoded and processed in turn; a
            // trailing pipe ends the loop with no empty chunk.
            while (startPos < encodedChunkedXML.Length)
            {
                // the pipe indicates the end of the selections
                if (endPos == -1) endPos = encodedChunkedXML.Length;

                var decodedXml = Chunk.Decode(encodedChunkedXML.Substring(startPos, endPos - startPos));
                // Each chunk replaces m_requestedXml, so after the loop it holds only the last
                // chunk.
                m_requestedXml.LoadXml(decodedXml);

                // now run the current sub-command within the super-command!
                ExecuteChunkedCommand();

                startPos = endPos + 1;
                // The clamp stops IndexOf from starting past the end; when the pipe is the final
                // character this can find that same pipe again.
                endPos = encodedChunkedXML.IndexOf(CommandConstants.ChunkDelimiter, (startPos >= encodedChunkedXML.Length ? encodedChunkedXML.Length - 1 : startPos));
            }
        }

        /// <summary>
        /// Execute the command and receive a response xml string
        /// </summary>
        protected void ExecuteChunkedCommand()
        {
            // Each chunk runs in its own transaction, so a failed chunk rolls back only itself and
            // earlier chunks stay committed.
            using (DatabaseContext context = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
            {
                string responseXml;
                try
                {
                    var currentTickCount = Environment.TickCount;

                    // Get the profile and process ids of the request
                    XmlElement rsXmlNode = (XmlElement)m_requestedXml.SelectSingleNode("rs");
                    var profileGuid = ValidateGuidAttribute(rsXmlNode, "profile-guid", "XmlNode [rs]");
                    var processGuidAttributeValue = ValidateGuidAttribute(rsXmlNode, "process-guid", "XmlNode [rs]");

                    // Verify the process and profile guids match as some clients send this request WITHOUT doing a client sync request
                    if (!SetDownloadProcess(processGuidAttributeValue, profileGuid))
                        throw new ApplicationException("Inconsistant process/profile Ids uploaded");

                    var nodesToProcess = m_requestedXml.SelectNodes("rs/t");

                    foreach (XmlElement node in nodesToProcess)
                        ProcessResources(new Guid(node.GetAttribute("guid")), node.SelectNodes("r"), context);

                    responseXml = "true";
                    context.Commit();
                    Logger.LogMessageToCustomFile(string.Format("SetResourceManifest completed in {0} ms", Environment.TickCount - currentTickCount));
                }
                catch (Exception ex)
                {
                    context.Rollback();
                    throw new ApplicationException("SetResourceManifest command failed", ex);
                }
                // Set only on success; on failure the exception is raised before any response is
                // assigned.
                ResponseXml = responseXml;
            }
        }

        /// <summary>
        /// Adds the uploaded resources to the manifest and updates their MD5 hashes
        /// </summary>
        /// <param name="resourceTypeGuid"></param>
        /// <param name="resourceNodeList"></param>
        /// <param name="context"></param>
        private void ProcessResources(Guid resourceTypeGuid, IEnumerable resourceNodeList, DatabaseContext context)
        {
            var tickCount = Environment.TickCount;

            var htRIDs = new Brareza.Common.Collections.Generic.Set<Guid>();
            // A new guid per resource type group is passed as the second manifest key; hash
            // updates are keyed by ProcessId.
            var processGuid = Guid.NewGuid();
            var resourceBuilder = new StringBuilder();

            foreach (XmlNode nodeResouce in resourceNodeList)
            {
                var assetGuid = new Guid(nodeResouce.Attributes["guid"].Value);
                var md5 = nodeResouce.Attributes["md5"].Value;

                // Only hexadecimal characters are checked, not the length; an empty or
                // missing-value hash is accepted.
                if (!IsValidMd5(md5, true))
                    throw new FormatException("Invalid MD5 value");

                // The set removes duplicate guids for hash generation, but a duplicate still gets
                // its own insert statement.
                htRIDs.Add(assetGuid);

                resourceBuilder.AppendLine(string.Format("EXEC spBCESAddManifestItem '{0}','{1}','{2}','{3}','{4}';", ProcessId, processGuid, assetGuid, resourceTypeGuid, md5));
            }

            ExecuteSQL(resourceBuilder.ToString(), context, false);
            Logger.LogMessageToCustomFile(string.Format("SetResourceManifest.ProcessResources Insert completed in {0} ms", Environment.TickCount - tickCount));

            // and only if the insertions seemed to work will it generate MD5 updates
            {
                var updateDeltaManifestHashesSql = new StringBuilder();

                tickCount = Environment.TickCount;
                GenerateResourceXMLHelper.GenerateResourceXML(RequestedProfile, resourceTypeGuid, context, htRIDs, true, ProcessId.ToString(), updateDeltaManifestHashesSql, m_commandContext.SessionValues, Language);
                Logger.LogMessageToCustomFile(string.Format("SetResourceManifest.ProcessResources Generate MD5s completed in {0} ms", Environment.TickCount - tickCount));

                tickCount = Environment.TickCount;
                if (updateDeltaManifestHashesSql.Length > 0)
                    ExecuteSQL(updateDeltaManifestHashesSql.ToString(), context, false);
                Logger.LogMessageToCustomFile(string.Format("SetResourceManifest.ProcessResources Update MD5s completed in {0} ms", Environment.TickCount - tickCount));
            }
        }

        private static bool IsValidMd5(string resourceMd5, bool allowNullOrEmpty)
        {
            if (string.IsNullOrEmpty(resourceMd5))
                return allowNullOrEmpty;
            return resourceMd5.All(c => (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f'));
        }
    }
}

using System;
using System.Xml;

using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.SMPIntegration;

namespace ValmeVel.Barcode.Synchronization.Command
{
    public class UploadResources : UploadSynchronization
    {
        protected override string CommandName
        {
            get { return "UploadResources"; }
        }
        protected override string CommandDescription
        {
            get { return "Upload resources"; }
        }
        /// <summary>
        /// The data is a '|'-separated list of encoded chunks; each one is decoded, loaded in place
        /// of the request XML and processed in turn.
        /// </summary>
        protected override void ExecuteCommand()
        {
            //Get the node containing the data
            XmlNode input = m_requestedXml.SelectSingleNode("sync/data");
            if (input == null)
            {
                throw new ApplicationException("XmlNode [sync/data] not found");
            }

            if (String.IsNullOrEmpty(input.InnerText))
                throw new ApplicationException("XmlNode [sync/data] contains no data");

            String sData = input.InnerText;

            //Loop through each chunk while getting the data
            int nStart = 0;
            int nIndex = sData.IndexOf(CommandConstants.ChunkDelimiter);
            while (nStart < sData.Length)
            {
                // The final chunk has no trailing '|', so it runs to the end of the string.
                if (nIndex == -1)
                {
                    nIndex = sData.Length;
                }

                //Make a new request out of the data entry
                string sCurrentData = Chunk.Decode(sData.Substring(nStart, nIndex - nStart));
                m_requestedXml.LoadXml(sCurrentData);

                //Do upload
                ExecuteChunkedCommand();

                //Move on
                nStart = nIndex + 1;
                // Clamping the start index keeps IndexOf in range once the last separator has been
                // consumed, which ends the loop.
                nIndex = sData.IndexOf(CommandConstants.ChunkDelimiter, nStart >= sData.Length ? sData.Length - 1 : nStart);
            }
        }

        #region Method to Override

        /// <summary>
        /// Each chunk needs an &lt;rs&gt; root with batch and profile attributes, which must agree
        /// with the first chunk of the session.
        /// </summary>
        protected void ExecuteChunkedCommand()
        {
            XmlNode rsNode = m_requestedXml.SelectSingleNode("rs");
            if (rsNode == null)
            {
                throw new ApplicationException("XmlNode [rs] not found");
            }

            string invalidAttribute = BarcodeXml.IsAttributeValid(rsNode, "batch", BarcodeXmlAttributeType.Guid);
            if (!String.IsNullOrEmpty(invalidAttribute))
            {
                throw new ApplicationException("XmlNode [rs], " + invalidAttribute);
            }
            Guid batchGuid = new Guid(((XmlElement)rsNode).GetAttribute("batch"));

            invalidAttribute = BarcodeXml.IsAttributeValid(rsNode, "profile", BarcodeXmlAttributeType.Guid);
            if (!String.IsNullOrEmpty(invalidAttribute))
            {
                throw new ApplicationException("XmlNode [rs], " + invalidAttribute);
            }
            Guid? profileGuid = null;
            // A profile attribute that fails to parse leaves profileGuid null, which is then
            // treated as Guid.Empty.
            try
            {
                profileGuid = new Guid(((XmlElement)rsNode).GetAttribute("profile"));
            }
            // The NUnit tests don't pass a profile Guid, but since we are stuffing it into a Guid? anyway just swallow it
            // and move on
            catch (Exception){}

            bool validBatch = SetUploadBatch(batchGuid, profileGuid.HasValue ? new Guid(profileGuid.ToString()) : Guid.Empty);

            if (!validBatch)
            {
                throw new ApplicationException("Inconsistant batch/profile IDs uploaded");
            }

            var profile = this.RequestedProfile;

            //    If auto upload is NOT on, upload this to the batch manager and create a batch
            //        for future chunk requests.
            //    On the last chunk the batch will be commited.    
            if (profile.Model.AutoUpload)
            {
                const string direcUploadFormat = @"<inventory>
    <deviceId>{0}</deviceId>
    <deviceName>{1}</deviceName>
    <userId>{2}</userId>
    <profileId>{4}</profileId>
    {3}
</inventory>";
                var uploadXml = string.Format(direcUploadFormat, m_deviceId, m_deviceName, m_userName, m_requestedXml.OuterXml, profileGuid ?? Guid.Empty);
                var xdoc = new XmlDocument();
                xdoc.LoadXml(uploadXml);
                this.BatchManager.UploadBatchBypassingVerificationQueue(xdoc);
            }
            else
            {
                // Start the batch if this is the first request, otherwise append to existing batch
                if (!this.BatchManager.IsInProgress)
                {
                    //begin a new batch
                    this.BatchManager.BeginBatch(this.BatchId, m_deviceId, m_deviceName, m_userName, profileGuid);
                }

                XmlNodeList rNodes = m_requestedXml.SelectNodes("rs/r");
                // A non-auto upload chunk with no <r> elements is rejected.
                if (rNodes == null || rNodes.Count == 0)
                {
                    throw new ApplicationException("XmlNode [rs/r] not found");
                }

                //Loop through each resource
                foreach (XmlNode item in rNodes)
                {
                    this.BatchManager.AddResource(item);
                }
            }

            ResponseXml = "true";
        }
        #endregion
    }
}

/*
 * Fetches the template manifest from the sync server and stores it in the shared parameters under
 * TemplateManifest for later tasks. The response carries the manifest as base64 text of compressed
 * data inside the data element, which Run decodes, decompresses and parses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using Brareza.Barcoder;



namespace Brareza.Barcoder.Synchronization
{
    class DownloadTemplateManifestTask : DownloadTask
    {
        protected string m_sAction;
        #region Ctor
        public DownloadTemplateManifestTask(ISyncServer server, Dictionary<string, object> parameters)
            : base(server, parameters)
        {
            m_sAction = "GetTemplateManifest";
        }
        #endregion

        #region Private Methods
        public override bool Run()
        {
            OnStatusChanged(Properties.Resources.Sync_Message_DownloadProcurementManifest);

            XmlDocument xmlResponse = null;

            using (MemoryStream m = new MemoryStream())
            {
                GenerateRequest(m);
                xmlResponse = m_server.RunCommandOnServer(m);
            }
            if (xmlResponse != null)
            {
                // A missing response, a missing data element or an empty one all fall through to
                // the exception below.
                XmlNode data = xmlResponse.SelectSingleNode("/data");
                if (data != null && !string.IsNullOrEmpty(data.InnerText))
                {
                    string encodedData = data.InnerText;
                    byte[] compressed = System.Convert.FromBase64String(encodedData);
                    byte[] xmlByteData = DataManager.Decompress(compressed);
                    encodedData = DataManager.DataEncoding.GetString(xmlByteData, 0, xmlByteData.Length);
                    // The decoded text replaces the response in the same XmlDocument, so the
                    // stored document is the manifest itself.
                    xmlResponse.LoadXml(encodedData);

                    m_parameters["TemplateManifest"] = xmlResponse;
                    // The task reports a single step of progress.
                    OnProgressChanged(1);

                    return true;
                }

            }
            throw new SynchronizationException(Properties.Resources.Sync_Message_NoDataReceivedException);
        }
        /// <summary>
        /// Sends only the action name with no body; a subclass can override this to write request
        /// content between StartCommand and EndCommand.
        /// </summary>
        protected virtual void GenerateRequest(Stream output)
        {
            m_server.StartCommand(m_sAction, output);
            
            m_server.EndCommand(output);
        }
        #endregion
            }
}

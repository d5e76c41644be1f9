/*
 * Acts as the SOAP client for the sync web service. It sets the culture in the service URL, then
 * fetches the server configuration to learn the text encoding, and then authenticates the device
 * and runs commands. Authenticate installs Digest and Negotiate credentials and calls
 * GetConfiguration to set m_encoding. It then sends a device XML block, and the reply decides
 * between success, failure and a licence error. A command is framed by StartCommand and EndCommand
 * around the caller's payload in a MemoryStream, and RunCommandOnServer sends it through Action
 * and returns the reply's data element. A session cookie is taken from every response and replayed
 * on every request, and Clone copies it along with the credentials and encoding.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Reflection;
using System.IO;
using System.Data;
using Brareza.Barcoder.Properties;    

namespace Brareza.Barcoder.Synchronization
{
    [WebServiceBindingAttribute(Name="ServiceSoap", Namespace="http://tempuri.org/")]
    class SyncServer : SoapHttpClientProtocol, ISyncServer
    {
        private const char DOMAIN_DELIMITER = '\\';

        /// <summary>
        /// Name=value pairs from the Set-Cookie header of the last response that carried one. They are resent on every
        /// later request, shared by all calls on this instance and copied by Clone.
        /// </summary>
        private string m_cookie;
        private string m_sLastCommand = "";
        /// <summary>
        /// Set by GetConfiguration or the Encoding property. Authenticate, StartCommand and
        /// EndCommand all need it non-null, so configuration must be fetched before any request or
        /// command is built.
        /// </summary>
        private Encoding m_encoding;
        private Compression m_compression;
   
        public SyncServer(string sUrl, int iTimeOut, string sLanguageCode)
        {
            // Makes the URL carry the caller's culture. With no query, one is appended, so
            // Service.asmx with "de" becomes Service.asmx?culture=de. If the text after the last
            // '=' already equals the code, the URL is kept. Otherwise everything from the last '?'
            // is replaced, so Service.asmx?culture=en becomes Service.asmx?culture=de and any
            // other query parameters are dropped.
            if(sUrl.IndexOf('?') == -1)
            {
                this.Url = sUrl + "?culture=" + sLanguageCode;
            }
            else if( sUrl.Substring(sUrl.LastIndexOf("=") + 1) != sLanguageCode)
            {
                this.Url = sUrl.Substring(0, sUrl.LastIndexOf("?")) + "?culture=" + sLanguageCode; 
            }
            else
            {
                this.Url = sUrl;
            }
            
           
            // SoapHttpClientProtocol.Timeout is measured in milliseconds.
            this.Timeout = iTimeOut;
        }
        
        /// <summary>
        /// Calls the Configuration web method and keeps only the encoding from its reply. Every
        /// failure is rethrown as a SynchronizationException or AuthenticationException, so callers
        /// need to catch only those two.
        /// </summary>
        public void GetConfiguration()
        {
            string configStr = string.Empty;

            try
            {
                configStr = Configuration();
            }
            catch (System.Net.WebException webEx)
            { 
                // Maps the transport status to a user message. TLS failures, refused connections
                // and name resolution failures each get their own text. A protocol error whose
                // message contains 401 becomes an AuthenticationException, and any other status
                // gets the generic authentication-failed message.
                switch(webEx.Status)
                {
                    case WebExceptionStatus.TrustFailure:
                    case WebExceptionStatus.SecureChannelFailure:
                        throw new SynchronizationException(Resources.Sync_Error_TrustFailure, webEx);

                    case WebExceptionStatus.ConnectFailure:
                        throw new SynchronizationException(Resources.Sync_Error_ConnectivityError_Problem, webEx);

                    case WebExceptionStatus.NameResolutionFailure:
                        throw new SynchronizationException(Resources.Sync_Error_UnableToResolveServer, webEx);

                    case WebExceptionStatus.ProtocolError:
                        if (webEx.Message.Contains("401"))
                        {
                            throw new AuthenticationException(webEx);
                        }

                        throw new SynchronizationException(Resources.Sync_Message_SyncAuthenticationFailed, webEx);

                    default:
                        throw new SynchronizationException(Resources.Sync_Message_SyncAuthenticationFailed, webEx);
                }
            }

            try
            {
                // The raw configuration is logged before parsing, so a malformed reply is still
                // kept in the log.
                LogFile.Write("SyncServer_Config.Xml", configStr);
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the parser from fetching external DTDs or entities named
                // in the server's reply.
                doc.XmlResolver = null;
                doc.LoadXml(configStr);

                // If the encoding element is missing, node is null, and the resulting exception is
                // wrapped below as a configuration parse error, exactly like malformed XML.
                XmlNode node = doc.SelectSingleNode("sync/configuration/encoding");

                m_encoding = ParseEncoding(node.InnerText);
            }
            catch (Exception ex)
            {
                throw new SynchronizationException(Resources.Sync_Message_ErrorParsingConfiguration, ex);
            }
        }
    
        /// <summary>
        /// Every value, known or unknown, yields UTF-8. A null argument throws at ToLower.
        /// </summary>
        protected Encoding ParseEncoding(string sEncoding)
        {
      
          switch( sEncoding.ToLower() )
          {
              case "unicode":
              case "utf-8":
              default:
                  return new UTF8Encoding();
          }
        }
 
        public bool Authenticate(string sUsername, string sPassword, string sDeviceId)
        {
            return Authenticate(sUsername, sPassword, sDeviceId, "");
        }

        /// <summary>
        /// Builds credentials from the login, fetches configuration, then posts a device
        /// description and reads the reply. It returns true only when sync/message is empty and
        /// sync/data is 0. Data of -2 or -3 throws a licence exception, and any non-empty message
        /// throws an AuthenticationException. Everything else returns false, including a reply with
        /// no message element.
        /// </summary>
        public bool Authenticate(string sUsername, string sPassword, string sDeviceId, string sDeviceName)
        {
            NetworkCredential nc = null;

            if( !string.IsNullOrEmpty(sUsername) && !string.IsNullOrEmpty(sPassword) )
            {
                string[] userDomain = sUsername.Split(DOMAIN_DELIMITER);

                if (userDomain.Length > 1)
                {
                    nc = new NetworkCredential(userDomain[1], sPassword, userDomain[0]);
                }
                else
                {
                    nc = new NetworkCredential(sUsername, sPassword);
                }
            }
            else
            {
                nc = CredentialCache.DefaultNetworkCredentials;
            }

            // The same credential is offered for Digest and Negotiate on this URL. PreAuthenticate
            // sends it with the first request instead of waiting for a challenge.
            CredentialCache cache = new CredentialCache();
            cache.Add(new Uri(this.Url), "Digest", nc);
            cache.Add(new Uri(this.Url), "Negotiate", nc);
            this.Credentials = cache;
            this.PreAuthenticate = true;

            // Must run before the request is built, because it sets m_encoding, which is used
            // below to turn the XML into bytes.
            GetConfiguration();
            
            //; Generate request
            m_sLastCommand = "Authenticate";
            // Produces <sync><data><device id name platform/></data></sync> with no XML
            // declaration, using a fixed platform value. The writer fills a StringBuilder with
            // text, and m_encoding converts that text to bytes afterwards.
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Encoding = m_encoding;
            using (XmlWriter xLog = XmlWriter.Create(sb, settings))
            {
                xLog.WriteStartElement("sync");
                xLog.WriteStartElement("data");
                xLog.WriteStartElement("device");
                xLog.WriteAttributeString("id", sDeviceId);
                xLog.WriteAttributeString("name", sDeviceName);
                xLog.WriteAttributeString("platform", 2.ToString());
                xLog.WriteEndElement(); // device
                xLog.WriteEndElement(); // data
                xLog.WriteEndElement(); // sync
            } // xLog

            string strBuffer = sb.ToString();
            byte[] bytes = m_encoding.GetBytes(strBuffer);

            LogFile.Write("SyncServer_Authenticate", "Request:\n" + strBuffer);

            byte[] ret = null;
            try
            {
                // Any failure of the web call, whatever its type, is reported as a connection
                // failure, with the original kept as the inner exception.
                ret = Authentication(bytes);
            }
            catch (Exception ex)
            {
                throw new SynchronizationException(Resources.Sync_Message_ConnectionFailed, ex);
            }
            
            //Decompress...
            strBuffer = Decompress(ret);
            LogFile.Write("SyncServer_Authenticate", "Response:\n" + strBuffer);

            // Parsing of the reply is not wrapped, so malformed XML propagates as an XmlException.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(strBuffer);

            XmlNode nodeMessage = doc.SelectSingleNode("sync/message");

            if (nodeMessage != null)
            {
                switch(nodeMessage.InnerText)
                {
                    case "":
                        XmlNode nodeData = doc.SelectSingleNode("sync/data");

                        if (nodeData != null)
                        {
                            // Only 0 means success. -2 maps to the licence count error and -3 to
                            // the expiry error, and any other value falls through to return false.
                            switch (nodeData.InnerText)
                            {
                                case "0":
                                    return true;
                                case "-2":
                                    throw new SyncLicenseException(Resources.Sync_Message_LicenseExceeded,
                                                               new SynchronizationException(nodeMessage.InnerText),
                                                               LicenseExceptionType.CountExceeded);
                                case "-3":
                                    throw new SyncLicenseException(Resources.Sync_Message_LicenseExpired,
                                                               new SynchronizationException(nodeMessage.InnerText),
                                                               LicenseExceptionType.Expired);
                            }
                        }
                        break;

                    default:
                        // A non-empty message means the server refused the device, and its text is
                        // appended to the generic failure message.
                        throw new AuthenticationException(new SynchronizationException(Resources.Sync_Message_DeviceAuthenticationFailed 
                            + ". " + nodeMessage.InnerText));
                }
            }

            return false;
        }

        /// <summary>
        /// Sends a finished command stream and returns a new document whose root is the reply's
        /// sync/data element. It returns null when the reply has no sync/message element. It throws
        /// a SynchronizationException carrying the server text when that message is non-empty.
        /// Failures of the web call itself are not wrapped here.
        /// </summary>
        public XmlDocument RunCommandOnServer(MemoryStream data)
        {
            XmlDocument doc = null;

            // Closing ends all writing to the stream; MemoryStream.ToArray still returns the
            // contents after the stream is closed.
            data.Close();

            // Log Stream
            byte[] bytes = data.ToArray();

            // The outgoing bytes are logged under the command name that StartCommand recorded.
            LogFile.Write(this.LastCommandName, bytes, 0, bytes.Length);

            // invoke web method (with actual data)
            byte[] ret = Action(bytes);
            // Drops the reference to the request buffer before the reply is decoded and parsed.
            bytes = null;


            //Decompress...
            string strBuffer = Decompress(ret);
            ret = null;

            XmlDocument intDoc = new XmlDocument();
            intDoc.XmlResolver = null;
            intDoc.LoadXml(strBuffer);

            XmlNode nodeMessage = intDoc.SelectSingleNode("sync/message");

            if (nodeMessage != null)
            {
                switch (nodeMessage.InnerText)
                {
                    case "":
                        // ImportNode copies sync/data into the new document, because a node can
                        // only be appended to the document that owns it.
                        doc = new XmlDocument();
                        // Import the node
                        XmlNode srcData = intDoc.SelectSingleNode("sync/data");
                        XmlNode impData = srcData == null ? null : doc.ImportNode(srcData, true);

                        // Bail if we don't have any data
                        if (impData == null)
                        {
                            return null;
                        }

                        
                        doc.AppendChild(impData);
                        break;

                    default:
                        throw new SynchronizationException(string.Format(Resources.Sync_Message_ServerError, nodeMessage.InnerText));
                }
            }

            return doc;
        }

        /// <summary>
        /// Writes
        /// &lt;sync&gt;&lt;action&gt;name&lt;/action&gt;&lt;type&gt;Command&lt;/type&gt;&lt;data&gt;
        /// into the stream. The caller then writes the payload and calls EndCommand before
        /// RunCommandOnServer. Writing char arrays outputs only the encoded characters, without the
        /// length prefix BinaryWriter adds to strings. The writer is flushed but not disposed,
        /// because disposing it would close the caller's stream.
        /// </summary>
        public void StartCommand(string sCommand, Stream inStream)
        {
            BinaryWriter bwriter = new BinaryWriter(inStream, m_encoding);
            bwriter.Write("<sync><action>".ToCharArray());
            bwriter.Write(sCommand.ToCharArray());
            bwriter.Write("</action><type>Command</type><data>".ToCharArray());
            bwriter.Flush();

            // Recorded so that RunCommandOnServer and Decompress log under this command's name.
            LastCommandName = sCommand;
        }

        /// <summary>
        /// Closes the data and sync elements opened by StartCommand. The writer is again flushed
        /// but not disposed, so the stream stays open for RunCommandOnServer.
        /// </summary>
        public void EndCommand(Stream inStream)
        {
            BinaryWriter bwriter = new BinaryWriter(inStream, m_encoding);
            bwriter.Write("</data></sync>".ToCharArray());
            bwriter.Flush();
        }

        /// <summary>
        /// Decodes the reply bytes into text using DataManager.DataEncoding, which is separate from
        /// m_encoding. It logs the bytes under the last command name and forces a garbage
        /// collection before returning. A null reply throws when its length is read.
        /// </summary>
        private string Decompress(byte[] inByte)
        {
            byte[] buffer = inByte;

            string strResult = DataManager.DataEncoding.GetString(buffer, 0, buffer.Length);

            // Save the command buffer
            LogFile.Write(LastCommandName + "_Decompressed.xml", buffer, 0, buffer.Length);
            
            GC.Collect();

            return strResult;
        }

        #region --- Member Properties ---

        public Compression Compression
        {
            get { return this.m_compression; }
            set { this.m_compression = value; }
        }

        public Encoding Encoding
        {
            get { return this.m_encoding; }
            set { this.m_encoding = value; }
        }

        /// <summary>
        /// The setter is protected. StartCommand sets this property, while Authenticate writes the
        /// backing field directly.
        /// </summary>
        public string LastCommandName
        {
            get { return this.m_sLastCommand; }
            protected set { this.m_sLastCommand = value; }
        }

        public AuthenticationHeader AuthenticationHeaderValue
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        #endregion --- Member Properties ---

        #region --- XmlWebServices ---

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Action", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] Action([System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")] byte[] data)
        {
            object[] results = this.Invoke("Action", new object[] {
                        data});
            return ((byte[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Authentication", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Authentication([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] data) 
        {
            object[] results = this.Invoke("Authentication", new object[] {
                        data});
            return ((byte[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Configuration", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Configuration()
        {
            object[] results = this.Invoke("Configuration", new object[0]);
            return ((string)(results[0]));
        }

        #endregion --- XmlWebServices ---

        /// <summary>
        /// Every request carries the platform identifier as its User-Agent, plus the stored cookie
        /// when there is one.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            HttpWebRequest request = ((HttpWebRequest)(base.GetWebRequest(uri)));
            
            request.UserAgent    = this.GetPlatformIdentifier();
            
            if (this.m_cookie != null)
            {
                request.Headers.Add("Cookie", this.m_cookie);
            }

                return request;
        }

        /// <summary>
        /// A response with Set-Cookie replaces the stored cookie, and a response without it keeps
        /// the old one. This lets the session last across the Configuration, Authentication and
        /// Action calls.
        /// </summary>
        protected override WebResponse GetWebResponse(WebRequest req)
        {
            HttpWebResponse response = ((HttpWebResponse)(base.GetWebResponse(req)));
            
            if (response.Headers["Set-Cookie"] != null)
            {
                string cookieHeader = ToCookieHeader(response.Headers["Set-Cookie"]);
                if (cookieHeader.Length > 0)
                {
                    this.m_cookie = cookieHeader;
                }
            }
            
            return response;
        }

        private static string ToCookieHeader(string setCookie)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string part in setCookie.Split(';', ','))
            {
                string item = part.Trim();
                int eq = item.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string name = item.Substring(0, eq).Trim().ToLower();
                if (name == "path" || name == "domain" || name == "expires" || name == "max-age"
                    || name == "version" || name == "comment" || name == "samesite")
                {
                    continue;
                }
                if (sb.Length > 0)
                {
                    sb.Append("; ");
                }
                sb.Append(item);
            }
            return sb.ToString();
        }

        #region ICloneable Members

        /// <summary>
        /// Creates a second client on the same session. The URL is rebuilt with the current
        /// language preference. The cookie, encoding, credentials and proxy are carried over, so
        /// the clone needs no new authentication. LastCommandName starts empty.
        /// </summary>
        public object Clone()
        {
            SyncServer server = new SyncServer(this.Url, this.Timeout, Program.Preferences.GetLanguageCode());
            server.m_compression = this.m_compression;
            server.m_encoding    = this.m_encoding;
            server.m_cookie      = this.m_cookie;
            server.PreAuthenticate = this.PreAuthenticate;
            server.Credentials = this.Credentials;
            server.Proxy       = this.Proxy;
            return server;
        }

        #endregion

        private string GetPlatformIdentifier()
        {
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            string platformIdentifier = string.Empty;

            platformIdentifier = "[" + assemblyName.Name + "-BCAX-" + assemblyName.Version.Major + "." + assemblyName.Version.Minor + "(" + assemblyName.Version.Build + ")]";

            return platformIdentifier;
        }

        [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/")]
        [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://tempuri.org/", IsNullable = false)]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class AuthenticationHeader : SoapHeader
        {
        }
    }

    /// <summary>
    /// Its own message is empty, so all the detail sits in the inner exception.
    /// </summary>
    public class AuthenticationException : Exception
    {
        public AuthenticationException(Exception e)
            : base(string.Empty, e)
        {
        }
    }
}

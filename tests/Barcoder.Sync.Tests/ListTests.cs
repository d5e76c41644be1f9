/*
 * The controller's task lists against a server that answers every command, as SyncServer calls it
 * over SOAP: a full synchronisation (the memory check, the upload of a changed resource and a scan,
 * the manifests, the folders, types, resources in batches, procurement lines, templates and
 * permissions, each reply compressed in chunks and stored through DataManager, with progress), then
 * a delta download cancelled after its manifest. The endpoint builds each reply from the request it
 * gets, as the server's commands do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using Brareza.Barcoder;
using Brareza.Barcoder.Properties;
using Brareza.Barcoder.Synchronization;
using FenriNor.Data.Synchronization;
using FenriNor.Scanning;
using Xunit;
using TestClient = Barcoder.Data.Tests.TestClient;

namespace Barcoder.Sync.Tests
{
    /// <summary>
    /// Runs SyncController against an in-process HTTP endpoint whose replies come from Answer. The
    /// first run is a full upload and download. The second, a download only, is cancelled from the
    /// endpoint thread once the delta manifest is requested.
    /// </summary>
    public class ListTests
    {
        /// <summary>
        /// Fresh guids for each test process, kept static so the static Answer and Resource methods
        /// can put the same ids into replies that the test later asserts on.
        /// </summary>
        static readonly Guid Folder = Guid.NewGuid(), Type = Guid.NewGuid(), Order = Guid.NewGuid(), Template = Guid.NewGuid();
        static readonly Guid Changed = Guid.NewGuid(), First = Guid.NewGuid(), Second = Guid.NewGuid();

        [Fact]
        public void AFullRunStoresWhatTheServerSendsAndADeltaRunStopsWhenCancelled()
        {
            using (TestClient client = new TestClient())
            using (Endpoint server = new Endpoint(Answer))
            {
                // Stores a resource, logs it as changed and writes a location audit for it, so the
                // upload stage has a resource and an audit to send.
                client.Data.StoreResources(TestClient.Xml("<rs>" + Resource(Changed) + "</rs>"));
                ChangeLog.LogItemChanged(client.Connection, "Resource", Changed, ChangeType.Changed);
                client.Data.WriteLocationAuditItem("L-1", ScannerType.Barcode, Folder, Changed);
                // Points the sync server setting at the endpoint's address, so SyncServer's SOAP
                // calls go to this listener.
                Program.ConfigurationManager.AppSettings[SyncController.SETTING_SYNC_SERVER_NAME] = server.Address;
                SyncController controller = ServerTests.BehindTheLicenceRequest();
                controller.UploadProfile = Program.Profile;
                controller.DownloadProfile = new Profile { Name = "Field staff", ProfileId = Guid.NewGuid(), ServerName = server.Address };
                controller.UploadBatchSize = 50;
                // With a batch size of 1, the two resources in the manifest are fetched one per
                // call. This is why GetResources appears twice in the expected actions.
                controller.DownloadBatchSize = 1;
                List<SyncProgressChangedEventArgs> progress = new List<SyncProgressChangedEventArgs>();
                controller.DownloadProgressChanged += (sender, e) => progress.Add(e);

                Assert.True(controller.Synchronize());

                // The endpoint records each action in the order it arrives, so this checks both
                // which commands the controller sent and their sequence.
                Assert.Equal(new[] { "CheckDeviceMemory", "UploadResources", "UploadLocationAudit", "UploadComplete", "GetResourceManifest", "GetProcurementManifest",
                    "GetTemplateManifest", "GetFolders", "GetResourceTypes", "GetResources", "GetResources", "GetProcurementLineItems", "GetTemplates", "GetPermissions" }, server.Actions);
                // Only First and Second are expected, so the Changed resource stored before the
                // run is not among the device's resources afterwards.
                Assert.Equal(new[] { First, Second }.OrderBy(id => id), client.Data.GetAllResourcesOnDevice().OrderBy(id => id));
                Assert.Empty(client.Data.GetIdsFromTable(DataManager.LOCATION_AUDIT_TABLE));
                Assert.Equal(Folder, client.Data.GetRootFolder().Rows[0]["Id"]);
                Assert.Equal("Computer", client.Data.GetResourceTypeName(Type));
                // The permissions reply holds an allow element for AllowCreate and a
                // SystemNumber/BarcodeToSystemNumber autopopulate element. These are expected to
                // become these two permission guids.
                Assert.Equal(new[] { Profile.AllowCreate, Profile.AutoPopulateSystemNumberFromBarcodeId }, Program.Profile.Permissions);
                Assert.Equal(controller.DownloadProfile.ProfileId, Program.Profile.ProfileId);
                SyncProgressChangedEventArgs last = progress.Last();
                // The last two progress events are both expected to report Position equal to
                // Length.
                Assert.Equal(new[] { last.Length, last.Length }, new[] { last.Position, progress[progress.Count - 2].Position });

                // The same profile on the same server again: a delta, cancelled once its manifest
                // is in, which keeps the resources and acknowledges the cancel.
                server.Actions.Clear();
                // OnAction runs on the endpoint's thread before the reply is built. Cancel is
                // therefore requested while the delta manifest request is still being answered.
                server.OnAction = action => { if (action == "GetResourceDeltaManifest") controller.Cancel(); };
                bool acknowledged = false;
                controller.CancelAcknowledged += (sender, e) => acknowledged = true;
                // The cancelled download is still expected to return true, with CancelAcknowledged
                // raised.
                Assert.True(controller.Synchronize(SyncOperations.Download));
                Assert.True(acknowledged);
                Assert.Equal(new[] { "CheckDeviceMemory", "SetResourceManifest", "GetResourceDeltaManifest" }, server.Actions);
                Assert.Equal(2, client.Data.GetAllResourcesOnDevice().Count);
                // After the cancel, the last progress event is expected to carry Position -1 and
                // Length 1.
                Assert.Equal(new[] { -1, 1 }, new[] { progress.Last().Position, progress.Last().Length });
                controller.CloseConnection();
            }
        }

        // The server's side: each command's reply, chunked where the server chunks it, from the
        // guids the request names.
        static string Answer(string action, XmlNode data)
        {
            // Selects the guid attributes at the XPath in the request and formats each one into
            // the template, concatenating the results. For example, a request naming two rt guids
            // gets two rt elements back, one per guid.
            Func<string, string, string> each = (path, format) => string.Concat(data.SelectNodes(path).Cast<XmlAttribute>().Select(guid => string.Format(format, guid.Value)));
            switch (action)
            {
                case "CheckDeviceMemory":
                case "UploadComplete":
                case "SetResourceManifest":
                    return "true";
                case "UploadResources":
                case "UploadLocationAudit":
                    // The upload data arrives as base64 of compressed UTF-8 text. Each of these
                    // two commands answers "true" only when the decoded text contains Changed's
                    // guid.
                    return Decode(data.InnerText).Contains(Changed.ToString()) ? "true" : "false";
                case "GetResourceManifest":
                case "GetResourceDeltaManifest":
                    // The full and delta manifests are the same reply: two resources under Type,
                    // with state "" and "m".
                    return TestClient.Pack("<rs><t guid=\"" + Type + "\"><r guid=\"" + First + "\" state=\"\"/><r guid=\"" + Second + "\" state=\"m\"/></t></rs>");
                case "GetProcurementManifest":
                    return TestClient.Pack("<p><t guid=\"" + ResourceType.PurchaseOrder + "\"><l guid=\"" + Order + "\"/></t></p>");
                case "GetTemplateManifest":
                    return TestClient.Pack("<ts><t guid=\"" + Template + "\"/></ts>");
                case "GetFolders":
                    return TestClient.Pack("<fs><f name=\"All\" guid=\"" + Folder + "\" prnt=\"\"/></fs>");
                case "GetResourceTypes":
                    return TestClient.Pack("<rts>" + each("rts/rt/@guid", "<rt guid=\"{0}\" name=\"Computer\" fldr=\"" + Folder + "\" prnt=\"\" lft=\"1\" rgt=\"2\" crt=\"True\" bid=\"\"><xml>"
                        + TestClient.Pack("<rt/>") + "</xml><xpd>" + TestClient.Pack("<xpd/>") + "</xpd></rt>") + "</rts>");
                case "GetResources":
                    // Answers with one full resource row for each guid the request names, so the
                    // stored resources are exactly the ones that were asked for.
                    return TestClient.Pack("<rs>" + string.Concat(data.SelectNodes("rs/r/@guid").Cast<XmlAttribute>().Select(guid => Resource(new Guid(guid.Value)))) + "</rs>");
                case "GetProcurementLineItems":
                    // One procurement line for each requested guid, which goes into c1, while c0
                    // and c9 carry First and Type.
                    return TestClient.Pack("<ls>" + each("ls/l/@guid", "<l c0=\"" + First + "\" c1=\"{0}\" c2=\"2\" c3=\"0\" c4=\"\" c5=\"\" c6=\"\" c7=\"Laptop\" c8=\"\" c9=\"" + Type
                        + "\" c10=\"\" c11=\"\" c12=\"\" c13=\"\" c14=\"\" c15=\"\" c16=\"\" c17=\"\" c18=\"\" c19=\"\"/>") + "</ls>");
                case "GetTemplates":
                    return TestClient.Pack("<ts>" + each("ts/t/@guid", "<t guid=\"{0}\" name=\"Move\" grp=\"eb4ab1bf-251f-4963-8fa1-ab59709a4bbd\" ord=\"1\"><xml/><xpd>"
                        + TestClient.Pack("<xpd/>") + "</xpd></t>") + "</ts>");
                case "GetPermissions":
                    return "<permissions><allow guid=\"" + Profile.AllowCreate + "\"/><autopopulate field=\"SystemNumber\" value=\"BarcodeToSystemNumber\"/></permissions>";
            }
            // Any command without a case throws NotImplementedException carrying the action name.
            throw new NotImplementedException(action);
        }

        /// <summary>
        /// Builds a resource row whose attributes give the name, the type and a barcode of "B-"
        /// plus the id, and whose content is the packed inner resource XML.
        /// </summary>
        static string Resource(Guid id)
        {
            return "<r guid=\"" + id + "\" name=\"Laptop\" type=\"" + Type + "\" bc=\"B-" + id + "\" sys=\"\" ser=\"\" loc=\"\" own=\"\" md5=\"\">"
                + TestClient.Pack("<r guid=\"" + id + "\" state=\"\"><name>Laptop</name><dcs/><as/></r>") + "</r>";
        }

        /// <summary>
        /// Reverses the client's encoding of uploaded data: base64, then DataManager.Decompress,
        /// then UTF-8 text.
        /// </summary>
        static string Decode(string chunk)
        {
            byte[] data = DataManager.Decompress(Convert.FromBase64String(chunk));
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// The sync service's SOAP methods on a local port: Configuration, Authentication (the
        /// device is valid) and Action, which frames the command's reply as the server's
        /// XmlOutputStandard does.
        /// </summary>
        sealed class Endpoint : IDisposable
        {
            /// <summary>
            /// Receives SOAP posts on the loopback prefix built in the constructor; Dispose closes
            /// it, which ends Serve.
            /// </summary>
            readonly HttpListener m_listener = new HttpListener();
            readonly Func<string, XmlNode, string> m_answer;
            /// <summary>
            /// Written on the Serve thread under a lock on the list itself, and read by the test
            /// thread.
            /// </summary>
            public readonly List<string> Actions = new List<string>();
            public readonly string Address;
            /// <summary>
            /// Defaults to doing nothing; the test replaces it for the cancelled run.
            /// </summary>
            public Action<string> OnAction = action => { };

            public Endpoint(Func<string, XmlNode, string> answer)
            {
                // Binding port 0 lets the OS choose a free port. The TcpListener is stopped so
                // that HttpListener can claim that same port.
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Address = "127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                m_answer = answer;
                m_listener.Prefixes.Add("http://" + Address + "/");
                m_listener.Start();
                // A background thread, so a Serve loop blocked in GetContext does not keep the
                // test process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                m_listener.Close();
            }

            void Serve()
            {
                while (m_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose has closed the listener; returning here ends
                    // the thread.
                    try { context = m_listener.GetContext(); }
                    catch (Exception) { return; }
                    XmlDocument soap = new XmlDocument();
                    soap.Load(context.Request.InputStream);
                    // Takes the first element inside the SOAP Body whatever its namespace prefix.
                    // Its local name is the SOAP method called.
                    XmlNode call = soap.SelectSingleNode("//*[local-name()='Body']/*");
                    string result;
                    // Configuration is answered with a plain framed message in which both data
                    // tags become configuration tags. It is XML-escaped because it is sent as the
                    // text of the Result element.
                    if (call.LocalName == "Configuration")
                        result = SecurityElement.Escape(Frame("<encryption/><compression/><encoding>UTF8Encoding</encoding>").Replace("data>", "configuration>"));
                    else
                    {
                        XmlDocument request = new XmlDocument();
                        // Every other call carries base64 UTF-8 XML. Calls other than Action, such
                        // as Authentication, get "0" in the frame.
                        request.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(call.InnerText)));
                        string content = "0";
                        if (call.LocalName == "Action")
                        {
                            string action = request.SelectSingleNode("sync/action").InnerText;
                            lock (Actions)
                                Actions.Add(action);
                            OnAction(action);
                            content = m_answer(action, request.SelectSingleNode("sync/data"));
                        }
                        // The framed reply goes back in the same base64 UTF-8 form the request
                        // arrived in.
                        result = Convert.ToBase64String(Encoding.UTF8.GetBytes(Frame(content)));
                    }
                    // Builds the response by hand as MethodResponse/MethodResult in the
                    // tempuri.org namespace, the names SOAP clients expect for a method.
                    byte[] reply = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                        + call.LocalName + "Response xmlns=\"http://tempuri.org/\"><" + call.LocalName + "Result>" + result + "</" + call.LocalName + "Result></" + call.LocalName
                        + "Response></soap:Body></soap:Envelope>");
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            }

            /// <summary>
            /// Wraps content in the sync/message/data shape, with an empty message, that the client
            /// reads every reply from.
            /// </summary>
            static string Frame(string content)
            {
                return "<sync><message></message><data>" + content + "</data></sync>";
            }
        }
    }
}

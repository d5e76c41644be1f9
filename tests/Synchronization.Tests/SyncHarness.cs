/*
 * What the synchronization tests run the commands with: a device's session, the dispatch the web
 * service's Action makes (the action's command from the factory, run on the request, its output
 * framed with XmlOutputStandard, a failure framed as the message) and, in front of it, a local
 * HTTP endpoint answering the client's SOAP Action call, so the client's own SyncServer sends the
 * request and reads the reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using ValmeVel.Barcode.Synchronization;
using ValmeVel.Barcode.Synchronization.Command;

namespace Synchronization.Tests
{
    public static class SyncHarness
    {
        public static MinimalDictionary Session()
        {
            var session = new MinimalDictionary();
            session["deviceId"] = "S-1-5-21-7";
            session["deviceName"] = "device7";
            return session;
        }

        /// <summary>
        /// The command of the action, run on &lt;sync&gt;&lt;action/&gt;&lt;type/&gt;&lt;data/&gt;&lt;/sync&gt;; gives its output.
        /// </summary>
        public static string Run(string action, string data, IMinimalDictionary session)
        {
            var request = new XmlDocument();
            request.LoadXml("<sync><action>" + action + "</action><type>Command</type><data>" + data + "</data></sync>");
            var context = new CommandContext { InXmlDocument = request, User = "DOMAIN\\operator", SessionValues = session, ApplicationValues = new MinimalDictionary() };
            ISynchronizationCommand command = SyncCommandFactory.GetCommand((SyncCommandFactory.Commands)Enum.Parse(typeof(SyncCommandFactory.Commands), action));
            command.Initialize(context);
            command.Execute();
            command.Uninitialize();
            return context.OutXml;
        }

        /// <summary>
        /// The framed reply of a request, as the web service's Action gives it.
        /// </summary>
        public static string Reply(byte[] requestBytes, IMinimalDictionary session)
        {
            try
            {
                var request = new XmlDocument();
                request.LoadXml(Encoding.UTF8.GetString(requestBytes));
                return XmlOutputStandard.XmlFormatDataOut(Run(request.SelectSingleNode("sync/action").InnerXml, request.SelectSingleNode("sync/data").InnerXml, session), "");
            }
            catch (Exception e)
            {
                return XmlOutputStandard.XmlFormatDataOut(string.Empty, e.Message);
            }
        }

        /// <summary>
        /// Sends the action with its data through the client's SyncServer to a local endpoint that
        /// answers with Reply; gives what the client's RunCommandOnServer returns.
        /// </summary>
        public static XmlDocument SendFromClient(string action, string data, IMinimalDictionary session)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var answering = new Thread(() =>
            {
                HttpListenerContext call = listener.GetContext();
                var envelope = new XmlDocument();
                envelope.Load(call.Request.InputStream);
                var ns = new XmlNamespaceManager(envelope.NameTable);
                ns.AddNamespace("t", "http://tempuri.org/");
                byte[] request = Convert.FromBase64String(envelope.SelectSingleNode("//t:Action/t:data", ns).InnerText);
                string reply = Convert.ToBase64String(Encoding.UTF8.GetBytes(Reply(request, session)));
                byte[] body = Encoding.UTF8.GetBytes(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                    "<ActionResponse xmlns=\"http://tempuri.org/\"><ActionResult>" + reply + "</ActionResult></ActionResponse></soap:Body></soap:Envelope>");
                call.Response.ContentType = "text/xml; charset=utf-8";
                call.Response.ContentLength64 = body.Length;
                call.Response.OutputStream.Write(body, 0, body.Length);
                call.Response.Close();
            });
            answering.Start();
            try
            {
                Type syncServer = typeof(Brareza.Barcoder.DataManager).Assembly.GetType("Brareza.Barcoder.Synchronization.SyncServer");
                object client = Activator.CreateInstance(syncServer, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { "http://127.0.0.1:" + port + "/Synchronization.asmx", 10000, "en-US" }, null);
                syncServer.GetProperty("Encoding").SetValue(client, new UTF8Encoding(false));
                var stream = new MemoryStream();
                syncServer.GetMethod("StartCommand").Invoke(client, new object[] { action, stream });
                byte[] payload = Encoding.UTF8.GetBytes(data);
                stream.Write(payload, 0, payload.Length);
                syncServer.GetMethod("EndCommand").Invoke(client, new object[] { stream });
                try
                {
                    return (XmlDocument)syncServer.GetMethod("RunCommandOnServer").Invoke(client, new object[] { stream });
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
            finally
            {
                answering.Join(10000);
                listener.Close();
            }
        }
    }
}

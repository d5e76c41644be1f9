/*
 * The web application as the README starts it: ValmeVel/server/start (nginx and
 * fastcgi-mono-server4 on 127.0.0.1, on ports of their own here), stopped when the tests end; and
 * the requests a browser or the handheld client sends it: a page GET with a cookie session, a
 * SOAP 1.1 call; and what the platform's event log gained since the start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace WebApplication.Tests
{
    public class ServerFixture : IDisposable
    {
        public const string Port = "18080";
        public static readonly string Root = "http://127.0.0.1:" + Port + "/Brareza/BarcodeEssentials/";

        private readonly string start;
        private static long logStart;

        public ServerFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Barcoder.slnx")))
                dir = Path.GetDirectoryName(dir);
            start = Path.Combine(dir, "ValmeVel", "server", "start");
            logStart = File.Exists(Brareza.NS.Logging.EventLog.LogFile) ? new FileInfo(Brareza.NS.Logging.EventLog.LogFile).Length : 0;
            Run(string.Empty);
        }

        private void Run(string argument)
        {
            var info = new ProcessStartInfo("bash", "\"" + start + "\" " + argument) { UseShellExecute = false };
            info.EnvironmentVariables["PORT"] = Port;
            info.EnvironmentVariables["FCGI_PORT"] = "19000";
            info.EnvironmentVariables["RUN_DIR"] = Path.Combine(Path.GetTempPath(), "barcode-server-tests");
            info.EnvironmentVariables["NO_BUILD"] = "1";
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                if (argument.Length == 0 && process.ExitCode != 0)
                    throw new InvalidOperationException("The server did not start.");
            }
        }

        public void Dispose()
        {
            Run("stop");
        }

        /// <summary>
        /// The lines the server wrote to the platform's event log since it started.
        /// </summary>
        public static string Log()
        {
            using (var stream = new FileStream(Brareza.NS.Logging.EventLog.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(logStart, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// The page's HTML, following redirects; cookies keep the session across calls.
        /// </summary>
        public static string Get(string path, CookieContainer cookies)
        {
            var request = (HttpWebRequest)WebRequest.Create(Root + path);
            request.CookieContainer = cookies;
            request.Timeout = 300000;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The page's HTML after a form post of the url-encoded fields.
        /// </summary>
        public static string Post(string path, CookieContainer cookies, string form)
        {
            var request = (HttpWebRequest)WebRequest.Create(Root + path);
            request.Method = "POST";
            request.CookieContainer = cookies;
            request.Timeout = 300000;
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.ASCII.GetBytes(form);
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The body element of a SOAP 1.1 call's response.
        /// </summary>
        public static XmlElement Soap(string path, string ns, string method, string parameters, CookieContainer cookies)
        {
            var request = (HttpWebRequest)WebRequest.Create(Root + path);
            request.Method = "POST";
            request.CookieContainer = cookies;
            request.Timeout = 300000;
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + ns + (ns.EndsWith("/") ? "" : "/") + method + "\"");
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                + method + " xmlns=\"" + ns + "\">" + parameters + "</" + method + "></soap:Body></soap:Envelope>");
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            var envelope = new XmlDocument();
            using (var response = (HttpWebResponse)request.GetResponse())
                envelope.Load(response.GetResponseStream());
            return (XmlElement)envelope.DocumentElement.FirstChild.FirstChild;
        }
    }
}

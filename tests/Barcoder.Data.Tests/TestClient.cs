/*
 * The client's start behind the licence check: what Program.InitAndStart does up to the data
 * store and the profile, with the configuration manager, whose constructor holds the framework
 * licence check, made without its constructor. The data device is a folder of its own, chosen in
 * the settings as a user would choose one; it is deleted with the client.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Brareza.Barcoder;
using Brareza.Barcoder.Synchronization;
using FenriNor.Configuration;
using FenriNor.Forms.Application;
using Xunit;

namespace Barcoder.Data.Tests
{
    internal sealed class TestClient : IDisposable
    {
        public const string UserName = @"CORP\tester";
        // One host for the test run, as the page holds one: a host's Dispose (also from its
        // finalizer) shuts the program down.
        private static readonly ProgramHost s_host = new ProgramHost();
        public readonly string Device;
        public readonly string DataFile;

        public TestClient()
        {
            Device = Path.Combine(Path.GetTempPath(), "barcoder-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Device);
            DataFile = Path.Combine(Device, "Data", "Barcoder_CORP_tester.sdf");
            File.WriteAllText(Path.Combine(Device, "config.xml"), "<configuration><appSettings>"
                + "<add key=\"DataDevice\" value=\"" + Device + "\"/><add key=\"DataPath\" value=\"Data\"/></appSettings></configuration>");
            Start();
        }

        public DataManager Data
        {
            get { return Program.DataManager; }
        }

        public SqlCeConnection Connection
        {
            get { return Data.CreateCommand("").Connection; }
        }

        /// <summary>
        /// InitAndStart's steps from the managers to the profile.
        /// </summary>
        public void Start()
        {
            s_host.UserName = UserName;
            SetStatic("s_appManager", new FormsApplicationManager(s_host, Program.Name));
            SetStatic("s_ProgramHost", s_host);
            SetStatic("s_configManager", Configuration(Path.Combine(Device, "config.xml")));
            SetStatic("s_preferences", new Preferences());
            SetStatic("s_profile", null);
            SetStatic("s_dataManager", new DataManager());
            Call("InitializeConfigurationSettings");
            Program.Preferences.Load();
            Assert.True((bool)Call("InitializeDataStore"));
            Program.RefreshProfile();
        }

        public void Dispose()
        {
            Program.DataManager.Dispose();
            Directory.Delete(Device, true);
        }

        // Hands the XML of one reply chunk to a download task as the server sends it: compressed,
        // Base64 in the reply's data element.
        public static void Download(ChunkedBatchedDownloadTask task, string xml)
        {
            XmlDocument reply = new XmlDocument();
            reply.LoadXml("<data>" + Pack(xml) + "</data>");
            typeof(ChunkedBatchedDownloadTask).GetMethod("StoreBatch", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(task, new object[] { reply });
        }

        public static string Pack(string xml)
        {
            return Convert.ToBase64String(DataManager.Compress(Encoding.UTF8.GetBytes(xml)));
        }

        public static XmlDocument Xml(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        private static ConfigurationManager Configuration(string fileName)
        {
            ConfigurationManager manager = (ConfigurationManager)FormatterServices.GetUninitializedObject(typeof(ConfigurationManager));
            Action<string, object> set = (name, value) => typeof(ConfigurationManager)
                .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, value);
            set("m_fileName", fileName);
            set("m_synclock", new object());
            set("m_appSettings", new NameValueCollection());
            set("m_xmlConfiguration", new XmlDocument());
            return manager;
        }

        private static void SetStatic(string name, object value)
        {
            typeof(Program).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        private static object Call(string name)
        {
            return typeof(Program).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }
    }
}

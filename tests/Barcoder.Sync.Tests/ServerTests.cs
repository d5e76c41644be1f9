/*
 * The client's synchronisation against the running server (ValmeVel/server/start, started here
 * when nothing answers): the licence request of the login and of a run, which ends at the server's database, and,
 * begun behind the device licence request, the upload and download task lists sent through
 * SyncServer, each command answered by the server and its failure at the platform database
 * reported as the client's code reports it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Data.SqlServerCe;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Brareza.Barcoder;
using Brareza.Barcoder.Properties;
using Brareza.Barcoder.Synchronization;
using FenriNor;
using FenriNor.Data.Synchronization;
using FenriNor.Scanning;
using Xunit;
using ScreenClient = Barcoder.Screens.Tests.TestClient;

namespace Barcoder.Sync.Tests
{
    public class ServerTests : IClassFixture<ServerTests.Server>
    {
        public const string Address = "127.0.0.1:8080";
        // What the platform's SqlClient says when no SQL Server answers.
        const string NoDatabase = "Snix_Connect";

        /// <summary>
        /// The server as its start command serves it; started (and stopped after) only when
        /// nothing answers yet.
        /// </summary>
        public sealed class Server : IDisposable
        {
            static readonly string Start = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../ValmeVel/server/start"));
            readonly bool m_started;

            public Server()
            {
                if (Answers())
                    return;
                Run("");
                m_started = true;
                Assert.True(Answers(), "the server did not start");
            }

            public void Dispose()
            {
                if (m_started)
                    Run("stop");
            }

            static bool Answers()
            {
                try
                {
                    WebRequest request = WebRequest.Create("http://" + Address + "/Brareza/BarcodeEssentials/Synchronization.asmx");
                    request.Timeout = 120000;
                    using (request.GetResponse())
                        return true;
                }
                catch (WebException)
                {
                    return false;
                }
            }

            static void Run(string argument)
            {
                ProcessStartInfo info = new ProcessStartInfo("bash", "\"" + Start + "\" " + argument) { UseShellExecute = false };
                if (File.Exists(Path.Combine(Path.GetDirectoryName(Start), "../web/bin/ValmeVel.dll")))
                    info.EnvironmentVariables["NO_BUILD"] = "1";
                using (Process process = Process.Start(info))
                    process.WaitForExit();
            }
        }

        [Fact]
        public void TheLoginAndARunReachTheServersLicenceServiceWhichEndsAtItsDatabase()
        {
            ScreenClient.Run(client =>
            {
                SyncTests.Controller();
                client.Host.Server = Address;
                client.Host.Password = "secret";
                client.Current.Manager.Enter(BarcodeState.STATE_SYNCHRONIZE);
                Assert.Equal(Address, client.Find<TextBox>("txtServer").Text);
                client.Find<TextBox>("txtPassword").Text = "secret";

                List<string> dialogs = Answer(() => ScreenClient.Click(client.Find<Button>("login")), client.Form, "/tmp/sync_login.png");

                Assert.Equal(new[] { Resources.SyncLogin_Error_ConnectionFailed }, dialogs);
                Assert.Equal(BarcodeState.STATE_SYNCHRONIZE, client.Current.Name);

                // The licence service answers with the fault of its database connection, which the
                // login shows as a failed connection and a run, on its worker, as an error with the
                // fault's text; the screen is ready for the next run when it ends.
                Program.SyncController.UploadProfile = Program.Profile;
                Program.SyncController.DownloadProfile = new Profile { Name = "Field staff", UserName = client.Host.UserName, Password = "secret", ServerName = Address };
                client.Current.Manager.Enter("SyncProgressState");
                Button sync = client.Find<Button>("mnuSync");
                dialogs = Answer(() =>
                {
                    ScreenClient.Click(sync);
                    Assert.Equal(Resources.SyncProgress_Caption_Cancel, sync.Text);
                    for (DateTime end = DateTime.Now.AddMinutes(2); sync.Text != Resources.SyncProgress_Caption_Sync && DateTime.Now < end; )
                        ScreenClient.Pump();
                }, null, null);
                Assert.StartsWith(Resources.Error_General + "\n", Assert.Single(dialogs));
                Assert.True(client.Find<ToolStripMenuItem>("mnuBack").Enabled);
                Assert.Equal("", client.Find<Label>("lblUploadPercent").Text);
            });
        }

        [Fact]
        public void TheUploadAndDownloadListsReachEachCommandAndEndAtTheServersDatabase()
        {
            ScreenClient.Run(client =>
            {
                Program.ConfigurationManager.AppSettings[SyncController.SETTING_SYNC_SERVER_NAME] = Address;
                DataManager data = Program.DataManager;
                SqlCeConnection connection = data.CreateCommand("").Connection;
                ChangeLog.LogItemChanged(connection, "Resource", ScreenClient.Laptop1, ChangeType.Changed);
                SyncController controller = BehindTheLicenceRequest();
                Program.Profile.ProfileId = Guid.NewGuid();
                controller.UploadProfile = Program.Profile;
                controller.DownloadProfile = new Profile { Name = "Field staff", ProfileId = Guid.NewGuid(), ServerName = Address, UserName = client.Host.UserName };
                controller.UploadBatchSize = 50;
                controller.DownloadBatchSize = 100;
                List<string> statuses = new List<string>();
                controller.UploadStatusChanged += (sender, e) => statuses.Add(e.StatusText);

                // The memory check fails on the server (its platform holds no profile item), which
                // the controller shows; so does the upload of the changed resource.
                Assert.Equal(new[] { Resources.Sync_Message_MemoryError }, Answer(() => ServerError(Record(() => controller.Synchronize(SyncOperations.Upload)), "Object reference not set"), null, null));
                Assert.Equal(new[] { Resources.Sync_Message_UploadInitialStatus, string.Format(Resources.Sync_Message_UploadResourceStatus, "Computer") }, statuses);
                List<SynchronizationTask> tasks = Field<List<SynchronizationTask>>(controller, "m_tasks");
                Assert.Equal(new[] { "UploadResourcesTask", "UploadAuditDataTask", "UploadAuditDataTask", "UploadAuditDataTask", "UploadCompleteTask" }, tasks.Select(task => task.GetType().Name));
                // The upload's completion needs the server's batch evaluation manager, which its
                // application start could not register: the manager's queue is in the database.
                ServerError(Record(() => tasks[4].Run()), "BatchEvaluationManager has not been registered");

                // Each audit, when it is the first thing to upload, ends at the database.
                ChangeLog.ClearLog(connection);
                Action<string, Action, string> audit = (table, write, error) =>
                {
                    write();
                    Answer(() => ServerError(Record(() => controller.Synchronize(SyncOperations.Upload)), error), null, null);
                    Assert.Single(data.GetIdsFromTable(table));
                    data.ClearDataFromTable(table);
                };
                audit(DataManager.LOCATION_AUDIT_TABLE, () => data.WriteLocationAuditItem("L-1", ScannerType.Barcode, ScreenClient.Warehouse, ScreenClient.Laptop1), NoDatabase);
                audit(DataManager.RFID_AUDIT_TABLE, () => data.WriteRfidAuditItem("R-1", ScannerType.Barcode, null, null), NoDatabase);
                // Its entity model reports the connection's failure under its own message.
                audit(DataManager.UNKNOWN_SCANID_TABLE, () => data.WriteUnknownScanId("X-1", ScannerType.Barcode), "Exception while saving unknown to Brareza DB");

                // A full download: the manifests fail on the server, whose platform holds no download
                // profile item.
                Answer(() => ServerError(Record(() => controller.Synchronize(SyncOperations.Download)), "Object reference not set"), null, null);
                tasks = Field<List<SynchronizationTask>>(controller, "m_tasks");
                Assert.Equal(new[] { "DownloadResourceManifestTask", "DownloadProcurementManifestTask", "DownloadTemplateManifestTask" }, tasks.Select(task => task.GetType().Name));
                foreach (SynchronizationTask task in tasks.Skip(1).ToList())
                    ServerError(Record(() => task.Run()), "Object reference not set");

                Dictionary<string, object> parameters = Field<Dictionary<string, object>>(controller, "m_parameters");
                ISyncServer server = Field<ISyncServer>(controller, "m_dataServer");
                parameters["DownloadManifest"] = Xml("<rs><t guid=\"" + ScreenClient.Computer + "\"><r guid=\"" + ScreenClient.Laptop1 + "\" state=\"m\"/></t></rs>");
                parameters["ProcurementManifest"] = Xml("<p><t guid=\"" + ResourceType.PurchaseOrder + "\"><l guid=\"" + Guid.NewGuid() + "\"/></t></p>");
                parameters["TemplateManifest"] = Xml("<ts><t guid=\"" + ScreenClient.Search + "\"/></ts>");
                // Each concurrent task on a pool of its own, as a run that got this far would have
                // no failed batch in its pool.
                Func<Func<SynchronizationTask>, Exception> run = task =>
                {
                    parameters["ThreadPool"] = new CustomThreadPool(3);
                    return Record(() => task().Run());
                };
                // Commands that look up the download profile fail on the server, whose platform holds
                // no profile item; a command that queries first ends at the database.
                ServerError(run(() => new DownloadFolderHierarchyTask(server, parameters)), "Object reference not set");
                ServerError(run(() => new DownloadResourceHierarchyTask(server, parameters)), "Failed to get Resource Types");
                ServerError(run(() => new DownloadResourcesTask(server, parameters, ScreenClient.Computer)), "Object reference not set");
                ServerError(run(() => new DownloadProcurementLineItemsTask(server, parameters, ResourceType.PurchaseOrder)), NoDatabase);
                // The templates' failure is reported as no templates being available.
                Exception templates = run(() => new DownloadTemplatesTask(server, parameters));
                Assert.IsType<SyncNoTemplatesAvailableException>(templates);
                ServerError(templates.InnerException, "Failed to get Available Templates");
                ServerError(run(() => new DownloadPermissionsTask(server, parameters)), "Object reference not set");
                controller.CloseConnection();
            });
        }

        /// <summary>
        /// Authenticate's steps after the device licence request, which the server refuses: the
        /// session on the sync service, the device in the parameters, the device's authentication.
        /// </summary>
        internal static SyncController BehindTheLicenceRequest()
        {
            SyncController controller = SyncTests.Controller();
            FenriNor.DeviceInfo.Initialize();
            typeof(SyncController).GetMethod("StartServer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, null);
            Dictionary<string, object> parameters = Field<Dictionary<string, object>>(controller, "m_parameters");
            parameters["DeviceId"] = FenriNor.DeviceInfo.Id;
            parameters["DeviceName"] = FenriNor.DeviceInfo.Name;
            Assert.True(Field<ISyncServer>(controller, "m_dataServer").Authenticate(Program.Host.UserName, "secret", FenriNor.DeviceInfo.Id, FenriNor.DeviceInfo.Name));
            return controller;
        }

        /// <summary>
        /// The server's error as SyncServer reports it: the server's message in the client's text.
        /// </summary>
        static void ServerError(Exception failure, string server)
        {
            Assert.IsType<SynchronizationException>(failure);
            string prefix = string.Format(Resources.Sync_Message_ServerError, "");
            Assert.StartsWith(prefix, failure.Message);
            Assert.Contains(server, failure.Message.Substring(prefix.Length));
        }

        static Exception Record(Action action)
        {
            try
            {
                action();
                return null;
            }
            catch (TargetInvocationException e)
            {
                return e.InnerException;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Runs the action on this thread and answers the message boxes it shows; gives their texts.
        /// The first box is captured, with the form behind it, when a screenshot path is given.
        /// </summary>
        static List<string> Answer(Action action, Form form, string screenshot)
        {
            List<string> texts = new List<string>();
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.GetType().Name == "MessageBoxForm" && open.Visible);
                    if (box == null)
                        return;
                    texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    if (screenshot != null && texts.Count == 1)
                        Capture(Rectangle.Union(form.Bounds, box.Bounds), screenshot);
                    box.Close();
                };
                timer.Start();
                action();
            }
            return texts;
        }

        static void Capture(Rectangle area, string path)
        {
            Application.DoEvents();
            using (Bitmap bitmap = new Bitmap(area.Width, area.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.CopyFromScreen(area.Location, Point.Empty, area.Size);
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        static XmlDocument Xml(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }
    }
}

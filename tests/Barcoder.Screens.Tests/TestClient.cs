/*
 * The client started behind the licence check, as Program.InitAndStart starts it after the check:
 * the configuration and scan managers, whose constructors hold the check, made without their
 * constructors; the data store made from the shipped blank database in a data device folder of its
 * own; the profile; the screens registered as InitAndStart registers them; the home screen run on
 * a ProgramHost shown in a form. The store is filled as a download fills it: asset types whose
 * view and edit screens record what they were opened with, two laptops (the second one's serial
 * number is the first one's barcode), a location, a user, a department, and a template in the View
 * group beside the search template. Everything runs on one UI thread, which the screens' deferred
 * commands need.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Brareza.Barcoder;
using FenriNor.Application;
using FenriNor.Configuration;
using FenriNor.Forms;
using FenriNor.Forms.Application;
using FenriNor.Scanning;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Barcoder.Screens.Tests
{
    /// <summary>
    /// The view and edit screens of the test types: they keep what they were opened with.
    /// </summary>
    public class OpenedState : FormWorkflowState
    {
        public object Data;

        protected override void Enter(StateEnterArgs args)
        {
            if (args.Reason == StateTransitionReason.Forward)
                Data = args.Data;
        }

        protected override void Leave(StateLeaveArgs args)
        {
        }

        public override bool Validate()
        {
            return true;
        }
    }

    public sealed class TestClient : IDisposable
    {
        public static readonly Guid Computer = new Guid("c0000000-0000-0000-0000-000000000001");
        public static readonly Guid Printer = new Guid("c0000000-0000-0000-0000-000000000002");
        public static readonly Guid Laptop1 = new Guid("a0000000-0000-0000-0000-000000000001");
        public static readonly Guid Laptop2 = new Guid("a0000000-0000-0000-0000-000000000002");
        public static readonly Guid Warehouse = new Guid("a0000000-0000-0000-0000-000000000003");
        public static readonly Guid Sales = new Guid("a0000000-0000-0000-0000-000000000004");
        public static readonly Guid AssetScan = new Guid("28ca6324-31a0-4a23-af32-faa24d6e0b19");
        public const string Search = "b40ee27d-7b25-4960-bc9e-4e44ac0965bb";

        private static readonly BlockingCollection<Action> s_work = new BlockingCollection<Action>();

        public readonly string Device;
        public readonly Form Form = new Form { Width = 420, Height = 480 };
        public readonly ProgramHost Host = new ProgramHost { Dock = DockStyle.Fill };
        private Exception m_error;

        static TestClient()
        {
            Thread thread = new Thread(() => { foreach (Action work in s_work.GetConsumingEnumerable()) work(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs a test body on the UI thread with a started client, and closes the client after.
        /// </summary>
        public static void Run(Action<TestClient> body)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                s_work.Add(() =>
                {
                    try
                    {
                        using (TestClient client = new TestClient())
                        {
                            // A failure inside a screen's own loop closes that screen and is the
                            // one reported.
                            try { body(client); }
                            finally { if (client.m_error != null) ExceptionDispatchInfo.Capture(client.m_error).Throw(); }
                        }
                    }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        private TestClient()
        {
            Device = Path.Combine(Path.GetTempPath(), "barcoder-screens-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Device);
            File.WriteAllText(Path.Combine(Device, "config.xml"), "<configuration><appSettings>"
                + "<add key=\"DataDevice\" value=\"" + Device + "\"/><add key=\"DataPath\" value=\"Data\"/></appSettings></configuration>");

            // The page's part: the host is loaded without a server, as a page that sets its
            // parameters afterwards, so its Load starts nothing; its error label is hidden again.
            Form.Controls.Add(Host);
            Form.Show();
            Host.Controls["lblErrorMsg"].Visible = false;
            Host.Culture = "en-US";
            Host.Server = "server";
            Host.UserName = @"CORP\tester";

            SetStatic("s_appManager", new FormsApplicationManager(Host, Program.Name));
            SetStatic("s_ProgramHost", Host);
            FenriNor.DeviceInfo.Initialize();
            Brareza.Barcoder.Properties.Resources.Culture = new System.Globalization.CultureInfo(Host.Culture);
            SetStatic("s_configManager", Configuration());
            SetStatic("s_preferences", new Preferences());
            SetStatic("s_scanManager", Scanning());
            SetStatic("s_dataManager", new DataManager());
            SetStatic("s_profile", null);
            typeof(SearchState).GetField("s_filters", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Call("InitializeConfigurationSettings");
            Program.Preferences.Load();
            Call("InitializeDataStore");
            Fill();
            Program.RefreshProfile();
            Program.ScanManager.Initialize();

            FormsApplicationManager app = Program.ApplicationManager;
            app.RegisterState("AboutState", "#Brareza.Barcoder.States.AboutState.xpd");
            app.RegisterState("PickerState", "#Brareza.Barcoder.States.PickerState.xpd");
            app.RegisterState("OwnerPickerState", "#Brareza.Barcoder.States.OwnerPickerState.xpd");
            app.RegisterState("ResultsState", "#Brareza.Barcoder.States.ResultsState.xpd");
            app.RegisterState("PreferencesState", "#Brareza.Barcoder.States.PreferencesState.xpd");
            app.RegisterState("DisambiguationState", "#Brareza.Barcoder.States.DisambiguationState.xpd");
            app.RegisterState("756ffffe-127f-4440-b9a3-427923618209", "#Brareza.Barcoder.States.NewState.xpd");
            app.RegisterState(Search, "#Brareza.Barcoder.States.SearchState.xpd");
            app.Run("HomeState", null, "#Brareza.Barcoder.States.HomeState.xpd");
            Pump();
        }

        public void Dispose()
        {
            Program.DataManager.Disconnect();
            Form.Dispose();
            Directory.Delete(Device, true);
        }

        public FormWorkflowState Current
        {
            get { return Program.ApplicationManager.ActiveStateManager.Current; }
        }

        public T Find<T>(string name)
        {
            Dictionary<string, object> resources = (Dictionary<string, object>)typeof(FormWorkflowState)
                .GetProperty("Resources", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Current, null);
            return (T)resources[name];
        }

        /// <summary>
        /// Lets queued messages and deferred commands run.
        /// </summary>
        public static void Pump()
        {
            for (int i = 0; i < 5; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// A screen run with Run stays open in a loop of its own until it returns; the action is
        /// done from inside that loop once the named screen is current and rendered (no wait
        /// cursor, which rendering shows), one tick later so that its layout has completed.
        /// </summary>
        public void WhenShown(string state, Action action)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            bool shown = false;
            timer.Tick += (sender, e) =>
            {
                if (Current.Name != state || Cursor.Current == Cursors.WaitCursor)
                    shown = false;
                else if (!shown)
                    shown = true;
                else
                {
                    timer.Dispose();
                    try { action(); }
                    catch (Exception error) { m_error = error; Current.Manager.Return(); }
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Clicks the home button that the template menu adds beside itself.
        /// </summary>
        public void Home()
        {
            Find<MenuStrip>("mnuMain").Items.OfType<ToolStripButton>().Single().PerformClick();
            Pump();
        }

        public static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        public void Screenshot(string path)
        {
            Pump();
            using (Bitmap bitmap = new Bitmap(Form.ClientSize.Width, Form.ClientSize.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.CopyFromScreen(Form.PointToScreen(Point.Empty), Point.Empty, Form.ClientSize);
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        /// <summary>
        /// What a download stores: the types, the resources, the templates, and a profile bound
        /// to this device for this user, allowed to create.
        /// </summary>
        private void Fill()
        {
            Guid folder = Guid.NewGuid();
            StringBuilder types = new StringBuilder("<rts>");
            types.Append(Type(ResourceType.Asset, "Asset", folder, 1, 6, false, null));
            types.Append(Type(Computer, "Computer", folder, 2, 3, true, ResourceType.Asset));
            types.Append(Type(Printer, "Printer", folder, 4, 5, true, ResourceType.Asset));
            types.Append(Type(ResourceType.Location, "Location", folder, 7, 8, false, null));
            types.Append(Type(ResourceType.User, "User", folder, 9, 10, false, null));
            types.Append(Type(ResourceType.Department, "Department", folder, 11, 12, false, null));
            Program.DataManager.StoreResourceTypes(Xml(types.Append("</rts>").ToString()));

            Program.DataManager.StoreResources(Xml("<rs>"
                + Resource(Laptop1, "Laptop 1", Computer, "B-1", "S-1")
                + Resource(Laptop2, "Laptop 2", Computer, "B-2", "B-1")
                + Resource(Warehouse, "Warehouse", ResourceType.Location, "L-1", "")
                + Resource(Guid.NewGuid(), "Ann", ResourceType.User, "U-1", "")
                + Resource(Sales, "Sales", ResourceType.Department, "D-1", "")
                + "</rs>"));

            Program.DataManager.StoreTemplateItems(Xml("<ts>"
                + "<t guid=\"" + Search + "\" name=\"Search\" grp=\"46ba4806-0f25-4dc6-b4f0-26bf8c2d3a65\" ord=\"1\"><xpd>"
                + Pack("#Brareza.Barcoder.States.SearchState.xpd") + "</xpd></t>"
                + "<t guid=\"" + AssetScan + "\" name=\"Asset Scan\" grp=\"08870c44-1785-421b-892c-0169132002c3\" ord=\"1\"><xpd>"
                + Pack("#Brareza.Barcoder.States.AssetScanState.xpd") + "</xpd></t>"
                + "</ts>"));

            Profile profile = new Profile();
            profile.UserName = Host.UserName;
            profile.Device = Profile.GetDeviceHash();
            profile.Permissions = new List<Guid> { Profile.AllowCreate };
            Program.DataManager.SaveProfile(profile);
        }

        public void AddResources(string xml)
        {
            Program.DataManager.StoreResources(Xml("<rs>" + xml + "</rs>"));
        }

        public static string Resource(Guid id, string name, Guid type, string barcode, string serial)
        {
            return "<r guid=\"" + id + "\" name=\"" + name + "\" type=\"" + type + "\" bc=\"" + barcode + "\" sys=\"\" ser=\"" + serial
                + "\" loc=\"\" own=\"\" md5=\"\">" + Pack("<r guid=\"" + id + "\" state=\"\"><name>" + name + "</name></r>") + "</r>";
        }

        private static string Type(Guid id, string name, Guid folder, int left, int right, bool create, Guid? parent)
        {
            string screens = "<bm:Presentation xmlns:bm=\"FenriNor.Forms\" xmlns:t=\"Barcoder.Screens.Tests[Barcoder.Screens.Tests]\">"
                + "<t:OpenedState Name=\"View_" + id + "\" /><t:OpenedState Name=\"Edit_" + id + "\" /></bm:Presentation>";
            return "<rt guid=\"" + id + "\" name=\"" + name + "\" fldr=\"" + folder + "\" prnt=\"" + parent + "\" lft=\"" + left + "\" rgt=\"" + right
                + "\" crt=\"" + create + "\" bid=\"" + (parent ?? id) + "\"><xml>" + Pack("<rt guid=\"" + id + "\"><name>" + name + "</name><desc /></rt>")
                + "</xml><xpd>" + Pack(screens) + "</xpd></rt>";
        }

        private static string Pack(string text)
        {
            return Convert.ToBase64String(DataManager.Compress(Encoding.UTF8.GetBytes(text)));
        }

        private static XmlDocument Xml(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        /// <summary>
        /// A configuration manager on this client's settings file, with the fields its
        /// constructor would set after the licence check.
        /// </summary>
        public ConfigurationManager Configuration()
        {
            ConfigurationManager manager = (ConfigurationManager)FormatterServices.GetUninitializedObject(typeof(ConfigurationManager));
            Action<string, object> set = (name, value) => typeof(ConfigurationManager)
                .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, value);
            set("m_fileName", Path.Combine(Device, "config.xml"));
            set("m_synclock", new object());
            set("m_appSettings", new NameValueCollection());
            set("m_xmlConfiguration", new XmlDocument());
            return manager;
        }

        private static ScanManager Scanning()
        {
            ScanManager manager = (ScanManager)FormatterServices.GetUninitializedObject(typeof(ScanManager));
            Action<string, object> set = (name, value) => typeof(ScanManager)
                .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, value);
            set("m_scanners", new List<Scanner>());
            set("m_selectedScanners", new List<Scanner>());
            set("m_sActiveSound", "");
            set("m_sGoodReadSound", "");
            set("m_activeSoundTimer", new System.Threading.Timer(state => { }, null, Timeout.Infinite, Timeout.Infinite));
            return manager;
        }

        public static void SetStatic(string name, object value)
        {
            typeof(Program).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        private static object Call(string name)
        {
            return typeof(Program).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }
    }
}

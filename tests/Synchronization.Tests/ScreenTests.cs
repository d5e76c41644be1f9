/*
 * The server's screens as the device shows them, rendered by the client's renderer with the
 * client's controllers: a resource type's XPD, registered for View_ and Edit_ as
 * BarcodeState.RegisterResourceType does it, with ViewState on a resource of that type and
 * EditState reached through the view's Edit button; and a custom template as GetTemplates sends
 * it, stored in the client's local store and shown by QuickUpdateState on the stored template.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using Brareza.Barcoder;
using FenriNor.Forms.Application;
using ValmeVel.Barcode.Synchronization.Command;
using Xunit;

namespace Synchronization.Tests
{
    /// <summary>
    /// Tests that render server-made screens with the client's Windows Forms workflow. They run
    /// inside one host kept for the whole run, and the client is started by writing Program's
    /// private statics directly.
    /// </summary>
    public class ScreenTests
    {
        /// <summary>
        /// Runs the Computer type template through the ResourceTypeXPDGenerator stylesheet, with
        /// Platform 2 and all three hide switches off. The result is the XPD string that both the
        /// View_ and Edit_ states are registered with.
        /// </summary>
        private static string TypeXpd()
        {
            // Each parameter uses the empty namespace, and its name must match a stylesheet
            // parameter. A parameter with no matching xsl:param is ignored, so the stylesheet's
            // default would apply instead.
            var args = new XsltArgumentList();
            args.AddParam("Platform", "", 2);
            args.AddParam("HideSystemNumber", "", false);
            args.AddParam("HideCostCenterAssociation", "", false);
            args.AddParam("HideOwnerAssociations", "", false);
            return Helper.TransformXml(Fixtures.Load(Fixtures.ComputerTemplate), Helper.GetCompiledTransform("ResourceTypeXPDGenerator.xsl", true), args).OuterXml;
        }

        private static Stream Utf8(string xml)
        {
            // Resource reads its template and data from streams, and the bytes are UTF-8 to match
            // how the xml text is encoded here.
            return new MemoryStream(Encoding.UTF8.GetBytes(xml));
        }

        private static void OnStaThread(Action body)
        {
            // Windows Forms controls need a single-threaded apartment, so the body runs on a new
            // STA thread. Any exception is caught there and rethrown on the test thread with
            // ExceptionDispatchInfo, which keeps its original stack trace. xUnit then reports the
            // real failure instead of a crashed thread.
            Exception error = null;
            var thread = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join waits for the body to finish, so the error captured on the thread is set before
            // it is checked.
            thread.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// The host the page would make, as the client's Program holds it: the screens read the
        /// culture from it and their strings from its assembly. It is kept for the run, since a
        /// host's Dispose shuts the program down.
        /// </summary>
        private static ProgramHost s_host;

        /// <summary>
        /// The window the host is shown in; it gives the host back when it closes, so that the
        /// host outlives it.
        /// </summary>
        private class HostForm : Form
        {
            /// <summary>
            /// Removing the host from the form's controls before the base Dispose keeps the form
            /// from disposing the host along with its other children.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                Controls.Remove(s_host);
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// What Program.InitAndStart leaves for the screens: the host, the application manager, a
        /// profile and a scan manager without scanners. The scan manager's constructor holds the
        /// framework licence check, so it is made without it, with the fields it would set.
        /// </summary>
        private static void StartClient(FormsApplicationManager app)
        {
            // The host is made only once. The tests also create it inline when they pass it to
            // FormsApplicationManager, so both paths share the same instance.
            if (s_host == null)
                s_host = new ProgramHost { Culture = "en-US" };
            // GetUninitializedObject creates the scan manager without running any constructor, so
            // each field the scan manager later uses must be set by hand. The names are private,
            // and a rename makes GetField return null and SetValue throw.
            var scanManager = (FenriNor.Scanning.ScanManager)FormatterServices.GetUninitializedObject(typeof(FenriNor.Scanning.ScanManager));
            Action<string, object> set = (name, value) => typeof(FenriNor.Scanning.ScanManager)
                .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scanManager, value);
            set("m_scanners", new System.Collections.Generic.List<FenriNor.Scanning.Scanner>());
            set("m_selectedScanners", new System.Collections.Generic.List<FenriNor.Scanning.Scanner>());
            set("m_sActiveSound", "");
            set("m_sGoodReadSound", "");
            set("m_activeSoundTimer", new System.Threading.Timer(state => { }, null, Timeout.Infinite, Timeout.Infinite));
            // Initialize is called only after the fields have been set by hand.
            scanManager.Initialize();
            // These are the private statics the screens read from Program. Both tests set
            // s_isForceExit to true again just before calling Exit.
            SetStatic("s_ProgramHost", s_host);
            SetStatic("s_appManager", app);
            SetStatic("s_profile", new Profile());
            SetStatic("s_scanManager", scanManager);
            SetStatic("s_isForceExit", false);
        }

        /// <summary>
        /// Writes a private static field of Program by exact name. A wrong name makes GetField
        /// return null, and the SetValue call then throws.
        /// </summary>
        private static void SetStatic(string name, object value)
        {
            typeof(Program).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// <summary>
        /// The client's local store as Program.InitAndStart opens it, in a data device folder of its
        /// own: the configuration manager (made without its licence-checking constructor), the
        /// preferences, the copy of the blank database and the profile.
        /// </summary>
        private static string OpenDataStore(out DataManager dataManager)
        {
            // Each call gets its own temporary folder, so test runs never share a database. The
            // calling test deletes it in its finally block.
            string device = Path.Combine(Path.GetTempPath(), "sync-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(device);
            string config = Path.Combine(device, "config.xml");
            // The configuration file names this folder as DataDevice and Data as DataPath.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"DataDevice\" value=\"" + device + "\"/><add key=\"DataPath\" value=\"Data\"/></appSettings></configuration>");
            // The same no-constructor pattern as the scan manager: the lock, the settings
            // collection and the xml document are set by hand.
            var manager = (FenriNor.Configuration.ConfigurationManager)FormatterServices.GetUninitializedObject(typeof(FenriNor.Configuration.ConfigurationManager));
            Action<string, object> set = (name, value) => typeof(FenriNor.Configuration.ConfigurationManager)
                .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, value);
            set("m_fileName", config);
            set("m_synclock", new object());
            set("m_appSettings", new System.Collections.Specialized.NameValueCollection());
            set("m_xmlConfiguration", new XmlDocument());
            // The user name is set on the shared host before the store opens.
            s_host.UserName = @"CORP\tester";
            SetStatic("s_configManager", manager);
            SetStatic("s_preferences", new Preferences());
            // Resets the blank Profile that StartClient set, before the store is opened and
            // RefreshProfile runs on it.
            SetStatic("s_profile", null);
            // DataManager's constructor is non-public, so Activator is called with nonPublic set
            // to true.
            dataManager = (DataManager)Activator.CreateInstance(typeof(DataManager), true);
            SetStatic("s_dataManager", dataManager);
            // Invokes a private, parameterless static method of Program and returns its result.
            Func<string, object> call = name => typeof(Program).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            // The steps run in a fixed order: configuration settings first, then loading the
            // preferences, then InitializeDataStore, which must return true, and finally
            // RefreshProfile.
            call("InitializeConfigurationSettings");
            ((Preferences)typeof(Program).GetField("s_preferences", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Load();
            Assert.True((bool)call("InitializeDataStore"));
            Program.RefreshProfile();
            return device;
        }

        private static object Find(FormWorkflowState state, string name)
        {
            // The state's non-public Resources dictionary maps control names from the XPD to their
            // objects. A missing name throws KeyNotFoundException, which fails the test at that
            // lookup.
            var resources = (System.Collections.Generic.Dictionary<string, object>)typeof(FormWorkflowState)
                .GetProperty("Resources", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(state);
            return resources[name];
        }

        [Fact]
        public void TheClientShowsAResourceOnItsTypesViewAndEditScreens()
        {
            // The view state is named View_ followed by the type guid.
            string view = "View_" + Fixtures.Computer;
            string xpd = TypeXpd();

            OnStaThread(() =>
            {
                using (var form = new HostForm())
                using (var app = new FormsApplicationManager(s_host ?? (s_host = new ProgramHost { Culture = "en-US" }), "Test"))
                {
                    // Called inside the thread and the using blocks, so the statics point at the
                    // application manager just created.
                    StartClient(app);
                    // The resource combines the type template with one row of data: Retired for
                    // State, an empty Model and True for Leased.
                    var resource = new Resource(Utf8(Fixtures.ComputerTemplate), Utf8(
                        "<r guid='d6000000-0000-0000-0000-000000000001' state='' type='" + Fixtures.Computer + "'><name><![CDATA[PC-17]]></name>" +
                        "<dcs><dc guid='" + Fixtures.Status + "' state=''><r id='1' state=''><c id='c1' state=''><![CDATA[Retired]]></c><c id='c2' state=''><![CDATA[]]></c><c id='c3' state=''><![CDATA[True]]></c></r></dc></dcs><as/></r>"));
                    // Both the view state and the edit state are registered with the same XPD
                    // string.
                    app.RegisterState(view, xpd);
                    app.RegisterState("Edit_" + Fixtures.Computer, xpd);
                    s_host.Dock = DockStyle.Fill;
                    form.Controls.Add(s_host);
                    // The host is docked in the form and shown before Run, so the screen's
                    // controls have a window to be created in.
                    form.Show();
                    app.Run(view, resource);
                    // DoEvents processes the messages that Show and Run queued, so the screen is
                    // built and bound before its controls are read.
                    System.Windows.Forms.Application.DoEvents();

                    FormWorkflowState state = app.ActiveStateManager.Current;
                    Assert.Equal("Brareza.Barcoder.ViewState", state.GetType().FullName);
                    Assert.Equal(view, state.Name);

                    var tabs = (TabControl)Find(state, "tabDataClasses");
                    // There is one tab for the type itself, then one per data class, in the order
                    // the template lists them.
                    Assert.Equal(new[] { "Computer", "Status", "Comment" }, new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text, tabs.TabPages[2].Text });
                    Assert.Equal("PC-17", ((Control)Find(state, "lblName")).Text);
                    // Assert.Same checks that the list is bound to the resource's own Location
                    // collection, not to a copy.
                    Assert.Same(resource.Associations[Fixtures.Location], ((FenriNor.Forms.BindableListView)Find(state, "A_" + Fixtures.Location + "_value")).DataSource);

                    tabs.SelectedIndex = 1;
                    // Selecting the Status tab and pumping messages again lets that tab bind
                    // before the assertions on it run.
                    System.Windows.Forms.Application.DoEvents();
                    Assert.Same(resource.DataClasses[Fixtures.Status], ((BindingSource)tabs.TabPages[1].Tag).DataSource);
                    Assert.Equal("Retired", ((Control)Find(state, "DC_" + Fixtures.Status + "_c1")).Text);
                    Assert.True(((CheckBox)Find(state, "DC_" + Fixtures.Status + "_c3")).Checked);
                    // Comment has max '' in the template, and it gets a fields panel plus a
                    // numeric rows control on its tab.
                    Assert.Same(tabs.TabPages[2].Controls[0], Find(state, "DC_3cf98cb3-07b7-4ea8-aa4c-175205d921d5_pnlFields"));
                    Assert.IsType<NumericUpDown>(Find(state, "DC_3cf98cb3-07b7-4ea8-aa4c-175205d921d5_nudRows"));

                    // The view's Edit button takes the resource, on the same tab, to the type's edit screen.
                    ((Button)Find(state, "mnuEdit")).PerformClick();
                    System.Windows.Forms.Application.DoEvents();
                    FormWorkflowState edit = app.ActiveStateManager.Current;
                    Assert.Equal("Brareza.Barcoder.EditState", edit.GetType().FullName);
                    var editTabs = (TabControl)Find(edit, "tabDataClasses");
                    // The edit screen opens on the same tab index the view had selected.
                    Assert.Equal(1, editTabs.SelectedIndex);
                    Assert.Equal("PC-17", ((Control)Find(edit, "txtName")).Text);
                    var state1 = (ComboBox)Find(edit, "DC_" + Fixtures.Status + "_c1");
                    // The combo's items come from the State column's static list, and its
                    // selection from the resource's value.
                    Assert.Equal(new[] { "Active", "Retired" }, state1.Items.Cast<object>().Select(item => item.ToString()));
                    Assert.Equal("Retired", state1.SelectedItem);
                    // Model is a foreign key column, so it gets a picker.
                    Assert.IsType<FenriNor.Forms.Picker>(Find(edit, "DC_" + Fixtures.Status + "_c2"));
                    Assert.IsType<FenriNor.Forms.Validation.ContainerValidatorProxy>(Find(edit, "DC_" + Fixtures.Status + "_Validator"));
                    Assert.IsType<FenriNor.Forms.Picker>(Find(edit, "A_" + Fixtures.Location + "_value"));
                    // Opening the edit screen and binding its controls leave the resource
                    // unmodified.
                    Assert.False(resource.IsModified);
                    SetStatic("s_isForceExit", true);
                    app.Exit();
                }
            });
        }

        [Fact]
        public void TheClientStoresACustomTemplateAndShowsItsQuickUpdateScreen()
        {
            var session = SyncHarness.Session();
            Fixtures.AddDownload(session);
            // Run returns the reply's data, which holds the templates as Base64 compressed text.
            string data = SyncHarness.Run("GetTemplates", "<ts><t guid=\"" + Fixtures.MoveTemplate + "\"/></ts>", session);
            string template = Fixtures.MoveTemplate.ToString();

            OnStaThread(() =>
            {
                using (var form = new HostForm())
                using (var app = new FormsApplicationManager(s_host ?? (s_host = new ProgramHost { Culture = "en-US" }), "Test"))
                {
                    StartClient(app);
                    DataManager dataManager;
                    string device = OpenDataStore(out dataManager);
                    try
                    {
                        // What DownloadTemplatesBatchTask stores, and the menu's XPD of the stored row.
                        XmlDocument chunk = Fixtures.Load(DataManager.DataEncoding.GetString(DataManager.Decompress(Convert.FromBase64String(data))));
                        dataManager.StoreTemplateItems(chunk);
                        // Each template row carries its XPD compressed and Base64 encoded as well,
                        // so the same decoding is applied to the xpd element. Only the first t
                        // element is read.
                        byte[] xpd = DataManager.Decompress(Convert.FromBase64String(chunk.SelectSingleNode("ts/t/xpd").InnerText));
                        // The quick update state is named by the template guid.
                        app.RegisterState(template, DataManager.DataEncoding.GetString(xpd));
                        s_host.Dock = DockStyle.Fill;
                        form.Controls.Add(s_host);
                        form.Show();
                        // No resource is passed to Run; the screen works on the template it reads
                        // back from the store.
                        app.Run(template, null);
                        System.Windows.Forms.Application.DoEvents();

                        FormWorkflowState state = app.ActiveStateManager.Current;
                        Assert.Equal("Brareza.Barcoder.QuickUpdateState", state.GetType().FullName);
                        // Template is looked up by name with GetProperty, which finds only public
                        // instance properties.
                        var templateResource = (Resource)state.GetType().GetProperty("Template").GetValue(state);
                        var field = (FenriNor.Forms.CheckBox)Find(state, "DC_" + Fixtures.Status + "_c1_label");
                        Assert.True(field.Checked);
                        // Unchecking the field leaves its column out of what the template applies.
                        System.Data.DataColumn column = templateResource.DataClasses[Fixtures.Status].Columns["c1"];
                        // Selected is read by reflection on the column's runtime type, because
                        // System.Data.DataColumn has no property of that name.
                        Func<bool> selected = () => (bool)column.GetType().GetProperty("Selected").GetValue(column);
                        Assert.True(selected());
                        field.CheckState = CheckState.Unchecked;
                        Assert.False(selected());
                        var value = (ComboBox)Find(state, "DC_" + Fixtures.Status + "_c1_value");
                        value.SelectedItem = "Retired";
                        // ValidateChildren makes the bindings write the combo's selection into the
                        // template's row before the row is checked.
                        form.ValidateChildren();
                        Assert.Equal("Retired", templateResource.DataClasses[Fixtures.Status].Rows[0]["c1"]);
                        Assert.Same(templateResource.Associations[Fixtures.Location], ((FenriNor.Forms.Picker)Find(state, "A_" + Fixtures.Location + "_value")).DataSource);
                        Assert.IsType<Brareza.Barcoder.Controls.ScanControl>(Find(state, "txtBarcode"));
                        SetStatic("s_isForceExit", true);
                        app.Exit();
                    }
                    finally
                    {
                        // The data manager is disposed first, so the store's files are released
                        // before the folder is deleted.
                        dataManager.Dispose();
                        Directory.Delete(device, true);
                    }
                }
            });
        }
    }
}

/*
 * Each client screen rendered from its XPD with its controller and driven through its job on a
 * filled store: home's menu groups, about, search by barcode and by name, the results' pages, a
 * new asset, the home button of search, results and new, the pickers, an ambiguous scan and the
 * preferences.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Brareza.Barcoder;
using FenriNor.Forms;
using FenriNor.Scanning;
using Xunit;
using Label = FenriNor.Forms.Label;
using Panel = FenriNor.Forms.Panel;
using TextBox = FenriNor.Forms.TextBox;

namespace Barcoder.Screens.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void HomeShowsTheMenuGroupsOfTheProfileAndOpensAboutAndSearch()
        {
            TestClient.Run(client =>
            {
                Assert.Equal("HomeState", client.Current.Name);
                Assert.True(client.Find<Panel>("pnlView").Visible);
                Assert.True(client.Find<Panel>("pnlSearch").Visible);
                Assert.False(client.Find<Panel>("pnlUpdate").Visible);
                ToolStripItem item = client.Find<ContextMenuStrip>("ctxMnuView").Items.Cast<ToolStripItem>().Single();
                Assert.Equal(new[] { "Asset Scan", TestClient.AssetScan.ToString() }, new[] { item.Text, item.Name });
                Assert.Equal(Brareza.Barcoder.Properties.Resources.TemplateMenu_Sync, client.Find<Label>("lblSync").Text);
                client.Screenshot("/tmp/home.png");

                TestClient.Click(client.Find<Label>("lblAbout"));
                Assert.Equal("AboutState", client.Current.Name);
                Assert.Equal(Program.Version, client.Find<Label>("lblVersionNumber").Text);
                Assert.Equal(FenriNor.DeviceInfo.Id, client.Find<Label>("lblDeviceIDValue").Text);
                TestClient.Click(client.Find<Button>("btnClose"));
                Assert.Equal("HomeState", client.Current.Name);

                TestClient.Click(client.Find<Label>("lblSearch"));
                Assert.Equal(TestClient.Search, client.Current.Name);
            });
        }

        [Fact]
        public void SearchOpensTheOneHitAndListsSeveralInResults()
        {
            TestClient.Run(client =>
            {
                client.Current.Manager.Enter(TestClient.Search);
                client.Find<TextBox>("txtBarcode").Text = "B-1";
                client.Screenshot("/tmp/search.png");
                TestClient.Click(client.Find<Button>("mnuFind"));
                Assert.Equal("View_" + TestClient.Computer, client.Current.Name);
                Assert.Equal(TestClient.Laptop1, ((OpenedState)client.Current).Data);

                client.Current.Manager.Return();
                client.Find<TextBox>("txtBarcode").Text = "";
                client.Find<TextBox>("txtName").Text = "Lap";
                TestClient.Click(client.Find<Button>("mnuFind"));
                Assert.Equal("ResultsState", client.Current.Name);
                DataGridView grid = client.Find<DataGridView>("dgResult");
                Assert.Equal(new[] { "Laptop 1", "Laptop 2" }, grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[0].Value));
                client.Screenshot("/tmp/results.png");

                CellClick(grid, 1);
                Assert.Equal(TestClient.Laptop2, ((OpenedState)client.Current).Data);
            });
        }

        [Fact]
        public void ResultsShowFiftyHitsAPageOrThatThereAreNone()
        {
            TestClient.Run(client =>
            {
                client.Current.Manager.Enter(TestClient.Search);
                client.Find<TextBox>("txtName").Text = "Desk";
                TestClient.Click(client.Find<Button>("mnuFind"));
                Assert.True(client.Find<Label>("lblNoResourceFound").Visible);
                Assert.Equal(0, client.Find<DataGridView>("dgResult").Rows.Count);

                client.Current.Manager.Return();
                client.AddResources(string.Concat(Enumerable.Range(3, 49).Select(n =>
                    TestClient.Resource(Guid.NewGuid(), "Laptop " + n.ToString("00"), TestClient.Computer, "", ""))));
                client.Find<TextBox>("txtName").Text = "Laptop";
                TestClient.Click(client.Find<Button>("mnuFind"));

                FenriNor.Forms.TabControl tabs = client.Find<FenriNor.Forms.TabControl>("tabPages");
                DataGridView grid = client.Find<DataGridView>("dgResult");
                Assert.Equal(new[] { "1 - 50", "51 - 51" }, tabs.TabPages.Cast<TabPage>().Select(page => page.Text));
                Assert.Equal(50, grid.Rows.Count);
                tabs.SelectedIndex = 1;
                Assert.Equal("Laptop 51", grid.Rows.Cast<DataGridViewRow>().Single().Cells[0].Value);
            });
        }

        [Fact]
        public void NewCreatesAnAssetOfTheChosenType()
        {
            TestClient.Run(client =>
            {
                client.Current.Manager.Enter(TestClient.Search);
                TestClient.Click(client.Find<Button>("mnuNew"));
                ListBox types = client.Find<ListBox>("assetListBox");
                Assert.Equal(new[] { "Computer", "Printer" }, types.Items.Cast<object>().Select(types.GetItemText));
                types.SelectedValue = TestClient.Printer;
                TestClient.Click(client.Find<Button>("mnuNext"));

                Assert.Equal("Edit_" + TestClient.Printer, client.Current.Name);
                ViewState.Data data = (ViewState.Data)((OpenedState)client.Current).Data;
                Assert.Equal(TestClient.Printer, data.Resource.TypeId);
                Assert.True(data.FromNewState);
            });
        }

        [Fact]
        public void TheHomeButtonLeadsHomeFromSearchResultsAndNew()
        {
            TestClient.Run(client =>
            {
                client.Current.Manager.Enter(TestClient.Search);
                client.Home();
                Assert.Equal("HomeState", client.Current.Name);

                client.Current.Manager.Enter(TestClient.Search);
                client.Find<TextBox>("txtName").Text = "Lap";
                TestClient.Click(client.Find<Button>("mnuFind"));
                Assert.Equal("ResultsState", client.Current.Name);
                client.Home();
                Assert.Equal("HomeState", client.Current.Name);

                client.Current.Manager.Enter(TestClient.Search);
                TestClient.Click(client.Find<Button>("mnuNew"));
                Assert.Equal(BarcodeState.STATE_NEW, client.Current.Name);
                client.Screenshot("/tmp/new.png");
                client.Home();
                Assert.Equal("HomeState", client.Current.Name);
            });
        }

        [Fact]
        public void PickersWriteTheChoiceBack()
        {
            TestClient.Run(client =>
            {
                client.Current.Manager.Enter(TestClient.Search);
                client.WhenShown("PickerState", () =>
                {
                    EnhancedListView list = client.Find<EnhancedListView>("enhancedListView");
                    Assert.Equal("Warehouse", list.Items.Cast<ListViewItem>().Single().Text);
                    list.Items[0].Selected = true;
                    TestClient.Click(client.Find<Button>("mnuOk"));
                });
                EditClick(client.Find<Picker>("pickerLocation"));
                Assert.Equal("Warehouse", ((ItemProxy)client.Find<Picker>("pickerLocation").Items[0]).Name);

                client.WhenShown("OwnerPickerState", () =>
                {
                    TestClient.Click(client.Find<RadioButton>("filedDepartment"));
                    EnhancedListView list = client.Find<EnhancedListView>("enhancedListView");
                    Assert.Equal("Sales", list.Items.Cast<ListViewItem>().Single().Text);
                    list.Items[0].Selected = true;
                    TestClient.Click(client.Find<Button>("mnuOk"));
                });
                EditClick(client.Find<Picker>("pickerOwner"));
                OwnerReferences owners = ((SearchState)client.Current).Filters.Owner;
                Assert.Equal(OwnerReferencesMode.Department, owners.Mode);
                Assert.Equal(TestClient.Sales, owners.Department.Single().Id);
            });
        }

        [Fact]
        public void AnAmbiguousScanIsResolvedByTheChosenRow()
        {
            TestClient.Run(client =>
            {
                client.Current.Manager.Enter(TestClient.Search);
                client.WhenShown("DisambiguationState", () =>
                {
                    DataGridView grid = client.Find<DataGridView>("dgResult");
                    Assert.Equal(new[] { "Laptop 1", "Laptop 2" }, grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[0].Value).OrderBy(name => name));
                    CellClick(grid, grid.Rows.Cast<DataGridViewRow>().Single(row => (string)row.Cells[0].Value == "Laptop 2").Index);
                });
                Program.ScanManager.OnScannerDataReceived(null, new ScanDataReceivedEventArgs(new ScanData("B-1", ScanDataTypes.Unknown)));

                Assert.Equal("View_" + TestClient.Computer, client.Current.Name);
                Assert.Equal(TestClient.Laptop2, ((OpenedState)client.Current).Data);
            });
        }

        [Fact]
        public void PreferencesAreSavedReloadedAndShownAgain()
        {
            TestClient.Run(client =>
            {
                client.WhenShown("PreferencesState", () =>
                {
                    Assert.Equal(PickerScanMode.Replace, client.Find<ComboBox>("cmbPickerScanMode").SelectedValue);
                    Assert.Equal(client.Device, client.Find<TextBox>("txtDataDevice").Text);
                    client.Find<ComboBox>("cmbPickerScanMode").SelectedValue = PickerScanMode.Append;
                    client.Find<ComboBox>("cmbTextScanMode").SelectedValue = TextScanMode.Insert;
                    client.Find<ComboBox>("cmbLanguage").SelectedValue = "de-DE";
                    client.Find<TextBox>("txtDataPath").Text = "Barcodes";
                    TestClient.Click(client.Find<Button>("mnuOk"));
                });
                TestClient.Click(client.Find<Label>("lblPreferences"));

                TestClient.SetStatic("s_configManager", client.Configuration());
                Preferences reloaded = new Preferences();
                reloaded.Load();
                Assert.Equal(new object[] { PickerScanMode.Append, TextScanMode.Insert, "de-DE", client.Device, "Barcodes" },
                    new object[] { reloaded.PickerAutoScanMode, reloaded.TextScanMode, reloaded.Language, reloaded.DataDevice, reloaded.DataPath });

                // Opened again, the screen shows what was saved.
                client.WhenShown("PreferencesState", () =>
                {
                    Assert.Equal(new object[] { PickerScanMode.Append, TextScanMode.Insert, "de-DE", "Barcodes" }, new object[] { client.Find<ComboBox>("cmbPickerScanMode").SelectedValue,
                        client.Find<ComboBox>("cmbTextScanMode").SelectedValue, client.Find<ComboBox>("cmbLanguage").SelectedValue, client.Find<TextBox>("txtDataPath").Text });
                    client.Screenshot("/tmp/preferences.png");
                    TestClient.Click(client.Find<Button>("mnuCancel"));
                });
                TestClient.Click(client.Find<Label>("lblPreferences"));
            });
        }

        private static void CellClick(DataGridView grid, int row)
        {
            typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, row) });
        }

        private static void EditClick(Picker picker)
        {
            TestClient.Click((Control)typeof(Picker).GetField("btnEdit", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(picker));
        }
    }
}

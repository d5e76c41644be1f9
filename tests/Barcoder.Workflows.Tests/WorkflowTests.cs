/*
 * Each scanning workflow rendered from its XPD with its controller on a filled store and driven
 * through its job with typed scans, the stored result read back: quick, location and owner scans
 * applying the ticked template values, asset scan, receiving, assigning a barcode, replacing an
 * asset, a location audit, browsing the inventory to the results, receiving a purchase order
 * line, the purchase order list switched to the invoices and back, and the template menu.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Brareza.Barcoder;
using Brareza.Barcoder.Controls;
using FenriNor.Forms;
using Xunit;
using CheckBox = FenriNor.Forms.CheckBox;
using Client = Barcoder.Screens.Tests.TestClient;
using Label = FenriNor.Forms.Label;
using TextBox = FenriNor.Forms.TextBox;

namespace Barcoder.Workflows.Tests
{
    public class WorkflowTests
    {
        /// <summary>
        /// These ids are used only to build control names: A_{id}_label/_value for an association
        /// and DC_{id}_c1_… for a data class column.
        /// </summary>
        const string Location = "05de450f-39ea-4aae-8c5f-77817889c27c", Comment = "3cf98cb3-07b7-4ea8-aa4c-175205d921d5";

        [Fact]
        public void QuickScanAppliesTheTickedValuesToEachScannedAssetAndSavesIt()
        {
            // L-1 gives the template its location. Ticking the location and comment labels picks
            // which values are applied, so the later scan of N-2 stores Warehouse and "Checked in"
            // while leaving its serial NS-2 unchanged.
            Run(WorkflowStore.QuickScan, (client, dialogs) =>
            {
                Scan(client, "L-1");
                Tick(client, "A_" + Location + "_label");
                client.Find<TextBox>("DC_" + Comment + "_c1_value").Text = "Checked in";
                Tick(client, "DC_" + Comment + "_c1_label");
                Scan(client, "N-2");
                client.Screenshot("/tmp/quick.png");

                Assert.Empty(dialogs);
                Assert.Equal("Notebook 2", client.Find<Label>("lblNameValue").Text);
                Resource stored = Program.DataManager.LoadResource(WorkflowStore.NewNotebook);
                Assert.Equal(Client.Warehouse, stored.Associations[Association.Location].Single().Id);
                Assert.Equal("Checked in", stored.GetDataClassValue<string>(DataClass.ID_COMMENT, "c1"));
                Assert.Equal("NS-2", stored.GetSerialNumber());
                Assert.True(client.Find<Button>("mnuEdit").Enabled);
            });
        }

        [Fact]
        public void LocationScanRefusesAssetsUntilALocationIsSetThenMovesThem()
        {
            // N-2 scanned before any location produces exactly the location error. After L-1 the
            // same scan moves the asset, and the dialog count stays at one, showing that the
            // second pass raised no message.
            Run(WorkflowStore.LocationScan, (client, dialogs) =>
            {
                Scan(client, "N-2");
                Assert.Equal(new[] { Brareza.Barcoder.Properties.Resources.QuickUpdate_Error_Location }, dialogs);

                Scan(client, "L-1");
                Scan(client, "N-2");
                Resource stored = Program.DataManager.LoadResource(WorkflowStore.NewNotebook);
                Assert.Equal(Client.Warehouse, stored.Associations[Association.Location].Single().Id);
                Assert.Equal("Notebook 2", stored.Name.Value);
                Assert.Single(dialogs);
            });
        }

        [Fact]
        public void OwnerScanGivesEachScannedAssetTheScannedOwner()
        {
            Run(WorkflowStore.OwnerScan, (client, dialogs) =>
            {
                // D-1 sets the owner, and the scan of N-2 then stores Sales as its only department
                // owner.
                Scan(client, "D-1");
                Scan(client, "N-2");

                Assert.Empty(dialogs);
                Resource stored = Program.DataManager.LoadResource(WorkflowStore.NewNotebook);
                Assert.Equal(Client.Sales, stored.Associations[Association.DepartmentOwners].Single().Id);
            });
        }

        [Fact]
        public void AssetScanShowsTheAssetWithItsLastScannedDateAndOpensANewAssetForAnUnknownCode()
        {
            Run(WorkflowStore.AssetScan, (client, dialogs) =>
            {
                // The lower bound is taken one second early so the stored scan time still compares
                // as not earlier even if it is less precise than DateTime.Now.
                DateTime before = DateTime.Now.AddSeconds(-1);
                Scan(client, "N-1");
                Assert.Equal(new[] { "Notebook 1", "Notebook" }, new[] { client.Find<Label>("lblResourceNameValue").Text, client.Find<Label>("lblResourceTypeValue").Text });
                Assert.Equal("Warehouse", client.Find<BindableListView>("A_" + Location + "_value").Items.Cast<ListViewItem>().Single().Text);
                DateTime scanned = Program.DataManager.LoadResource(WorkflowStore.OldNotebook).GetDataClassValue<DateTime>(DataClass.ID_BARCODE, "c2");
                Assert.True(scanned >= before);
                // The label shows the stored time converted with the current UI culture, so the
                // expected text is built the same way.
                Assert.Equal(Convert.ToString(scanned, System.Globalization.CultureInfo.CurrentUICulture),
                    client.Find<Label>("DC_304d685b-9f1a-47c8-bc94-ea9dd69634b3_c2_value").Text);

                // With the box ticked, the unknown code Z-9 opens the new-asset state. Choosing
                // the Notebook type and pressing Next opens the view screen on a resource that
                // already carries Z-9.
                Tick(client, "chkCreateOnUnknown");
                Scan(client, "Z-9");
                Assert.Equal(BarcodeState.STATE_NEW, client.Current.Name);
                client.Find<ListBox>("assetListBox").SelectedValue = WorkflowStore.Notebook;
                Client.Click(client.Find<Button>("mnuNext"));
                Resource created = ((ViewState.Data)((Barcoder.Screens.Tests.OpenedState)client.Current).Data).Resource;
                Assert.Equal("Z-9", created.GetBarcode());
                Assert.Empty(dialogs);
            });
        }

        [Fact]
        public void ReceivingCreatesAnAssetPerNewCodeAndRefusesACodeInUse()
        {
            Run(WorkflowStore.Receiving, (client, dialogs) =>
            {
                // The type is chosen and L-1 is scanned into txtScan; the location is ticked and a
                // serial is typed and ticked, so R-1 creates a Notebook holding RS-1 and
                // Warehouse. N-1 is already in use, so its scan produces one dialog naming
                // Notebook 1.
                client.Find<ComboBox>("cbAssetType").SelectedValue = WorkflowStore.Notebook;
                Scan(client, "L-1", "txtScan");
                Tick(client, "A_" + Location + "_label");
                client.Find<DirectScanTextBox>("txtSerialBarcode").Text = "RS-1";
                Tick(client, "BS_chkSerialBarcode");
                Scan(client, "R-1", "txtScan");

                Assert.Empty(dialogs);
                Resource created = Program.DataManager.LoadResource(Program.DataManager.GetSingleResourceByBarcode("R-1").Id);
                Assert.Equal(new object[] { WorkflowStore.Notebook, "RS-1", Client.Warehouse },
                    new object[] { created.TypeId, created.GetSerialNumber(), created.Associations[Association.Location].Single().Id });

                Scan(client, "N-1", "txtScan");
                Assert.Contains("Notebook 1", dialogs.Single());

                // A typed serial number already in use is refused too.
                client.Find<DirectScanTextBox>("txtSerialBarcode").Text = "RS-1";
                // Tick toggles the box, and it may still be checked from the previous creation, so
                // it is clicked only when it is clear.
                if (!client.Find<FenriNor.Forms.CheckBox>("BS_chkSerialBarcode").Checked)
                    Tick(client, "BS_chkSerialBarcode");
                Scan(client, "R-2", "txtScan");
                Assert.Contains("RS-1", dialogs.Last());
                Assert.Null(Program.DataManager.GetSingleResourceByBarcode("R-2"));
            });
        }

        [Fact]
        public void AssignBarcodeFindsTheAssetBySerialNumberAndStoresTheScannedBarcode()
        {
            Run(WorkflowStore.AssignBarcode, (client, dialogs) =>
            {
                // The serial NS-3 finds Notebook 3 and shows its details; the next scan, B-3,
                // becomes its barcode, after which the panel is hidden.
                Scan(client, "NS-3");
                Assert.True(client.Find<FenriNor.Forms.Panel>("pnlAssetDetails").Visible);
                Assert.Equal("Notebook 3", client.Find<Label>("lblResourceNameValue").Text);
                Scan(client, "B-3");

                Assert.Empty(dialogs);
                Assert.Equal(WorkflowStore.Unlabelled, Program.DataManager.GetSingleResourceByBarcode("B-3").Id);
                Assert.Equal("B-3", Program.DataManager.LoadResource(WorkflowStore.Unlabelled).GetBarcode());
                Assert.False(client.Find<FenriNor.Forms.Panel>("pnlAssetDetails").Visible);
            });
        }

        [Fact]
        public void AssetReplacementRetiresTheScannedAssetAndGivesItsPlaceToTheReplacement()
        {
            Run(WorkflowStore.AssetReplacement, (client, dialogs) =>
            {
                // N-1 leads into the retired step and N-2 into the replacement step. Commit
                // returns to the workflow's own state, and the replacement takes over N-1's Active
                // status, Warehouse and Sales while the retired asset is left with no location or
                // owner.
                Scan(client, "N-1");
                Assert.Equal("AssetReplacementRetiredState", client.Current.Name);
                Scan(client, "N-2");
                Assert.Equal("AssetReplacementReplacementState", client.Current.Name);
                Assert.Equal("Notebook 2", client.Find<Label>("lblReplacementAssetValue").Text);
                Client.Click(client.Find<Button>("mnuCommit"));
                Client.Pump();

                Assert.Empty(dialogs);
                Assert.Equal(WorkflowStore.AssetReplacement, client.Current.Name);
                Resource retired = Program.DataManager.LoadResource(WorkflowStore.OldNotebook);
                Resource replacement = Program.DataManager.LoadResource(WorkflowStore.NewNotebook);
                Assert.Equal(new object[] { Brareza.Barcoder.Resource.STATUS_RETIRED, 0, 0 }, new object[] { retired.GetAssetStatus(),
                    retired.Associations[Association.Location].Count, retired.Associations[Association.DepartmentOwners].Count });
                Assert.Equal(new object[] { Brareza.Barcoder.Resource.STATUS_ACTIVE, Client.Warehouse, Client.Sales }, new object[] { replacement.GetAssetStatus(),
                    replacement.Associations[Association.Location].Single().Id, replacement.Associations[Association.DepartmentOwners].Single().Id });
            });
        }

        [Fact]
        public void LocationAuditRecordsEveryScanAtTheChosenLocationUnknownCodesToo()
        {
            Run(WorkflowStore.LocationAudit, (client, dialogs) =>
            {
                // Scanning before a location is set produces only the no-location error. After
                // L-1, both the known N-1 and the unknown X-404 are recorded at Warehouse.
                Scan(client, "N-1");
                Assert.Equal(new[] { Brareza.Barcoder.Properties.Resources.LocationAudit_Error_NoLocationSelected }, dialogs);
                Scan(client, "L-1");
                Scan(client, "N-1");
                Scan(client, "X-404");

                Assert.Single(dialogs);
                List<string> audit = new List<string>();
                // Rows are ordered by the scanned code. An unknown code has a null ResourceId,
                // which concatenates as an empty string and gives "X-404||…".
                using (var reader = Program.DataManager.CreateCommand("SELECT ScanId, ResourceId, LocationId FROM AuditLocation ORDER BY ScanId").ExecuteReader())
                    while (reader.Read())
                        audit.Add(reader[0] + "|" + reader[1] + "|" + reader[2]);
                Assert.Equal(new[] { "N-1|" + WorkflowStore.OldNotebook + "|" + Client.Warehouse, "X-404||" + Client.Warehouse }, audit);
            });
        }

        [Fact]
        public void InventoryBrowseOpensAFoldersResourcesInResults()
        {
            Run(WorkflowStore.InventoryBrowse, (client, dialogs) =>
            {
                // OnCellClick is protected, so it is invoked through reflection with column 1 of
                // the Hardware row, as a click on that cell. The result names are sorted so the
                // check does not depend on row order.
                DataGridView grid = client.Find<DataGridView>("dgView");
                Assert.Equal(new object[] { "Hardware", 3 }, new[] { grid.Rows[0].Cells[0].Value, grid.Rows[0].Cells[1].Value });
                typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { new DataGridViewCellEventArgs(1, 0) });

                Assert.Equal("ResultsState", client.Current.Name);
                Assert.Equal(new[] { "Notebook 1", "Notebook 2", "Notebook 3" },
                    client.Find<DataGridView>("dgResult").Rows.Cast<DataGridViewRow>().Select(row => (string)row.Cells[0].Value).OrderBy(name => name));
            });
        }

        [Fact]
        public void APurchaseOrderLineIsReceivedAsAnInStockAssetOnAReceivingSlip()
        {
            Run(WorkflowStore.PurchaseOrders, (client, dialogs) =>
            {
                // Exactly one order is listed. After Next, the receiving screen opens with the
                // stock room box ticked, and one scan of PO-B-1 creates the asset from the order
                // line.
                EnhancedListView orders = client.Find<EnhancedListView>("enhancedListView");
                Assert.Equal("PO-1001", orders.Items.Cast<ListViewItem>().Single().Text);
                orders.Items[0].Selected = true;
                Client.Click(client.Find<Button>("mnuNext"));
                Client.Pump();
                Assert.Equal("POReceivingState", client.Current.Name);
                Assert.True(client.Find<CheckBox>("ChkStockRoom").Checked);
                Scan(client, "PO-B-1", "txtScan");
                client.Screenshot("/tmp/po_receiving.png");

                Assert.Empty(dialogs);
                Resource asset = Program.DataManager.LoadResource(Program.DataManager.GetSingleResourceByBarcode("PO-B-1").Id);
                Assert.Equal(new object[] { WorkflowStore.Notebook, Brareza.Barcoder.Resource.STATUS_INSTOCK, "Fabrikam", "FN-14", 550m },
                    new object[] { asset.TypeId, asset.GetAssetStatus(), asset.GetDataClassValue<string>(DataClass.ID_MANUFACTURER, "c1"),
                        asset.GetDataClassValue<string>(DataClass.ID_MANUFACTURER, "c2"), asset.DataClasses[DataClass.ID_COST_ITEMS].Rows[0]["c4"] });
                // One scan raises the received quantity to 1, both in the Procurement table and in
                // the line list's second column.
                Assert.Equal(1, Convert.ToInt32(Program.DataManager.CreateCommand("SELECT ReceivedQty FROM Procurement").ExecuteScalar()));
                Assert.Equal("1", client.Find<EnhancedListView>("LineItemList").Items[0].SubItems[1].Text);
                // The receiving slip created by the scan has a single received line, whose c9
                // points at the new asset.
                Resource slip = Program.DataManager.LoadResource((Guid)Program.DataManager.GetResourcesByType(ResourceType.ReceivingSlip).Rows[0]["Id"]);
                Assert.Equal(asset.Id, ((ItemProxy)slip.DataClasses[DataClass.ID_RECEIVED_LINE_ITEMS].Rows.Cast<DataRow>().Single()["c9"]).Id);
            });
        }

        [Fact]
        public void ThePurchaseOrderListShowsTheInvoicesAndTheOrdersAgain()
        {
            Run(WorkflowStore.PurchaseOrders, (client, dialogs) =>
            {
                // The radio buttons switch the same list between INV-2001 and PO-1001. Proceeding
                // from the invoice also opens the receiving screen.
                EnhancedListView list = client.Find<EnhancedListView>("enhancedListView");
                client.Find<RadioButton>("rBtnInv").Checked = true;
                Assert.Equal("INV-2001", list.Items.Cast<ListViewItem>().Single().Text);
                client.Screenshot("/tmp/po_invoices.png");
                client.Find<RadioButton>("rBtnPO").Checked = true;
                Assert.Equal("PO-1001", list.Items.Cast<ListViewItem>().Single().Text);

                client.Find<RadioButton>("rBtnInv").Checked = true;
                list.Items[0].Selected = true;
                Client.Click(client.Find<Button>("mnuNext"));
                Client.Pump();
                Assert.Equal("POReceivingState", client.Current.Name);
                Assert.Empty(dialogs);
            });
        }

        [Fact]
        public void TheTemplateMenuJumpsToAnotherTemplateThroughHomeAndReturnsHome()
        {
            Run(WorkflowStore.QuickScan, (client, dialogs) =>
            {
                // The menu's top items are groups whose sub-items are named by template id.
                // Picking Location Scan passes through home, so the state stack holds HomeState
                // then LocationScan, with no QuickScan left on it.
                TemplateMenu menu = client.Find<TemplateMenu>("mnuTemplate");
                menu.ShowDropDown();
                ToolStripItem locationScan = menu.DropDownItems.Cast<ToolStripMenuItem>().SelectMany(group => group.DropDownItems.Cast<ToolStripItem>())
                    .Single(item => item.Name == WorkflowStore.LocationScan);
                locationScan.PerformClick();
                Client.Pump();
                Assert.Equal(WorkflowStore.LocationScan, client.Current.Name);
                Assert.Equal(new[] { "HomeState", WorkflowStore.LocationScan }, client.Current.Manager.States.Cast<FenriNor.Forms.Application.FormWorkflowState>().Select(state => state.Name));

                // The single ToolStripButton on the main menu returns to home.
                client.Find<MenuStrip>("mnuMain").Items.OfType<ToolStripButton>().Single().PerformClick();
                Client.Pump();
                Assert.Equal("HomeState", client.Current.Name);
                Assert.Empty(dialogs);
            });
        }

        /// <summary>
        /// Starts the client with the workflows' store, enters the workflow's screen from home and
        /// runs the body with the messages shown meanwhile (each box closed as it opens).
        /// </summary>
        static void Run(string state, Action<Client, List<string>> body)
        {
            // Fill runs inside Client.Run before the workflow is entered, and the body runs only
            // once the entered state's name has been confirmed.
            Client.Run(client =>
            {
                WorkflowStore.Fill();
                List<string> dialogs = new List<string>();
                // Message boxes are modal, so every 50 ms this timer finds any open
                // MessageBoxForm, records its private msgbox_text in the order shown, and closes
                // it so the test can go on; it is disposed in finally.
                System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
                closer.Tick += (sender, e) =>
                {
                    // ToList copies the forms first, because closing a box changes OpenForms while
                    // it is being enumerated.
                    foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm").ToList())
                    {
                        dialogs.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                        box.Close();
                    }
                };
                closer.Start();
                try
                {
                    client.Current.Manager.Enter(state);
                    Client.Pump();
                    Assert.Equal(state, client.Current.Name);
                    body(client, dialogs);
                }
                finally { closer.Dispose(); }
            });
        }

        /// <summary>
        /// A code typed into the screen's scan box and entered.
        /// </summary>
        static void Scan(Client client, string code, string box = "txtBarcode")
        {
            // The code is set as text, and then the control's private toggle button is clicked to
            // submit it; Pump lets the resulting handling run before the caller checks anything.
            // Receiving screens use txtScan instead of the default box.
            ScanControl control = client.Find<ScanControl>(box);
            control.Text = code;
            Client.Click((Control)typeof(ScanControl).GetField("toggleButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control));
            Client.Pump();
        }

        /// <summary>
        /// Each call toggles the box, so calling it on a box that is already ticked clears it.
        /// </summary>
        static void Tick(Client client, string name)
        {
            // A click on the box itself, as a user ticks it (under Mono, setting Checked raises no
            // CheckStateChanged, which the screens listen to).
            Client.Click((Control)typeof(CheckBox).GetField("m_chkbox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client.Find<CheckBox>(name)));
        }
    }
}

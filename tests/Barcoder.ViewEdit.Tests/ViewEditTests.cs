/*
 * A resource type's View_ and Edit_ screens and custom templates' screens as the server makes
 * them with ValmeVel.Barcode.Synchronization's stylesheets from the download templates, stored on the client as a download
 * stores them, and run by the client's ViewState, EditState and Quick*State on a started client:
 * all tabs shown and related records opened once, Edit from View, fields, rows, owners, cost
 * centers and links changed by pickers and scans and saved with the resource's ChangeLog entry,
 * invalid values refused, a decimal column, a new asset refused without a name and saved without
 * a system number, the home button of both screens and of the custom templates' screens, and the
 * custom templates' scans: an update applied by barcode with every field selected and by serial
 * number with a ticked field, and an asset created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using Brareza.Barcoder;
using Brareza.Barcoder.Synchronization;
using FenriNor.Forms;
using FenriNor.Scanning;
using Barcoder.Screens.Tests;
using ValmeVel.Barcode.Synchronization.Command;
using Xunit;
using Label = FenriNor.Forms.Label;
using Sync = Barcoder.Data.Tests.TestClient;

namespace Barcoder.ViewEdit.Tests
{
    /// <summary>
    /// Each test starts a client, stores the Notebook type and its resources through the real
    /// download tasks (Download), answers message boxes through Answer, and drives the screens
    /// through named controls.
    /// </summary>
    public class ViewEditTests
    {
        /// <summary>
        /// Fixed ids let the generated XML and the assertions refer to the same type (Notebook),
        /// data class (Details), resources (Note9, Note8, Lab), template (Move) and association
        /// (Docked).
        /// </summary>
        static readonly Guid Notebook = new Guid("e1000000-0000-0000-0000-000000000001");
        static readonly Guid Details = new Guid("e2000000-0000-0000-0000-000000000001");
        static readonly Guid Note9 = new Guid("e3000000-0000-0000-0000-000000000001");
        static readonly Guid Move = new Guid("e4000000-0000-0000-0000-000000000001");
        static readonly Guid Note8 = new Guid("e3000000-0000-0000-0000-000000000002");
        static readonly Guid Docked = new Guid("e5000000-0000-0000-0000-000000000001");
        static readonly Guid Lab = new Guid("e6000000-0000-0000-0000-000000000001");
        /// <summary>
        /// This static answer is read by Answer's timer on every tick; tests switch it to Yes or
        /// Cancel around one step and then set it back to OK, because otherwise it would stay in
        /// force for the rest of the run.
        /// </summary>
        static DialogResult s_answer = DialogResult.OK;

        // The type's download template as GetResourceTypes builds it (size from SqlType): identity
        // (system number), barcode (its columns required, as GetResourceTypes sends them), details
        // with a number, a location foreign key and a decimal(10,3), multi-row comments, the owner
        // and cost center shares, the serial number, and the owner, cost center, location and
        // docking associations.
        static string Schema()
        {
            // dc builds a data class element whose name is picked by its id, with any id not
            // listed falling back to "Identity". max is "1" for single-row classes and "" for
            // multi-row classes such as comments, owners and cost centers.
            Func<Guid, string, string, string> dc = (dcId, max, columns) => "<dc guid=\"" + dcId + "\" max=\"" + max + "\"><name>" + (dcId == Details ? "Details" : dcId == DataClass.ID_COMMENT ? "Comments" : dcId == DataClass.ID_BARCODE ? "Barcode" : dcId == DataClass.ID_OWNERSHIP_DETAILS ? "Owners" : dcId == DataClass.ID_OWNERSHIP_COSTCENTER ? "Cost centers" : dcId == DataClass.ID_SERIALNUMBER ? "Serial number" : "Identity")
                + "</name><desc/><cs>" + columns + "</cs></dc>";
            // c closes only with "</c>", so extra must hold the ctrl attribute, the ">" that ends
            // the opening tag and any ref child. For example, "decimal(10,3)" goes through
            // SqlType.Parse once for its Type and once for its Size.
            Func<string, string, string, string, string> c = (sname, label, sqlType, extra) => "<c id=\"" + sname + "\" name=\"" + label + "\" sname=\"" + sname + "\" label=\"" + label
                + "\" type=\"" + SqlType.Parse(sqlType).Type + "\" size=\"" + SqlType.Parse(sqlType).Size + "\" req=\"False\" def=\"\" " + extra + "</c>";
            // Each association allows one item (max 1) and refers to the resource type its items
            // belong to.
            Func<Guid, string, Guid, string> a = (aId, aName, type) => "<a guid=\"" + aId + "\" max=\"1\" state=\"\"><name>" + aName + "</name><ref guid=\"" + type + "\"/></a>";
            // Only the barcode class's columns have req="False" replaced with "True". Docked
            // refers back to Notebook, so notebooks dock with notebooks.
            return "<rt guid=\"" + Notebook + "\"><name>Notebook</name><desc/><dcs>"
                + dc(DataClass.ID_IDENTITY, "1", c("c1", "System number", "nvarchar", "ctrl=\"None\">"))
                + dc(DataClass.ID_BARCODE, "1", c("c1", "Barcode", "nvarchar", "ctrl=\"None\">") + c("c2", "Scanned", "datetime", "ctrl=\"None\">")).Replace("req=\"False\"", "req=\"True\"")
                + dc(Details, "1", c("c1", "Warranty years", "int", "ctrl=\"None\">") + c("c2", "Kept at", "uniqueidentifier", "ctrl=\"ForeignKey\"><ref guid=\"" + ResourceType.Location + "\" strict=\"true\"/>")
                    + c("c3", "Weight", "decimal(10,3)", "ctrl=\"None\">"))
                + dc(DataClass.ID_COMMENT, "", c("c1", "Comment", "nvarchar", "ctrl=\"None\">"))
                + dc(DataClass.ID_OWNERSHIP_DETAILS, "", c("c1", "Owner", "uniqueidentifier", "ctrl=\"ForeignKey\"><ref guid=\"" + ResourceType.User + "\" strict=\"false\"/>")
                    + c("c2", "Percentage", "float", "ctrl=\"None\">"))
                + dc(DataClass.ID_OWNERSHIP_COSTCENTER, "", c("c1", "Cost center", "uniqueidentifier", "ctrl=\"ForeignKey\"><ref guid=\"" + ResourceType.Department + "\" strict=\"true\"/>")
                    + c("c2", "Percentage", "float", "ctrl=\"None\">"))
                + dc(DataClass.ID_SERIALNUMBER, "1", c("c1", "Serial number", "nvarchar", "ctrl=\"None\">"))
                + "</dcs><as>" + a(Association.UserOwners, "User owner", ResourceType.User) + a(Association.DepartmentOwners, "Department owner", ResourceType.Department)
                + a(Association.CostCenter, "Cost center", ResourceType.Department) + a(Association.Location, "Location", ResourceType.Location) + a(Docked, "Docked with", Notebook) + "</as></rt>";
        }

        // A notebook as GetResources sends it, docked with the other one.
        static string Resource(Guid id, string name, string barcode, Guid docked)
        {
            // These helpers build a data class with its rows, a row with a fresh id, a cell whose
            // value is wrapped in CDATA, and an association with a single item.
            Func<Guid, string, string> dc = (dcId, rows) => "<dc guid=\"" + dcId + "\" state=\"\">" + rows + "</dc>";
            Func<string, string> r = cells => "<r id=\"" + Guid.NewGuid() + "\" state=\"\">" + cells + "</r>";
            Func<string, string, string> c = (cId, value) => "<c id=\"" + cId + "\" state=\"\"><![CDATA[" + value + "]]></c>";
            Func<Guid, Guid, string> a = (aId, item) => "<a guid=\"" + aId + "\" state=\"\"><r guid=\"" + item + "\"/></a>";
            // For barcode "B-9" the data holds system number "SB-9", an empty scanned date, 3
            // warranty years, Warehouse as the keeping place, weight "2.125", the two comment
            // rows, Sales as the only owner at 100, and serial "SN-B-9".
            string data = "<r guid=\"" + id + "\" state=\"\" type=\"" + Notebook + "\"><name><![CDATA[" + name + "]]></name><dcs>"
                + dc(DataClass.ID_IDENTITY, r(c("c1", "S" + barcode))) + dc(DataClass.ID_BARCODE, r(c("c1", barcode) + c("c2", "")))
                + dc(Details, r(c("c1", "3") + c("c2", TestClient.Warehouse.ToString()) + c("c3", "2.125"))) + dc(DataClass.ID_COMMENT, r(c("c1", "Dented")) + r(c("c1", "New battery")))
                + dc(DataClass.ID_OWNERSHIP_DETAILS, r(c("c1", TestClient.Sales.ToString()) + c("c2", "100"))) + dc(DataClass.ID_SERIALNUMBER, r(c("c1", "SN-" + barcode)))
                + "</dcs><as>" + a(Association.DepartmentOwners, TestClient.Sales) + a(Association.Location, TestClient.Warehouse) + a(Docked, docked) + "</as></r>";
            // The outer element repeats the barcode, the system number, the serial, the location
            // and the owner as attributes next to the packed data, and it carries a fixed md5
            // value.
            return "<r guid=\"" + id + "\" name=\"" + name + "\" type=\"" + Notebook + "\" bc=\"" + barcode + "\" sys=\"S" + barcode + "\" ser=\"SN-" + barcode + "\" loc=\"" + TestClient.Warehouse
                + "\" own=\"" + TestClient.Sales + "\" md5=\"0123456789abcdef0123456789abcdef\">" + Sync.Pack(data) + "</r>";
        }

        // The server's transform of a download template with one of ValmeVel.Barcode.Synchronization's stylesheets.
        static string Generate(string stylesheet, string input, params object[] parameters)
        {
            // The helper type is looked up by name in the synchronization library's assembly, and
            // its methods are non-public, so both are reached through reflection.
            Type helper = typeof(ValmeVel.Barcode.Synchronization.CommandContext).Assembly.GetType("ValmeVel.Barcode.Synchronization.Command.Helper");
            // The overload is picked by its exact parameter types (string, bool) and is called
            // with the stylesheet's name and true.
            object transform = helper.GetMethod("GetCompiledTransform", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(bool) }, null)
                .Invoke(null, new object[] { stylesheet, true });
            XsltArgumentList args = new XsltArgumentList();
            // The parameters come as name and value pairs, so i steps by two: "Platform", 2,
            // "HideSystemNumber", false adds two parameters. An odd count would read past the end
            // of the array.
            for (int i = 0; i < parameters.Length; i += 2)
                args.AddParam((string)parameters[i], "", parameters[i + 1]);
            // TransformXml returns an XmlDocument, and its OuterXml is the generated screen
            // description.
            return ((XmlDocument)helper.GetMethod("TransformXml", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(XmlDocument), typeof(XslCompiledTransform), typeof(XsltArgumentList) }, null)
                .Invoke(null, new object[] { Sync.Xml(input), transform, args })).OuterXml;
        }

        // The type and the resource as the download tasks store GetResourceTypes' and
        // GetResources' replies.
        static void Download()
        {
            string schema = Schema();
            // All three hide flags are false, so the system number, the cost center association
            // and the owner associations stay on the generated screens.
            string xpd = Generate("ResourceTypeXPDGenerator.xsl", schema, "Platform", 2, "HideSystemNumber", false, "HideCostCenterAssociation", false, "HideOwnerAssociations", false);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The type record has Asset as its parent and base, the bounds 2 and 3, a fresh folder
            // id, and both the schema and the generated screens packed inside it.
            Sync.Download(new DownloadResourceHierarchyBatchTask(null, parameters, null, 0), "<rts><rt guid=\"" + Notebook + "\" name=\"Notebook\" fldr=\"" + Guid.NewGuid()
                + "\" prnt=\"" + ResourceType.Asset + "\" lft=\"2\" rgt=\"3\" crt=\"True\" bid=\"" + ResourceType.Asset + "\"><xml>" + Sync.Pack(schema) + "</xml><xpd>" + Sync.Pack(xpd) + "</xpd></rt></rts>");
            // The two notebooks are docked with each other, and Lab is a location with barcode
            // "L-2" and serial "SN-L-2".
            Sync.Download(new DownloadResourcesBatchTask(null, parameters, null, 0), "<rs>" + Resource(Note9, "Notebook 9", "B-9", Note8) + Resource(Note8, "Notebook 8", "B-8", Note9)
                + TestClient.Resource(Lab, "Lab", ResourceType.Location, "L-2", "SN-L-2") + "</rs>");
        }

        // Searches Notebook 9 by its barcode, which opens its View screen.
        static void FindNotebook9(TestClient client)
        {
            // The search screen's Find opens the View screen of the resource whose barcode is
            // entered, here Notebook 9.
            client.Current.Manager.Enter(TestClient.Search);
            client.Find<FenriNor.Forms.TextBox>("txtBarcode").Text = "B-9";
            TestClient.Click(client.Find<Button>("mnuFind"));
        }

        [Fact]
        public void AResourceIsViewedOnAllTabsEditedAndSavedWithItsChangeLog()
        {
            TestClient.Run(client =>
            {
                // Answer is started first so that every message box raised during the test is
                // answered and its text collected.
                List<string> dialogs = Answer();
                Download();
                FindNotebook9(client);
                // The View screen's state is named "View_" followed by the type's id.
                Assert.Equal("View_" + Notebook, client.Current.Name);
                Assert.IsType<ViewState>(client.Current);

                FenriNor.Forms.TabControl tabs = client.Find<FenriNor.Forms.TabControl>("tabDataClasses");
                // The first tab carries the type's name, and the data class tabs follow in the
                // schema's order, so Details sits at index 3 and Comments at 4.
                Assert.Equal(new[] { "Notebook", "Identity", "Barcode", "Details", "Comments", "Owners", "Cost centers", "Serial number" }, tabs.TabPages.Cast<TabPage>().Select(page => page.Text));
                Assert.Equal("Notebook 9", client.Find<Label>("lblName").Text);
                client.Screenshot("/tmp/view.png");
                // Association lists are named "A_" + association id + "_value"; the location shows
                // its name, not its id.
                Assert.Equal("Warehouse", client.Find<BindableListView>("A_" + Association.Location + "_value").Items[0].Text);
                Assert.Equal("Sales", client.Find<BindableListView>("A_" + Association.DepartmentOwners + "_value").Items[0].Text);
                // The notebook has no user owner, so the panel that holds the user owners is
                // hidden.
                Assert.False(client.Find<Control>("A_" + Association.UserOwners + "_value").Parent.Visible);
                tabs.SelectedIndex = 3;
                Assert.Equal("3", client.Find<Label>("DC_" + Details + "_c1").Text);
                // The foreign key cell shows the referenced location's name.
                Assert.Equal("Warehouse", client.Find<Label>("DC_" + Details + "_c2").Text);
                tabs.SelectedIndex = 4;
                NumericUpDown rows = client.Find<NumericUpDown>("DC_" + DataClass.ID_COMMENT + "_nudRows");
                // The row selector runs from 1 to the two stored comment rows and starts on the
                // first one.
                Assert.Equal(new[] { 1m, 2m, 1m }, new[] { rows.Minimum, rows.Maximum, rows.Value });
                Assert.Equal("Dented", client.Find<Label>("DC_" + DataClass.ID_COMMENT + "_c1").Text);
                // Selecting row 2 rebinds the label to the second comment.
                rows.Value = 2;
                Assert.Equal("New battery", client.Find<Label>("DC_" + DataClass.ID_COMMENT + "_c1").Text);

                // An associated record opens in its own view; from there, the first record, which
                // is open already, is offered to return to instead.
                tabs.SelectedIndex = 0;
                BindableListView docked = client.Find<BindableListView>("A_" + Docked + "_value");
                // The item is selected before the click, because the click opens the selected
                // item.
                docked.Items[0].Selected = true;
                TestClient.Click(docked);
                Assert.Equal(new[] { "View_" + Notebook, "Notebook 8" }, new[] { client.Current.Name, client.Find<Label>("lblName").Text });
                // The list is looked up again because Notebook 8's view is a separate screen.
                docked = client.Find<BindableListView>("A_" + Docked + "_value");
                docked.Items[0].Selected = true;
                // Yes answers the question about the already-open record, which takes the user
                // back to Notebook 9.
                s_answer = DialogResult.Yes;
                // Clearing the collected texts leaves only this step's message box to check.
                dialogs.Clear();
                TestClient.Click(docked);
                Assert.Equal(new[] { Brareza.Barcoder.Properties.Resources.Edit_Resource_Already_Open }, dialogs);
                Assert.Equal("Notebook 9", client.Find<Label>("lblName").Text);
                s_answer = DialogResult.OK;
                // The tab control is looked up again after the change of screens.
                tabs = client.Find<FenriNor.Forms.TabControl>("tabDataClasses");

                // A foreign key and an owner open the related record (in the harness's screens of
                // their types, from this assembly).
                foreach (Guid type in new[] { ResourceType.Location, ResourceType.Department })
                    foreach (string screen in new[] { "View_", "Edit_" })
                        Program.ApplicationManager.RegisterState(screen + type, "<bm:Presentation xmlns:bm=\"FenriNor.Forms\" xmlns:t=\"Barcoder.Screens.Tests[Barcoder.ViewEdit.Tests]\">"
                            + "<t:OpenedState Name=\"View_" + type + "\"/><t:OpenedState Name=\"Edit_" + type + "\"/></bm:Presentation>");
                tabs.SelectedIndex = 3;
                // Clicking the foreign key label opens the Warehouse location in the View screen
                // registered for its type.
                TestClient.Click(client.Find<Label>("DC_" + Details + "_c2"));
                Assert.Equal("View_" + ResourceType.Location, client.Current.Name);
                // The opened state keeps the resource it was opened with in Data, so its id can be
                // compared.
                Assert.Equal(TestClient.Warehouse, ((Resource)((OpenedState)client.Current).Data).Id);
                client.Current.Manager.Return();
                client.Find<FenriNor.Forms.TabControl>("tabDataClasses").SelectedIndex = 5;
                // OnCellClick is protected, so it is invoked through reflection to click the first
                // cell of the owner grid, which opens that owner.
                typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(client.Find<DataGridView>("DC_" + DataClass.ID_OWNERSHIP_DETAILS + "_grid"), new object[] { new DataGridViewCellEventArgs(0, 0) });
                Assert.Equal("View_" + ResourceType.Department, client.Current.Name);
                Assert.Equal(TestClient.Sales, ((Resource)((OpenedState)client.Current).Data).Id);
                client.Current.Manager.Return();
                // After two returns the notebook's own view is current again.
                Assert.Equal("View_" + Notebook, client.Current.Name);
                tabs = client.Find<FenriNor.Forms.TabControl>("tabDataClasses");
                tabs.SelectedIndex = 0;

                // Edit from the view opens the Edit screen of the same type, with the same eight
                // tabs.
                TestClient.Click(client.Find<Button>("mnuEdit"));
                Assert.Equal("Edit_" + Notebook, client.Current.Name);
                Assert.IsType<EditState>(client.Current);
                tabs = client.Find<FenriNor.Forms.TabControl>("tabDataClasses");
                Assert.Equal(8, tabs.TabPages.Count);
                Assert.Equal("Notebook 9", client.Find<Control>("txtName").Text);
                // Picker items are item proxies that carry the related record's name and id.
                Assert.Equal("Sales", ((ItemProxy)client.Find<Picker>("A_" + Association.DepartmentOwners + "_value").Items[0]).Name);

                // A linked record by scan: a location sets the location.
                Scan("L-2");
                // "L-2" is Lab's barcode, and Lab is a location, so the scan fills the location
                // association.
                Assert.Equal("Lab", ((ItemProxy)client.Find<Picker>("A_" + Association.Location + "_value").Items[0]).Name);

                // An owner by the owner picker: a user replaces the department, and the owner
                // shares are calculated again.
                client.WhenShown("OwnerPickerState", () =>
                {
                    // The action registered through WhenShown runs when the owner picker appears:
                    // it switches the picker to users, selects the user with that name and
                    // confirms.
                    TestClient.Click(client.Find<RadioButton>("fieldUser"));
                    EnhancedListView users = client.Find<EnhancedListView>("enhancedListView");
                    // Single fails unless exactly one list item has that text.
                    users.Items.Cast<ListViewItem>().Single(item => item.Text == "Ann").Selected = true;
                    TestClient.Click(client.Find<Button>("mnuOk"));
                });
                // EditClick presses the picker's private edit button, which shows the owner
                // picker.
                EditClick(client.Find<Picker>("A_" + Association.DepartmentOwners + "_value"));
                // Choosing a user replaces the department owner, so the user owners panel is now
                // visible.
                Assert.True(client.Find<Control>("A_" + Association.UserOwners + "_value").Parent.Visible);
                Assert.Equal("Ann", ((ItemProxy)client.Find<Picker>("A_" + Association.UserOwners + "_value").Items[0]).Name);
                tabs.SelectedIndex = 5;
                DataGridView shares = client.Find<DataGridView>("DC_" + DataClass.ID_OWNERSHIP_DETAILS + "_grid");
                // In the share grid, column 1 holds the owner's name and column 2 the share; the
                // single owner gets 100.
                Assert.Equal(new[] { "Ann", "100" }, new[] { shares[1, 0].FormattedValue, shares[2, 0].FormattedValue });

                // A cost center by the picker: its shares are calculated.
                client.WhenShown("PickerState", () =>
                {
                    // The generic picker lists the departments, and Sales is chosen as the cost
                    // center.
                    client.Find<EnhancedListView>("enhancedListView").Items.Cast<ListViewItem>().Single(item => item.Text == "Sales").Selected = true;
                    TestClient.Click(client.Find<Button>("mnuOk"));
                });
                EditClick(client.Find<Picker>("A_" + Association.CostCenter + "_value"));
                tabs.SelectedIndex = 6;
                DataGridView centers = client.Find<DataGridView>("DC_" + DataClass.ID_OWNERSHIP_COSTCENTER + "_grid");
                // A single cost center also gets a share of 100.
                Assert.Equal(new[] { "Sales", "100" }, new[] { centers[1, 0].FormattedValue, centers[2, 0].FormattedValue });

                // A foreign key by its picker.
                tabs.SelectedIndex = 3;
                client.WhenShown("PickerState", () =>
                {
                    client.Find<EnhancedListView>("enhancedListView").Items.Cast<ListViewItem>().Single(item => item.Text == "Lab").Selected = true;
                    TestClient.Click(client.Find<Button>("mnuOk"));
                });
                // The foreign key's picker replaces Warehouse with Lab.
                EditClick(client.Find<Picker>("DC_" + Details + "_c2"));
                Assert.Equal("Lab", ((ItemProxy)client.Find<Picker>("DC_" + Details + "_c2").Items[0]).Name);

                // Shares must add up to 100; the calculation makes them.
                tabs.SelectedIndex = 5;
                // Validators are found as the column's control name followed by "_ValidatorProxy".
                FenriNor.Forms.Validation.ValidatorProxy percentages = client.Find<FenriNor.Forms.Validation.ValidatorProxy>("DC_" + DataClass.ID_OWNERSHIP_DETAILS + "_c2_ValidatorProxy");
                // A single share of 50 does not add up to 100, so validation fails.
                shares[2, 0].Value = 50.0;
                Assert.False(percentages.Validate());
                // AutoCalculate spreads 100 over the owners, which puts the single share back at
                // 100.
                TestClient.Click(client.Find<Button>("DC_" + DataClass.ID_OWNERSHIP_DETAILS + "_AutoCalculate"));
                Assert.True(percentages.Validate());
                Assert.Equal("100", shares[2, 0].FormattedValue);

                // Another record's barcode is refused.
                FenriNor.Forms.Validation.ValidatorProxy barcode = client.Find<FenriNor.Forms.Validation.ValidatorProxy>("DC_" + DataClass.ID_BARCODE + "_c1_ValidatorProxy");
                // "B-8" is Notebook 8's barcode, so the barcode validator refuses it right away.
                client.Find<Control>("DC_" + DataClass.ID_BARCODE + "_c1").Text = "B-8";
                Assert.False(barcode.IsValid);
                // The message is filled with the barcode, the name of the resource that has it and
                // that resource's type name; Trim removes the white space around the validator's
                // text.
                Assert.Equal(string.Format(Brareza.Barcoder.Properties.Resources.Error_BarcodeAlreadyInUse, "B-8", "Notebook 8", "Notebook"), barcode.ErrorMessage.Trim());
                // The resource's own barcode is accepted again.
                client.Find<Control>("DC_" + DataClass.ID_BARCODE + "_c1").Text = "B-9";
                Assert.True(barcode.IsValid);

                // Rows of a multi-row class: one added, the first one deleted (after asking).
                tabs.SelectedIndex = 4;
                // Controls of a data class are named "DC_" + class id + "_" + column or button
                // name.
                string comment = "DC_" + DataClass.ID_COMMENT + "_";
                // AddRow adds a third comment row and shows it.
                TestClient.Click(client.Find<Button>(comment + "AddRow"));
                Assert.Equal(3m, client.Find<NumericUpDown>(comment + "nudRows").Value);
                client.Find<Control>(comment + "c1").Text = "Charger missing";
                client.Find<Control>(comment + "c1").DataBindings[0].WriteValue(); // as leaving the box does
                // Going back to row 1 shows "Dented" again, which shows that the new text was kept
                // in row 3.
                client.Find<NumericUpDown>(comment + "nudRows").Value = 1;
                Assert.Equal("Dented", client.Find<Control>(comment + "c1").Text);
                // Yes confirms the deletion question, and DeleteRow removes the row shown,
                // "Dented".
                s_answer = DialogResult.Yes;
                TestClient.Click(client.Find<Button>(comment + "DeleteRow"));
                s_answer = DialogResult.OK;
                // Three rows less the deleted one leaves a maximum of 2.
                Assert.Equal(2m, client.Find<NumericUpDown>(comment + "nudRows").Maximum);

                tabs.SelectedIndex = 3;
                // "five" is not a valid int for the warranty years column.
                client.Find<Control>("DC_" + Details + "_c1").Text = "five";
                client.Screenshot("/tmp/edit.png");
                dialogs.Clear();
                // The save is refused: the screen stays, the field is marked invalid and one
                // message box reports invalid fields.
                TestClient.Click(client.Find<Button>("mnuSave"));
                Assert.Equal("Edit_" + Notebook, client.Current.Name);
                Assert.False(client.Find<FenriNor.Forms.Validation.ValidatorProxy>("DC_" + Details + "_c1_ValidatorProxy").IsValid);
                Assert.Equal(new[] { Brareza.Barcoder.Properties.Resources.Edit_Error_InvalidFields }, dialogs);
                // The stored value is still 3, so the refused save wrote nothing.
                Assert.Equal(3, Program.DataManager.LoadResource(Note9).GetDataClassValue<int>(Details, "c1"));

                client.Find<Control>("DC_" + Details + "_c1").Text = "5";
                // Leaving with changes asks whether to save them; Cancel stays.
                s_answer = DialogResult.Cancel;
                dialogs.Clear();
                // Return with unsaved changes asks whether to save; the Cancel answer keeps the
                // Edit screen open.
                client.Current.Manager.Return();
                Assert.Equal(new[] { Brareza.Barcoder.Properties.Resources.Edit_Message_ConfirmSaveResource }, dialogs);
                Assert.Equal("Edit_" + Notebook, client.Current.Name);
                s_answer = DialogResult.OK;
                // With the OK answer the save goes through and leads back to the View screen.
                TestClient.Click(client.Find<Button>("mnuSave"));
                Assert.Equal("View_" + Notebook, client.Current.Name);
                // The resource is loaded again from the store to check what was written.
                Resource saved = Program.DataManager.LoadResource(Note9);
                Assert.Equal(5, saved.GetDataClassValue<int>(Details, "c1"));
                // The user owner replaced the department owner, so the department owner list comes
                // back empty.
                Assert.Equal(new[] { "Ann" }, saved.Associations[Association.UserOwners].Cast<ItemProxy>().Select(owner => owner.Name));
                Assert.Empty(saved.Associations[Association.DepartmentOwners].Cast<ItemProxy>());
                // The scanned location and the foreign key picked afterwards both point at Lab.
                Assert.Equal(Lab, saved.GetLocation());
                Assert.Equal(Lab, ((ItemProxy)saved.DataClasses[Details].Rows[0]["c2"]).Id);
                Assert.Equal(TestClient.Sales, ((ItemProxy)saved.DataClasses[DataClass.ID_OWNERSHIP_COSTCENTER].Rows[0]["c1"]).Id);
                // "Dented" was deleted, so the comments left are the second original row and the
                // added one, in that order.
                Assert.Equal(new[] { "New battery", "Charger missing" }, saved.DataClasses[DataClass.ID_COMMENT].Rows.Cast<System.Data.DataRow>().Select(row => row["c1"]));
                // The count must be exactly one for Note9's id, so the resource has a single
                // ChangeLog entry after the refused and the accepted save.
                using (var command = Program.DataManager.CreateCommand("SELECT COUNT(*) FROM ChangeLog WHERE Id = @Id"))
                {
                    command.Parameters.Add("Id", Note9);
                    Assert.Equal(1, Convert.ToInt32(command.ExecuteScalar()));
                }
            });
        }

        [Fact]
        public void ANewAssetNeedsANameButNoSystemNumber()
        {
            TestClient.Run(client =>
            {
                List<string> dialogs = Answer();
                Download();
                client.Current.Manager.Enter(TestClient.Search);
                // New on the search screen asks for the asset type; Next then opens that type's
                // Edit screen for a new resource.
                TestClient.Click(client.Find<Button>("mnuNew"));
                client.Find<ListBox>("assetListBox").SelectedValue = Notebook;
                TestClient.Click(client.Find<Button>("mnuNext"));
                Assert.Equal("Edit_" + Notebook, client.Current.Name);

                // An empty name is refused with the name-required message on the name's validator.
                client.Find<Control>("txtName").Text = "";
                TestClient.Click(client.Find<Button>("mnuSave"));
                Assert.Equal("Edit_" + Notebook, client.Current.Name);
                Assert.Equal(Brareza.Barcoder.Properties.Resources.Edit_Error_ResourceNameRequired, client.Find<FenriNor.Forms.Validation.ValidatorProxy>("txtName_ValidatorProxy").ErrorMessage.Trim());

                client.Find<Control>("txtName").Text = "Notebook 10";
                // Tab 2 is the barcode class, whose columns the schema marks as required.
                client.Find<FenriNor.Forms.TabControl>("tabDataClasses").SelectedIndex = 2;
                client.Find<Control>("DC_" + DataClass.ID_BARCODE + "_c1").Text = "B-10";
                dialogs.Clear();
                // The save must go through without any message box, even though no system number
                // was entered, and it returns to the search screen.
                TestClient.Click(client.Find<Button>("mnuSave"));
                Assert.Empty(dialogs);
                Assert.Equal(TestClient.Search, client.Current.Name);
                // The new resource is found by its name among the resources of the type; Single
                // requires exactly one match.
                System.Data.DataRow row = Program.DataManager.GetResourcesByType(Notebook).Rows.Cast<System.Data.DataRow>().Single(r => (string)r["Name"] == "Notebook 10");
                Assert.True(string.IsNullOrEmpty(Program.DataManager.LoadResource((Guid)row["Id"]).GetSystemNumber()));
            });
        }

        [Fact]
        public void ADecimalColumnIsViewedEditedAndSaved()
        {
            TestClient.Run(client =>
            {
                List<string> dialogs = Answer();
                Download();
                FindNotebook9(client);
                client.Find<FenriNor.Forms.TabControl>("tabDataClasses").SelectedIndex = 3;
                // The decimal(10,3) column shows its stored "2.125" as it is.
                Assert.Equal("2.125", client.Find<Label>("DC_" + Details + "_c3").Text);

                TestClient.Click(client.Find<Button>("mnuEdit"));
                client.Find<FenriNor.Forms.TabControl>("tabDataClasses").SelectedIndex = 3;
                client.Find<Control>("DC_" + Details + "_c3").Text = "1.5";
                TestClient.Click(client.Find<Button>("mnuSave"));
                Assert.Equal("View_" + Notebook, client.Current.Name);
                // The entered "1.5" is stored and read back as the decimal 1.5.
                Assert.Equal(1.5m, Program.DataManager.LoadResource(Note9).GetDataClassValue<decimal>(Details, "c3"));
                Assert.Empty(dialogs);
            });
        }

        [Fact]
        public void TheHomeButtonLeadsHomeFromViewAndEdit()
        {
            TestClient.Run(client =>
            {
                List<string> dialogs = Answer();
                Download();
                // The first pass presses Home on the View screen and the second on the Edit
                // screen; each pass starts again from the search screen.
                foreach (bool edit in new[] { false, true })
                {
                    FindNotebook9(client);
                    if (edit)
                        TestClient.Click(client.Find<Button>("mnuEdit"));
                    Assert.Equal((edit ? "Edit_" : "View_") + Notebook, client.Current.Name);
                    client.Home();
                    Assert.Equal("HomeState", client.Current.Name);
                }
                // No message box appeared, so leaving an unchanged Edit screen asks nothing.
                Assert.Empty(dialogs);
            });
        }

        // A custom template as GetTemplates sends it: its data description (none for a view
        // template), with the Identity and Barcode classes that it adds to every template as the
        // console has them (nullable), and its screen made from that and its configuration by the
        // type's stylesheet; then opened from Home's menu of its group, as a user opens it.
        static void OpenTemplate(TestClient client, string stylesheet, string menu, string group, string scanField = "Barcode", bool selection = true)
        {
            // The Identity and Barcode class elements are copied from the type's schema, and the
            // barcode's req="True" is turned back into "False".
            string required = string.Concat(Sync.Xml(Schema()).SelectNodes("rt/dcs/dc[@guid='" + DataClass.ID_IDENTITY + "' or @guid='" + DataClass.ID_BARCODE + "']")
                .Cast<XmlNode>().Select(node => node.OuterXml)).Replace("req=\"True\"", "req=\"False\"");
            // The template's data description holds those two classes and a single location
            // association.
            string schema = "<t guid=\"" + Move + "\"><name>Move</name><desc/><dcs>" + required + "</dcs><as><a guid=\"" + Association.Location + "\" max=\"1\" state=\"\"><name>Location</name><ref guid=\""
                + ResourceType.Location + "\"/></a></as></t>";
            // The configuration is appended before "</t>": the scan field, the Selection option's
            // default, a hidden CreateOnUnknown set to false, the Edit and View actions, and the
            // location association as the only field; "platform" is passed as 2.
            string xpd = Generate(stylesheet, schema.Replace("</t>", "<template scanField=\"" + scanField + "\"><options><option name=\"Selection\" default=\"" + selection + "\" visible=\"True\"/>"
                + "<option name=\"CreateOnUnknown\" default=\"False\" visible=\"False\"/></options><action values=\"Edit,View\"/><fields><field type=\"Association\" guid=\""
                + Association.Location + "\" columnName=\"\" visible=\"True\"/></fields></template></t>"), "platform", 2);
            // A view template is sent with an empty xml element, while the others carry the packed
            // description. grp picks the group whose Home menu lists the template.
            Sync.Download(new DownloadTemplatesBatchTask(null, new Dictionary<string, object>(), null, 0), "<ts><t guid=\"" + Move + "\" name=\"Move\" sys=\"0\" ord=\"1\" grp=\""
                + group + "\"><xml>" + (menu == "ctxMnuView" ? "" : Sync.Pack(schema)) + "</xml><xpd>" + Sync.Pack(xpd) + "</xpd></t></ts>");

            // Home's menus are read again when it shows again.
            TestClient.Click(client.Find<Label>("lblAbout"));
            // Returning from the About screen shows Home again, and Home then reads its menus
            // again.
            client.Current.Manager.Return();
            // Menu items are keyed by the template's id, and the template's screen state is named
            // by that id too.
            client.Find<ContextMenuStrip>(menu).Items[Move.ToString()].PerformClick();
            Assert.Equal(Move.ToString(), client.Current.Name);
        }

        static void Scan(string code)
        {
            // The code is fed to the scan manager as if the device had read it, with no sender and
            // an unknown symbology.
            Program.ScanManager.OnScannerDataReceived(null, new ScanDataReceivedEventArgs(new ScanData(code, ScanDataTypes.Unknown)));
        }

        /// <summary>
        /// Each case pairs a stylesheet with the Home menu and group that list its template and the
        /// state type that must run it.
        /// </summary>
        [Theory]
        [InlineData("CreateTemplateXPDGenerator.xsl", "ctxMnuCreate", "5eec5f5c-bf2e-4e51-a6b0-fee436d2f731", typeof(QuickCreateState))]
        [InlineData("UpdateTemplateXPDGenerator.xsl", "ctxMnuUpdate", "eb4ab1bf-251f-4963-8fa1-ab59709a4bbd", typeof(QuickUpdateState))]
        [InlineData("ViewTemplateXPDGenerator.xsl", "ctxMnuView", "08870c44-1785-421b-892c-0169132002c3", typeof(QuickViewState))]
        public void ACustomTemplateRendersWithTheScreenOfItsTypeAndLeadsHome(string stylesheet, string menu, string group, Type state)
        {
            TestClient.Run(client =>
            {
                List<string> dialogs = Answer();
                Download();
                OpenTemplate(client, stylesheet, menu, group);
                // The screen generated by the stylesheet must be run by the state type expected
                // for that template type.
                Assert.IsType(state, client.Current);
                client.Home();
                Assert.Equal("HomeState", client.Current.Name);
                Assert.Empty(dialogs);
            });
        }

        [Fact]
        public void ACustomUpdateTemplateAppliesItsValuesToAScannedAssetAndKeepsItsBarcode()
        {
            TestClient.Run(client =>
            {
                List<string> dialogs = Answer();
                Download();
                OpenTemplate(client, "UpdateTemplateXPDGenerator.xsl", "ctxMnuUpdate", "eb4ab1bf-251f-4963-8fa1-ab59709a4bbd");
                Assert.IsType<QuickUpdateState>(client.Current);

                // With barcode as the scan field, "L-2" finds Lab, which fills the template's
                // location field.
                Scan("L-2");
                Assert.Equal("Lab", ((ItemProxy)client.Find<Picker>("A_" + Association.Location + "_value").Items[0]).Name);
                // Scanning the notebook applies the template's values to it at once, because
                // Selection defaults to true, and the screen shows the scanned name.
                Scan("B-9");
                Assert.Equal("Notebook 9", client.Find<Label>("lblNameValue").Text);
                Assert.Empty(dialogs);
                Resource saved = Program.DataManager.LoadResource(Note9);
                Assert.Equal(Lab, saved.GetLocation());
                // The template contains the Barcode class, but the update must keep the notebook's
                // own barcode "B-9".
                Assert.Equal("B-9", saved.GetBarcode());
            });
        }

        [Fact]
        public void ACustomUpdateTemplateScanningSerialNumbersFindsTheAssetByItsSerial()
        {
            TestClient.Run(client =>
            {
                List<string> dialogs = Answer();
                Download();
                // The scan field is Serial and Selection defaults to false, so fields apply only
                // when they are ticked.
                OpenTemplate(client, "UpdateTemplateXPDGenerator.xsl", "ctxMnuUpdate", "eb4ab1bf-251f-4963-8fa1-ab59709a4bbd", "Serial", false);

                // Every scan is looked up by serial number, the location's too.
                Scan("SN-L-2");
                // Lab is found by its serial "SN-L-2", not by its barcode.
                Assert.Equal("Lab", ((ItemProxy)client.Find<Picker>("A_" + Association.Location + "_value").Items[0]).Name);
                // The location field is ticked so that the next scan applies it.
                client.Find<FenriNor.Forms.CheckBox>("A_" + Association.Location + "_label").Checked = true;
                Scan("SN-B-9");
                Assert.Equal("Notebook 9", client.Find<Label>("lblNameValue").Text);
                Assert.Equal(Lab, Program.DataManager.LoadResource(Note9).GetLocation());
                // An unknown serial shows the unknown-resource text instead of a name, and no
                // message box.
                Scan("SN-404");
                Assert.Equal(Brareza.Barcoder.Properties.Resources.Scanning_Value_UnknownResourceName, client.Find<Label>("lblNameValue").Text);
                Assert.Empty(dialogs);
            });
        }

        [Fact]
        public void ACustomCreateTemplateCreatesTheScannedAssetInTheScannedLocation()
        {
            TestClient.Run(client =>
            {
                List<string> dialogs = Answer();
                Download();
                OpenTemplate(client, "CreateTemplateXPDGenerator.xsl", "ctxMnuCreate", "5eec5f5c-bf2e-4e51-a6b0-fee436d2f731");
                // The asset type is chosen before scanning, so the created resource gets this
                // type.
                client.Find<ComboBox>("cbAssetType").SelectedValue = Notebook;

                // The location is scanned first, then an unknown barcode, which creates the asset
                // in that location.
                Scan("L-2");
                Scan("NEW-9001");
                Assert.Empty(dialogs);
                // The created resource is looked up by the scanned barcode and then loaded in
                // full.
                Resource created = Program.DataManager.LoadResource(Program.DataManager.GetSingleResourceByBarcode("NEW-9001").Id);
                Assert.Equal(Notebook, created.TypeId);
                Assert.Equal(Lab, created.GetLocation());
            });
        }

        static void EditClick(Picker picker)
        {
            // btnEdit is a private field of Picker, so it is read through reflection and clicked
            // as a user would click it.
            TestClient.Click((Control)typeof(Picker).GetField("btnEdit", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(picker));
        }

        // Answers every message box the client shows from now on with s_answer; gives their texts.
        static List<string> Answer()
        {
            List<string> texts = new List<string>();
            // A Windows Forms timer ticks on the UI thread, and the message loop of an open modal
            // box keeps it ticking every 50 ms.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // Boxes are recognised by their type name; ToList copies the list first, because
                // closing a box changes OpenForms.
                foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm").ToList())
                {
                    // The text is read from the box's private msgbox_text field.
                    texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    // Setting DialogResult on the modal box closes it with the current answer.
                    box.DialogResult = s_answer;
                }
            };
            timer.Start();
            // The list keeps filling as boxes appear, so tests clear it before a step whose boxes
            // they check.
            return texts;
        }
    }
}

/*
 * What the scanning workflows need in the store beside the screens harness's fill, downloaded as
 * a synchronisation downloads it: a folder tree, an asset type with the data classes and
 * associations the workflows write (barcode, serial, system number, maker, comment, ownership,
 * cost items; location, status, cost center, owners), the status values, a stock room, the
 * receiving slip and purchase order types, assets, a purchase order and an invoice with one open
 * line each, and the workflow templates. The screens are registered as Program.InitAndStart
 * registers them.
 */
using System;
using System.Collections.Generic;
using Brareza.Barcoder;
using Brareza.Barcoder.Synchronization;
using Client = Barcoder.Screens.Tests.TestClient;
using Store = Barcoder.Data.Tests.TestClient;

namespace Barcoder.Workflows.Tests
{
    internal static class WorkflowStore
    {
        /// <summary>
        /// Root and Hardware are the two folder ids; Notebook is the asset type; the remaining ids
        /// name the resources and procurement records that the tests load back once a workflow has
        /// written to them.
        /// </summary>
        public static readonly Guid Root = new Guid("f0000000-0000-0000-0000-000000000001");
        public static readonly Guid Hardware = new Guid("f0000000-0000-0000-0000-000000000002");
        public static readonly Guid Notebook = new Guid("e0000000-0000-0000-0000-000000000001");
        public static readonly Guid OldNotebook = new Guid("d0000000-0000-0000-0000-000000000001");
        public static readonly Guid NewNotebook = new Guid("d0000000-0000-0000-0000-000000000002");
        public static readonly Guid Unlabelled = new Guid("d0000000-0000-0000-0000-000000000003");
        public static readonly Guid StockRoom = new Guid("d0000000-0000-0000-0000-000000000004");
        public static readonly Guid Order = new Guid("d0000000-0000-0000-0000-000000000005");
        public static readonly Guid OrderLine = new Guid("d0000000-0000-0000-0000-000000000006");
        public static readonly Guid Supplier = new Guid("d0000000-0000-0000-0000-000000000007");
        public static readonly Guid Invoice = new Guid("d0000000-0000-0000-0000-000000000008");

        /// <summary>
        /// These are strings because each serves as a template's guid, as the name its state is
        /// registered under at the end of Fill, and as the value tests compare with
        /// client.Current.Name and with the template menu's item names.
        /// </summary>
        public const string QuickScan = "ba67814f-df24-405c-999a-be1462d46f78";
        public const string LocationScan = "b3f49764-2477-47a2-9ef6-4309feedc361";
        public const string OwnerScan = "39f6e6fd-da3f-4fec-bf45-b745e303c176";
        public const string AssetScan = "28ca6324-31a0-4a23-af32-faa24d6e0b19";
        public const string Receiving = "497861ca-3255-4e2d-97ff-c7a415827459";
        public const string AssignBarcode = "fc366b24-35f5-4726-94da-be6180613bb3";
        public const string AssetReplacement = "c23d3745-2be5-4a62-8076-75ecdf4aeb52";
        public const string LocationAudit = "fde6cb04-63c2-4018-b16c-e8a759accaf0";
        public const string InventoryBrowse = "b424ac82-8ec6-40d9-895e-375a8f72cd87";
        public const string PurchaseOrders = "efcdc10d-71c9-4405-b307-6265978f3ed5";

        /// <summary>
        /// Each template's grp attribute takes one of these three ids, so the templates fall into
        /// three groups.
        /// </summary>
        const string Update = "eb4ab1bf-251f-4963-8fa1-ab59709a4bbd",
            Create = "5eec5f5c-bf2e-4e51-a6b0-fee436d2f731", Audit = "8f4b15b6-0cf5-4d19-985f-88e8c97f550f";

        /// <summary>
        /// Each download refers to ids that an earlier step put in place: types name the folders,
        /// resources name the types, procurement lines name the order, invoice, stock room and
        /// asset type, and the state registrations use the template ids.
        /// </summary>
        public static void Fill()
        {
            // One empty dictionary is handed to every download task's constructor.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The folder tree has "All" at the top, with Guid.Empty as its parent, and "Hardware"
            // beneath it; the Notebook type is filed under Hardware and the other types under All.
            Store.Download(new DownloadFolderHierarchyTask(null, parameters), "<fs><f name=\"All\" guid=\"" + Root + "\" prnt=\"" + Guid.Empty
                + "\"/><f name=\"Hardware\" guid=\"" + Hardware + "\" prnt=\"" + Root + "\"/></fs>");

            // The max text is inserted verbatim into a dc or a element, so Dc(id, single, cols)
            // opens as <dc guid="…" max="1"> and Dc(id, many, cols) as <dc guid="…" > with no max
            // attribute.
            string single = "max=\"1\"", many = "";
            // The notebook schema's column types match what the tests read back: barcode c2 is the
            // datetime the asset scan fills in, manufacturer has two text columns, and the cost
            // items' c4 is the money value checked after purchase order receiving; location and
            // status take one item each, cost center and the two owner lists several.
            string asset = Schema(Notebook, "Notebook",
                Dc(DataClass.ID_IDENTITY, single, C("c1", "nvarchar")) + Dc(DataClass.ID_BARCODE, single, C("c1", "nvarchar") + C("c2", "datetime"))
                + Dc(DataClass.ID_SERIALNUMBER, single, C("c1", "nvarchar")) + Dc(DataClass.ID_MANUFACTURER, single, C("c1", "nvarchar") + C("c2", "nvarchar"))
                + Dc(DataClass.ID_COMMENT, single, C("c1", "nvarchar"))
                + Dc(DataClass.ID_OWNERSHIP_COSTCENTER, many, Fk("c1", ResourceType.CostCenter) + C("c2", "float"))
                + Dc(DataClass.ID_OWNERSHIP_DETAILS, many, Fk("c1", ResourceType.Department) + C("c2", "float"))
                + Dc(DataClass.ID_COST_ITEMS, many, Fk("c1", ResourceType.Resource) + Fk("c2", ResourceType.Resource) + C("c3", "datetime") + C("c4", "money")
                    + C("c5", "nvarchar") + C("c6", "nvarchar") + Fk("c7", ResourceType.PurchaseOrder) + C("c8", "uniqueidentifier") + C("c9", "decimal")),
                A(Association.Location, ResourceType.Location, single) + A(Association.Status, ResourceType.Status, single)
                + A(Association.CostCenter, ResourceType.CostCenter, many) + A(Association.UserOwners, ResourceType.User, many)
                + A(Association.DepartmentOwners, ResourceType.Department, many));
            // Received line item c9 refers to the Asset type; the purchase order test reads that
            // column of the slip's single row as an ItemProxy whose Id is the received asset. The
            // slip has no associations.
            string slip = Schema(ResourceType.ReceivingSlip, "Receiving Slip",
                Dc(DataClass.ID_COMMENT, single, C("c1", "nvarchar")) + Dc(DataClass.ID_RECEIVING_SLIP_DETAILS, single, C("c1", "nvarchar"))
                + Dc(DataClass.ID_RECEIVED_LINE_ITEMS, many, Fk("c1", ResourceType.Resource) + C("c2", "nvarchar") + C("c3", "nvarchar") + C("c4", "int")
                    + C("c5", "money") + C("c6", "money") + C("c7", "uniqueidentifier") + Fk("c8", ResourceType.Resource) + Fk("c9", ResourceType.Asset)
                    + C("c10", "uniqueidentifier") + C("c11", "decimal"))
                + Dc(DataClass.ID_PARENT_LINES, many, C("c1", "uniqueidentifier") + C("c2", "uniqueidentifier")), "");
            // Notebook is the only creatable type and the only one whose base type differs from
            // itself; for the four others baseType equals id, so Type writes an empty prnt. The
            // Status, Stock Room and Purchase Order schemas are empty.
            Store.Download(new DownloadResourceHierarchyBatchTask(null, parameters, null, 0), "<rts>"
                + Type(Notebook, "Notebook", Hardware, 3, true, ResourceType.Asset, asset)
                + Type(ResourceType.Status, "Status", Root, 20, false, ResourceType.Status, Schema(ResourceType.Status, "Status", "", ""))
                + Type(ResourceType.StockRoom, "Stock Room", Root, 22, false, ResourceType.StockRoom, Schema(ResourceType.StockRoom, "Stock Room", "", ""))
                + Type(ResourceType.ReceivingSlip, "Receiving Slip", Root, 24, false, ResourceType.ReceivingSlip, slip)
                + Type(ResourceType.PurchaseOrder, "Purchase Order", Root, 26, false, ResourceType.PurchaseOrder, Schema(ResourceType.PurchaseOrder, "Purchase Order", "", ""))
                + "</rts>");

            // The status and procurement records carry no barcode, serial or stored data. Notebook
            // 1 holds N-1/NS-1 with Warehouse, Active and Sales; Notebook 2 holds N-2/NS-2 with no
            // associations; Notebook 3 has no barcode, only the serial NS-3 by which the
            // assign-barcode test finds it.
            Store.Download(new DownloadResourcesBatchTask(null, parameters, null, 0), "<rs>"
                + Item(Brareza.Barcoder.Resource.STATUS_ACTIVE, "Active", ResourceType.Status, "", "", "")
                + Item(Brareza.Barcoder.Resource.STATUS_RETIRED, "Retired", ResourceType.Status, "", "", "")
                + Item(Brareza.Barcoder.Resource.STATUS_INSTOCK, "In Stock", ResourceType.Status, "", "", "")
                + Item(StockRoom, "Main Stock Room", ResourceType.StockRoom, "", "", "")
                + Item(Order, "PO-1001", ResourceType.PurchaseOrder, "", "", "")
                + Item(Invoice, "INV-2001", ResourceType.Invoice, "", "", "")
                + Item(OldNotebook, "Notebook 1", Notebook, "N-1", "NS-1", Asset("N-1", "NS-1", Client.Warehouse, Brareza.Barcoder.Resource.STATUS_ACTIVE, Client.Sales))
                + Item(NewNotebook, "Notebook 2", Notebook, "N-2", "NS-2", Asset("N-2", "NS-2", null, null, null))
                + Item(Unlabelled, "Notebook 3", Notebook, "", "NS-3", Asset("", "NS-3", null, null, null))
                + "</rs>");

            // c0 is the record the line belongs to and c1 the line's own id; c9 sets the asset
            // type, c17 the stock room, and c18/c19 the maker and model, which the purchase order
            // test expects on the received asset as Fabrikam and FN-14. For this line, with c11
            // 500 and c12 50, that test expects the first cost item's c4 to be 550.
            Func<Guid, Guid, string> line = (id, lineId) => "<l c0=\"" + id + "\" c1=\"" + lineId
                + "\" c2=\"2\" c3=\"0\" c4=\"" + Supplier + "\" c5=\"Contoso\" c6=\"2026-12-01\" c7=\"Notebook 14\" c8=\"14 inch notebook\" c9=\"" + Notebook
                + "\" c10=\"\" c11=\"500\" c12=\"50\" c13=\"\" c14=\"\" c15=\"\" c16=\"" + Order + "\" c17=\"" + StockRoom + "\" c18=\"Fabrikam\" c19=\"FN-14\"/>";
            // The order line takes the fixed OrderLine id, while the invoice line gets a new Guid
            // on every Fill because no test looks it up; both carry Order in c16 and StockRoom in
            // c17.
            Store.Download(new DownloadProcurementLineItemsBatchTask(null, parameters, null, 0), "<ls>" + line(Order, OrderLine) + line(Invoice, Guid.NewGuid()) + "</ls>");

            // The last argument decides whether a template also packs its state's .xml or leaves
            // <xml> empty. AssetScan gets no template row, yet the loop below registers it, and
            // Run enters states by that registered name.
            Store.Download(new DownloadTemplatesBatchTask(null, parameters, null, 0), "<ts>"
                + Template(QuickScan, "Quick Scan", Update, "QuickScanState", true) + Template(LocationScan, "Location Scan", Update, "LocationScanState", true)
                + Template(OwnerScan, "Owner Scan", Update, "OwnerScanState", true) + Template(AssignBarcode, "Assign Barcode", Update, "AssignBarcodeState", false)
                + Template(AssetReplacement, "Asset Replacement", Update, "AssetReplacementState", true) + Template(Receiving, "Receiving", Create, "ReceivingState", true)
                + Template(PurchaseOrders, "Purchase Order Receiving", Create, "POListState", false) + Template(LocationAudit, "Location Audit", Audit, "LocationAuditState", false)
                + Template(InventoryBrowse, "Inventory Browse", Audit, "InventoryBrowseState", false) + "</ts>");

            // These inner states are registered under their own names; the tests reach them from
            // within a workflow and compare client.Current.Name with these strings.
            foreach (string state in new[] { "AssetReplacementRetiredState", "AssetReplacementReplacementState", "POReceivingState" })
                Program.ApplicationManager.RegisterState(state, "#Brareza.Barcoder.States." + state + ".xpd");
            // Each template state is registered under its template id rather than under its state
            // name, so entering a template's id opens its XPD.
            foreach (var state in new[] { new[] { PurchaseOrders, "POListState" }, new[] { AssignBarcode, "AssignBarcodeState" },
                new[] { LocationAudit, "LocationAuditState" }, new[] { InventoryBrowse, "InventoryBrowseState" }, new[] { LocationScan, "LocationScanState" },
                new[] { OwnerScan, "OwnerScanState" }, new[] { QuickScan, "QuickScanState" }, new[] { AssetScan, "AssetScanState" },
                new[] { AssetReplacement, "AssetReplacementState" }, new[] { Receiving, "ReceivingState" } })
                Program.ApplicationManager.RegisterState(state[0], "#Brareza.Barcoder.States." + state[1] + ".xpd");
        }

        /// <summary>
        /// Every column uses its id as both name and short name and is never required.
        /// </summary>
        static string C(string id, string type)
        {
            return "<c id=\"" + id + "\" name=\"" + id + "\" sname=\"" + id + "\" type=\"" + type + "\" req=\"false\"/>";
        }

        /// <summary>
        /// A uniqueidentifier column shown through a ForeignKey control, referring non-strictly to
        /// the given resource type.
        /// </summary>
        static string Fk(string id, Guid type)
        {
            return "<c id=\"" + id + "\" name=\"" + id + "\" sname=\"" + id + "\" type=\"uniqueidentifier\" req=\"false\" ctrl=\"ForeignKey\"><ref guid=\""
                + type + "\" strict=\"false\"/></c>";
        }

        /// <summary>
        /// The data class guid also serves as its name, and the description is left empty.
        /// </summary>
        static string Dc(Guid id, string max, string columns)
        {
            return "<dc guid=\"" + id + "\" " + max + "><name>" + id + "</name><desc/><cs>" + columns + "</cs></dc>";
        }

        /// <summary>
        /// The association guid serves as its name, and ref names the type of item it holds.
        /// </summary>
        static string A(Guid id, Guid type, string max)
        {
            return "<a guid=\"" + id + "\" " + max + "><name>" + id + "</name><ref guid=\"" + type + "\"/></a>";
        }

        /// <summary>
        /// The data classes and associations are inserted already rendered; passing "" for either
        /// leaves its element empty.
        /// </summary>
        static string Schema(Guid id, string name, string dataClasses, string associations)
        {
            return "<rt guid=\"" + id + "\"><name>" + name + "</name><desc/><dcs>" + dataClasses + "</dcs><as>" + associations + "</as></rt>";
        }

        // The view and edit screens of a type keep what they were opened with.
        static string Type(Guid id, string name, Guid folder, int left, bool create, Guid baseType, string schema)
        {
            // The presentation declares two screens taken from the test assembly, View_{id} and
            // Edit_{id}; the asset scan test casts client.Current to this OpenedState to read the
            // resource it was given.
            string screens = "<bm:Presentation xmlns:bm=\"FenriNor.Forms\" xmlns:t=\"Barcoder.Screens.Tests[Barcoder.Workflows.Tests]\">"
                + "<t:OpenedState Name=\"View_" + id + "\" /><t:OpenedState Name=\"Edit_" + id + "\" /></bm:Presentation>";
            // lft and rgt are both given the left value. String concatenation writes create as
            // "True" or "False". Both the schema and the screens are passed through Store.Pack.
            return "<rt guid=\"" + id + "\" name=\"" + name + "\" fldr=\"" + folder + "\" prnt=\"" + (baseType == id ? "" : baseType.ToString()) + "\" lft=\"" + left
                + "\" rgt=\"" + left + "\" crt=\"" + create + "\" bid=\"" + baseType + "\"><xml>" + Store.Pack(schema) + "</xml><xpd>" + Store.Pack(screens) + "</xpd></rt>";
        }

        // A notebook's stored data: its numbers, location, status and department owner.
        static string Asset(string barcode, string serial, Guid? location, Guid? status, Guid? department)
        {
            // The value goes inside CDATA, so text is stored exactly as given.
            Func<string, string, string> c = (id, value) => "<c id=\"" + id + "\" state=\"\"><![CDATA[" + value + "]]></c>";
            // Each data class holds one row under a new random row id.
            Func<Guid, string, string> dc = (id, columns) => "<dc guid=\"" + id + "\" state=\"\"><r id=\"" + Guid.NewGuid() + "\" state=\"\">" + columns + "</r></dc>";
            // A null item produces an empty association, which leaves Notebook 2 and Notebook 3
            // with no location, status or owner.
            Func<Guid, Guid?, string> a = (id, item) => "<a guid=\"" + id + "\" state=\"\">" + (item == null ? "" : "<r guid=\"" + item + "\" state=\"\"/>") + "</a>";
            // Barcode c2 starts out empty; the asset scan test expects it to hold the time of the
            // scan afterwards.
            return "<dcs>" + dc(DataClass.ID_BARCODE, c("c1", barcode) + c("c2", "")) + dc(DataClass.ID_SERIALNUMBER, c("c1", serial)) + "</dcs><as>" + a(Association.Location, location)
                + a(Association.Status, status) + a(Association.DepartmentOwners, department) + "</as>";
        }

        static string Item(Guid id, string name, Guid type, string barcode, string serial, string data)
        {
            // bc and ser repeat the barcode and serial in the summary, while sys, loc, own and md5
            // are left empty; the full record, whose name and data come from Asset, is packed
            // inside.
            return "<r guid=\"" + id + "\" name=\"" + name + "\" type=\"" + type + "\" bc=\"" + barcode + "\" sys=\"\" ser=\"" + serial + "\" loc=\"\" own=\"\" md5=\"\">"
                + Store.Pack("<r guid=\"" + id + "\" state=\"\" type=\"" + type + "\"><name>" + name + "</name>" + data + "</r>") + "</r>";
        }

        static string Template(string id, string name, string group, string screen, bool schema)
        {
            // Every template gets sys="1" and ord="1". The strings passed to Store.Pack begin with
            // "#" and name the state's .xml and .xpd in the same form that RegisterState receives
            // in Fill.
            return "<t guid=\"" + id + "\" name=\"" + name + "\" sys=\"1\" ord=\"1\" grp=\"" + group + "\"><xml>"
                + (schema ? Store.Pack("#Brareza.Barcoder.States." + screen + ".xml") : "") + "</xml><xpd>" + Store.Pack("#Brareza.Barcoder.States." + screen + ".xpd") + "</xpd></t>";
        }
    }
}

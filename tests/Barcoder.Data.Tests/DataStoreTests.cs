/*
 * The client's local store on a per-user database made from the shipped blank Barcoder.sdx: the
 * start that copies and opens it, a download stored through the sync tasks and DataManager's Store
 * methods and read back, the searches, a local save with its change log entry and upload manifest,
 * the duplicate-key error, scans kept in the audit tables, and the purge back to the blank file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Brareza.Barcoder;
using Brareza.Barcoder.Synchronization;
using FenriNor.Data.Synchronization;
using FenriNor.Scanning;
using Xunit;

namespace Barcoder.Data.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so every test starts on
    /// its own TestClient and database file.
    /// </summary>
    public class DataStoreTests : IDisposable
    {
        /// <summary>
        /// These ids are static, so they are drawn once per run and shared by all tests in the
        /// class; each test still gets a fresh store to put them in.
        /// </summary>
        static readonly Guid RootId = Guid.NewGuid(), FolderId = Guid.NewGuid(), TypeId = Guid.NewGuid(), TemplateId = Guid.NewGuid();
        /// <summary>
        /// Unlike the other ids this one is fixed; the template download gives no group name, yet
        /// ADownloadIsStoredAndReadBack reads the name Update back for this group.
        /// </summary>
        static readonly Guid UpdateGroup = new Guid("eb4ab1bf-251f-4963-8fa1-ab59709a4bbd");
        static readonly Guid LaptopId = Guid.NewGuid(), DeskId = Guid.NewGuid(), OwnerId = Guid.NewGuid(), LocationId = Guid.NewGuid();

        readonly TestClient m_client = new TestClient();

        public void Dispose()
        {
            m_client.Dispose();
        }

        DataManager Data
        {
            get { return m_client.Data; }
        }

        /// <summary>
        /// Builds the Computer type's schema with three data classes (identity, barcode, serial
        /// number), whose column ids c1 and c2 are the ones ResourceXml fills.
        /// </summary>
        static string Schema()
        {
            Func<Guid, string, string> dc = (id, columns) => "<dc guid=\"" + id + "\" max=\"1\"><name>n</name><desc/><cs>" + columns + "</cs></dc>";
            Func<string, string, string> c = (id, type) => "<c id=\"" + id + "\" name=\"" + id + "\" sname=\"" + id + "\" type=\"" + type + "\" req=\"false\"/>";
            return "<rt guid=\"" + TypeId + "\"><name>Computer</name><desc>Computers</desc><dcs>" + dc(DataClass.ID_IDENTITY, c("c1", "nvarchar"))
                + dc(DataClass.ID_BARCODE, c("c1", "nvarchar") + c("c2", "datetime")) + dc(DataClass.ID_SERIALNUMBER, c("c1", "nvarchar")) + "</dcs><as/></rt>";
        }

        // A resource as the server sends it: its columns as attributes, its XML compressed.
        static string ResourceXml(Guid id, string name, string barcode, string serial, string system, string owners, Guid? location)
        {
            Func<Guid, string, string> dc = (dcId, columns) => "<dc guid=\"" + dcId + "\" state=\"\"><r id=\"" + Guid.NewGuid() + "\" state=\"\">" + columns + "</r></dc>";
            Func<string, string, string> c = (cId, value) => "<c id=\"" + cId + "\" state=\"\"><![CDATA[" + value + "]]></c>";
            string data = "<r guid=\"" + id + "\" state=\"\" type=\"" + TypeId + "\"><name><![CDATA[" + name + "]]></name><dcs>" + dc(DataClass.ID_IDENTITY, c("c1", system))
                + dc(DataClass.ID_BARCODE, c("c1", barcode) + c("c2", "")) + dc(DataClass.ID_SERIALNUMBER, c("c1", serial)) + "</dcs><as/></r>";
            // A null location joins the string as nothing, so the desk gets loc="" and, with no
            // owners, own="".
            return "<r guid=\"" + id + "\" name=\"" + name + "\" type=\"" + TypeId + "\" bc=\"" + barcode + "\" sys=\"" + system + "\" ser=\"" + serial
                + "\" loc=\"" + location + "\" md5=\"0123456789abcdef0123456789abcdef\" own=\"" + owners + "\">" + TestClient.Pack(data) + "</r>";
        }

        /// <summary>
        /// The laptop lists the same owner twice, which the duplicate-key test relies on; the
        /// desk's name "Laptop_2" lets a search check that '_' is taken literally.
        /// </summary>
        static readonly string Resources = "<rs>" + ResourceXml(LaptopId, "Laptop 1", "BC-001", "SN-1", "S-1", OwnerId + "," + OwnerId, LocationId)
            + ResourceXml(DeskId, "Laptop_2", "BC-002", "SN-2", "S-2", "", null) + "</rs>";

        // A first synchronisation's downloads, each handed to its task as the server's reply.
        void Download()
        {
            // One parameter dictionary is shared by all four download tasks.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Three folders: All at the root with the all-zero parent, Hardware under it, and
            // Laptops under Hardware, so the root and Hardware each have one child folder.
            TestClient.Download(new DownloadFolderHierarchyTask(null, parameters), "<fs><f name=\"All\" guid=\"" + RootId + "\" prnt=\"" + Guid.Empty
                + "\"/><f name=\"Hardware\" guid=\"" + FolderId + "\" prnt=\"" + RootId + "\"/><f name=\"Laptops\" guid=\"" + Guid.NewGuid() + "\" prnt=\"" + FolderId + "\"/></fs>");
            // Asset spans 1 to 4 and Computer 2 to 3 in the nested-set numbering, so Computer sits
            // under Asset; only Computer is creatable and carries a schema.
            TestClient.Download(new DownloadResourceHierarchyBatchTask(null, parameters, null, 0), "<rts><rt guid=\"" + ResourceType.Asset + "\" name=\"Asset\" fldr=\""
                + RootId + "\" prnt=\"\" lft=\"1\" rgt=\"4\" crt=\"False\" bid=\"\"/><rt guid=\"" + TypeId + "\" name=\"Computer\" fldr=\"" + FolderId + "\" prnt=\""
                + ResourceType.Asset + "\" lft=\"2\" rgt=\"3\" crt=\"True\" bid=\"\"><xml>" + TestClient.Pack(Schema()) + "</xml><xpd>" + TestClient.Pack("<xpd/>") + "</xpd></rt></rts>");
            TestClient.Download(new DownloadTemplatesBatchTask(null, parameters, null, 0), "<ts><t guid=\"" + TemplateId + "\" name=\"Move\" grp=\"" + UpdateGroup
                + "\" ord=\"1\"><xml>" + TestClient.Pack("<template/>") + "</xml><xpd>" + TestClient.Pack("<xpd/>") + "</xpd></t></ts>");
            TestClient.Download(new DownloadResourcesBatchTask(null, parameters, null, 0), Resources);
        }

        [Fact]
        public void StartCopiesTheBlankDatabaseForTheUserAndKeepsItOnTheNextStart()
        {
            Assert.True(File.Exists(m_client.DataFile));
            // The blank database holds a profile with an empty name.
            Assert.Equal(string.Empty, Program.Profile.Name);
            Program.Profile.Name = "Field staff";
            Program.Profile.Permissions.Add(Profile.AllowCreate);
            Data.SaveProfile(Program.Profile);
            Data.Disconnect();

            // The profile read back after this second start shows that the start kept the user's
            // file rather than copying the blank one over it.
            m_client.Start();

            Assert.Equal("Field staff", Program.Profile.Name);
            Assert.True(Program.Profile.CanCreate);
        }

        [Fact]
        public void ADownloadIsStoredAndReadBack()
        {
            Download();

            Assert.Equal(new object[] { "Asset", "Computer" }, Data.GetResourceTypes().Rows.Cast<DataRow>().Select(row => row["Name"]));
            // Single() checks that Asset, whose crt is False, is left out.
            Assert.Equal(TypeId, Data.GetCreateableAssetTypes().Rows.Cast<DataRow>().Single()["Id"]);
            Assert.Equal("<xpd/>", Data.LoadXPDsForResourceType(TypeId));
            // The template shows in its group once the profile is tied to this device.
            Program.Profile.IsAuthorized = true;
            Program.Profile.Device = new byte[16];
            DataRow template = Data.GetMenuItems(Program.Profile, Guid.Empty).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { TemplateId, "Move", "Update", "<template/>" }, new[] { template["Id"], template["Name"], template["GroupName"], template["Xml"] });
            Assert.Equal("Update", Data.GetMenuGroups().Rows.Cast<DataRow>().Single()["Name"]);

            Resource laptop = Data.LoadResource(LaptopId);
            Assert.Equal(new object[] { "Laptop 1", "BC-001", "SN-1", "S-1", Guid.Empty }, new object[] { laptop.Name.Value, laptop.GetBarcode(), laptop.GetSerialNumber(), laptop.GetSystemNumber(), laptop.BaseTypeId });
            Assert.Equal("Computer", Data.GetResource(DeskId).TypeName);
            // Both resources are of Computer, a type under Asset, and they come back in download
            // order.
            Assert.Equal(new object[] { LaptopId, DeskId }, Data.GetResourcesByType(ResourceType.Asset).Rows.Cast<DataRow>().Select(row => row["Id"]));
            // An unknown id gives an UnavailableResource object, not null.
            Assert.IsType<UnavailableResource>(Data.GetResource(Guid.NewGuid()));

            // The root folder has the all-zero parent; counts come back as Int32 as on SQL Compact.
            DataRow root = Data.GetRootFolder().Rows[0];
            // Laptops lies under Hardware, so the root counts one child.
            Assert.Equal(new object[] { RootId, 1 }, new[] { root["Id"], root["ChildCount"] });
            DataRow folder = Data.GetInventorySummary(RootId).Rows[0];
            // The resources carry no folder of their own; both are of the Computer type, whose
            // folder is Hardware, and Hardware reports 2 of them with its one child folder.
            Assert.Equal(new object[] { FolderId, "Hardware", 1, 2 }, new[] { folder["Id"], folder["Name"], folder["ChildCount"], folder["ResourceCount"] });
            using (SqlCeResultSet resources = Data.GetFolderResources(FolderId))
            {
                Assert.Equal(2, resources.ResultSetView.Count);
            }
        }

        [Fact]
        public void ResourcesAreFoundByBarcodeSerialAndName()
        {
            Download();

            // Scanned codes compare without regard to case, as on SQL Compact.
            Assert.Equal(LaptopId, Data.GetSingleResourceByBarcode("bc-001").Id);
            // A partial barcode finds nothing, so the lookup is an exact match and not a prefix
            // match.
            Assert.Null(Data.GetSingleResourceByBarcode("BC-00"));
            // The laptop is passed as the resource to leave out, so its own barcode finds nothing
            // else.
            Assert.Null(Data.GetSingleResourceBySearchFields("BC-001", ResourceSearchFields.Barcode, LaptopId));
            // With both flags set, "SN-2" is found through the serial number.
            Assert.Equal(DeskId, Data.GetResourcesBySearchFields("SN-2", ResourceSearchFields.Barcode | ResourceSearchFields.SerialNumber).Single().Id);

            // A name search is a starts-with search in name order, read by pages; '_' matches itself.
            using (SqlCeResultSet found = Data.FindResources(TypeId, "lap", null, null, null, null, null))
            {
                Assert.Equal(2, found.ResultSetView.Count);
                // "lap" matches both names despite case; in name order "Laptop 1" comes before
                // "Laptop_2" because a space sorts below '_', so page 1 of size 1 holds the desk.
                Assert.Equal(DeskId, Data.GetPageResults(found, 1, 1).Single().Id);
            }
            // If '_' acted as a LIKE wildcard, "Laptop 1" would match here too.
            using (SqlCeResultSet found = Data.FindResources(TypeId, "Laptop_", null, null, null, null, null))
            {
                Assert.Equal(DeskId, Data.GetPageResults(found, 0, 10).Single().Id);
            }
            // Barcode, serial, system number, location and owner together narrow the result to the
            // laptop; the desk has neither location nor owner.
            using (SqlCeResultSet found = Data.FindResources(TypeId, null, "BC-001", "SN-1", "S-1", LocationId, OwnerId))
            {
                Assert.Equal(LaptopId, Data.GetPageResults(found, 0, 10).Single().Id);
            }
        }

        [Fact]
        public void ASavedEditIsLoggedAndListedForUpload()
        {
            Download();
            Resource laptop = Data.LoadResource(LaptopId);
            laptop.SetSerialNumber("SN-9");

            Data.StoreResource(laptop);
            // Only the scan date of the desk changes, yet the desk is still marked modified and
            // logged as changed like the edited laptop.
            Data.UpdateLastScanDate(DeskId);

            Assert.Equal("SN-9", Data.LoadResource(LaptopId).GetSerialNumber());
            Assert.Equal(PersistenceState.Modified, Data.LoadResource(DeskId).State);
            Assert.Equal(ChangeType.Changed, ChangeLog.CheckChangeStatus(m_client.Connection, LaptopId));
            Assert.Equal(ChangeType.Changed, ChangeLog.CheckChangeStatus(m_client.Connection, DeskId));
            UploadManifest manifest = Data.GetModifiedResourcesOnDevice();
            // The manifest is keyed by resource type and lists the ids ordered by their text form.
            Assert.Equal(new[] { LaptopId, DeskId }.OrderBy(id => id.ToString()), manifest[TypeId]);
        }

        [Fact]
        public void ADuplicateKeyRaisesError25016ExceptForARepeatedOwner()
        {
            Download();

            // The owner listed twice for the laptop was stored once.
            using (SqlCeResultSet owned = Data.FindResources(TypeId, null, null, null, null, null, OwnerId))
            {
                Assert.Single(owned.ResultSetView);
            }
            // Storing the same download again repeats the primary keys; SqlCeException.From turns
            // SQLite's UNIQUE or PRIMARY KEY constraint error into NativeError 25016.
            SqlCeException ex = Assert.Throws<SqlCeException>(() => Data.StoreResources(TestClient.Xml(Resources)));
            Assert.Equal(25016, ex.NativeError);
        }

        [Fact]
        public void ReceivingCountsDownTheOpenLinesOfAnOrder()
        {
            Download();
            Guid supplierId = Guid.NewGuid(), lineId = Guid.NewGuid();
            // The desk's record stands in for the order; its lines are of the computer type.
            TestClient.Download(new DownloadProcurementLineItemsBatchTask(null, new Dictionary<string, object>(), null, 0), "<ls><l c0=\"" + DeskId + "\" c1=\""
                + lineId + "\" c2=\"5\" c3=\"2\" c4=\"" + supplierId + "\" c5=\"Supplies Ltd\" c6=\"2026-01-05\" c7=\"Laptop\" c8=\"\" c9=\"" + TypeId
                + "\" c10=\"\" c11=\"12.5\" c12=\"\" c13=\"\" c14=\"\" c15=\"\" c16=\"\" c17=\"\" c18=\"\" c19=\"\"/></ls>");

            Assert.Equal(3, Data.GetProcurementList(TypeId).Rows.Cast<DataRow>().Single()["Items"]);
            Assert.True(Data.UpdateProcurementItem(DeskId, lineId));
            DataRow line = Data.GetLineItemsByReceivingItem(DeskId, supplierId).Rows.Cast<DataRow>().Single();
            // The unit cost "12.5" comes back as a decimal and the type id in c9 comes back as the
            // type's name.
            Assert.Equal(new object[] { 2, "Computer", 12.5m }, new[] { line["Quantity"], line["ResourceTypeName"], line["UnitCost"] });
        }

        [Fact]
        public void ScansAreAuditedOncePerScanId()
        {
            Data.WriteLocationAuditItem("LOC-1", ScannerType.Barcode, LocationId, LaptopId);
            // The same code in other case at the same location is counted as the scan already
            // kept.
            Data.WriteLocationAuditItem("loc-1", ScannerType.Barcode, LocationId, null);
            Data.WriteUnknownScanId("XYZ", ScannerType.Barcode);
            // A repeated unknown code is kept once.
            Data.WriteUnknownScanId("XYZ", ScannerType.Barcode);

            Assert.Single(Data.GetIdsFromTable(DataManager.LOCATION_AUDIT_TABLE));
            Assert.Single(Data.GetIdsFromTable(DataManager.UNKNOWN_SCANID_TABLE));
        }

        [Fact]
        public void PurgeResetsTheStoreFromTheBlankFile()
        {
            Download();
            Program.Profile.Name = "Field staff";
            Data.SaveProfile(Program.Profile);

            // Run reports success with true.
            Assert.True(new PurgeDataTask(null, new Dictionary<string, object>()).Run());

            Assert.Empty(Data.GetAllResourcesOnDevice());
            // After the purge there is no root folder at all, so the call gives null rather than
            // an empty table.
            Assert.Null(Data.GetRootFolder());
            Assert.Equal(string.Empty, Program.Profile.Name);
            // The next full download finds the tables empty again.
            Download();
            Assert.Equal(2, Data.GetAllResourcesOnDevice().Count);
        }
    }
}

/*
 * An upload that bypasses the verification queue goes out as an NSE file into the platform's
 * inbox; the platform hands it to the barcode NSE handler item, which tags the resource with the
 * scanner, has the platform store it, merges it into the resource already holding its barcode
 * (the default merge key), and then writes audit rows, which need the platform database: there
 * the message fails and the platform sets the file aside.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Messaging;
using Brareza.Resource;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncConflicts;
using Xunit;

namespace Server.Integration.Tests
{
    /// <summary>
    /// Follows one uploaded resource from BatchConflictManager through the platform inbox into the
    /// barcode NSE handler, then checks what was merged and where the file ended up.
    /// </summary>
    public class NseHandlerTests
    {
        /// <summary>
        /// Each name given becomes a column with short name c1, c2 and so on, nvarchar(255) and
        /// nullable, and the class is saved with the platform.
        /// </summary>
        private static ResourceDataClass DataClass(Guid guid, string name, params string[] columns)
        {
            var dataClass = new ResourceDataClass { Guid = guid, Name = name };
            for (int i = 0; i < columns.Length; i++)
                dataClass.Attributes.Add(new DataClassAttribute { columnName = columns[i], shortName = "c" + (i + 1), sqlType = "nvarchar(255)", isNullable = true });
            dataClass.Save();
            return dataClass;
        }

        [Fact]
        public void UploadedResourceReachesTheHandlerAndIsMergedByBarcode()
        {
            Guid existing = Guid.NewGuid(), uploaded = Guid.NewGuid(), location = Guid.NewGuid(), asset = Guids.ResourceType.Asset;
            ResourceDataClass barcode = DataClass(Guids.DataClass.Barcode, "Barcode", "Barcode");
            ResourceDataClass scanner = DataClass(Guids.DataClass.BarcodeScanner, "Barcode Scanner", "Last Scanned By", "UserName", "LoadDate");
            // The merge key matches on the Barcode column. The config item saved below sets no
            // merge keys, so the default barcode key applies.
            var key = new ResourceTypeKey { Guid = Guids.BarcodeSolution.BarcodeResourceTypeKey, Name = "Barcode", DataClassGuid = barcode.Guid };
            key.ColumnNames.Add("Barcode");
            key.Save();
            Item.Import("<item guid='{" + Guids.Asstd.ConfigItemGuid + "}' classGuid='{9D5A8119-8EC0-4198-9584-581627F473C1}'><name>Config</name></item>").Save();
            new BarcodeNseCallbackHandler { Guid = Guids.BarcodeSolution.BarcodeInventoryHandler, Name = "Barcode inventory" }.Save();
            // Seeds an existing resource whose barcode is B-1, the same value the upload carries,
            // so that the upload merges into it.
            new InventoryCaptureItem().OnMessage(
                "<message><body><inventory><resources><resource guid='" + existing + "' ref='1' typeGuid='" + asset + "' name='Laptop (old)'/></resources>" +
                "<dataClass guid='" + barcode.Guid + "'><data><resource resourceRef='1'><row c1='B-1'/></resource></data></dataClass></inventory></body></message>");

            // The inbox starts empty, so Single below finds only this upload's file.
            if (Directory.Exists(EventQueue.InboxPath))
                Directory.Delete(EventQueue.InboxPath, true);
            Directory.CreateDirectory(EventQueue.InboxPath);
            var upload = new XmlDocument();
            // The upload has device SCN-7, user jdoe, and one asset with its own Guid, barcode B-1
            // in c1, and one Location association.
            upload.LoadXml("<inventory><deviceId>SCN-7</deviceId><deviceName>Handheld 7</deviceName><userId>jdoe</userId><profileId>" + Guid.NewGuid() + "</profileId>" +
                "<rs type='" + asset + "'><r guid='" + uploaded + "'><name>Laptop 12</name>" +
                "<dcs><dc guid='" + barcode.Guid + "'><r><c id='c1'>B-1</c></r></dc></dcs>" +
                "<as><a guid='" + Guids.Association.Location + "'><r guid='" + location + "'/></a></as></r></rs></inventory>");
            // The file must be named barcode*.nse; any other name fails Single.
            new BatchConflictManager(null).UploadBatchBypassingVerificationQueue(upload);
            string nse = Directory.GetFiles(EventQueue.InboxPath, "barcode*.nse").Single();

            // Processing returns 0 here, since the message fails at the audit rows.
            Assert.Equal(0, EventQueue.ProcessInbox());

            // The failed file is moved from the inbox to a "Bad" folder beside it.
            Assert.False(File.Exists(nse));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(EventQueue.InboxPath), "Bad", Path.GetFileName(nse))));
            // The uploaded Guid never becomes an item: its data went into the existing resource
            // instead.
            Assert.Null(Item.GetItem(uploaded));
            var survivor = (ResourceItem)Item.GetItem(existing);
            // The uploaded name replaces the old one, and the upload's Location association is
            // carried over.
            Assert.Equal("Laptop 12", survivor.Name);
            Assert.Equal(new[] { location }, survivor.Data.ParentResourceAssociations[Guids.Association.Location].Resources);
            var scanned = new ResourceDataTable(scanner);
            scanned.Load(existing);
            // "Last Scanned By" holds the device id, not the device name, and UserName holds the
            // user id.
            Assert.Equal("SCN-7", scanned.Rows[0]["Last Scanned By"]);
            Assert.Equal("jdoe", scanned.Rows[0]["UserName"]);
        }
    }
}

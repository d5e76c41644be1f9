/*
 * What the device downloads to build its screens: the manifest of the profile's templates,
 * GetTemplates' chunks of ten templates, each chunk and each template's xml and xpd compressed as
 * the client's DataManager inflates them; a system template naming the client's own screen and a
 * custom one with its data description and a QuickUpdateState screen; the download hierarchy the
 * manifest builds from the schema; and a resource type's View_/Edit_ screens rendered by the
 * client's renderer on a resource of that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using Brareza.Barcoder;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;
using ValmeVel.Barcode.Synchronization.Command;
using Xunit;

namespace Synchronization.Tests
{
    /// <summary>
    /// Each test builds a session with SyncHarness.Session and Fixtures.AddDownload, runs a command
    /// directly with SyncHarness.Run or through the client over HTTP with SendFromClient, and reads
    /// the output with Inflate and Chunks, which use the client's DataManager so the bytes are read
    /// as the device reads them.
    /// </summary>
    public class TemplateTests
    {
        /// <summary>
        /// Used both for a whole chunk and for the separately compressed xml and xpd text inside a
        /// template element: the base64 text is decoded, its two leading bytes are checked, then it
        /// is decompressed and turned into a string with DataManager.DataEncoding.
        /// </summary>
        private static string Inflate(string chunk)
        {
            byte[] compressed = Convert.FromBase64String(chunk);
            Assert.Equal(new byte[] { 0x78, 0xDA }, compressed.Take(2));
            return DataManager.DataEncoding.GetString(DataManager.Decompress(compressed));
        }

        private static List<XmlDocument> Chunks(string data)
        {
            // Command output is a '|'-separated list of chunks, so eleven templates give text like
            // "A|B", two parsed documents. Empty output splits into one empty piece, which fails
            // the byte check in Inflate.
            return data.Split('|').Select(chunk => Fixtures.Load(Inflate(chunk))).ToList();
        }

        [Fact]
        public void TheManifestListsTheProfilesTemplatesButTheRfidAuditOnWindowsMobile()
        {
            var session = SyncHarness.Session();
            Fixtures.AddDownload(session);
            // With this platform in session the manifest leaves out the RFID audit template, as
            // the expected list below does.
            session["syncClientPlatform"] = ValmeVel.Barcode.SharedData.Constants.ClientPlatform.HTC_WM6;
            ((BarcodeSyncProfile)session["A65F8545-53BC-4cd3-9285-09B3D79FA01BObj"]).Model.SelectedCustomTemplates.Add(Fixtures.MoveTemplate);

            // Single asserts that the whole manifest fits in one chunk.
            XmlDocument manifest = Chunks(SyncHarness.Run("GetTemplateManifest", "", session)).Single();

            // Assert.Equal compares the sequences in order: the standard templates in the
            // dictionary's key order, then the custom template added to the profile.
            Assert.Equal(SyncProfileHelper.GetAllStandardTemplates().Keys.Where(g => g != SyncProfileHelper.RFID_AUDIT_TEMPLATE).Concat(new[] { Fixtures.MoveTemplate }),
                manifest.SelectNodes("ts/t").Cast<XmlElement>().Select(t => new Guid(t.GetAttribute("guid"))));
        }

        [Fact]
        public void TheClientReadsASystemTemplateAsItsOwnScreen()
        {
            var session = SyncHarness.Session();
            Fixtures.AddDownload(session);

            // The request goes through SyncServer's StartCommand, EndCommand and
            // RunCommandOnServer, so the chunk text arrives in the /data element of the document
            // the client returns.
            XmlDocument data = SyncHarness.SendFromClient("GetTemplates", "<ts><t guid=\"" + Fixtures.SearchTemplate + "\"/></ts>", session);

            XmlElement t = (XmlElement)Chunks(data.SelectSingleNode("/data").InnerText).Single().SelectSingleNode("ts/t");
            Assert.Equal(Fixtures.SearchTemplate.ToString(), t.GetAttribute("guid"));
            Assert.Equal("Search", t.GetAttribute("name"));
            Assert.Equal("1", t.GetAttribute("sys"));
            Assert.Equal("46ba4806-0f25-4dc6-b4f0-26bf8c2d3a65", t.GetAttribute("grp"));
            // A system template's xml and xpd inflate to a '#'-prefixed name, which is compared as
            // text and not parsed as XML.
            Assert.Equal("#Brareza.Barcoder.States.SearchState.xml", Inflate(t["xml"].InnerText));
            Assert.Equal("#Brareza.Barcoder.States.SearchState.xpd", Inflate(t["xpd"].InnerText));
        }

        [Fact]
        public void ACustomTemplateComesWithItsDataAndItsQuickUpdateScreenInChunksOfTen()
        {
            var session = SyncHarness.Session();
            Fixtures.AddDownload(session);
            // Ten standard templates plus the custom one make eleven, which the command splits
            // into a chunk of ten and a chunk of one; the custom template is last in the request,
            // so it lands alone in the second chunk.
            var requested = SyncProfileHelper.GetAllStandardTemplates().Keys.Take(10).Concat(new[] { Fixtures.MoveTemplate });

            string data = SyncHarness.Run("GetTemplates", "<ts>" + string.Concat(requested.Select(g => "<t guid=\"" + g + "\"/>")) + "</ts>", session);

            List<XmlDocument> chunks = Chunks(data);
            Assert.Equal(new[] { 10, 1 }, chunks.Select(c => c.SelectNodes("ts/t").Count));
            XmlElement t = (XmlElement)chunks[1].SelectSingleNode("ts/t");
            Assert.Equal("0", t.GetAttribute("sys"));
            Assert.Equal("eb4ab1bf-251f-4963-8fa1-ab59709a4bbd", t.GetAttribute("grp"));

            XmlDocument xml = Fixtures.Load(Inflate(t["xml"].InnerText));
            Assert.Equal("Move", xml.SelectSingleNode("t/name").InnerText);
            Assert.Equal("State", ((XmlElement)xml.SelectSingleNode("t/dcs/dc[@guid='" + Fixtures.Status + "']/cs/c[@sname='c1']")).GetAttribute("label"));
            Assert.NotNull(xml.SelectSingleNode("t/as/a[@guid='" + Fixtures.Location + "'][@max='1']/ref[@guid='" + Fixtures.LocationType + "']"));
            // The custom template's xml carries its name, data classes and attributes, but no
            // nested template element.
            Assert.Null(xml.SelectSingleNode("t/template"));

            XmlDocument xpd = Fixtures.Load(Inflate(t["xpd"].InnerText));
            var ns = new XmlNamespaceManager(xpd.NameTable);
            ns.AddNamespace("bm", "FenriNor.Forms");
            ns.AddNamespace("ab", "Brareza.Barcoder[Barcoder]");
            XmlElement state = (XmlElement)xpd.SelectSingleNode("bm:Presentation/ab:QuickUpdateState", ns);
            Assert.Equal(Fixtures.MoveTemplate.ToString(), state.GetAttribute("Name"));
            var names = new HashSet<string>(xpd.SelectNodes("//*[@Name]").Cast<XmlElement>().Select(e => e.GetAttribute("Name")));
            // Control names are built from the data class guid and the column's sname, or from the
            // attribute guid, with _label or _value appended.
            foreach (string name in new[] { "lblName", "lblNameValue", "txtBarcode", "rBtnBarcode", "rBtnSerial", "BS_chkSerialBarcode", "txtSerialBarcode",
                "DC_" + Fixtures.Status + "_c1_label", "DC_" + Fixtures.Status + "_c1_value", "A_" + Fixtures.Location + "_label", "mnuEdit", "mnuView" })
                Assert.Contains(name, names);
            Assert.DoesNotContain("mnuNew", names);
        }

        [Fact]
        public void TheHierarchyNumbersEachTypeInsideItsBaseTypes()
        {
            // Type guids are written with braces and mixed case, and base types with or without
            // braces, so the hierarchy has to match them either way. The last item has dataClass
            // rather than dataClasses and gives none of the four expected rows.
            var schema = Fixtures.Load("<items><item guid='{A0000000-0000-0000-0000-000000000001}'><dataClasses/></item>" +
                "<item guid='{a0000000-0000-0000-0000-000000000002}'><baseResourceType>a0000000-0000-0000-0000-000000000001</baseResourceType><dataClasses/></item>" +
                "<item guid='{a0000000-0000-0000-0000-000000000003}'><baseResourceType>{a0000000-0000-0000-0000-000000000002}</baseResourceType><dataClasses/></item>" +
                "<item guid='{a0000000-0000-0000-0000-000000000004}'><baseResourceType>a0000000-0000-0000-0000-000000000001</baseResourceType><dataClasses/></item>" +
                "<item guid='{b0000000-0000-0000-0000-000000000001}'><dataClass/></item></items>");

            XmlDocument rows = new BarcodeSchema(null).GetHierarchyTypeResource(schema);

            // ileft and iright nest each type's range inside its base's range: 1-8 holds 2-5 and
            // 6-7, and 2-5 holds 3-4. The third field keeps the text from index 35 on, and shows
            // '-' when sbaseguidtype is blank, as it is for the root.
            Assert.Equal(new[] { "1 8 -", "2 5 2", "3 4 2", "6 7 4" }, rows.SelectNodes("rows/row").Cast<XmlElement>().Select(row =>
                row["ileft"].InnerText + " " + row["iright"].InnerText + " " + (row["sbaseguidtype"].InnerText.Length == 0 ? "-" : row["sbaseguidtype"].InnerText.Substring(35))));
            // XPath counts from one, so row[3] is the third row. Its guid comes back lower-case
            // and without the braces the schema gave it.
            Assert.Equal("a0000000-0000-0000-0000-000000000003", rows.SelectSingleNode("rows/row[3]/sguidtype").InnerText);
        }
    }
}

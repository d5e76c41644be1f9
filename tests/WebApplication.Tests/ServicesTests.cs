/*
 * The web services as the handheld client and the console's scripts call them over SOAP:
 * Synchronization.asmx's Configuration and Authentication answer as the client reads them, its
 * Action reaches the platform database or answers on the session's profile, DeviceLicenseService's
 * Test answers, and the data validation service generates a column's next value; the application's
 * start runs, and an NSE in the platform's inbox reaches the barcode handler item.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Brareza.NS.StandardItems.Messaging;
using Xunit;

namespace WebApplication.Tests
{
    /// <summary>
    /// Every class marked with the "server" collection shares one ServerFixture instance, and xUnit
    /// runs the tests of a collection one after another rather than in parallel.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    [Collection("server")]
    public class ServicesTests
    {
        /// <summary>
        /// Used as the SOAP namespace for both Synchronization.asmx and DeviceLicenseService.asmx.
        /// </summary>
        private const string Tempuri = "http://tempuri.org/";

        /// <summary>
        /// Decodes a base64 payload as UTF-8 and parses it as XML. Invalid base64 throws
        /// FormatException, and malformed XML throws XmlException, so either one fails the calling
        /// test.
        /// </summary>
        private static XmlDocument Reply(string base64)
        {
            var reply = new XmlDocument();
            reply.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
            return reply;
        }

        /// <summary>
        /// Wraps the base64 of the request in a data element, posts it through ServerFixture.Soap
        /// and decodes the response element's text back into XML. Passing the same CookieContainer
        /// to each call keeps one server session across Authentication and the Actions that follow
        /// it.
        /// </summary>
        private static XmlDocument Sync(string method, string request, CookieContainer cookies)
        {
            string data = Convert.ToBase64String(Encoding.UTF8.GetBytes(request));
            return Reply(ServerFixture.Soap("Synchronization.asmx", Tempuri, method, "<data>" + data + "</data>", cookies).InnerText);
        }

        [Fact]
        public void ConfigurationTellsTheClientItsEncoding()
        {
            // Configuration's reply is plain XML rather than base64, so it is parsed directly
            // instead of going through Reply.
            XmlElement response = ServerFixture.Soap("Synchronization.asmx", Tempuri, "Configuration", "", new CookieContainer());
            var reply = new XmlDocument();
            reply.LoadXml(response.InnerText);

            Assert.Equal("ConfigurationResponse", response.LocalName);
            Assert.Equal("UTF8Encoding", reply.SelectSingleNode("sync/configuration/encoding").InnerText);
            Assert.Equal("Public configuration", reply.SelectSingleNode("sync/message").InnerText);
        }

        [Fact]
        public void AuthenticationAdmitsAHandheldAndChecksOthersAgainstTheDeviceLicenses()
        {
            var cookies = new CookieContainer();
            XmlDocument handheld = Sync("Authentication", "<sync><data><device id=\"7d0c6a4e-0d0a-4d52-9d6e-1c1d1e1f2021\" name=\"HANDHELD1\" platform=\"2\"/></data></sync>", cookies);
            // Both calls share one cookie container, so the second authentication is made in the
            // session the handheld already opened.
            XmlDocument other = Sync("Authentication", "<sync><data><device id=\"ABC123\" name=\"PDA\" platform=\"3\"/></data></sync>", cookies);

            // A device on platform 2 is answered with data "0" and an empty message, and no
            // licence lookup shows in the reply.
            Assert.Equal("0", handheld.SelectSingleNode("sync/data").InnerText);
            Assert.Equal("", handheld.SelectSingleNode("sync/message").InnerText);
            // The device licence table is in the platform database, which the state machine reads.
            Assert.Equal("False", other.SelectSingleNode("sync/data").InnerText);
            Assert.Contains("SNI", other.SelectSingleNode("sync/message").InnerText);
        }

        [Fact]
        public void ActionRunsTheCommandUpToThePlatformDatabase()
        {
            var cookies = new CookieContainer();
            // Authentication must come first so that the Action runs in the authenticated session
            // carried by the cookies.
            Sync("Authentication", "<sync><data><device id=\"7d0c6a4e-0d0a-4d52-9d6e-1c1d1e1f2021\" name=\"HANDHELD1\" platform=\"2\"/></data></sync>", cookies);
            XmlDocument reply = Sync("Action", "<sync><action>GetProfileList</action><type>Command</type><data></data></sync>", cookies);

            Assert.Equal("", reply.SelectSingleNode("sync/data").InnerText);
            // Error messages begin with a bracketed prefix that holds the caller's address, which
            // is the loopback address when the test runs locally.
            Assert.StartsWith("[127.0.0.1 - ", reply.SelectSingleNode("sync/message").InnerText);
            Assert.Contains("Failed to get list of Synchronization Profiles from database.", reply.SelectSingleNode("sync/message").InnerText);
        }

        [Fact]
        public void GetPermissionsAnswersOnTheProfileTheManifestChose()
        {
            var cookies = new CookieContainer();
            // Creates an item through the console and scrapes its ItemGuid from the returned page.
            // If the pattern does not match, Groups[1].Value is empty, and the manifest below then
            // carries an empty profile-guid.
            string profile = Regex.Match(ServerFixture.Get("Console/NewItem.ashx?classGuid=fe55cae3-40c0-4ce6-aae0-4a9ae856cdd5&name=Stocktake", cookies), "ItemGuid=([0-9a-f-]+)").Groups[1].Value;
            Sync("Authentication", "<sync><data><device id=\"7d0c6a4e-0d0a-4d52-9d6e-1c1d1e1f2021\" name=\"HANDHELD1\" platform=\"2\"/></data></sync>", cookies);
            // The manifest puts the profile in the session before it reaches the platform database.
            Sync("Action", "<sync><action>GetResourceManifest</action><type>Command</type><data><manifest platform=\"2\" language=\"en-US\" process-guid=\"" + Guid.NewGuid() + "\" profile-guid=\"" + profile + "\"/></data></sync>", cookies);
            // GetPermissions sends no data, so its answer can only come from the profile the
            // manifest left in the session.
            XmlDocument reply = Sync("Action", "<sync><action>GetPermissions</action><type>Command</type><data></data></sync>", cookies);

            Assert.Equal("", reply.SelectSingleNode("sync/message").InnerText);
            // If the autopopulate element for SystemNumber is absent, SelectSingleNode returns
            // null and the test fails with a NullReferenceException rather than an assertion
            // message.
            Assert.Equal("None", reply.SelectSingleNode("sync/data/permissions/autopopulate[@field='SystemNumber']/@value").Value);
        }

        [Fact]
        public void TheApplicationsStartIsLogged()
        {
            Assert.Contains("Info [Barcode] Barcode Web Application Started.", ServerFixture.Log());
        }

        [Fact]
        public void AnNseInThePlatformsInboxIsMergedByBarcodeBeforeTheAuditReachesTheDatabase()
        {
            // Every row's c1 value is built from first, so the second upload carries the same key
            // as the first, and that shared key is what triggers the merge.
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            // Bad is a sibling of the inbox, and a processed file turning up there is what the
            // wait loop watches for.
            string bad = Path.Combine(Path.GetDirectoryName(EventQueue.InboxPath), "Bad");
            foreach (Guid resource in new[] { first, second })
            {
                // Delivered as the platform delivers a file: written beside the inbox, then moved in.
                string file = Path.Combine(Path.GetDirectoryName(EventQueue.InboxPath), "barcode" + resource + ".nse");
                // The file name barcode{guid}.nse is the same name that the failure line asserted
                // below refers to.
                File.WriteAllText(file, "<message><to>21a63c76-b184-4609-a2d9-01819958a947</to><body><inventory deviceid=\"SCN-7\" devicename=\"Handheld 7\" userid=\"jdoe\" profileid=\"" + Guid.NewGuid() + "\">" +
                    "<resources><resource guid=\"" + resource + "\" ref=\"1\" typeGuid=\"b9ee0ab2-ae0e-4867-bf4c-41d4a382163b\" name=\"Laptop\"/></resources>" +
                    "<dataClass guid=\"304d685b-9f1a-47c8-bc94-ea9dd69634b3\"><data><resource resourceRef=\"1\"><row c1=\"B-" + first + "\"/></resource></data></dataClass></inventory></body></message>");
                File.Move(file, Path.Combine(EventQueue.InboxPath, Path.GetFileName(file)));
                // Polls at most 60 times at 500 ms, about 30 seconds per file, and stops early
                // once the file appears in Bad. Running out of time does not fail the test here;
                // the assertions below do.
                for (int i = 0; i < 60 && !File.Exists(Path.Combine(bad, Path.GetFileName(file))); i++)
                    Thread.Sleep(500);
            }

            string log = ServerFixture.Log();
            Assert.Contains("Barcode Upload Merge: keyColumn, merging " + second + " into " + first + ".", log);
            Assert.Contains("Failed to process NSE barcode" + second + ".nse", log);
            Assert.Contains("Snix_Connect", log.Substring(log.IndexOf("Failed to process NSE barcode" + second)));
        }

        [Fact]
        public void DeviceLicenseServiceAnswersItsTest()
        {
            XmlElement response = ServerFixture.Soap("Services/DeviceLicenseService.asmx", Tempuri, "Test", "", new CookieContainer());

            // The SOAP result carries a JSON string, so the test compares the exact serialized
            // text, including the null Token.
            Assert.Equal("{\"Code\":0,\"Token\":null,\"Message\":\"\"}", response.InnerText);
        }

        [Fact]
        public void TheNextValueOfAGeneratedColumnFollowsItsPattern()
        {
            const string ns = "http://brareza.com/eXpress/Resource/Manager/DataValidationService";
            // The {0} placeholder takes the column name. The resource type and data class stay the
            // same for all three calls.
            string call = "<rtGuid>b9ee0ab2-ae0e-4867-bf4c-41d4a382163b</rtGuid><erdcGuid>cfbb6c2e-5240-4cf5-a764-868a44df708b</erdcGuid><colName>{0}</colName>";
            var cookies = new CookieContainer();

            string first = ServerFixture.Soap("AssetContractCommon/Web/Manager/DataValidationService.asmx", ns, "GetAutoGenerateValue", string.Format(call, "System Number"), cookies).InnerText;
            string second = ServerFixture.Soap("AssetContractCommon/Web/Manager/DataValidationService.asmx", ns, "GetAutoGenerateValue", string.Format(call, "System Number"), cookies).InnerText;
            string entered = ServerFixture.Soap("AssetContractCommon/Web/Manager/DataValidationService.asmx", ns, "GetAutoGenerateValue", string.Format(call, "Name"), cookies).InnerText;

            Assert.Matches("^SN[0-9]{6}$", first);
            // int.Parse drops the leading zeros, so for example SN000041 followed by SN000042
            // passes, which means each call has to advance the sequence by exactly one.
            Assert.Equal(int.Parse(first.Substring(2)) + 1, int.Parse(second.Substring(2)));
            // A column that is not generated, such as Name, answers with an empty string.
            Assert.Equal("", entered);
        }
    }
}

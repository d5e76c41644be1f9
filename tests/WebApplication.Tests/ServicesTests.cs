/*
 * The web services as the handheld client and the console's scripts call them over SOAP:
 * Synchronization.asmx's Configuration and Authentication answer as the client reads them, its
 * Action reaches the platform database, DeviceLicenseService's Test answers, and the data
 * validation service generates a column's next value.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using Xunit;

namespace WebApplication.Tests
{
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    [Collection("server")]
    public class ServicesTests
    {
        private const string Tempuri = "http://tempuri.org/";

        private static XmlDocument Reply(string base64)
        {
            var reply = new XmlDocument();
            reply.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
            return reply;
        }

        private static XmlDocument Sync(string method, string request, CookieContainer cookies)
        {
            string data = Convert.ToBase64String(Encoding.UTF8.GetBytes(request));
            return Reply(ServerFixture.Soap("Synchronization.asmx", Tempuri, method, "<data>" + data + "</data>", cookies).InnerText);
        }

        [Fact]
        public void ConfigurationTellsTheClientItsEncoding()
        {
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
            XmlDocument other = Sync("Authentication", "<sync><data><device id=\"ABC123\" name=\"PDA\" platform=\"3\"/></data></sync>", cookies);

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
            Sync("Authentication", "<sync><data><device id=\"7d0c6a4e-0d0a-4d52-9d6e-1c1d1e1f2021\" name=\"HANDHELD1\" platform=\"2\"/></data></sync>", cookies);
            XmlDocument reply = Sync("Action", "<sync><action>GetProfileList</action><type>Command</type><data></data></sync>", cookies);

            Assert.Equal("", reply.SelectSingleNode("sync/data").InnerText);
            Assert.StartsWith("[127.0.0.1 - ", reply.SelectSingleNode("sync/message").InnerText);
            Assert.Contains("Failed to get list of Synchronization Profiles from database.", reply.SelectSingleNode("sync/message").InnerText);
        }

        [Fact]
        public void DeviceLicenseServiceAnswersItsTest()
        {
            XmlElement response = ServerFixture.Soap("Services/DeviceLicenseService.asmx", Tempuri, "Test", "", new CookieContainer());

            Assert.Equal("{\"Code\":0,\"Token\":null,\"Message\":\"\"}", response.InnerText);
        }

        [Fact]
        public void TheNextValueOfAGeneratedColumnFollowsItsPattern()
        {
            const string ns = "http://brareza.com/eXpress/Resource/Manager/DataValidationService";
            string call = "<rtGuid>12f4a9ec-8d82-459f-b714-82dfe405800e</rtGuid><erdcGuid>ae68f099-41f7-4a95-b635-1867f4bdfc31</erdcGuid><colName>{0}</colName>";
            var cookies = new CookieContainer();

            string first = ServerFixture.Soap("AssetContractCommon/Web/Manager/DataValidationService.asmx", ns, "GetAutoGenerateValue", string.Format(call, "System Number"), cookies).InnerText;
            string second = ServerFixture.Soap("AssetContractCommon/Web/Manager/DataValidationService.asmx", ns, "GetAutoGenerateValue", string.Format(call, "System Number"), cookies).InnerText;
            string entered = ServerFixture.Soap("AssetContractCommon/Web/Manager/DataValidationService.asmx", ns, "GetAutoGenerateValue", string.Format(call, "Name"), cookies).InnerText;

            Assert.Matches("^SN[0-9]{6}$", first);
            Assert.Equal(int.Parse(first.Substring(2)) + 1, int.Parse(second.Substring(2)));
            Assert.Equal("", entered);
        }
    }
}

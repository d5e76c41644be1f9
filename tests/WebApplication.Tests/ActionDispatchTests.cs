/*
 * Synchronization.asmx's Action as the device's session leaves it after a manifest: the web
 * service decodes the request, finds the action's command, runs it on the session's profile and
 * frames its output for the client; an action it does not know comes back as the message.
 */
using System;
using System.Text;
using System.Xml;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.Synchronization;
using ValmeVel.Services;
using Xunit;

namespace WebApplication.Tests
{
    public class ActionDispatchTests
    {
        private static readonly Guid Profile = new Guid("e1000000-0000-0000-0000-000000000001");

        private static XmlDocument Action(string action, string data)
        {
            var service = new Synchronization();
            service.TEST_SetTestMode();
            service.SetSessionValue(Synchronization.SessionKeys.deviceId, "S-1-5-21-9");
            service.SetSessionValue(Synchronization.SessionKeys.deviceName, "device9");
            var profile = new BarcodeSyncProfile { Guid = Profile, Name = "Receiving" };
            profile.Save();
            IMinimalDictionary session = service.CreateCommandContext(null, "DOMAIN\\operator").SessionValues;
            session["A65F8545-53BC-4cd3-9285-09B3D79FA01B"] = Profile;
            session["A65F8545-53BC-4cd3-9285-09B3D79FA01BObj"] = profile;
            session["syncClientPlatform"] = ClientPlatform.ConsoleActiveX;
            session["syncLanguage"] = "en-US";

            byte[] reply = service.Action(Encoding.UTF8.GetBytes("<sync><action>" + action + "</action><type>Command</type><data>" + data + "</data></sync>"));
            var document = new XmlDocument();
            document.LoadXml(Encoding.UTF8.GetString(reply));
            return document;
        }

        [Fact]
        public void ActionRunsGetTemplatesOnTheProfileInSession()
        {
            XmlDocument reply = Action("GetTemplates", "<ts><t guid=\"b40ee27d-7b25-4960-bc9e-4e44ac0965bb\"/></ts>");

            Assert.Equal("", reply.SelectSingleNode("sync/message").InnerText);
            // One chunk: zlib data, base64 encoded.
            byte[] chunk = Convert.FromBase64String(reply.SelectSingleNode("sync/data").InnerText);
            Assert.Equal(new byte[] { 0x78, 0xDA }, new[] { chunk[0], chunk[1] });
        }

        [Fact]
        public void AnUnknownActionComesBackAsTheMessage()
        {
            XmlDocument reply = Action("GetEverything", "");

            Assert.Equal("", reply.SelectSingleNode("sync/data").InnerText);
            Assert.Equal("The command type GetEverything could not be found!", reply.SelectSingleNode("sync/message").InnerText);
        }
    }
}

/*
 * The synchronization commands as the web service runs them: the factory's command for every
 * action the device sends, the session values every command demands, the reply framing the
 * client's SyncServer reads (its data, or the server's message), the permissions the device is
 * given from the profile in session, the console's data classes in the download template of a
 * type, and the commands that read the platform database ending at the connection, which SQL
 * Server would serve.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;
using Brareza.Resource;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.Synchronization;
using ValmeVel.Barcode.Synchronization.Command;
using Xunit;

namespace Synchronization.Tests
{
    /// <summary>
    /// Tests that drive the synchronization commands through the factory, the harness session and
    /// the reply framing. Each assertion pins an exact string, name or type the client depends on,
    /// so small changes to element order, attribute text or class names fail here.
    /// </summary>
    public class CommandTests
    {
        [Theory]
        [InlineData("GetProfileList")]
        [InlineData("CheckDeviceMemory")]
        [InlineData("UploadResources")]
        [InlineData("UploadLocationAudit")]
        [InlineData("UploadRFIDAudit")]
        [InlineData("UploadUnknownBarcodes")]
        [InlineData("UploadComplete")]
        [InlineData("SetResourceManifest")]
        [InlineData("GetResourceDeltaManifest")]
        [InlineData("GetResourceManifest")]
        [InlineData("GetFolders")]
        [InlineData("GetResourceTypes")]
        [InlineData("GetResources")]
        [InlineData("GetPermissions")]
        [InlineData("GetProcurementLineItems")]
        [InlineData("GetProcurementManifest")]
        [InlineData("GetTemplateManifest")]
        [InlineData("GetTemplates")]
        public void TheFactoryGivesEachActionItsCommand(string action)
        {
            // Enum.Parse turns the inline action name into the factory's enum value, and the test
            // passes only when the class the factory returns has that same name. A renamed command
            // class, or a factory case that returns the wrong class, fails here. A name that is
            // not an enum member makes Enum.Parse throw ArgumentException before the factory is
            // reached.
            var command = SyncCommandFactory.GetCommand((SyncCommandFactory.Commands)Enum.Parse(typeof(SyncCommandFactory.Commands), action));
            Assert.Equal(action, command.GetType().Name);
        }

        [Fact]
        public void ACodeOutsideTheActionsIsNotImplemented()
        {
            // Casting an int to an enum is not range-checked in C#, so this value reaches the
            // factory as it is. The factory must answer a value it has no case for with
            // NotImplementedException rather than return a command or null.
            Assert.Throws<NotImplementedException>(() => SyncCommandFactory.GetCommand((SyncCommandFactory.Commands)18));
        }

        [Fact]
        public void AFailedCommandReachesTheClientAsTheServersMessage()
        {
            // Without the device in the session every command refuses; the message, brackets and
            // all, is what the client shows.
            var session = SyncHarness.Session();
            // Only the device key is taken out; everything else stays as the harness builds it, so
            // the device check is the one that refuses.
            session.Remove("deviceId");
            // The expected text is read from the command assembly's own resource table, so the
            // assertion follows that resource string rather than a copied literal.
            string message = new System.Resources.ResourceManager("ValmeVel.Barcode.Synchronization.Resource", typeof(CommandContext).Assembly).GetString("SyncExceptionDeviceIDNotFound");

            // ThrowsAny is needed because the thrown type derives from ApplicationException rather
            // than being it. Contains is used on the message because the refusal text arrives
            // wrapped in the surrounding text the comment above describes.
            var error = Assert.ThrowsAny<ApplicationException>(() => SyncHarness.SendFromClient("GetTemplates", "<ts/>", session));
            Assert.Equal("Brareza.Barcoder.Synchronization.SynchronizationException", error.GetType().FullName);
            Assert.Contains(message, error.Message);

            // An empty data argument makes the framer write the message instead of data. The
            // message holds '<' and '&', so loading the reply back through LoadXml and getting the
            // same text proves the framer escapes it. Unescaped markup would either fail to parse
            // or change the text.
            string framed = XmlOutputStandard.XmlFormatDataOut("", "[host - 12:00] a < b & c");
            var reply = new XmlDocument();
            reply.LoadXml(framed);
            Assert.Equal("[host - 12:00] a < b & c", reply.SelectSingleNode("sync/message").InnerText);
        }

        [Fact]
        public void ChunksTheClientCompressesAreReadOneAfterTheOther()
        {
            // The first chunk is a valid audit without items; the second is refused for its
            // type, which only a decoded second chunk can tell.
            var client = new FenriNor.Data.ZLibCompressionProvider();
            // Each chunk is UTF-8 xml, compressed by the client's ZLib provider and then Base64
            // encoded, which is the form the upload command decodes.
            Func<string, string> chunk = xml => Convert.ToBase64String(client.Compress(Encoding.UTF8.GetBytes(xml)));
            // Chunks are joined with '|'. Base64 text never contains that character, so it cannot
            // be mistaken for part of a chunk.
            string data = chunk("<audit type=\"location\"/>") + "|" + chunk("<audit type=\"rfid\"/>");

            // The mismatch text can only come from the decoded second chunk. A run that read just
            // the first chunk would not produce this message.
            var error = Assert.Throws<ApplicationException>(() => SyncHarness.Run("UploadLocationAudit", data, SyncHarness.Session()));
            Assert.Contains("audit type mismatch, expecting \"location\"", error.Message);
        }

        [Fact]
        public void TheConfigurationReplyNamesTheEncoding()
        {
            var reply = new XmlDocument();
            // The configuration body is passed as a ready-made xml fragment. The framer places it
            // under sync/configuration, and the encoding element must keep its text unchanged.
            reply.LoadXml(XmlOutputStandard.XmlFormatConfigurationOut("<encryption></encryption><compression></compression><encoding>UTF8Encoding</encoding>", "Public configuration"));
            Assert.Equal("UTF8Encoding", reply.SelectSingleNode("sync/configuration/encoding").InnerText);
        }

        [Fact]
        public void GetPermissionsAllowsWhatTheProfileSelectsAndMultipleUserOwners()
        {
            var session = SyncHarness.Session();
            // Adds the saved Stock take profile, with the Computer type and the Location
            // association, plus the schema the commands read from the session.
            Fixtures.AddDownload(session);
            // The profile object is read back from the session's Obj key, so changes to its model
            // are the ones GetPermissions sees.
            var model = ((BarcodeSyncProfile)session["A65F8545-53BC-4cd3-9285-09B3D79FA01BObj"]).Model;
            // Selecting the ownership data class in the profile adds an allow entry for it to the
            // reply.
            model.DataClasses.Add(ValmeVel.Barcode.Base.SharedData.Guids.DataClass.OwnershipDetails);
            model.AutoPopulateSystemNumber = ValmeVel.Barcode.SyncProfiles.SyncProfileModel.AutoPopulate.BarcodeToSystemNumber;
            // Saves the user owner association with a maximum cardinality of -1, the case the test
            // name calls multiple user owners, before the command runs.
            new ResourceAssociationType { Guid = ValmeVel.Barcode.Base.SharedData.Guids.Association.AssetUserOwner, MaximumCardinality = -1 }.Save();

            // The reply is compared as exact text. The order of the allow elements, the lower-case
            // guids and the space before '/>' are all part of what is checked. The autopopulate
            // element names both the field and the enum value by their names.
            Assert.Equal("<permissions><allow guid=\"756ffffe-127f-4440-b9a3-427923618209\" /><allow guid=\"0cd0318b-ad51-4d38-8ea3-2612d12189de\" />" +
                "<allow guid=\"367e49de-0083-409a-b24f-80a02cb0c44e\" /><autopopulate field=\"SystemNumber\" value=\"BarcodeToSystemNumber\" /></permissions>",
                SyncHarness.Run("GetPermissions", "", session));
        }

        [Fact]
        public void GetResourceTypesSendsTheColumnsOfTheConsolesDataClassesAsTheSchemaExportsThem()
        {
            // The command reads the type's associations from the database next, so its data
            // class step is run on its own, on the session's schema.
            var session = SyncHarness.Session();
            Fixtures.AddDownload(session);
            var command = new GetResourceTypes();
            // Initialize gets the parsed request, a user name, the prepared session and an empty
            // application dictionary. That is enough for the data class step, which is then called
            // directly.
            command.Initialize(new CommandContext { InXmlDocument = Fixtures.Load("<sync><action>GetResourceTypes</action><data/></sync>"), User = "DOMAIN\\operator", SessionValues = session, ApplicationValues = new MinimalDictionary() });
            var doc = new XmlDocument();
            XmlElement dataClasses = doc.CreateElement("dcs");
            // AppendDataClass is non-public, so it is reached by reflection. If its name or
            // binding changes, GetMethod returns null and the Invoke below throws.
            MethodInfo append = typeof(GetResourceTypes).GetMethod("AppendDataClass", BindingFlags.Instance | BindingFlags.NonPublic);

            // Every class is appended to the same dcs element in array order, so FirstChild is the
            // Barcode class, the first in the array.
            foreach (Guid dataClass in new[] { ValmeVel.Barcode.Base.SharedData.Guids.DataClass.Barcode, ValmeVel.Barcode.Base.SharedData.Guids.DataClass.Identity, ValmeVel.Barcode.Base.SharedData.Guids.DataClass.OwnershipDetails, ValmeVel.Barcode.Base.SharedData.Guids.DataClass.CostCenterOwnership })
                append.Invoke(command, new object[] { dataClasses, dataClass, doc });

            // The Barcode class is compared in full, including the CDATA name and description, the
            // column attributes and max="1". In the Fixtures template, max="1" goes with a class
            // whose schema has multiRow false.
            Assert.Equal("<dc guid=\"304d685b-9f1a-47c8-bc94-ea9dd69634b3\" max=\"1\"><name><![CDATA[Barcode]]></name><desc><![CDATA[Data class Barcode]]></desc><cs>" +
                "<c id=\"1\" name=\"Barcode\" sname=\"c1\" label=\"Barcode\" type=\"nvarchar\" size=\"128\" req=\"True\" def=\"\" ctrl=\"None\" />" +
                "<c id=\"2\" name=\"Last Barcode Scan\" sname=\"c2\" label=\"Last Barcode Scan\" type=\"datetime\" size=\"\" req=\"True\" def=\"\" ctrl=\"None\" /></cs></dc>",
                dataClasses.FirstChild.OuterXml);
            // Identity's first column is found by its short name c1, so this fixes c1 as the
            // System Number column. Only the column's name is checked.
            Assert.Equal("System Number", ((XmlElement)dataClasses.SelectSingleNode("dc[@guid='cfbb6c2e-5240-4cf5-a764-868a44df708b']/cs/c[@sname='c1']")).GetAttribute("name"));
            // Each owner is a pick of its resource type, one row per owner, beside its percentage.
            Assert.Equal("<c id=\"1\" name=\"Owner\" sname=\"c1\" label=\"Owner\" type=\"uniqueidentifier\" size=\"\" req=\"False\" def=\"\" ctrl=\"ForeignKey\"><ref guid=\"4e638fc6-0de4-4ea1-aeb9-d5d1e14a124f\" strict=\"false\" /></c>" +
                "<c id=\"2\" name=\"Percentage\" sname=\"c2\" label=\"Percentage\" type=\"float\" size=\"\" req=\"False\" def=\"\" ctrl=\"None\" />",
                dataClasses.SelectSingleNode("dc[@guid='0cd0318b-ad51-4d38-8ea3-2612d12189de' and @max='']/cs").InnerXml);
            Assert.Equal("<c id=\"1\" name=\"Cost Center\" sname=\"c1\" label=\"Cost Center\" type=\"uniqueidentifier\" size=\"\" req=\"False\" def=\"\" ctrl=\"ForeignKey\"><ref guid=\"03e525d8-43b1-4ae3-8592-9a9e5ae9c8c0\" strict=\"true\" /></c>" +
                "<c id=\"2\" name=\"Percentage\" sname=\"c2\" label=\"Percentage\" type=\"float\" size=\"\" req=\"False\" def=\"\" ctrl=\"None\" />",
                dataClasses.SelectSingleNode("dc[@guid='4aafad02-4ef3-48ef-82e6-6822a82f8da5' and @max='']/cs").InnerXml);
        }

        [Theory]
        [InlineData("GetProfileList", "")]
        [InlineData("CheckDeviceMemory", "<memory device-id=\"d\" profile-guid=\"d1000000-0000-0000-0000-000000000001\" total=\"1\" available=\"1\" file-size=\"1\"/>")]
        [InlineData("GetFolders", "")]
        [InlineData("GetResources", "<rs type=\"d2000000-0000-0000-0000-000000000001\"><r guid=\"d6000000-0000-0000-0000-000000000001\"/></rs>")]
        [InlineData("GetResourceTypes", "<rts><rt guid=\"d2000000-0000-0000-0000-000000000001\"/></rts>")]
        [InlineData("GetProcurementLineItems", "<ls><l guid=\"d6000000-0000-0000-0000-000000000001\"/></ls>")]
        public void CommandsOnThePlatformDatabaseEndAtItsConnection(string action, string data)
        {
            var session = SyncHarness.Session();
            // Adds the profile, schema and hierarchy to the session, so each command gets past its
            // session checks and into the database read.
            Fixtures.AddDownload(session);

            Exception error = Record.Exception(() => SyncHarness.Run(action, data, session));
            // The database failure can arrive wrapped in other exceptions, so the loop walks down
            // to the innermost one, whose stack trace starts where the failure began.
            while (error.InnerException != null)
                error = error.InnerException;

            // With no SQL Server to reach, opening the connection fails. Finding
            // SqlConnection.Open in the innermost stack shows the command got as far as its
            // connection, rather than failing earlier on the session or the input data.
            Assert.Contains("SqlConnection.Open", error.StackTrace);
        }
    }
}

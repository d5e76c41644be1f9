/*
 * A download in progress as the manifest command leaves it in the session (the profile, the
 * device's platform and language, the barcode schema and hierarchy), the console's own items
 * (App_Data/Items) that the template commands look up, and a resource type's download template
 * (rt) as GetResourceTypes builds it from that schema.
 */
using System;
using System.IO;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.Synchronization;
using ValmeVel.Barcode.Templates;

namespace Synchronization.Tests
{
    /// <summary>
    /// Shared setup that puts a download in progress into a session. It also holds the guids and
    /// the type template that the command and screen tests compare against.
    /// </summary>
    public static class Fixtures
    {
        /// <summary>
        /// Fixed guids, so the expected xml in the tests can spell them out. Profile and Computer
        /// also appear as literals in the command tests' inline data.
        /// </summary>
        public static readonly Guid Profile = new Guid("d1000000-0000-0000-0000-000000000001");
        public static readonly Guid Computer = new Guid("d2000000-0000-0000-0000-000000000001");
        public static readonly Guid Folder = new Guid("d3000000-0000-0000-0000-000000000001");
        public static readonly Guid Model = new Guid("d2000000-0000-0000-0000-000000000002");
        public static readonly Guid Status = new Guid("d4000000-0000-0000-0000-000000000001");
        public static readonly Guid Location = new Guid("05de450f-39ea-4aae-8c5f-77817889c27c");
        public static readonly Guid LocationType = new Guid("834bc951-d70f-48f4-9e8e-d7e32c68788d");
        public static readonly Guid MoveTemplate = new Guid("d5000000-0000-0000-0000-000000000001");
        public static readonly Guid SearchTemplate = new Guid("b40ee27d-7b25-4960-bc9e-4e44ac0965bb");

        /// <summary>
        /// Each call reloads the console items, saves the profile and the Move template again, and
        /// overwrites the session keys. That lets every test call it on a fresh harness session.
        /// </summary>
        public static void AddDownload(IMinimalDictionary session)
        {
            // The relative path climbs four folders from the test output directory to reach the
            // web project's App_Data/Items. It breaks if the build output moves to a different
            // depth. The Item.GetItem calls in the schema below need these items loaded first.
            ConsoleItems.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../ValmeVel/web/App_Data/Items"));
            var profile = new BarcodeSyncProfile { Guid = Profile, Name = "Stock take" };
            profile.Model.ResourceTypes.Add(Computer);
            profile.Model.Associations.Add(Location);
            // The profile is saved as well as put into the session, so code that looks it up by
            // guid finds it too.
            profile.Save();

            // The bare key holds the profile's guid and the same key with Obj appended holds the
            // profile object. GetPermissionsAllowsWhatTheProfileSelectsAndMultipleUserOwners reads
            // the Obj entry back as a BarcodeSyncProfile.
            session["A65F8545-53BC-4cd3-9285-09B3D79FA01B"] = Profile;
            session["A65F8545-53BC-4cd3-9285-09B3D79FA01BObj"] = profile;
            // The platform and language are stored as the manifest command would leave them, for
            // commands that shape their replies by either.
            session["syncClientPlatform"] = ClientPlatform.ConsoleActiveX;
            session["syncLanguage"] = "en-US";
            // The Identity and Barcode data classes, which every template carries, and the
            // ownership classes, which the schema always carries, as it exports the console's
            // items; then a type with a data class of static list and foreign key columns.
            session["syncSchemaXml"] = Load("<items>" + Item.GetItem(Guids.DataClass.Identity).Export() + Item.GetItem(Guids.DataClass.Barcode).Export() +
                Item.GetItem(Guids.DataClass.OwnershipDetails).Export() + Item.GetItem(Guids.DataClass.CostCenterOwnership).Export() +
                "<item guid='{" + Computer + "}'><name>Computer</name><description>A computer</description>" +
                "<parentFolderGuid>" + Folder + "</parentFolderGuid><dataClasses><dataClass dataClassGuid='" + Status + "'/></dataClasses></item>" +
                "<item guid='{" + Status + "}'><name>Status</name><description>State of use</description>" +
                "<dataClass><multiRow>false</multiRow><schema><columns>" +
                "<column name='State' id='1' shortName='c1' sqlType='nvarchar(50)' isNullable='false' defaultValue='Active'/>" +
                "<column name='Model' id='2' shortName='c2' sqlType='uniqueidentifier' isNullable='true' defaultValue=''/>" +
                "<column name='Leased' id='3' shortName='c3' sqlType='bit' isNullable='true' defaultValue=''/></columns></schema></dataClass>" +
                "<dataClassPresentation><columns>" +
                "<column columnName='State' displayName='State' displayOrder='1' displayListType='StaticList'><staticListItems><item>Active</item><item>Retired</item></staticListItems></column>" +
                "<column columnName='Model' displayName='Model' displayOrder='2' displayListType='None'/>" +
                "<column columnName='Leased' displayName='Leased' displayOrder='3' displayListType='None'/></columns></dataClassPresentation>" +
                "<itemReferences><itemReference><item><ForeignKey><KeyObject columnName='Model'/><ForeignObject resourceTypeGuid='" + Model + "' includeDerivedTypes='false'/></ForeignKey></item></itemReference></itemReferences></item></items>");
            // The hierarchy has one row, for Computer, with an empty base type and left and right
            // bounds of 1 and 2.
            session["syncHierarchyXml"] = Load("<rows><row><sguidtype>" + Computer + "</sguidtype><sbaseguidtype></sbaseguidtype><ileft>1</ileft><iright>2</iright></row></rows>");

            // Move is an update template that scans a barcode or serial with an alternate field.
            // Field selection is both visible and on, and only the edit and view menu items are
            // shown. ScreenTests fetches it through GetTemplates and expects a QuickUpdateState
            // screen with its field box checked.
            var move = new BarcoderWorkflowTemplate { Guid = MoveTemplate, Name = "Move", Description = "Moves assets" };
            move.DataModel.Type = TemplateModel.TemplateType.Update;
            move.DataModel.ScanField = TemplateModel.ScanningType.BarcodeOrSerialWithAlternateField;
            move.DataModel.IsFieldSelectionVisible = true;
            move.DataModel.FieldSelection = true;
            move.DataModel.MenuItemsVisibilityStatus = TemplateModel.MenuAction.Edit | TemplateModel.MenuAction.View;
            // The data class field names Status's State column, and the association field names
            // Location. ScreenTests finds these as the DC_ Status c1 controls and the A_ Location
            // value picker.
            move.DataModel.Fields.Add(new TemplateDataField("DataClass", Status.ToString(), "", "True", "State"));
            move.DataModel.Fields.Add(new TemplateDataField("Association", Location.ToString(), "", "True", ""));
            move.Save();
        }

        /// <summary>
        /// The download template of the Computer type with its Status data class and Location
        /// association, as GetResourceTypes sends it in the type's xml.
        /// </summary>
        public const string ComputerTemplate =
            "<rt guid='d2000000-0000-0000-0000-000000000001'><name><![CDATA[Computer]]></name><desc><![CDATA[A computer]]></desc><dcs>" +
            "<dc guid='d4000000-0000-0000-0000-000000000001' max='1'><name><![CDATA[Status]]></name><desc><![CDATA[]]></desc><cs>" +
            "<c id='1' name='State' sname='c1' label='State' type='nvarchar' size='50' req='True' def='Active' ctrl='StaticList'><item><![CDATA[Active]]></item><item><![CDATA[Retired]]></item></c>" +
            "<c id='2' name='Model' sname='c2' label='Model' type='uniqueidentifier' size='' req='False' def='' ctrl='ForeignKey'><ref guid='d2000000-0000-0000-0000-000000000002' strict='true'/></c>" +
            "<c id='3' name='Leased' sname='c3' label='Leased' type='bit' size='' req='False' def='' ctrl='None'/></cs></dc>" +
            "<dc guid='3cf98cb3-07b7-4ea8-aa4c-175205d921d5' max=''><name><![CDATA[Comment]]></name><desc><![CDATA[]]></desc><cs>" +
            "<c id='1' name='Comment' sname='c1' label='Comment' type='nvarchar' size='255' req='False' def='' ctrl='None'/></cs></dc></dcs>" +
            "<as><a guid='05de450f-39ea-4aae-8c5f-77817889c27c' max='1' state=''><name><![CDATA[Location]]></name><ref guid='d2000000-0000-0000-0000-000000000003'/></a></as></rt>";

        /// <summary>
        /// LoadXml throws XmlException on malformed text, so a broken fixture fails at the point
        /// where it is loaded. Used for schemas, hierarchies, requests and the type template.
        /// </summary>
        public static XmlDocument Load(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }
    }
}

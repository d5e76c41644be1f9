/*
 * The shared XML rules the synchronization and the profiles rest on: attribute checks on device
 * XML, Guid lists written and read back, and the Guid and date forms sent to SQL and read from the
 * device.
 */
using System;
using System.Text;
using System.Xml;
using ValmeVel.Barcode;
using ValmeVel.Barcode.Common;
using ValmeVel.Barcode.SharedData.Constants;
using Xunit;

namespace Server.Base.Tests
{
    /// <summary>
    /// Checks BarcodeXml.IsAttributeValid, which returns null when an attribute passes and
    /// otherwise a message naming the attribute and the expected type, and checks that a Guid set
    /// written as item XML is read back in the same order.
    /// </summary>
    public class BarcodeXmlTests
    {
        [Fact]
        public void AttributesAreCheckedByType()
        {
            var doc = new XmlDocument();
            // The element carries one attribute for each case: a valid Guid, an empty value, a
            // whole number, a UTC date in "yyyy-MM-dd HH:mm:ssZ" form, and text that is no Guid.
            doc.LoadXml("<r guid='0f8fad5b-d9cb-469f-a165-70867728950e' state='' n='12' date='2024-01-05 14:03:09Z' bad='x'/>");
            XmlNode r = doc.DocumentElement;

            Assert.Null(BarcodeXml.IsAttributeValid(r, "guid", BarcodeXmlAttributeType.Guid));
            Assert.Null(BarcodeXml.IsAttributeValid(r, "state", BarcodeXmlAttributeType.None));
            Assert.Null(BarcodeXml.IsAttributeValid(r, "n", BarcodeXmlAttributeType.Long));
            Assert.Null(BarcodeXml.IsAttributeValid(r, "date", BarcodeXmlAttributeType.Date));
            Assert.Equal("Xml Attribute 'bad' is an invalid Guid type", BarcodeXml.IsAttributeValid(r, "bad", BarcodeXmlAttributeType.Guid));
            // The empty 'state' passes when checked as None but fails as String, so None checks
            // only that the attribute is present, while String also refuses an empty value.
            Assert.Equal("Xml Attribute 'state' is an invalid String type", BarcodeXml.IsAttributeValid(r, "state", BarcodeXmlAttributeType.String));
            // An absent attribute gets the "is missing" message, whatever type was asked for.
            Assert.Equal("Xml Attribute 'res' is missing", BarcodeXml.IsAttributeValid(r, "res", BarcodeXmlAttributeType.None));
            // The trailing Z is read as UTC: the result has DateTimeKind.Utc and keeps 14:03:09
            // without a shift to local time.
            Assert.Equal(new DateTime(2024, 1, 5, 14, 3, 9, DateTimeKind.Utc), CommonUtilities.GetDateTime("2024-01-05 14:03:09Z"));
        }

        [Fact]
        public void GuidListsRoundTrip()
        {
            var guids = new[] { new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), new Guid("7c9e6679-7425-40de-944b-e07fc1f90ae7") };
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("config");
                // The set is written inside the config element, which is why the path
                // "config/users" finds it again below.
                BarcodeXml.WriteItemXmlBlockFromSet(writer, guids, "users", "user");
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            var doc = new XmlDocument();
            doc.LoadXml(xml.ToString());

            Assert.Equal(guids, BarcodeXml.DeserializeGuidsFromXml(doc.DocumentElement, "config/users"));
            // A path that matches no node returns null, not an empty array.
            Assert.Null(BarcodeXml.DeserializeGuidsFromXml(doc.DocumentElement, "config/departments"));
            // The Guids are joined in input order with bare commas, in lowercase hyphenated form.
            Assert.Equal("0f8fad5b-d9cb-469f-a165-70867728950e,7c9e6679-7425-40de-944b-e07fc1f90ae7", guids.SetGuidToString());
        }
    }
}

/*
 * What BarcodeXml.IsAttributeValid checks an attribute of the device's XML for: None asks only
 * that it is there, String that it is there and not empty, the others that it parses as that type
 * (Date in the universal "u" form the device writes).
 */
namespace ValmeVel.Barcode.SharedData.Constants
{
    public enum BarcodeXmlAttributeType
    {
        None,
        String,
        Guid,
        Int,
        Long,
        Date
    }
}

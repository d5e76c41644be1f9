/*
 * Fills resource XML templates, placing the message at placeholder {0} and the data or
 * configuration at {1}.
 */
namespace ValmeVel.Barcode.Synchronization
{
	public static class XmlOutputStandard
	{
		public static string XmlFormatDataOut(string sInData, string sMessage)
		{
			string sFormat = Resource.CXMLOUTPUTSTANDARD_XMLFORMATDATAOUT_XML;
			return string.Format(sFormat, sMessage, sInData);
		}

		public static string XmlFormatConfigurationOut(string sConfig, string sMessage)
		{
			string sFormat = Resource.CXMLOUTPUTSTANDARD_XMLFORMATCONFIGURATIONOUT_XML;
			return string.Format(sFormat, sMessage, sConfig);
		}
	}
}

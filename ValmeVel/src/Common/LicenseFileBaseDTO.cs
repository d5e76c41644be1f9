/*
 * Holds the fields of one license and parses them from a license file's text. The text is split on
 * the encoded-license and EULA markers, and the segment after the start marker is decoded by
 * ConversionWrapper into a signed frame. The frame's Data holds the license XML and its Signature
 * holds the signature bytes. The string constructors read /Licenses/License elements into the
 * properties and keep the whole file text in Binary, and any parse failure becomes
 * FormatException.
 */
using System;
using System.Data.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Globalization;
using System.Xml.XPath;

namespace ValmeVel.Common
{
    public class LicenseFileBaseDTO
    {

        #region Properties
        public int LicenseFileDbId { get; set; }
        public Guid LicenseFileId { get; set; }

        public DateTime ExpiryDate { get; set; }

        public string ServerId { get; set; }

        public int MaxClientNumber { get; set; }

        public string SMPVersion { get; set; }

        public Guid CustomerId { get; set; }

        public string IOSClientType { get; set; }

        public DateTime InstalledDate { get; set; }

        public string ParamList { get; set; }

        /// <summary>
        /// Holds the file text as UTF-8 bytes when set by the parsing constructor; the
        /// single-argument GetSection reads it back through ToASCIIString.
        /// </summary>
        public Binary Binary { get; set; }
        #endregion

        public static string StartLicenseDelimiter = "BEGIN LICENSE";
        public static string EndLicenseDelimiter = "END LICENSE";
        public static string StartEncodedLicenseDelimiter = "BEGIN ENCODED LICENSE";
        public static string EndEncodedLicenseDelimiter = "END ENCODED LICENSE";
        public static string StartEULADelimiter = "END USER LICENSE AGREEMENT";
        /// <summary>
        /// Splitting on these three markers puts the encoded license at index 1 when the file has
        /// the expected layout. For example, "A BEGIN ENCODED LICENSE B END ENCODED LICENSE C"
        /// splits into "A ", " B " and " C".
        /// </summary>
        private static string[] spliters = new[] {StartEncodedLicenseDelimiter, EndEncodedLicenseDelimiter, StartEULADelimiter};
        
        /// <summary>
        /// Works on the stored Binary, so it only applies once Binary is set.
        /// </summary>
        public byte[] GetSection(FileSection section)
        {
            return GetSection(Binary.ToASCIIString(), section);
        }
        
        
        /// <summary>
        /// Returns either the signed data or the signature from segment 1. A null fileContent fails
        /// at Split, outside the try. Inside the try, any error becomes FormatException: a missing
        /// segment, a decoding error, or the ArgumentException for an unexpected section.
        /// </summary>
        public byte[] GetSection(string fileContent, FileSection section)
        {
            var xmlSectionContent = fileContent.Split(spliters, StringSplitOptions.None);
            byte[] sectionContent = null;
            var converter = new ConversionWrapper();

            try
            {
                switch (section)
                {
                    case FileSection.LicenseXml:
                        var l = converter.StringToSignedFrame(xmlSectionContent[1]);
                        sectionContent = l.Data;
                        break;
                    case FileSection.Signature:
                        var sf = converter.StringToSignedFrame(xmlSectionContent[1]);
                        sectionContent = sf.Signature;
                        break;
                    default:
                        throw new ArgumentException("section = " + section.ToString());
                }
            }
            catch
            {
                throw new FormatException();
            }

            return sectionContent;
        }
        
        public LicenseFileBaseDTO() { }
        /// <summary>
        /// Uses the current local time as the installation date.
        /// </summary>
        public LicenseFileBaseDTO(string fileContent)
            : this(fileContent, DateTime.Now)
        {

        }


        /// <summary>
        /// Extracts the signed license XML, decodes it as UTF-8, strips the plain BEGIN/END LICENSE
        /// markers, trims it and loads it as an XmlDocument.
        /// </summary>
        public LicenseFileBaseDTO(string fileContent, DateTime? installedDate)
        {
            try
            {
                string xmlDoc = UTF8Encoding.UTF8.GetString(GetSection(fileContent, FileSection.LicenseXml));
                xmlDoc = xmlDoc.Replace(StartLicenseDelimiter, "").Replace(EndLicenseDelimiter, "").Trim();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlDoc);
                XmlNodeList nodelist = doc.SelectNodes("/Licenses/License");

                // Properties are overwritten for each License element, so with several elements
                // the last one wins. With none, every property keeps its default and Binary stays
                // null.
                foreach (XmlNode node in nodelist)
                {
                    this.LicenseFileId = new Guid(node["LicenseID"].InnerText);
                    this.ServerId = node["ServerID"].InnerText;
                    this.MaxClientNumber = int.Parse(node["MaxClients"].InnerText);
                    this.SMPVersion = node["SMPVersion"].InnerText;
                    this.CustomerId = new Guid(node["CustomerID"].InnerText);
                    this.IOSClientType = node["IOSCLicenseType"].InnerText;
                    // Expects the year, month and day as eight digits with no separators. A
                    // missing element yields a null node and NullReferenceException, which is
                    // caught below.
                    this.ExpiryDate = DateTime.ParseExact(node["ExpiryDate"].InnerText, "yyyyMMdd", CultureInfo.CurrentCulture);


                    this.Binary = UTF8Encoding.UTF8.GetBytes(fileContent);
                    // A null installedDate falls back to the current local time.
                    this.InstalledDate = installedDate.HasValue ? installedDate.Value : DateTime.Now;

                }
            }
            catch (Exception ex)
            {
                // Keeps the original exception as the inner exception and reuses its message, so
                // XML, GUID, number and date errors all arrive as FormatException.
                throw new FormatException(ex.Message, ex);
            }
        }

    }
  
}

/*
 * Verifies the framework licence once, when Instance is first read, and then answers per-component
 * licence queries. The constructor reads the licence and signature files from the application
 * startup folder and checks the RSA signature against the built-in public key. It then parses the
 * licence XML and checks expiry, device id and issuer, in that order. Any failure is wrapped in
 * LicenseException, so reading Instance throws and a later read runs the whole check again.
 * Components call ValidateComponentLicense before they run.
 */
namespace FenriNor.Security
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Reflection;
    using System.Xml;

    public sealed class FrameworkLicenseManager : LicenseManager
    {
        private const string COMPANY_NAME = @"Example Vendor Inc.";
        private const string LICENSE_FILE = "FenriNor.lic";
        private const string SIGNATURE_FILE = "FenriNor.sgn";

        /// <summary>
        /// Created lazily by Instance, and it stays null while the constructor keeps throwing.
        /// </summary>
        private static FrameworkLicenseManager s_instance;

        public static FrameworkLicenseManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new FrameworkLicenseManager();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// The trailing backslash lets file names be appended directly.
        /// </summary>
        private readonly string m_appPath = Reflector.GetApplicationStartupPath() + @"\";
        /// <summary>
        /// Only the constructor sets this, and only when every check passes, including the issuer
        /// match.
        /// </summary>
        private readonly bool m_licenseVerified = false;
        private readonly NameValueCollection m_licenseInfo = new NameValueCollection();
        private readonly byte[] m_paramExponent = new byte[] { 1, 0, 1 };
        // Public key modulus (128 bytes), placeholder value
        private readonly byte[] m_paramModulus = new byte[128];

        private FrameworkLicenseManager()
        {
            byte[] data = null;
            byte[] signature = null;
            byte[] key = null;
            try
            {
                data = LoadData(m_appPath + LICENSE_FILE);
                signature = LoadData(m_appPath + SIGNATURE_FILE);

                // Combine exponent and modulus
                key = new byte[m_paramExponent.Length + m_paramModulus.Length];
                // The key bytes follow the RSAKey public layout: 3 exponent bytes, then the 128
                // modulus bytes starting at offset 3.
                Array.Copy(m_paramExponent, 0, key, 0, m_paramExponent.Length);
                Array.Copy(m_paramModulus, 0, key, 3, m_paramModulus.Length);

                if (RSAEncryption.VerifyData(data, signature, key))
                {
                    ReadLicenseData();
                    string expiration = m_licenseInfo["expiration"];
                    DateTime expirationDate;
                    try
                    {
                        // The expiry attribute must be exactly eight digits, year then month then
                        // day; a missing attribute gives null, which ParseExact rejects with a
                        // different exception that the outer handler wraps instead.
                        expirationDate = DateTime.ParseExact(expiration, "yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    }
                    catch (FormatException fe)
                    {
                        throw new LicenseException(fe);
                    }

                    // The expiry day itself still counts as valid, because the difference is zero
                    // on that day and turns negative only from the next day.
                    TimeSpan ts = expirationDate - DateTime.Today;
                    if (ts.Ticks < 0)
                    {
                        throw new LicenseExpiredException();
                    }
                    if (!ValidateLicenseID())
                    {
                        throw new InvalidLicenseException();
                    }

                    // A signed licence from another issuer throws nothing but leaves the manager
                    // unverified, so every later component check fails.
                    if (this.Issuer == COMPANY_NAME)
                    {
                        this.m_licenseVerified = true;
                    }
                }
                else
                {
                    throw new LicenseException();
                }
            }
            catch (Exception e)
            {
                // This also catches the constructor's own LicenseExpiredException and
                // InvalidLicenseException, so callers of Instance always see a LicenseException
                // with the specific cause as its inner exception.
                throw new LicenseException(e);
            }
        }

        public string Issuer
        {
            get
            {
                return m_licenseInfo["issuedBy"];
            }
        }

        public bool IsLicensedVerified
        {
            get
            {
                return this.m_licenseVerified;
            }
        }

        public string LicenseID
        {
            get
            {
                return m_licenseInfo["id"];
            }
        }

        /// <summary>
        /// A component not listed in the licence is licensed by default; only an enabled value of
        /// "false", in any letter case, turns it off.
        /// </summary>
        public bool IsComponentLicensed(string name)
        {
            string val = m_licenseInfo[name];
            return (val == null) || !val.Equals("false", StringComparison.OrdinalIgnoreCase);
        }

        public void ValidateComponentLicense()
        {
            // Uses the assembly that called this method, so a component checks itself: the module
            // FenriNor.Configuration.dll gives the component name FenriNor.Configuration.
            string name = Assembly.GetCallingAssembly().ManifestModule.Name;

            // Name of the calling module without the .dll extension
            string componentName = name.Substring(0, name.Length - 4);

            if (!m_licenseVerified || !IsComponentLicensed(componentName))
            {
                throw new ComponentLicenseException(componentName);
            }
        }

        private void ReadLicenseData()
        {
            // The file is read a second time here, after the signature over its raw bytes has been
            // checked.
            using (XmlTextReader xmlReader = new XmlTextReader(m_appPath + LICENSE_FILE))
            {
                xmlReader.XmlResolver = null;
                // Every license and component element anywhere in the document is read, and a
                // repeated name adds another value, which the collection joins with commas.
                while (xmlReader.Read())
                {
                    if (xmlReader.Name == "license" && xmlReader.NodeType == XmlNodeType.Element)
                    {
                        m_licenseInfo.Add("expiration", xmlReader["expiration"]);
                        m_licenseInfo.Add("issuedBy", xmlReader["issuedBy"]);
                        m_licenseInfo.Add("id", xmlReader["id"]);
                    }
                    else if (xmlReader.Name == "component" && xmlReader.NodeType == XmlNodeType.Element)
                    {
                        m_licenseInfo.Add(xmlReader["name"], xmlReader["enabled"]);
                    }
                }
            }
        }

        private byte[] LoadData(string filename)
        {
            byte[] data;
            using (FileStream fs = new FileStream(filename, FileMode.Open))
            {
                data = new byte[fs.Length];
                fs.Read(data, 0, data.Length);
            }
            return data;
        }

        /// <summary>
        /// A licence without an id attribute passes on any device; otherwise the id must equal
        /// DeviceInfo.Id exactly.
        /// </summary>
        private bool ValidateLicenseID()
        {
            // This condition ensures backward compatibility with old licenses
            // that do not contain device id information
            return (LicenseID == null) || (LicenseID == DeviceInfo.Id);
        }
    }
}

/*
 * Checks license file content in stages and reports the outcome as a LicenseFileValidationResult.
 * First, the digital signature over the LicenseXml section must verify. Next, the file's ServerId
 * must equal ServerIDGenerator.GetSignature(), unless the caller bypasses that check. Last, the
 * SMP version rule decides between Ok and InvalidSmpVersion. A FormatException raised while
 * parsing the content is reported as InvalidLicenseFile. Callers can use a shared Instance or
 * construct the class directly.
 */
using System;
using System.Reflection;
using ValmeVel.Common;

namespace ValmeVel.BLL
{
    public class LicenseFileValidator: ILicenseFileValidator
    {
        /// <summary>
        /// Filled on the first read of Instance and reused by every later read.
        /// </summary>
        private static ILicenseFileValidator instance;
        /// <summary>
        /// The range single-version license files must fall into. It is parsed by
        /// LicenseFileVersion, in the same way as range strings that come from license files.
        /// </summary>
        public const string VALID_LICENSE_FILE_SMP_VERSION_RANGE = "7.6.0.0 - 8.0.9999.0";

        public static ILicenseFileValidator Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LicenseFileValidator();
                }
                return instance;
            }
        }

        public Boolean CheckFileSignature(string fileContent)
        {
            // Splits the content into sections. The signature bytes are checked against the
            // LicenseXml section.
            LicenseFileBaseDTO fileObject = new LicenseFileBaseDTO(fileContent);

            byte[] signature = fileObject.GetSection(FileSection.Signature);
            // The XML section is decoded as ASCII, so verification runs over that text rather than
            // over the raw bytes.
            string contentToVerify = System.Text.Encoding.ASCII.GetString(fileObject.GetSection(FileSection.LicenseXml));

            // The provider passed here supplies the key material the signature is verified
            // against.
            DigitalSignatureManager manager = new DigitalSignatureManager(new LicensingManagerDigitalSignatureProvider());

            return manager.VerifySignature(contentToVerify, signature);
        }

        // This function validate the license file and perform following checking
        // 1. Check the file signature
        // 2. Check the server ID
        // 3. Check the license file SMP version
        public LicenseFileValidationResult ValidateLicenseFileContent(string fileContent)
        {
            // The one-argument form never bypasses the server ID check.
            return ValidateLicenseFileContent(fileContent, false);
        }

        public LicenseFileValidationResult ValidateLicenseFileContent(string fileContent, Boolean bypassServerIdCheck)
        {
            try
            {
                if (CheckFileSignature(fileContent))
                {
                    LicenseFileBaseDTO newLicenseFileObject = new LicenseFileBaseDTO(fileContent);
                    if (newLicenseFileObject != null)
                    {
                        // With bypassServerIdCheck set, a file issued for a different server still
                        // goes on to the version check.
                        if (bypassServerIdCheck || newLicenseFileObject.ServerId == ServerIDGenerator.GetSignature())
                        {

                            // We only support 7.6+ as version range
                            LicenseFileValidationResult validationResult = LicenseFileValidationResult.InvalidSmpVersion;
                            // The result starts as InvalidSmpVersion and becomes Ok only when a
                            // version check passes. An unparsable version string therefore keeps
                            // InvalidSmpVersion.
                            LicenseFileVersion tmpLicenseVersion = new LicenseFileVersion(newLicenseFileObject.SMPVersion);
                            if (tmpLicenseVersion.IsValid)
                            {
                                // A file that states a single version is checked against the fixed
                                // constant range. A file that states a range is checked by whether
                                // the installed platform version falls inside it.
                                if (!tmpLicenseVersion.IsVersionRange)
                                {
                                    LicenseFileVersion tmpValidLicenseVersionRange = new LicenseFileVersion(VALID_LICENSE_FILE_SMP_VERSION_RANGE);
                                    if (tmpValidLicenseVersionRange.IsInRange(tmpLicenseVersion.VersionString))
                                    {
                                        validationResult = LicenseFileValidationResult.Ok;
                                    }
                                }
                                else
                                {
                                        // If the platform assembly cannot be loaded, the version
                                        // is null and the result stays InvalidSmpVersion.
                                        String platformVersion = getPlatformVersion();
                                        if (platformVersion != null)
                                        {
                                            if (tmpLicenseVersion.IsInRange(platformVersion))
                                            {
                                                validationResult = LicenseFileValidationResult.Ok;
                                            }
                                        }
                                    
                                }
                            }

                            return validationResult;
                        }
                        else
                        {
                            return LicenseFileValidationResult.ServerIdNotMatch;
                        }
                    }
                    else
                    {
                        return LicenseFileValidationResult.InvalidLicenseFile;
                    }
                }
                else
                {
                    return LicenseFileValidationResult.InvalidLicenseFileSignature;
                }
            }
            catch (FormatException)
            {
                // Only format errors are mapped here. Other exceptions from parsing or signature
                // checking propagate.
                return LicenseFileValidationResult.InvalidLicenseFile;
            }
        }

        /// <summary>
        /// Loads a fixed, strongly named assembly and returns its four-part version string. Any
        /// load failure yields null instead of an exception.
        /// </summary>
        private string getPlatformVersion()
        {
            try
            {
                Assembly assemblyACC = Assembly.Load("Brareza.AssetContractCommon, Version=8.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f");
                return assemblyACC.GetName().Version.ToString();
            } catch (Exception)
            {
                return null;
            }
        }



    }
}

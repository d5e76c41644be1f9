/*
 * Shared licensing enums and interfaces: outcomes of license file validation and device license
 * checks, device license states and trial modes, server responses, license file sections, server
 * ID check outcomes and certificate access methods, plus a database command executor and a digital
 * signature manager.
 */
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace ValmeVel.Common
{
    public enum LicenseFileValidationResult
    {
        Ok,
        /// <summary>
        /// OK is an alias with the same value as Ok, so both names compare equal and cannot appear
        /// as separate case labels in one switch.
        /// </summary>
        OK = Ok,
        InvalidLicenseFile,
        LicenseFileAlreadyImported,
        ServerIdNotMatch,
        InvalidLicenseFileSignature,
        InvalidSmpVersion
    }

    public enum DeviceLicenseCheckResult
    {
        Ok,
        MaxNumberExceeded,
        LicensesExpired,
        NoLicenseFileFound,
        /// <summary>
        /// These aliases share values with the first four members, e.g. NotAvailable equals
        /// MaxNumberExceeded (1), so converting such a value to text may yield either name.
        /// </summary>
        Available = Ok,
        LicenseAvailable = Ok,
        NotAvailable = MaxNumberExceeded,
        NoValidLicense = LicensesExpired,
        NoLicense = NoLicenseFileFound
    }

    public enum DeviceLicenseStatus
    {
        /// <summary>
        /// Explicit numbers fix each state's value even if members are reordered, with None at -1
        /// lying outside the 0 to 6 range of the other states.
        /// </summary>
        None = -1,
        Available = 0,
        Licensed = 1,
        Unlicensed = 2,
        FreeTrial = 3,
        Recycled = 4,
        Not_Licensed_But_Valid = 5,
        Expired = 6
    }

    public enum DeviceTrialMode
    {
        Standard,
        FreeTrial,
        NoTrial = Standard
    }

    public enum ServerResponseValue
    {
        OkLicensed,
        NoLicenseFiles,
        Unlicensed
    }

    /// <summary>
    /// Represents the check for the license file.
    /// </summary>
    public enum FileSection
    {
        Header,
        LicenseXml,
        Signature
    }

    /// <summary>
    /// Represents the value for ServerID verification
    /// </summary>
    public enum ServerIDCheckResults
    {
        OK,
        InvalidFormat,
        InvalidCheckSum
    }

    /// <summary>
    /// Represents the value for retrieving the Certificate
    /// </summary>
    public enum PKIAccessMethods
    {
        PfxFile,
        CerFile,
        SubjectName
    }

    /// <summary>
    /// Represents the connection to CMDB
    /// </summary>
    public interface ICmdbDatabase
    {
        string ConnectionString { get; }
        bool IsIntegratedSecurityEnabled { get; }
        DataSet ExecuteDataSet(string commandText);
        void ExecuteNonQuery(string commandText);
        /// <summary>
        /// Unlike the other members, which take only command text, this overload also takes a list
        /// of SqlParameter values.
        /// </summary>
        void ExecuteNonQuery(string commandText, List<SqlParameter> parameters);
        object ExecuteScalar(string commandText);
        void ExecuteSqlScript(string scriptTex);
    }

    public interface IDigitalSignatureManager
    {
        X509Certificate2 GetCertificateFromCER();
        RSACryptoServiceProvider GetRSAKeysFromKeyStore();
        X509Certificate2 GetCertificateFromPFX();
        byte[] SignatureData(byte[] data);
        bool VerifySignature(string message, byte[] signatureBytes);
    }
}

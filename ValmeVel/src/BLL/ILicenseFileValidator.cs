using ValmeVel.Common;

namespace ValmeVel.BLL
{
    /// <summary>
    /// Interface for validating the license files
    /// </summary>
    public interface ILicenseFileValidator
    {
        /// <summary>
        /// Checks the signature (checksum) of the file contents.
        /// </summary>
        /// <param name="fileContent">Contents of the file</param>
        /// <returns>True if the file is valid, false otherwise</returns>
        bool CheckFileSignature(string fileContent);
        /// <summary>
        /// Validates the license file content.
        /// </summary>
        /// <param name="fileContent">Contents of the file</param>
        /// <returns>Results of the file validation</returns>
        LicenseFileValidationResult ValidateLicenseFileContent(string fileContent);
        /// <summary>
        /// Validates the license file content.
        /// </summary>
        /// <param name="fileContent">Contents of the file</param>
        /// <param name="bypassServerIdCheck">Whether or not to skip the Server ID check</param>
        /// <returns>Results of the file validation</returns>
        LicenseFileValidationResult ValidateLicenseFileContent(string fileContent, bool bypassServerIdCheck);
    }
}

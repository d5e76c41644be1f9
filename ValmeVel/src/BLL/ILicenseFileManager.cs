using System;
using ValmeVel.Common;
using ValmeVel.DAL;

namespace ValmeVel.BLL
{
    /// <summary>
    /// Interface for managing License Files
    /// </summary>
    public interface ILicenseFileManager
    {
        /// <summary>
        /// Validates the check sum of the file content.
        /// </summary>
        /// <param name="fileContent">Contents of the file</param>
        /// <returns>True if the file is valid, false otherwise</returns>
        bool CheckFileSignature(string fileContent);

        /// <summary>
        /// Gets the license file object from file content.
        /// </summary>
        /// <param name="fileContent">Contents of the file</param>
        /// <returns>License file object</returns>
        LicenseFileDTO GetLicenseFileObjectFromFileContent(string fileContent);
        /// <summary>
        /// Imports the license from file content.
        /// </summary>
        /// <param name="fileContent">Content of the file being imported</param>
        void ImportLicenseFromFileContent(string fileContent);
        /// <summary>
        /// Inserts the license file in the database.
        /// </summary>
        /// <param name="licenseFile">License file to insert.</param>
        /// <returns>True if new row was inserted in the database. False otherwise</returns>
        bool InsertLicenseFile(LicenseFileDTO licenseFile);

        /// <summary>
        /// Checks if the license file is expired.
        /// </summary>
        /// <param name="licenseFileId">The license file identifier.</param>
        /// <returns>True if the license is expired, false otherwise</returns>
        bool IsLicenseFileExpired(Guid licenseFileId);
        /// <summary>
        /// Provides the number of available device licenses 
        /// </summary>
        /// <returns>Number of available device licenses</returns>
        int NumberOfAvailableDeviceLicense();
        /// <summary>
        /// Removes the license file given an ID
        /// </summary>
        /// <param name="licenseFileId">License File ID</param>
        void RemoveLicenseFile(Guid licenseFileId);

        /// <summary>
        /// Validates the license file content.
        /// </summary>
        /// <param name="fileContent">Content of the file to validate.</param>
        /// <returns>File validation result</returns>
        LicenseFileValidationResult ValidateLicenseFileContent(string fileContent);

        /// <summary>
        /// Validator object given to the manager or an existing one will be created when set to null
        /// </summary>
        ILicenseFileValidator Validator { get; set; }
    }
}

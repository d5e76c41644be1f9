/*
 * Declares data access over license files: downloading a file's bytes by GUID, listing all or only
 * valid files, counting installed files and active or available device licenses, inserting raw
 * binary content, and removing a file either by its integer database ID or by its license file
 * GUID.
 */
using System;
using System.Data.Linq;
using System.Collections.Generic;

namespace ValmeVel.DAL
{
    public interface ILicenseFileCRUD
    {
        byte[] DownloadLicenseFile(Guid licenseFileId);
        List<LicenseFileDTO> GetAllLicense();
        LicenseFileDTO GetLicenseFile(Guid licenseFileId);
        int GetNumberOfInstalledLicenseFile();
        List<LicenseFileDTO> GetValidLicenseFiles();
        bool HasValidLicenseFile();
        void InsertLicenseFile(Binary Binary);
        bool IsLicenseFileExpired(Guid licenseFileId);
        int NumberOfActiveDeviceLicenses();
        int NumberOfAvailableDeviceLicense();
        void RemoveLicenseFileByDBId(int licenseFileId);
        void RemoveLicenseFileByLicenseFileId(Guid licenseFileID);
    }
}

/*
 * Coordinates license file import, lookup, counting and removal by combining a validator with a
 * CRUD store. Both are public settable properties that the constructor fills with default
 * implementations. Import works as follows: ImportLicenseFileFromWebCall downloads the content,
 * and ImportLicenseFromFileContent validates it. Only an Ok result leads to parsing the content
 * into a LicenseFileDTO and storing its binary. Any other result is turned into a resource message
 * by GetErrorString and thrown as KnownAppException. Expiry is judged by date in
 * NumberOfExpiredLicenseFiles and IsLicenseFileExpired: a file counts as expired only once its
 * ExpiryDate is before today's date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValmeVel.DAL;
using ValmeVel.Common;
using System.Net;
using ValmeVel.Properties;

namespace ValmeVel.BLL
{
    public class LicenseFileManager : ILicenseFileManager
    {
        /// <summary>
        /// Public setters let another validator or store replace the defaults after construction.
        /// </summary>
        public ILicenseFileValidator Validator { get; set; }
        public ILicenseFileCRUD LicenseFileCRUD { get; set; }

        public LicenseFileManager()
        {
            Validator = new LicenseFileValidator();
            LicenseFileCRUD = new LicenseFileCRUD();
        }


        /// <summary>
        /// Only the DTO's Binary is persisted. The method always returns true, and exceptions from
        /// the store propagate to the caller.
        /// </summary>
        public bool InsertLicenseFile(LicenseFileDTO licenseFile)
        {
            LicenseFileCRUD.InsertLicenseFile(licenseFile.Binary);
            return true;
        }

        public byte[] DownloadLicenseFile(Guid licenseFileId)
        {
            return LicenseFileCRUD.DownloadLicenseFile(licenseFileId);
        }

        public void RemoveLicenseFile(Guid licenseFileId)
        {

            // Asks the store directly, so a missing id does not raise the not-found exception that
            // this class's IsLicenseFileExpired would throw.
            if(this.LicenseFileCRUD.IsLicenseFileExpired(licenseFileId))
            {
                //If the license is expired for this guid, no need to recycle the license for associated devices, remove it directly
                this.LicenseFileCRUD.RemoveLicenseFileByLicenseFileId(licenseFileId);
                return;
            }

            DeviceLicenseManager licenseMgr = new DeviceLicenseManager();
            LicenseFileDTO currentLicenseFile = LicenseFileCRUD.GetLicenseFile(licenseFileId);
            Int32? maxNumberOfLicenses = currentLicenseFile.MaxClientNumber;

            // Non-expired files end in the same removal call as expired ones.
            LicenseFileCRUD.RemoveLicenseFileByLicenseFileId(licenseFileId);            
        }
       

        
        public int NumberOfAvailableDeviceLicense()
        {
            return LicenseFileCRUD.NumberOfAvailableDeviceLicense();
        }

        public int NumberOfActiveDeviceLicense()
        {
            // Counts only entries whose StatusString exactly equals the
            // Resources.String_Status_Licensed text.
            var currentLicensedDevices = (new DeviceLicenseCRUD().GetActiveDeviceLicenseList().FindAll(deviceLicense => deviceLicense.StatusString == Resources.String_Status_Licensed));
            return currentLicensedDevices.Count();
        }

        public int NumberOfValidLicenseFiles()
        {
            var currentLicenseFiles = LicenseFileCRUD.GetValidLicenseFiles();
            // A null list from the store counts as zero.
            return currentLicenseFiles == null ? 0 : currentLicenseFiles.Count();
        }

        public int NumberOfExpiredLicenseFiles()
        {
            // Any exception yields 0, so a failure looks the same to callers as having no expired
            // files.
            try
            {
                int numExpired = 0;

                var allLicenses = LicenseFileCRUD.GetAllLicense();
                if (allLicenses != null)
                     numExpired = allLicenses.Where(i => i.ExpiryDate < DateTime.Now.Date).Count();

                return (numExpired);

            }
            catch { return 0; }            

        }

        public bool IsLicenseFileExpired(Guid licenseFileId)
        {
            var currentLicenseFile = LicenseFileCRUD.GetLicenseFile(licenseFileId);

            if (currentLicenseFile != null)
            {
                // Uses the same rule as NumberOfExpiredLicenseFiles: an expiry on or after today
                // returns false.
                return (currentLicenseFile.ExpiryDate >= DateTime.Now.Date ? false : true);
            }
            else
            {
                throw new KnownAppException(Resources.LicenseFileNotFound);
            }
        }

        public LicenseFileDTO GetLicenseFileByLicenseFileID(Guid licenseFileId)
        {
            return LicenseFileCRUD.GetLicenseFile(licenseFileId);
        }

        public LicenseFileValidationResult ValidateLicenseFileContent(string fileContent)
        {
            return Validator.ValidateLicenseFileContent(fileContent);
        }

        public Boolean CheckFileSignature(string fileContent)
        {
            return Validator.CheckFileSignature(fileContent);
        }
       

        public LicenseFileDTO ImportLicenseFileFromWebCall(String redemptionCode, String serverID)
        {
            WebClient client = new WebClient();
            // Builds a GET query by appending the redemption code and server id to the configured
            // download URL.
            String urlString = String.Format("{0}?redemptionCode={1}&serverID={2}", Utility.LicenseManagerDownloadLicenseFileUrl, redemptionCode, serverID);
            byte[] result = client.DownloadData(urlString);
            // The response bytes are decoded as UTF-8 before any checks are made.
            String fileContent = System.Text.Encoding.UTF8.GetString(result);

            // The server reports failure as a body beginning with "Error:", and that whole body
            // becomes the exception message.
            if (fileContent.StartsWith("Error:"))
            {
                throw new KnownAppException(fileContent);
            }

            // Throws KnownAppException if validation fails, in which case nothing is stored and no
            // DTO is returned.
            ImportLicenseFromFileContent(fileContent);

            // Parses the content a second time to return the DTO to the caller.
            return GetLicenseFileObjectFromFileContent(fileContent);


        }

        public void ImportLicenseFromFileContent(string fileContent)
        {
            LicenseFileValidationResult validationResult = ValidateLicenseFileContent(fileContent);

            if (validationResult == LicenseFileValidationResult.Ok)
            {
                var licenseFileDto = GetLicenseFileObjectFromFileContent(fileContent);
                InsertLicenseFile(licenseFileDto);
            }
            else
            {
                throw new KnownAppException(GetErrorString(validationResult));
            }
        }

        /// <summary>
        /// Reads the whole file as text. A missing path raises the same not-found message used when
        /// a license record is missing.
        /// </summary>
        private string GetFileContent(string fileFullPath)
        {
            if (System.IO.File.Exists(fileFullPath))
            {
                string base64EncodedFileContent = System.IO.File.ReadAllText(fileFullPath);
                return base64EncodedFileContent;
            }
            else
            {
                throw new KnownAppException(Resources.LicenseFileNotFound);
            }
        }

        public LicenseFileDTO GetLicenseFileObjectFromFileContent(string fileContent)
        {
            // Parsing is done by the DTO constructor, so format errors surface from there.
            LicenseFileDTO licenseInfoFromFile = new LicenseFileDTO(fileContent);
            
            return licenseInfoFromFile;
        }

        public List<LicenseFileDTO> GetAllLicenses()
        {
            return LicenseFileCRUD.GetAllLicense();
        }

        public virtual List<LicenseFileDTO> GetValidLicenseFiles()
        {
            return LicenseFileCRUD.GetValidLicenseFiles();
        }

        public string GetErrorString(LicenseFileValidationResult validationResult)
        {
            string resultString = "";
            // Ok, and any value without a case here, yields an empty string. For example,
            // InvalidSmpVersion maps to Resources.InvalidSmpVersion.
            switch (validationResult)
            {
                case LicenseFileValidationResult.Ok: resultString = ""; break;
                case LicenseFileValidationResult.InvalidLicenseFile: resultString = Resources.InvalidLicenseFileFormat; break;
                case LicenseFileValidationResult.LicenseFileAlreadyImported: resultString = Resources.LicenseFileAlreadyImported; break;
                case LicenseFileValidationResult.ServerIdNotMatch: resultString = Resources.LicenseFileServerIDDoesNotMatch; break;
                case LicenseFileValidationResult.InvalidLicenseFileSignature: resultString = Resources.InvalidLicenseFileSignature; break;
                case LicenseFileValidationResult.InvalidSmpVersion: resultString = Resources.InvalidSmpVersion; break;
            }
            return resultString;
        }
    }
}

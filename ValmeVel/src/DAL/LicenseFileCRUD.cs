/*
 * Manages the installed license files held in the LicenseFiles table and derives seat counts from
 * them. Rows are read whole and parsed into LicenseFileDTO objects, and lookups by license Guid,
 * validity checks and counts all work on those objects. The Guid comes from the file content,
 * while the int database key is kept in LicenseFileDbId. A file is valid when its expiry date is
 * today or later and the validator accepts its content. Seat counts combine the valid files with
 * the device license table through DeviceLicenseCRUD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using ValmeVel.Common;
using ValmeVel.DAL.DOM;

namespace ValmeVel.DAL
{
    public class LicenseFileCRUD : ILicenseFileCRUD
    {
        /// <summary>
        /// insert a license file to the table
        /// </summary>
        /// <param name="Binary"></param>
        public void InsertLicenseFile(Binary Binary)
        {

            //validate if the license file already exist
            LicenseFileDTO licenseFile = new LicenseFileDTO(Binary.ToASCIIString());
            // Duplicates are detected by the Guid parsed from the content, so importing the same
            // license again throws LicenseFileAlreadyImported and writes nothing.
            if (GetLicenseFile(licenseFile.LicenseFileId) == null)
            {
                var db = Common.UnitOfWork.Current.DataContext;
                var q = new LicenseFile
                {
                    Binary = Binary,
                    InstalledDate = DateTime.Now
                };


                // InstalledDate is stamped with local time at insert, and InstalledDateString
                // later displays it.
                db.LicenseFiles.InsertOnSubmit(q);
                db.SubmitChanges();

            }
            else
            {
                throw new Common.KnownAppException(Properties.Resources.LicenseFileAlreadyImported);
            }
            
        }

        public virtual List<LicenseFileDTO> GetAllLicense()
        {
            var db = Common.UnitOfWork.Current.DataContext;
            var tableSet = db.LicenseFiles;
            List<LicenseFileDTO> licenseFiles = new List<LicenseFileDTO>();
            // Every row's content is parsed on each call, so each Guid lookup below reads and
            // parses the whole table.
            foreach (LicenseFile license in tableSet)
            {
                var licenceFileDTO = new LicenseFileDTO(license);
                licenseFiles.Add(licenceFileDTO);
            }
            return licenseFiles;
        }

        /// <summary>
        /// Remove license file by license file id
        /// </summary>
        public void RemoveLicenseFileByLicenseFileId(Guid licenseFileID)
        {
            // Converts the content Guid into the int database key, because the delete works on
            // that key.
            LicenseFileDTO licenceFile = GetLicenseFile(licenseFileID);
            int licenseFileDbID = licenceFile.LicenseFileDbId;
            RemoveLicenseFileByDBId(licenseFileDbID);
        }

        /// <summary>
        /// Remove license file by database id 
        /// </summary>
        public void RemoveLicenseFileByDBId(int licenseFileId)
        {
            var db = Common.UnitOfWork.Current.DataContext;
            // A missing key throws LicenseFileNotFound instead of being silently ignored.
            var q = db.LicenseFiles.SingleOrDefault(itm => itm.LicenseFileId == licenseFileId);
            if (q != null)
            {
                db.LicenseFiles.DeleteOnSubmit(q);
                db.SubmitChanges();
            }
            else
            {
                throw new Common.KnownAppException(Properties.Resources.LicenseFileNotFound);
            }
        }

        public virtual List<LicenseFileDTO> GetValidLicenseFiles()
        {
            // Expiry is compared with today's date, so a file that expires today is still valid.
            var q = from itm in GetAllLicense() where itm.ExpiryDate >= DateTime.Now.Date && 
                                                      BLL.LicenseFileValidator.Instance.ValidateLicenseFileContent( itm.Binary.ToASCIIString(),true)
                                                         == Common.LicenseFileValidationResult.Ok
                        select itm;
            if(q != null && q.Count() > 0)
            {
                var result = q.ToList();
                return result;
            }
            // Returns null, not an empty list, when no file qualifies, and HasValidLicenseFile and
            // the other callers test for null.
            return null;
        }

        public int GetNumberOfInstalledLicenseFile()
        {
            var db = Common.UnitOfWork.Current.DataContext;
            return db.LicenseFiles.Count();
        }

        public bool HasValidLicenseFile()
        {
            var validLicenseFiles = GetValidLicenseFiles();
            return (validLicenseFiles!=null);
        }

        /// <summary>
        /// return actual acitvie device license number, count from DeviceLicense table
        /// </summary>
        /// <returns></returns>
        public virtual int NumberOfActiveDeviceLicenses()
        {
            // Constructing DeviceLicenseCRUD first deletes device licenses whose RecycleBy date
            // has passed, so this count is taken after that cleanup and counts only Licensed rows.
            int numOfActiveDeviceLicenses = new DeviceLicenseCRUD().GetNumberOfActiveDeviceLicenses();
            return numOfActiveDeviceLicenses;
        }

        /// <summary>
        /// return number of available device licenses
        /// </summary>
        /// <returns></returns>
        public int NumberOfAvailableDeviceLicense()
        {
            List<LicenseFileDTO> validLicenseFiles = GetValidLicenseFiles();
            if (validLicenseFiles != null && validLicenseFiles.Count > 0)
            {
                var numberOfActiveDevices = NumberOfActiveDeviceLicenses();
                var numberOfpossibleDevices = validLicenseFiles.Sum(itm => itm.MaxClientNumber);
                // For example, valid files allowing 10 and 5 clients with 12 Licensed devices give
                // 15 - 12 = 3. The result goes negative when Licensed devices outnumber the
                // allowed clients, e.g. 5 - 8 = -3.
                return numberOfpossibleDevices - numberOfActiveDevices;
            }
            // Without a valid file there are no seats, whatever the device table holds.
            return 0;
        }

        public bool IsLicensesExpired()
        {
            List<LicenseFileDTO> validLicenseFile = GetValidLicenseFiles();
            if (validLicenseFile != null)
            {
                int maxNumberOfDevices = validLicenseFile.Sum(itm => itm.MaxClientNumber);
                if (maxNumberOfDevices <= 0)
                    return false;
                return true; 
            }
            return true;
        }

        /// <summary>
        /// check if a license file is expired
        /// </summary>
        /// <param name="licenseFileId"></param>
        /// <returns></returns>
        public bool IsLicenseFileExpired(Guid licenseFileId)
        {
            var db = UnitOfWork.Current.DataContext;
            var q = GetAllLicense().SingleOrDefault(itm => itm.LicenseFileId == licenseFileId);
            if (q != null)
            {
                // A file expiring today is not expired, which matches GetValidLicenseFiles and
                // LicenseFileDTO.IsExpired.
                if (q.ExpiryDate >= DateTime.Now.Date)
                    return false;
                else
                    return true;
                    
            }
            else
            {
                throw new Common.KnownAppException(Properties.Resources.LicenseFileNotFound);
            }
        }

        /// <summary>
        /// download license file by given license id
        /// </summary>
        /// <param name="licenseFileId"></param>
        /// <returns></returns>
        public byte[] DownloadLicenseFile(Guid licenseFileId)
        {
            LicenseFileDTO license = GetLicenseFile(licenseFileId);
            if (license != null)
            {
                // Resolves the Guid to the database key, then rereads that row to return its raw
                // bytes.
                int licenseFileDbId = license.LicenseFileDbId;
                var db = Common.UnitOfWork.Current.DataContext;
                var q = db.LicenseFiles.SingleOrDefault(itm => itm.LicenseFileId == licenseFileDbId);
                return q.Binary.ToArray();
            }
            else
            {
                throw new Common.KnownAppException(Properties.Resources.LicenseFileNotFound);
            }
        }

        public LicenseFileDTO GetLicenseFile(Guid licenseFileId)
        {
            // SingleOrDefault throws if two stored files share a Guid, and InsertLicenseFile
            // refuses a second file with the same Guid.
            var licenseFile = GetAllLicense().SingleOrDefault(itm => itm.LicenseFileId == licenseFileId);
            return licenseFile;

        }
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.SMPIntegration.DAL.LicenseDataSetTableAdapters;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    public class LicenseDAL
    {
        public static Guid AddLicense(BarcodeLicensingPolicy.LicenseInfo licenseInfo)
        {
            // active license should not be re-added - if there
            // is already an active license for that device these is a problem
            // so that should be checked before calling this

            try
            {
                using (var db = Database.NewUOW())
                {
                    // To be sure - check for duplicate license by deviceId
                    var active = from x in GetActiveLicensesForDevice(licenseInfo.DeviceId, db) select x;
                    // Only non-deleted rows count here, so a device with only deleted rows passes
                    // this check and gets a new row.
                    if (active.Count() > 0)
                        throw new ApplicationException(String.Format("AddLicense called for deviceId that already has a license, deviceId {0}", licenseInfo.DeviceId));

                    var license = new BarcodeLicense()
                    {
                        Guid = Guid.NewGuid(),
                        DeviceId = licenseInfo.DeviceId,
                        DeviceType = (int)licenseInfo.Platform,
                        CreatedDate = DateTime.Now,
                        DeviceName = licenseInfo.DeviceName,
                        LastUserId = licenseInfo.CurrentUser,
                        ModifiedDate = DateTime.Now,
                        IsDeleted = false
                    };
                    db.AddToBarcodeLicense(license);

                    db.SaveChanges();

                    // The Guid is generated here rather than by the database, so it is already
                    // known after SaveChanges.
                    return license.Guid;
                }
            }
            catch (Exception ex)
            {
                var mess = String.Format("{0}\r\nFailed to add barcode device license {1}", ex.Message, licenseInfo.ToString());
                // Note exception thrown here goes back to the client. That's OK, it's wrapped into a SOAP fault.
                // so SMP console will get the message, that means when there is a problem there will be 
                // a noticeable error shown rather than silently failing.
                Logger.LogExceptionToBrarezaLog("Add barcode device license failed", new ApplicationException(mess, ex));
                // A bare throw keeps the original stack trace. The wrapped exception is only
                // logged.
                throw;
            }
        }

        public static Guid UpdateExistingLicense(BarcodeLicensingPolicy.LicenseInfo licenseInfo)
        {
            try
            {
                using (var db = Database.NewUOW())
                {
                    // Update the license stored for this device, whether deleted or not
                    var active = from x in GetLicensesForDevice(licenseInfo.DeviceId, db) select x;
                    // If the device has no row at all, First throws InvalidOperationException,
                    // which is logged and rethrown below.
                    var license = active.First();
                    license.DeviceName = licenseInfo.DeviceName;
                    license.DeviceType = (int)licenseInfo.Platform;

                    license.LastUserId = licenseInfo.CurrentUser;
                    license.ModifiedDate = DateTime.Now;
                    // This brings a deleted licence back into use under its existing Guid.
                    license.IsDeleted = false;

                    db.SaveChanges();
                    return license.Guid;
                }
            }
            catch (Exception ex)
            {
                var mess = String.Format("{0}\r\nFailed to update barcode device license {1}", ex.Message, licenseInfo.ToString());
                // Note exception thrown here goes back to the client. That's OK, it's wrapped into a SOAP fault.
                // so SMP console will get the message, that means when there is a problem there will be 
                // a noticeable error shown rather than silently failing.
                Logger.LogExceptionToBrarezaLog("Update barcode device license failed", new ApplicationException(mess, ex));
                throw;
            }
        }


        public static Guid? GetDeviceLicenseIdOrNullIfNoCurrentLicense(string deviceID, bool includingDeleted)
        {
            IQueryable<BarcodeLicense> active = null;
            using (var db = Database.NewUOW())
            {
                if (includingDeleted)
                {
                    active = from x in db.BarcodeLicense
                             where x.DeviceId == deviceID
                             select x;
                }
                else
                {
                    active = from x in db.BarcodeLicense
                             where x.DeviceId == deviceID && x.IsDeleted == false
                             select x;
                }
                // Count and First each run their own query. Null means no matching row.
                if (active.Count() == 0)
                    return null;

                return active.First().Guid;
            }
        }

        public static LicenseDataSet.BarcodeLicenseDataTable GetAllLicensesForPlatform(BarcodeLicensingPolicy.DeviceType platform, int consoleLicenseTimeoutSeconds)
        {
            using (var context = Brareza.NS.ContextManagement.DatabaseContext.GetContext())
            {
                var dal = new BarcodeLicenseTableAdapter();
                // The adapter runs on the platform context's connection. The cast throws if that
                // connection is not a SqlConnection.
                dal.Connection = (System.Data.SqlClient.SqlConnection)context.Connection;

                LicenseDataSet.BarcodeLicenseDataTable licenses = dal.GetData((int)platform);

                foreach (LicenseDataSet.BarcodeLicenseRow license in licenses)
                {
                    if (platform == BarcodeLicensingPolicy.DeviceType.Console)
                    {
                        // Console rows ignore IsDeleted; only the timeout decides IsLicensed.
                        license.IsLicensed = ConsoleLicenseTimeoutExpired(consoleLicenseTimeoutSeconds, license);
                        license.Status = license.IsLicensed ? "Active" : "Inactive";
                    }
                    else
                    {
                        license.IsLicensed = !license.IsDeleted;
                        // Non-console rows use "True"/"False" for Status, while console rows use
                        // "Active"/"Inactive".
                        license.Status = license.IsLicensed ? "True" : "False";
                    }
                }
                // The DataTable is filled in memory, so it stays usable after the context is
                // disposed.
                return licenses;
            }
        }

        /// <summary>
        /// Returns true while the last access is within the timeout, not after it. With a timeout
        /// of 300, a row last accessed 120 seconds ago gives true and shows as Active, and one
        /// accessed 400 seconds ago gives false. DateTime.Now is local time, so LastAccessedDate
        /// must also be stored in this server's local time.
        /// </summary>
        private static bool ConsoleLicenseTimeoutExpired(int consoleLicenseTimeoutSeconds, LicenseDataSet.BarcodeLicenseRow license)
        {
            // THIS ASSUMES WE ARE RUNNING ON THIS (SMP) SERVER -
            // which is plausible given this is a console client.
            // assume console license is actually available if the singleton license timeout
            // has expired, then no other console has used it for more than
            // the timeout period
            // When this happens the console client must obtain
            // a new license and is at the start of a user login session
            return DateTime.Now.Subtract(license.LastAccessedDate).TotalSeconds <= consoleLicenseTimeoutSeconds;            
        }

        private static IQueryable<BarcodeLicense> GetActiveLicensesForDevice(string deviceId, BCESSMPDBEntities db)
        {
            var active = from x in db.BarcodeLicense
                         where x.DeviceId == deviceId && x.IsDeleted == false
                         select x;
            return active;
        }

        private static IQueryable<BarcodeLicense> GetLicensesForDevice(string deviceId, BCESSMPDBEntities db)
        {
            var active = from x in db.BarcodeLicense
                         where x.DeviceId == deviceId
                         select x;
            return active;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace ValmeVel.DAL
{
    /// <summary>
    /// this class is dealing with all the CRUD functionality for device license
    /// </summary>
    public class DeviceLicenseCRUD
    {
        /// <summary>
        /// All members share the current unit of work's data context, so each SubmitChanges also
        /// writes any other changes still pending on that context.
        /// </summary>
        private static ValmeVelDBDataContext Db
        {
            get { return ValmeVel.Common.UnitOfWork.Current.DataContext; }
        }

        /// <summary>
        /// Every new instance deletes rows whose RecycleBy time has passed. Even creating one just
        /// to count seats, as LicenseFileCRUD.NumberOfActiveDeviceLicenses does, writes to the
        /// database.
        /// </summary>
        public DeviceLicenseCRUD()
        {
            RecycleDevicesWithRecycleMarkOnEachAccessToClass();
        }

        /// <summary>
        /// invoke BL method to add this device into the license table, if it exists, update it
        /// </summary>
        /// <param name="device"></param>
        /// <param name="status"></param>
        public void AddOrUpdateDevice(BLL.Device device, Common.DeviceLicenseStatus status)
        {
            var q = Db.DeviceLicenses.Where(itm => itm.DeviceId == device.DeviceId);
            var d = q.Any() ? q.First() : new DeviceLicense();

            // Status, access date, name and user are overwritten on update too. Only the id, key,
            // creation date and RecycleBy are limited to new rows.
            d.Status = (byte)status;
            d.AccessedDate = DateTime.Now;
            d.DeviceName = device.DeviceName;
            d.Username = device.Username;

            if (!q.Any())
            {
                d.DeviceId = device.DeviceId;
                d.DeviceLicenseId = Guid.NewGuid();
                d.CreatedDate = DateTime.Now;
                // A null RecycleBy keeps the row out of the timed purge and makes it a candidate
                // for oldest-access recycling.
                d.RecycleBy = default(DateTime?);
                Db.DeviceLicenses.InsertOnSubmit(d);
            }

            Db.SubmitChanges();
        }

        /// <summary>
        /// update last accessed date when a device is running
        /// </summary>
        /// <param name="deviceInfo"></param>
        public void UpdateLastAccessedDetails(BLL.Device deviceInfo)
        {
            // Throws KnownAppException when the device has no row. The access date set here
            // decides which devices are recycled first.
            DeviceLicense d = GetDeviceInLicensedList(deviceInfo.DeviceId);
            d.AccessedDate = DateTime.Now;
            d.DeviceName = deviceInfo.DeviceName;
            d.Username = deviceInfo.Username;

            Db.SubmitChanges();
        }

       
        /// <summary>
        /// this function is to check if server license available for a device in order to enable client service
        /// </summary>
        public Common.DeviceLicenseCheckResult IsServerLicenseAvailableForDevice(string deviceId)
        {

            LicenseFileCRUD licenseCrud = new LicenseFileCRUD();

            // && binds tighter than ||. The result is Available only with a valid file and either
            // a covered existing seat or at least one free seat.
            if (licenseCrud.HasValidLicenseFile() &&
                (IsDeviceAlreadyInDeviceLicenseList(deviceId) && IsDeviceSufficientlyLicensed(deviceId)
                    || licenseCrud.NumberOfAvailableDeviceLicense() > 0))
                return Common.DeviceLicenseCheckResult.Available;

            // The fallbacks are checked in order: a valid file but no seat, then files installed
            // but none valid, then nothing installed.
            if (licenseCrud.HasValidLicenseFile())
                return Common.DeviceLicenseCheckResult.NotAvailable;
            if (licenseCrud.GetNumberOfInstalledLicenseFile() > 0)
                return Common.DeviceLicenseCheckResult.NoValidLicense;
            return Common.DeviceLicenseCheckResult.NoLicense;
        }

        /// <summary>
        /// remove a device from license table
        /// </summary>
        public void RemoveDevice(string deviceId)
        {
            DeviceLicense d = GetDeviceInLicensedList(deviceId);
            Db.DeviceLicenses.DeleteOnSubmit(d);

            Db.SubmitChanges();
        }

        /// <summary>
        /// this function is to recycle the least recently accessed devices when all license are used up.
        /// </summary>
        /// <param name="count">how many free licenses needed</param>
        /// <returns>true if any device license was recycled.</returns>
        public bool RecycleOldestAccessedDeviceLicenseInTheList(int count)
        {
            //gets the oldest accessed licenses that are active.
            IEnumerable<DeviceLicense> devicesToBeRecycled = from itm in GetActiveDeviceLicenseList()
                                      where !itm.RecycleBy.HasValue
                                          orderby itm.AccessedDate
                                          select itm;

            //take the ones required.
            devicesToBeRecycled = devicesToBeRecycled.Take(count);

            // The device list above was loaded once, so deleting rows in the loop does not change
            // what is enumerated.
            LicenseFileCRUD licenseCrud = new LicenseFileCRUD();
            int numberOfAvailableLicenses = licenseCrud.NumberOfAvailableDeviceLicense() + licenseCrud.NumberOfActiveDeviceLicenses();
            // The seat total is free plus licensed, which equals the summed MaxClientNumber while
            // a valid file exists. Devices are recycled until the selected ones left fit into the
            // total minus count. Example: 5 seats, count 4 and 3 selected leave 1, so 2 are
            // recycled; with 10 seats none are.
            int numberLeftAfterConversion = numberOfAvailableLicenses - count; //number of devices Licensed after conversion
            int numberActive = devicesToBeRecycled.Count(); //number of devices selected for recycling.
            int converted = 0;
            foreach (var device in devicesToBeRecycled)
            {
                if(numberLeftAfterConversion >= numberActive)
                    break;
                converted++;
                RecycleDevice(device.DeviceId);
                numberActive--;
            }
            return converted > 0;
        }

        /// <summary>
        /// Recycle single device by removing it from the license table
        /// </summary>
        public void RecycleDevice(string deviceId)
        {
            DeviceLicense d = GetDeviceInLicensedList(deviceId);
            Db.DeviceLicenses.DeleteOnSubmit(d);
            Db.SubmitChanges();
        }

        /// <summary>
        /// get single device license by given device id; if not found, throw exception
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        private static DeviceLicense GetDeviceInLicensedList(string deviceId)
        {
            // SingleOrDefault throws InvalidOperationException if two rows share the device id.
            var q = Db.DeviceLicenses.SingleOrDefault(itm => itm.DeviceId == deviceId);
            if (q == null)
                throw new ValmeVel.Common.KnownAppException(Properties.Resources.DeviceNotFoundInLicenseList);
            return q;
        }

        /// <summary>
        /// RecycleDevices
        /// </summary>
        /// <param name="idsToRecycle"></param>
        public void RecycleDevices(string[] idsToRecycle)
        {
            // Ids with no row are skipped, and the call throws only when none match. Rows are kept
            // but marked Recycled, which drops them from every Licensed count.
            var q = from device in Db.DeviceLicenses
                    where idsToRecycle.Contains(device.DeviceId)
                    select device;
            if (!q.Any())
                throw new ValmeVel.Common.KnownAppException(Properties.Resources.DeviceNotFoundInLicenseList);

            q.ToList().ForEach(d => { d.Status = (byte)Common.DeviceLicenseStatus.Recycled; });
            Db.SubmitChanges();
        }

        /// <summary>
        /// Recycle devices has the marked recycle date
        /// </summary>
        public void RecycleDevicesWithRecycleMarkOnEachAccessToClass()
        {
            // In SQL a null RecycleBy compares as unknown, so unmarked rows are never purged here.
            var devicesToBeRecycled = from itm in Db.DeviceLicenses
                                      where itm.RecycleBy <= DateTime.Now
                                      select itm;
            if (!devicesToBeRecycled.Any())
                return;

            Db.DeviceLicenses.DeleteAllOnSubmit(devicesToBeRecycled);
            Db.SubmitChanges();
        }

        /// <summary>
        /// Returns a query on the given context, filtered in SQL, unlike the list methods below.
        /// </summary>
        public IQueryable<DeviceLicense> GetActiveDeviceLicense(ValmeVelDBDataContext db)
        {
            var q = from itm in db.DeviceLicenses
                    where itm.Status == (byte)Common.DeviceLicenseStatus.Licensed
                    select itm;
            return q;   
        }

        public List<DeviceLicense> GetActiveDeviceLicenseList()
        {
            return GetAllDeviceLicenses(x => x.Status == (byte)Common.DeviceLicenseStatus.Licensed);
        }

        public List<DeviceLicense> GetAllDeviceLicenses()
        {
            return GetAllDeviceLicenses(x => true);
        }

        public List<DeviceLicense> GetAllDeviceLicenses(Func<DeviceLicense, bool> predicate)
        {
            // A Func predicate selects Enumerable.Where, so the whole table is read and filtered
            // in memory. Count and ToList each run the query.
            var q = Db.DeviceLicenses.Where(predicate);
            if (q == null || q.Count() == 0)
                return new List<DeviceLicense>();
            return q.ToList();
        }

        public Common.DeviceLicenseStatus GetDeviceLicenseStatus(string deviceID)
        {
            var q = Db.DeviceLicenses.SingleOrDefault(itm => itm.DeviceId == deviceID);
            if (q == null)
                throw new ValmeVel.Common.KnownAppException(Properties.Resources.DeviceNotFoundInLicenseList);
            // The stored byte is cast without a range check, so unknown values come back as
            // undefined enum values.
            return (Common.DeviceLicenseStatus)q.Status;
        }

        /// <summary>
        /// get number of active device licenses of current list
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfActiveDeviceLicenses()
        {
            List<DeviceLicense> deviceLicenses = GetActiveDeviceLicenseList();
            return (deviceLicenses != null) ? deviceLicenses.Count() : 0;
        }

        /// <summary>
        /// check if given device is already in license list
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns>true for existing</returns>
        public bool IsDeviceAlreadyInDeviceLicenseList(string deviceId)
        {
            List<DeviceLicense> deviceLicenses = GetAllDeviceLicenses();
            if (deviceLicenses == null)
                return false;
            // SingleOrDefault throws if the device id occurs in more than one row.
            var result = deviceLicenses.Where(itm => itm.DeviceId == deviceId).SingleOrDefault();
            return (result != null);
        }

        /// <summary>
        /// check if given device is covered by the available device licenses
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public bool IsDeviceSufficientlyLicensed(string deviceId)
        {
            var licenseFileCrud = new LicenseFileCRUD();
            var numberOfAvailableLicenses = licenseFileCrud.NumberOfAvailableDeviceLicense();
            var licenses = GetAllDeviceLicenses();
            var licensedDevices = GetLicensesByStatus(licenses,Common.DeviceLicenseStatus.Licensed);
            // While a valid file exists this equals the summed MaxClientNumber, because free seats
            // are that sum minus the licensed count.
            var totalActiveLicenses = numberOfAvailableLicenses + licensedDevices.Count;
            
            var freeTrialDevice =
                GetLicensesByStatus(licenses,Common.DeviceLicenseStatus.FreeTrial).Where(itm => itm.DeviceId == deviceId).SingleOrDefault();
            //if device in free trial and there are licenses available then it is sufficiently licensed
            if (freeTrialDevice != null && numberOfAvailableLicenses > 0)
                return true;
            
            // Without a valid file the count is 0, so no licensed device is covered.
            var licenseFileManager = new BLL.LicenseFileManager();
            int validLicenseFiles = licenseFileManager.NumberOfValidLicenseFiles(); 
            var numberOfDevicesToConsider = validLicenseFiles == 0 ? 0 : totalActiveLicenses;

            //For the case when license is removed from the license list, the system need to
            //determine which are the number of active devices based on the order they were created
            //so as to update the device's state in the database (refer to the "recycle" functionality)
            var orderedActiveDeviceLicenses =
                licensedDevices
                    .OrderByDescending(deviceLicense => deviceLicense.CreatedDate)
                    .Take(numberOfDevicesToConsider);
            
            
            // Only the newest-created devices, up to the seat total, are covered. Example: 3 seats
            // and 5 licensed rows give -2 free and a total of 3, so the 2 oldest-created devices
            // are not covered. With free seats >= 0, every licensed device is covered.
            var sufficientlyLicensedDeviceLicense = orderedActiveDeviceLicenses.Where(itm => itm.DeviceId == deviceId).SingleOrDefault();

            return (sufficientlyLicensedDeviceLicense != null);
        }

        private static List<DeviceLicense> GetLicensesByStatus(List<DeviceLicense> deviceLicenses, Common.DeviceLicenseStatus status)
        {
            return deviceLicenses.FindAll(deviceLicense => deviceLicense.Status == (byte) status);
        }
    }
}

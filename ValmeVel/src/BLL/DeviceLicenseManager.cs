/*
 * Business layer over DeviceLicenseCRUD that checks the device-license table's tamper signature
 * around its reads and writes. Most methods first call ValidateNoTampering. If
 * DeviceLicenseTableSignature.Validate fails, that call logs a TamperDetected incursion and throws
 * KnownAppException before any data is touched. Methods that change the table then call
 * UpdateTamperSignature, so later validations compare against the new contents. Recycle operations
 * also write a DeviceLicenseRecycle incursion to the event journal. GetDevicesInUse is the one
 * public method that reads without the signature check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValmeVel.Common;
using ValmeVel.Common.TamperDetection;
using static ValmeVel.Common.TamperDetection.TableSignature;
using ValmeVel.DAL;
using ValmeVel.Properties;

namespace ValmeVel.BLL
{
    public class DeviceLicenseManager : IDeviceLicenseManager, ICheckServerLicenseAvailableForDevice
    {
        /// <summary>
        /// Each manager creates its own CRUD instance, and every data access in this class goes
        /// through it.
        /// </summary>
        private DeviceLicenseCRUD deviceLicenseCRUD = new DeviceLicenseCRUD();


        /// <summary>
        /// Follows the validate, write, re-sign order. If the re-sign step were dropped, the next
        /// validation would compare the changed table against the old reference signature.
        /// </summary>
        public void AddOrUpdateDevice(Device device, DeviceLicenseStatus status)
        {
            ValidateNoTampering();

            deviceLicenseCRUD.AddOrUpdateDevice(device, status);

            UpdateTamperSignature();
        }

        /// <summary>
        /// Same validate, write, re-sign order as AddOrUpdateDevice, limited to callers in the same
        /// assembly.
        /// </summary>
        internal void UpdateLastAccessedDetails(Device device)
        {
            ValidateNoTampering();

            deviceLicenseCRUD.UpdateLastAccessedDetails(device);

            UpdateTamperSignature();
        }

        /// <summary>
        /// Check if server license available for the device
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public DeviceLicenseCheckResult IsServerLicenseAvailableForDevice(String deviceId)
        {
            // This is a read-only check, so the signature is validated but not refreshed.
            ValidateNoTampering();

            DeviceLicenseCheckResult retResult = deviceLicenseCRUD.IsServerLicenseAvailableForDevice(deviceId);
            return retResult;
        }

        public void RemoveDevice(String deviceId)
        {
            try
            {
                // Does the tamper check inline rather than through ValidateNoTampering, so the
                // check sits inside the try block that maps failures to messages.
                if (DeviceLicenseTableSignature.Validate())
                {
                    deviceLicenseCRUD.RemoveDevice(deviceId);
                    DeviceLicenseTableSignature.UpdateReferenceSignature();
                }
                else
                {
                    EventJournalManager.Instance.AddIncursion(IncursionType.TamperDetected); 
                    throw new KnownAppException(Resources.TamperDetectedMessage);
                }
                
            }
            catch(KnownAppException e)
            {
                // KnownAppException, including the tamper exception thrown above, passes out with
                // its own message intact.
                throw e;
            }
            catch (Exception)
            {
                // Any other failure from the CRUD call or the signature code becomes a generic
                // delete-failure message, and the original exception is not attached.
                throw new Exception(Resources.UnableToDeleteDeviceLicense);
            }
        }

       


        /// <summary>
        /// Recycle the oldest n accessed device license
        /// </summary>
        /// <param name="count">Specifies number of devices to be recycled</param>
        public void RecycleOldestAccessedDeviceLicenseInTheList(int count)
        {
            ValidateNoTampering();

            // The CRUD call returns whether anything was recycled, and the journal entry is
            // written only when it returns true. The signature is refreshed in both cases.
            if (deviceLicenseCRUD.RecycleOldestAccessedDeviceLicenseInTheList(count))
            {
                EventJournalManager.Instance.AddIncursion(IncursionType.DeviceLicenseRecycle); 
            }

           

            UpdateTamperSignature();
        }


        public DeviceLicenseStatus GetDeviceLicenseStatus(string deviceId)
        {
            ValidateNoTampering();

            DeviceLicenseStatus retResult = deviceLicenseCRUD.GetDeviceLicenseStatus(deviceId);
            return retResult;
        }

        public void RecycleDevice(string deviceId)
        {
            ValidateNoTampering();

            deviceLicenseCRUD.RecycleDevice(deviceId);

            UpdateTamperSignature();

            // Unlike the count-based variant, this logs the recycle incursion unconditionally,
            // after re-signing.
            EventJournalManager.Instance.AddIncursion(IncursionType.DeviceLicenseRecycle);
        }

        public void RecycleDevices(string[] idsToRecycle)
        {
            ValidateNoTampering();

            deviceLicenseCRUD.RecycleDevices(idsToRecycle);

            UpdateTamperSignature();

            // Writes one journal entry for the whole batch, however many ids the array holds.
            EventJournalManager.Instance.AddIncursion(IncursionType.DeviceLicenseRecycle);
        }

        public void RecycleDevicesWithRecycleMark()
        {
            ValidateNoTampering();

            // Recycles entries carrying a recycle mark and re-signs the table, but writes no
            // journal entry.
            deviceLicenseCRUD.RecycleDevicesWithRecycleMarkOnEachAccessToClass();
            UpdateTamperSignature();
        }

        private static void UpdateTamperSignature()
        {
            DeviceLicenseTableSignature.UpdateReferenceSignature();
        }

        /// <summary>
        /// Logs the incursion before throwing, so the event is recorded even if a caller catches
        /// the exception.
        /// </summary>
        private void ValidateNoTampering()
        {
            if (!DeviceLicenseTableSignature.Validate())
            {
                EventJournalManager.Instance.AddIncursion(IncursionType.TamperDetected); 
                throw new KnownAppException(Resources.TamperDetectedMessage);
            }
        }

        public int NumberOfActiveDeviceLicenses()
        {
            ValidateNoTampering();

            return deviceLicenseCRUD.GetNumberOfActiveDeviceLicenses();
        }

        public List<DeviceLicense> GetAllDeviceLicenses()
        {
            ValidateNoTampering();

            return deviceLicenseCRUD.GetAllDeviceLicenses();
        }

        /// <summary>
        /// The predicate is handed to the CRUD layer, which applies the filter.
        /// </summary>
        public List<DeviceLicense> GetAllDeviceLicenses(Func<DeviceLicense, Boolean> predicate)
        {
            ValidateNoTampering();

            return deviceLicenseCRUD.GetAllDeviceLicenses(predicate);
        }

        public List<Device> GetDevicesInUse()
        {
            var currentInUseDevices = deviceLicenseCRUD.GetActiveDeviceLicenseList();

            // Returns null rather than an empty list when there are no active licenses, so callers
            // must check for null.
            if (currentInUseDevices == null || currentInUseDevices.Count == 0)
            {
                return null;
            }
            else
            {
                // Copies only the id and name. Username, TrialMode and Token keep their default
                // values.
                return currentInUseDevices.Select(x => new Device()
                                                           {
                                                               DeviceId = x.DeviceId,
                                                               DeviceName = x.DeviceName
                                                           }).ToList();
            }
        }

        public bool IsDeviceAlreadyInDeviceLicenseList(string deviceId)
        {
            ValidateNoTampering();

            return deviceLicenseCRUD.IsDeviceAlreadyInDeviceLicenseList(deviceId);
        }
    }

    
}

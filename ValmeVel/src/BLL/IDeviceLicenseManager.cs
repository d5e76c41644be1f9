/*
 * Defines device license operations: recording a device with a status, checking and reading its
 * license state, listing devices in use, and removing or recycling devices singly, in bulk or by
 * mark.
 */
using System.Collections.Generic;
using ValmeVel.Common;

namespace ValmeVel.BLL
{
    public interface IDeviceLicenseManager
    {
        void AddOrUpdateDevice(Device device, DeviceLicenseStatus status);
        DeviceLicenseCheckResult IsServerLicenseAvailableForDevice(string deviceId);
        DeviceLicenseStatus GetDeviceLicenseStatus(string deviceId);
        List<Device> GetDevicesInUse();
        void RecycleDevicesWithRecycleMark();
        void RemoveDevice(string deviceId);
        void RecycleDevice(string deviceId);
        void RecycleDevices(string[] deviceIds);
    }
}

/*
 * Declares one method that returns a device's server license check result, looked up by device ID.
 */
using ValmeVel.Common;

namespace ValmeVel.BLL
{
    public interface ICheckServerLicenseAvailableForDevice
    {
        DeviceLicenseCheckResult IsServerLicenseAvailableForDevice(string deviceId);
    }
}

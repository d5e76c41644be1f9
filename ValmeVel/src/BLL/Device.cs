/*
 * Plain data holder for a device's name, id, user, trial mode and token, which
 * DeviceLicenseManager takes when adding or updating device licenses.
 */
using ValmeVel.Common;

namespace ValmeVel.BLL
{
    public class Device
    {
        public string DeviceName { get; set; }

        public string DeviceId { get; set; }

        public string Username { get; set; }

        public DeviceTrialMode TrialMode { get; set; }

        public string Token { get; set; }
    }
}

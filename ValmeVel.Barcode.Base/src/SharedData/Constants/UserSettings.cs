/*
 * Ids of the per-user settings the add-on keeps in the platform's user settings.
 */
using System;

namespace ValmeVel.Barcode.SharedData.Constants
{
    public static class UserSettings
    {
        /// <summary>
        /// The user's own list of resources to export to the device.
        /// </summary>
        public static readonly Guid UserResourceExportListId = new Guid("4d1a2f70-6c3e-4b8a-9f21-0b7e5c9d3a64");
    }
}

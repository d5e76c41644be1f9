/*
 * Reports machine facts: an identifier taken from the account-domain SID of the first local
 * account, the host name, physical memory from WinApi, the drive holding the barcode data folder,
 * and the other fixed or removable drives. Initialize must run before Id is read; the other
 * properties query the system again on every access.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Security.Principal;
using System.DirectoryServices;
using FenriNor.Interop;
using Microsoft.Win32;

namespace FenriNor
{
    public class DeviceInfo
    {
        /// <summary>
        /// Combined with the Data folder under CommonApplicationData to locate the local data
        /// drive.
        /// </summary>
        private const string DEFAULT_RELATIVE_PATH_TO_BARCODE = @"Barcode Essentials\Barcode Manager";
        private const string BARCODE_DATA_FOLDER = "Data";

        #region Private members

        /// <summary>
        /// Null until Initialize runs; it keeps the placeholder "error" when no SID is read.
        /// </summary>
        private static string s_deviceId;
        
        #endregion

        /// <summary>
        /// Enumerates the children of the WinNT provider entry for this computer and reads
        /// objectSID from the first child only. AccountDomainSid drops the final relative ID, so
        /// the value identifies the machine's account domain rather than that one account. Only a
        /// call made while s_deviceId is null computes the value.
        /// </summary>
        public static void Initialize()
        {
            isInitialized = false;
            if (s_deviceId == null)
            {
                // set default value in case of exception
                s_deviceId = "error";

                SecurityIdentifier wsid = null;

                // Hosts without the WinNT directory (Mono on Linux) take the machine id instead.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    s_deviceId = File.ReadAllText("/etc/machine-id").Trim();
                    isInitialized = true;
                    return;
                }

                // use directory services to resolve the SID of the first local account
                using (DirectoryEntry de = new DirectoryEntry("WinNT://" + Name + ",Computer"))
                {
                    foreach (DirectoryEntry d in de.Children)
                    {
                        using (d)
                        {
                            wsid = new SecurityIdentifier((byte[])d.InvokeGet("objectSID"), 0);
                        }
                        break;
                    }
                }

                if (wsid != null)
                {
                    s_deviceId = wsid.AccountDomainSid.ToString();
                }
            }
            isInitialized = true;
        }


        private static bool isInitialized = false;

        /// <summary>
        /// Gets device id.
        /// </summary>
        /// <value>Device id.</value>
        public static string Id
        {
            get
            {
                if (isInitialized)
                {
                    return s_deviceId;
                }
                else
                {
                    // Reading Id before Initialize completes always throws.
                    throw new Exception("Warning: DeviceId not initialized in DeviceInfo. Please reload the page.");
                }
            }
        }

        /// <summary>
        /// Gets device or computer name.
        /// </summary>
        /// <value>Device or computer name.</value>
        public static string Name
        {
            get
            {
                return Dns.GetHostName();
            }
        }

        /// <summary>
        /// Gets total memory on device.
        /// </summary>
        /// <value>Total memory on device.</value>
        public static ulong TotalMemory
        {
            get
            {
                // Each read calls WinApi.GetMemoryStatus again, so the value reflects the moment
                // of the read.
                return WinApi.GetMemoryStatus().dwTotalPhys;
            }
        }

        /// <summary>
        /// Gets available memory on a device.
        /// </summary>
        /// <value>Available memory on a device.</value>
        public static ulong AvailableMemory
        {
            get
            {
                return WinApi.GetMemoryStatus().dwAvailPhys;
            }
        }

        /// <summary>
        /// Gets local storage drive info.
        /// </summary>
        /// <value>Local storage drive info.</value>
        public static DriveInfo LocalStorage
        {
            get
            {
                var relativePathToBarcode = Path.Combine(DEFAULT_RELATIVE_PATH_TO_BARCODE, BARCODE_DATA_FOLDER);
                // DriveInfo reduces the full data-folder path to its root drive, e.g. C:\.
                return new DriveInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), relativePathToBarcode));
            }
        }

        /// <summary>
        /// Gets external / removable storage drive info.
        /// </summary>
        /// <value>External / removable storage drive info.</value>
        public static DriveInfo[] RemovableStorage
        {
            get
            {
                List<DriveInfo> storages = new List<DriveInfo>();
                DriveInfo localDrive = DeviceInfo.LocalStorage;

                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    // Network, optical and RAM drives are excluded, but fixed drives are kept, so
                    // internal disks other than the data drive are listed too.
                    if (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable)
                    {
                        if (!drive.Name.Equals(localDrive.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            storages.Add(drive);
                        }
                    }
                }

                // Sorted by drive name ignoring case, so D:\ comes before e:\.
                storages.Sort(delegate(DriveInfo x, DriveInfo y)
                {
                    if (x == null && y == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return String.Compare(x.Name, y.Name, true);
                    }
                });

                return storages.ToArray();
            }
        }
    }
}

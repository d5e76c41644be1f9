/*
 * The barcode product's licensing policy: the trial its solution defines (customBarcodeLicense
 * XML) and the device and console licences handed out under it, kept in BarcodeLicense.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using Brareza.NS.Licensing;
using ValmeVel.Barcode.SMPIntegration.DAL;

namespace ValmeVel.Barcode.SMPIntegration
{
    [Guid("BAD39B51-140A-43E9-8AFD-24201F83B466")]
    public class BarcodeLicensingPolicy : LicensingPolicy
    {
        /// <summary>
        /// Stored as int in BarcodeLicense.DeviceType; handhelds count as collection devices.
        /// </summary>
        public enum DeviceType
        {
            Scanner = 1,
            CollectionDevice = 1,
            Console = 2
        }

        /// <summary>
        /// A device asking for a licence.
        /// </summary>
        public class LicenseInfo
        {
            public string DeviceId { get; set; }
            public DeviceType Platform { get; set; }
            public string DeviceName { get; set; }
            public string CurrentUser { get; set; }

            public override string ToString()
            {
                return string.Format("DeviceId: {0}, Platform: {1}, DeviceName: {2}, CurrentUser: {3}", DeviceId, Platform, DeviceName, CurrentUser);
            }
        }

        /// <summary>
        /// Reads the trial from the policy node: allowedTrialDays, allowedTrialLicenses,
        /// checkIntervalMinutes and timeoutSecs under xmlData, for the product in licenseGuid.
        /// </summary>
        public BarcodeLicensingPolicy(Guid licensingPolicyId, XPathNavigator policyNode) : base(licensingPolicyId)
        {
            ProductGuid = new Guid(policyNode.SelectSingleNode("licenseGuid").Value);
            TrialDays = ReadInt(policyNode, "allowedTrialDays");
            TrialLicenses = ReadInt(policyNode, "allowedTrialLicenses");
            CheckIntervalMinutes = ReadInt(policyNode, "checkIntervalMinutes");
            TimeoutSeconds = ReadInt(policyNode, "timeoutSecs");
        }

        public int AllowedTrialDays
        {
            get { return TrialDays; }
        }

        public int AllowedTrialLicenses
        {
            get { return TrialLicenses; }
        }

        public int CheckIntervalMinutes { get; private set; }

        /// <summary>
        /// A console licence not used for this long is free for another console.
        /// </summary>
        public int TimeoutSeconds { get; private set; }

        /// <summary>
        /// Devices holding a licence that is not reclaimed.
        /// </summary>
        public int ProductInUseCount
        {
            get
            {
                using (var db = Database.NewUOW())
                {
                    return db.BarcodeLicense.Count(x => x.IsDeleted == false);
                }
            }
        }

        public LicenseDataSet.BarcodeLicenseDataTable GetCurrentlyLicensedDevices(DeviceType platform)
        {
            return LicenseDAL.GetAllLicensesForPlatform(platform, TimeoutSeconds);
        }

        public void ReclaimLicense(string deviceId)
        {
            using (var db = Database.NewUOW())
            {
                foreach (var license in db.BarcodeLicense.Where(x => x.DeviceId == deviceId))
                {
                    license.IsDeleted = true;
                    license.ModifiedDate = DateTime.Now;
                }
                db.SaveChanges();
            }
        }

        public void ReclaimAllBarcodeLicenses()
        {
            using (var db = Database.NewUOW())
            {
                foreach (var license in db.BarcodeLicense.Where(x => x.IsDeleted == false))
                {
                    license.IsDeleted = true;
                    license.ModifiedDate = DateTime.Now;
                }
                db.SaveChanges();
            }
        }

        private static int ReadInt(XPathNavigator policyNode, string name)
        {
            return int.Parse(policyNode.SelectSingleNode(name).Value.Trim(), CultureInfo.InvariantCulture);
        }
    }
}

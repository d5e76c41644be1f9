using System;
using ValmeVel.Common;

namespace ValmeVel.DAL
{
    public class LicenseFileDTO : LicenseFileBaseDTO
    {
        public LicenseFileDTO(LicenseFile licenseFile)
            : base(licenseFile.Binary.ToASCIIString(), licenseFile.InstalledDate)
        {
            // Only DTOs read from the table carry the database key; DTOs built from content alone
            // leave it at its default.
            LicenseFileDbId = licenseFile.LicenseFileId;
        }

        public LicenseFileDTO(string fileContent)
            : base(fileContent)
        {
        }

        public LicenseFileDTO()
        {
        }

        /// <summary>
        /// Install Date formatted to show on the License Manager UI
        /// </summary>
        public string InstalledDateString
        {
            get
            {
                // Gives the day, the full month name in the current culture and a four-digit year.
                return InstalledDate.ToString("d MMMM yyyy");
            }
        }

        /// <summary>
        /// Expiry date formatted to show on the License manager UI
        /// </summary>
        public string ExpiryDateString
        {
            get
            {
                // An expiry in year 9999 is shown as never expiring.
                if (ExpiryDate.Year == 9999)
                    return "Never";
                return ExpiryDate.ToString("d MMMM yyyy");
            }
        }

        /// <summary>
        /// Max clients formatted to show on the License manager UI
        /// </summary>
        public string MaxClientNumberString
        {
            get
            {
                return MaxClientNumber.ToString();
            }
        }

        public bool IsExpired
        {
            get
            {
                // The expiry day itself still counts as not expired.
                if (ExpiryDate >= DateTime.Now.Date)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// returns the status of license file
        /// </summary>
        public string StatusString
        {
            get
            {
                // Validation runs first, so an invalid file reports Invalid even when it is also
                // expired.
                if (BLL.LicenseFileValidator.Instance.ValidateLicenseFileContent(Binary.ToASCIIString(), true) != Common.LicenseFileValidationResult.Ok)
                    return "Invalid";
                return this.IsExpired ? "Expired" : "Active";
            }

        }

        /// <summary>
        /// returns license file status style to display
        /// </summary>
        public string StyleByStatus
        {
            get
            {
                // Invalid and expired files share one style.
                if (BLL.LicenseFileValidator.Instance.ValidateLicenseFileContent(Binary.ToASCIIString(),true) != Common.LicenseFileValidationResult.Ok)
                    return "lflg-expired";
                return this.IsExpired ? "lflg-expired" : "lflg-active";
            }
        }
    }
}

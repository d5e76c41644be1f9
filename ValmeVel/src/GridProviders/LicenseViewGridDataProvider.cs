/*
 * Supplies a grid with the devices currently licensed for one device type, read from the barcode
 * licensing policy. GetDataTable fetches the license table and, if a string dictionary was given,
 * replaces each row's Status with a localized text chosen by device type and licensed flag. It
 * then drops the IsDeleted and IsLicensed columns before returning the table.
 */
using Brareza.NS.Licensing;
using Brareza.NS.UI.DataProviders;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SMPIntegration.DAL;
using System.Collections.Generic;
using System.Data;

namespace ValmeVel.GridProviders
{
    public class LicenseViewGridDataProvider : SimpleGridProvider
    {
        private readonly BarcodeLicensingPolicy _barcodeLicensingPolicy = LicensingPolicy.GetInstance(Guids.BarcodeSolution.Product, Guids.BarcodeSolution.Product) as BarcodeLicensingPolicy;
        private readonly BarcodeLicensingPolicy.DeviceType _device;
        private readonly Dictionary<string, string> _LocalizedStrings;

        public LicenseViewGridDataProvider(BarcodeLicensingPolicy.DeviceType device, Dictionary<string, string> dicStrings)
        {
            _LocalizedStrings = dicStrings;
            _device = device;
        }

        public override DataTable GetDataTable()
        {
            LicenseDataSet.BarcodeLicenseDataTable dt = _barcodeLicensingPolicy.GetCurrentlyLicensedDevices(_device);
            // With a null dictionary, the Status values stay as the policy returned them.
            if (_LocalizedStrings != null)
            {
                LocalizeLicenseStatusColumn(dt);
            }
            // The columns are removed only after localization, because LocalizeLicenseStatusColumn
            // reads each row's IsLicensed value.
            dt.Columns.Remove(dt.IsDeletedColumn);
            dt.Columns.Remove(dt.IsLicensedColumn);
            return dt;
        }

        private void LocalizeLicenseStatusColumn(LicenseDataSet.BarcodeLicenseDataTable licenses)
        {
            foreach (LicenseDataSet.BarcodeLicenseRow license in licenses)
            {
                // A licensed Scanner row gives the key "BarcodeLicensingPolicy.OK". An unlicensed
                // row of any other device type gives "BarcodeLicensingPolicy.Inactive".
                string key = "BarcodeLicensingPolicy.";
                if (_device == BarcodeLicensingPolicy.DeviceType.Scanner)
                {
                    key += license.IsLicensed ? "OK" : "Deleted";
                }
                else
                {
                    key += license.IsLicensed ? "Active" : "Inactive";
                }
                // The dictionary indexer throws KeyNotFoundException if the supplied dictionary
                // lacks the built key.
                license.Status = _LocalizedStrings[key];
            }
        }
    }
}

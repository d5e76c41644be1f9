/*
 * Typed DataSet of the resource uploads page's filters: one (Id, DisplayText) table each for the
 * versions, users, devices and resource types found in the uploads.
 */
using System;
using System.Data;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    [Serializable]
    public class ResourceUploadFilterSettingsDataSet : DataSet
    {
        public ResourceUploadFilterSettingsDataSet()
        {
            DataSetName = "ResourceUploadFilterSettingsDataSet";
            foreach (string name in new[] { "VersionFilter", "UserFilter", "DeviceFilter", "ResourceTypeFilter" })
            {
                var table = new DataTable(name);
                table.Columns.Add("Id", typeof(string));
                table.Columns.Add("DisplayText", typeof(string));
                Tables.Add(table);
            }
        }

        public DataTable VersionFilter
        {
            get { return Tables["VersionFilter"]; }
        }

        public DataTable UserFilter
        {
            get { return Tables["UserFilter"]; }
        }

        public DataTable DeviceFilter
        {
            get { return Tables["DeviceFilter"]; }
        }

        public DataTable ResourceTypeFilter
        {
            get { return Tables["ResourceTypeFilter"]; }
        }
    }
}

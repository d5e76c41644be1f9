/*
 * Typed DataSet of the licence view: the BarcodeLicense rows of one device type, with IsLicensed
 * and Status left for LicenseDAL to work out.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    [Serializable]
    public class LicenseDataSet : DataSet
    {
        public LicenseDataSet()
        {
            DataSetName = "LicenseDataSet";
            Tables.Add(new BarcodeLicenseDataTable());
        }

        public BarcodeLicenseDataTable BarcodeLicense
        {
            get { return (BarcodeLicenseDataTable)Tables["BarcodeLicense"]; }
        }

        [Serializable]
        public class BarcodeLicenseDataTable : BarcodeDataTable<BarcodeLicenseRow>
        {
            public BarcodeLicenseDataTable() : base("BarcodeLicense")
            {
                AddColumn("Guid", typeof(Guid), false);
                AddColumn("DeviceId", typeof(string), false);
                AddColumn("DeviceName", typeof(string), true);
                AddColumn("LastUserId", typeof(string), true);
                AddColumn("CreatedDate", typeof(DateTime), false);
                AddColumn("ModifiedDate", typeof(DateTime), false);
                AddColumn("LastAccessedDate", typeof(DateTime), true);
                AddColumn("DeviceType", typeof(int), false);
                AddColumn("IsDeleted", typeof(bool), false);
                AddColumn("IsLicensed", typeof(bool), true);
                AddColumn("Status", typeof(string), true);
            }

            public DataColumn IsDeletedColumn
            {
                get { return Columns["IsDeleted"]; }
            }

            public DataColumn IsLicensedColumn
            {
                get { return Columns["IsLicensed"]; }
            }
        }

        public class BarcodeLicenseRow : DataRow
        {
            internal BarcodeLicenseRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid Guid
            {
                get { return (Guid)this["Guid"]; }
                set { this["Guid"] = value; }
            }

            public string DeviceId
            {
                get { return (string)this["DeviceId"]; }
                set { this["DeviceId"] = value; }
            }

            public string DeviceName
            {
                get { return (string)this["DeviceName"]; }
                set { this["DeviceName"] = value; }
            }

            public string LastUserId
            {
                get { return (string)this["LastUserId"]; }
                set { this["LastUserId"] = value; }
            }

            public DateTime CreatedDate
            {
                get { return (DateTime)this["CreatedDate"]; }
                set { this["CreatedDate"] = value; }
            }

            public DateTime ModifiedDate
            {
                get { return (DateTime)this["ModifiedDate"]; }
                set { this["ModifiedDate"] = value; }
            }

            public DateTime LastAccessedDate
            {
                get { return (DateTime)this["LastAccessedDate"]; }
                set { this["LastAccessedDate"] = value; }
            }

            public int DeviceType
            {
                get { return (int)this["DeviceType"]; }
                set { this["DeviceType"] = value; }
            }

            public bool IsDeleted
            {
                get { return (bool)this["IsDeleted"]; }
                set { this["IsDeleted"] = value; }
            }

            public bool IsLicensed
            {
                get { return (bool)this["IsLicensed"]; }
                set { this["IsLicensed"] = value; }
            }

            public string Status
            {
                get { return (string)this["Status"]; }
                set { this["Status"] = value; }
            }
        }
    }
}

namespace ValmeVel.Barcode.SMPIntegration.DAL.LicenseDataSetTableAdapters
{
    public class BarcodeLicenseTableAdapter : BarcodeTableAdapter
    {
        public LicenseDataSet.BarcodeLicenseDataTable GetData(int DeviceType)
        {
            SqlCommand command = NewCommand("SELECT Guid, DeviceId, DeviceName, LastUserId, CreatedDate, ModifiedDate, LastAccessedDate, DeviceType, IsDeleted, CAST(0 AS bit) AS IsLicensed, CAST('' AS nvarchar(20)) AS Status FROM dbo.BarcodeLicense WHERE DeviceType = @DeviceType ORDER BY DeviceName", CommandType.Text);
            command.Parameters.Add("@DeviceType", SqlDbType.Int).Value = DeviceType;
            return Fill(new LicenseDataSet.BarcodeLicenseDataTable(), command);
        }
    }
}

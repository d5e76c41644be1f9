/*
 * Typed DataSet of audit uploads: rows of the Barcode Audit data class (Inv_Barcode_Audit), one per
 * scan of a resource at a location.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    [Serializable]
    public class AuditUploadDataSet : DataSet
    {
        public AuditUploadDataSet()
        {
            DataSetName = "AuditUploadDataSet";
            Tables.Add(new Inv_Barcode_AuditDataTable());
        }

        public Inv_Barcode_AuditDataTable Inv_Barcode_Audit
        {
            get { return (Inv_Barcode_AuditDataTable)Tables["Inv_Barcode_Audit"]; }
        }

        [Serializable]
        public class Inv_Barcode_AuditDataTable : BarcodeDataTable<Inv_Barcode_AuditRow>
        {
            public Inv_Barcode_AuditDataTable() : base("Inv_Barcode_Audit")
            {
                AddColumn("_id", typeof(long), true);
                AddColumn("_ResourceGuid", typeof(Guid), false);
                AddColumn("LocationGuid", typeof(Guid), true);
                AddColumn("Scan_Date", typeof(DateTime), true);
                AddColumn("Username", typeof(string), true);
                AddColumn("Barcode", typeof(string), true);
            }

            public DataColumn _ResourceGuidColumn
            {
                get { return Columns["_ResourceGuid"]; }
            }

            public Inv_Barcode_AuditRow NewInv_Barcode_AuditRow()
            {
                return (Inv_Barcode_AuditRow)NewRow();
            }
        }

        public class Inv_Barcode_AuditRow : DataRow
        {
            internal Inv_Barcode_AuditRow(DataRowBuilder builder) : base(builder)
            {
            }

            public long _id
            {
                get { return (long)this["_id"]; }
                set { this["_id"] = value; }
            }

            public Guid _ResourceGuid
            {
                get { return (Guid)this["_ResourceGuid"]; }
                set { this["_ResourceGuid"] = value; }
            }

            public Guid LocationGuid
            {
                get { return (Guid)this["LocationGuid"]; }
                set { this["LocationGuid"] = value; }
            }

            public DateTime Scan_Date
            {
                get { return (DateTime)this["Scan_Date"]; }
                set { this["Scan_Date"] = value; }
            }

            public string Username
            {
                get { return (string)this["Username"]; }
                set { this["Username"] = value; }
            }

            public string Barcode
            {
                get { return (string)this["Barcode"]; }
                set { this["Barcode"] = value; }
            }
        }
    }
}

namespace ValmeVel.Barcode.SMPIntegration.DAL.AuditUploadDataSetTableAdapters
{
    public class Inv_Barcode_AuditTableAdapter : BarcodeTableAdapter
    {
        /// <summary>
        /// Inserts the table's new rows into the Barcode Audit data class table; returns the rows
        /// written.
        /// </summary>
        public int Update(AuditUploadDataSet.Inv_Barcode_AuditDataTable dataTable)
        {
            using (SqlCommand insert = NewCommand("INSERT INTO dbo.Inv_Barcode_Audit (_ResourceGuid, LocationGuid, [Scan Date], Username, Barcode) VALUES (@_ResourceGuid, @LocationGuid, @Scan_Date, @Username, @Barcode)", CommandType.Text))
            using (var adapter = new SqlDataAdapter { InsertCommand = insert })
            {
                insert.Parameters.Add("@_ResourceGuid", SqlDbType.UniqueIdentifier, 0, "_ResourceGuid");
                insert.Parameters.Add("@LocationGuid", SqlDbType.UniqueIdentifier, 0, "LocationGuid");
                insert.Parameters.Add("@Scan_Date", SqlDbType.DateTime, 0, "Scan_Date");
                insert.Parameters.Add("@Username", SqlDbType.NVarChar, 255, "Username");
                insert.Parameters.Add("@Barcode", SqlDbType.NVarChar, 255, "Barcode");
                return adapter.Update(dataTable);
            }
        }
    }
}

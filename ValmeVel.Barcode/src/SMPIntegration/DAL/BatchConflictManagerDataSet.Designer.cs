/*
 * Typed DataSet of the conflict pages: the uploaded batches that hold a resource, with whether the
 * resource is in conflict there, and the rows of the resource details grid built from them.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    [Serializable]
    public class BatchConflictManagerDataSet : DataSet
    {
        public BatchConflictManagerDataSet()
        {
            DataSetName = "BatchConflictManagerDataSet";
            Tables.Add(new ConflictingBatchesForResourceDataTable());
            Tables.Add(new ResourceDetailsGridEntryDataTable());
        }

        public ConflictingBatchesForResourceDataTable ConflictingBatchesForResource
        {
            get { return (ConflictingBatchesForResourceDataTable)Tables["ConflictingBatchesForResource"]; }
        }

        public ResourceDetailsGridEntryDataTable ResourceDetailsGridEntry
        {
            get { return (ResourceDetailsGridEntryDataTable)Tables["ResourceDetailsGridEntry"]; }
        }

        [Serializable]
        public class ConflictingBatchesForResourceDataTable : BarcodeDataTable<ConflictingBatchesForResourceRow>
        {
            public ConflictingBatchesForResourceDataTable() : base("ConflictingBatchesForResource")
            {
                AddColumn("BatchGuid", typeof(Guid), false);
                AddColumn("DateUploaded", typeof(DateTime), false);
                AddColumn("UserId", typeof(string), false);
                AddColumn("DeviceName", typeof(string), true);
                AddColumn("Conflicts", typeof(int), false);
            }
        }

        public class ConflictingBatchesForResourceRow : DataRow
        {
            internal ConflictingBatchesForResourceRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid BatchGuid
            {
                get { return (Guid)this["BatchGuid"]; }
                set { this["BatchGuid"] = value; }
            }

            public DateTime DateUploaded
            {
                get { return (DateTime)this["DateUploaded"]; }
                set { this["DateUploaded"] = value; }
            }

            public string UserId
            {
                get { return (string)this["UserId"]; }
                set { this["UserId"] = value; }
            }

            public string DeviceName
            {
                get { return (string)this["DeviceName"]; }
                set { this["DeviceName"] = value; }
            }

            public int Conflicts
            {
                get { return (int)this["Conflicts"]; }
                set { this["Conflicts"] = value; }
            }
        }

        [Serializable]
        public class ResourceDetailsGridEntryDataTable : BarcodeDataTable<ResourceDetailsGridEntryRow>
        {
            public ResourceDetailsGridEntryDataTable() : base("ResourceDetailsGridEntry")
            {
                AddColumn("_BatchGuid", typeof(Guid), false);
                AddColumn("DateUploaded", typeof(DateTime), false);
                AddColumn("UserId", typeof(string), true);
                AddColumn("DeviceName", typeof(string), true);
                AddColumn("Conflict", typeof(string), true);
            }

            public ResourceDetailsGridEntryRow NewResourceDetailsGridEntryRow()
            {
                return (ResourceDetailsGridEntryRow)NewRow();
            }

            public void AddResourceDetailsGridEntryRow(ResourceDetailsGridEntryRow row)
            {
                Rows.Add(row);
            }

            public ResourceDetailsGridEntryRow AddResourceDetailsGridEntryRow(Guid batchGuid, DateTime dateUploaded, string userId, string deviceName, string conflict)
            {
                var row = NewResourceDetailsGridEntryRow();
                row._BatchGuid = batchGuid;
                row.DateUploaded = dateUploaded;
                row.UserId = userId;
                row.DeviceName = deviceName;
                row.Conflict = conflict;
                Rows.Add(row);
                return row;
            }
        }

        public class ResourceDetailsGridEntryRow : DataRow
        {
            internal ResourceDetailsGridEntryRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid _BatchGuid
            {
                get { return (Guid)this["_BatchGuid"]; }
                set { this["_BatchGuid"] = value; }
            }

            public DateTime DateUploaded
            {
                get { return (DateTime)this["DateUploaded"]; }
                set { this["DateUploaded"] = value; }
            }

            public string UserId
            {
                get { return (string)this["UserId"]; }
                set { this["UserId"] = value; }
            }

            public string DeviceName
            {
                get { return (string)this["DeviceName"]; }
                set { this["DeviceName"] = value; }
            }

            public string Conflict
            {
                get { return (string)this["Conflict"]; }
                set { this["Conflict"] = value; }
            }
        }
    }
}

namespace ValmeVel.Barcode.SMPIntegration.DAL.BatchConflictManagerDataSetTableAdapters
{
    public class ConflictingBatchesForResourceTableAdapter : BarcodeTableAdapter
    {
        public BatchConflictManagerDataSet.ConflictingBatchesForResourceDataTable GetData(Guid ResourceGuid)
        {
            SqlCommand command = NewCommand("SELECT b.Guid AS BatchGuid, b.DateUploaded, b.UserId, b.DeviceName, CAST(r.Conflict AS int) AS Conflicts FROM dbo.BarcodeBatch b JOIN dbo.BarcodeResource r ON r.BatchGuid = b.Guid WHERE r.ResourceGuid = @ResourceGuid ORDER BY b.DateUploaded", CommandType.Text);
            command.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier).Value = ResourceGuid;
            return Fill(new BatchConflictManagerDataSet.ConflictingBatchesForResourceDataTable(), command);
        }
    }
}

/*
 * Typed DataSet of the sync profile page: details of the resources a user added to a profile, and
 * the editable data classes, association types and asset resource types a profile can offer, with
 * names in the given culture. Each adapter runs the product procedure named after its table.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    [Serializable]
    public class SyncProfileDataSet : DataSet
    {
        public SyncProfileDataSet()
        {
            DataSetName = "SyncProfileDataSet";
            Tables.Add(new ResourceDetailsDataTable());
            Tables.Add(new AllEditableResourceDataClassesDataTable());
            Tables.Add(new AllEditableResourceAssociationsDataTable());
            Tables.Add(new AllEditableResourceTypesDataTable());
        }

        public ResourceDetailsDataTable ResourceDetails
        {
            get { return (ResourceDetailsDataTable)Tables["ResourceDetails"]; }
        }

        public AllEditableResourceDataClassesDataTable AllEditableResourceDataClasses
        {
            get { return (AllEditableResourceDataClassesDataTable)Tables["AllEditableResourceDataClasses"]; }
        }

        public AllEditableResourceAssociationsDataTable AllEditableResourceAssociations
        {
            get { return (AllEditableResourceAssociationsDataTable)Tables["AllEditableResourceAssociations"]; }
        }

        public AllEditableResourceTypesDataTable AllEditableResourceTypes
        {
            get { return (AllEditableResourceTypesDataTable)Tables["AllEditableResourceTypes"]; }
        }

        [Serializable]
        public class ResourceDetailsDataTable : BarcodeDataTable<ResourceDetailsRow>
        {
            public ResourceDetailsDataTable() : base("ResourceDetails")
            {
                AddColumn("_ResourceGuid", typeof(Guid), false);
                AddColumn("Name", typeof(string), true);
                AddColumn("ResourceTypeName", typeof(string), true);
            }

            public DataColumn _ResourceGuidColumn
            {
                get { return Columns["_ResourceGuid"]; }
            }
        }

        public class ResourceDetailsRow : DataRow
        {
            internal ResourceDetailsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid _ResourceGuid
            {
                get { return (Guid)this["_ResourceGuid"]; }
                set { this["_ResourceGuid"] = value; }
            }

            public string Name
            {
                get { return (string)this["Name"]; }
                set { this["Name"] = value; }
            }

            public string ResourceTypeName
            {
                get { return (string)this["ResourceTypeName"]; }
                set { this["ResourceTypeName"] = value; }
            }
        }

        [Serializable]
        public class AllEditableResourceDataClassesDataTable : BarcodeDataTable<AllEditableResourceDataClassesRow>
        {
            public AllEditableResourceDataClassesDataTable() : base("AllEditableResourceDataClasses")
            {
                AddColumn("Guid", typeof(Guid), false);
                AddColumn("Name", typeof(string), true);
                AddColumn("Description", typeof(string), true);
            }
        }

        public class AllEditableResourceDataClassesRow : DataRow
        {
            internal AllEditableResourceDataClassesRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid Guid
            {
                get { return (Guid)this["Guid"]; }
                set { this["Guid"] = value; }
            }

            public string Name
            {
                get { return (string)this["Name"]; }
                set { this["Name"] = value; }
            }

            public string Description
            {
                get { return (string)this["Description"]; }
                set { this["Description"] = value; }
            }
        }

        [Serializable]
        public class AllEditableResourceAssociationsDataTable : BarcodeDataTable<AllEditableResourceAssociationsRow>
        {
            public AllEditableResourceAssociationsDataTable() : base("AllEditableResourceAssociations")
            {
                AddColumn("Guid", typeof(Guid), false);
                AddColumn("Name", typeof(string), true);
                AddColumn("Description", typeof(string), true);
            }
        }

        public class AllEditableResourceAssociationsRow : DataRow
        {
            internal AllEditableResourceAssociationsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid Guid
            {
                get { return (Guid)this["Guid"]; }
                set { this["Guid"] = value; }
            }

            public string Name
            {
                get { return (string)this["Name"]; }
                set { this["Name"] = value; }
            }

            public string Description
            {
                get { return (string)this["Description"]; }
                set { this["Description"] = value; }
            }
        }

        [Serializable]
        public class AllEditableResourceTypesDataTable : BarcodeDataTable<AllEditableResourceTypesRow>
        {
            public AllEditableResourceTypesDataTable() : base("AllEditableResourceTypes")
            {
                AddColumn("Guid", typeof(Guid), false);
                AddColumn("Name", typeof(string), true);
            }
        }

        public class AllEditableResourceTypesRow : DataRow
        {
            internal AllEditableResourceTypesRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid Guid
            {
                get { return (Guid)this["Guid"]; }
                set { this["Guid"] = value; }
            }

            public string Name
            {
                get { return (string)this["Name"]; }
                set { this["Name"] = value; }
            }
        }
    }
}

namespace ValmeVel.Barcode.SMPIntegration.DAL.SyncProfileDataSetTableAdapters
{
    public class ResourceDetailsTableAdapter : BarcodeTableAdapter
    {
        /// <summary>
        /// ResourceGuids is a comma separated Guid list.
        /// </summary>
        public int Fill(SyncProfileDataSet.ResourceDetailsDataTable dataTable, string ResourceGuids, string Culture)
        {
            SqlCommand command = NewCommand("spBCESGetResourceDetails", CommandType.StoredProcedure);
            command.Parameters.Add("@ResourceGuids", SqlDbType.NVarChar, -1).Value = ResourceGuids;
            command.Parameters.Add("@Culture", SqlDbType.VarChar, 10).Value = Culture;
            return Fill(dataTable, command).Rows.Count;
        }
    }

    public class AllEditableResourceDataClassesTableAdapter : BarcodeTableAdapter
    {
        /// <summary>
        /// The data classes used by types derived from the base type and by the mandatory types (a comma separated Guid list).
        /// </summary>
        public int Fill(SyncProfileDataSet.AllEditableResourceDataClassesDataTable dataTable, string Culture, Guid EditableResourceDataClassGuid, Guid BaseResourceTypeGuid, string MandatoryResourceTypes)
        {
            SqlCommand command = NewCommand("spBCESGetAllEditableResourceDataClasses", CommandType.StoredProcedure);
            command.Parameters.Add("@Culture", SqlDbType.VarChar, 10).Value = Culture;
            command.Parameters.Add("@EditableResourceDataClassGuid", SqlDbType.UniqueIdentifier).Value = EditableResourceDataClassGuid;
            command.Parameters.Add("@BaseResourceTypeGuid", SqlDbType.UniqueIdentifier).Value = BaseResourceTypeGuid;
            command.Parameters.Add("@MandatoryResourceTypes", SqlDbType.NVarChar, -1).Value = MandatoryResourceTypes;
            return Fill(dataTable, command).Rows.Count;
        }
    }

    public class AllEditableResourceAssociationsTableAdapter : BarcodeTableAdapter
    {
        /// <summary>
        /// The association types used by types derived from the base type and by the mandatory types.
        /// </summary>
        public int Fill(SyncProfileDataSet.AllEditableResourceAssociationsDataTable dataTable, string Culture, Guid EditableResourceAssociationTypeGuid, Guid BaseResourceTypeGuid, string MandatoryResourceTypes)
        {
            SqlCommand command = NewCommand("spBCESGetAllEditableResourceAssociations", CommandType.StoredProcedure);
            command.Parameters.Add("@Culture", SqlDbType.VarChar, 10).Value = Culture;
            command.Parameters.Add("@EditableResourceAssociationTypeGuid", SqlDbType.UniqueIdentifier).Value = EditableResourceAssociationTypeGuid;
            command.Parameters.Add("@BaseResourceTypeGuid", SqlDbType.UniqueIdentifier).Value = BaseResourceTypeGuid;
            command.Parameters.Add("@MandatoryResourceTypes", SqlDbType.NVarChar, -1).Value = MandatoryResourceTypes;
            return Fill(dataTable, command).Rows.Count;
        }
    }

    public class AllEditableResourceTypesTableAdapter : BarcodeTableAdapter
    {
        /// <summary>
        /// The resource types derived from the parent type.
        /// </summary>
        public int Fill(SyncProfileDataSet.AllEditableResourceTypesDataTable dataTable, Guid ParentResourceTypeGuid, string Culture)
        {
            SqlCommand command = NewCommand("spBCESGetAllEditableResourceTypes", CommandType.StoredProcedure);
            command.Parameters.Add("@ParentResourceTypeGuid", SqlDbType.UniqueIdentifier).Value = ParentResourceTypeGuid;
            command.Parameters.Add("@Culture", SqlDbType.VarChar, 10).Value = Culture;
            return Fill(dataTable, command).Rows.Count;
        }
    }
}

/*
 * Typed DataSet of resource type lookups: the resources of a type (flat, or as the tree a trustee
 * scope may see), the resource type keys, the base types of types, and the editable association
 * types and data classes of a type. Each adapter runs the product procedure named after its
 * table.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    [Serializable]
    public class ResourceTypeDataSet : DataSet
    {
        public ResourceTypeDataSet()
        {
            DataSetName = "ResourceTypeDataSet";
            Tables.Add(new ResourceTypeHeirachyItemDataTable());
            Tables.Add(new BarcodeAssetHierarchyTreeDataTable());
            Tables.Add(new ResourceTypeKeysListDataTable());
            Tables.Add(new ParentResourceTypeDataTable());
            Tables.Add(new EditableResourceAssociationsDataTable());
            Tables.Add(new EditableDataClassDataTable());
        }

        public ResourceTypeHeirachyItemDataTable ResourceTypeHeirachyItem
        {
            get { return (ResourceTypeHeirachyItemDataTable)Tables["ResourceTypeHeirachyItem"]; }
        }

        public BarcodeAssetHierarchyTreeDataTable BarcodeAssetHierarchyTree
        {
            get { return (BarcodeAssetHierarchyTreeDataTable)Tables["BarcodeAssetHierarchyTree"]; }
        }

        public ResourceTypeKeysListDataTable ResourceTypeKeysList
        {
            get { return (ResourceTypeKeysListDataTable)Tables["ResourceTypeKeysList"]; }
        }

        public ParentResourceTypeDataTable ParentResourceType
        {
            get { return (ParentResourceTypeDataTable)Tables["ParentResourceType"]; }
        }

        public EditableResourceAssociationsDataTable EditableResourceAssociations
        {
            get { return (EditableResourceAssociationsDataTable)Tables["EditableResourceAssociations"]; }
        }

        public EditableDataClassDataTable EditableDataClass
        {
            get { return (EditableDataClassDataTable)Tables["EditableDataClass"]; }
        }

        [Serializable]
        public class ResourceTypeHeirachyItemDataTable : BarcodeDataTable<ResourceTypeHeirachyItemRow>
        {
            public ResourceTypeHeirachyItemDataTable() : base("ResourceTypeHeirachyItem")
            {
                AddColumn("Guid", typeof(Guid), false);
                AddColumn("Name", typeof(string), true);
            }
        }

        public class ResourceTypeHeirachyItemRow : DataRow
        {
            internal ResourceTypeHeirachyItemRow(DataRowBuilder builder) : base(builder)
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

        [Serializable]
        public class BarcodeAssetHierarchyTreeDataTable : BarcodeDataTable<BarcodeAssetHierarchyTreeRow>
        {
            public BarcodeAssetHierarchyTreeDataTable() : base("BarcodeAssetHierarchyTree")
            {
                AddColumn("Guid", typeof(Guid), false);
                AddColumn("Name", typeof(string), true);
                AddColumn("ParentGuid", typeof(Guid), true);
            }
        }

        public class BarcodeAssetHierarchyTreeRow : DataRow
        {
            internal BarcodeAssetHierarchyTreeRow(DataRowBuilder builder) : base(builder)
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

            public Guid ParentGuid
            {
                get { return (Guid)this["ParentGuid"]; }
                set { this["ParentGuid"] = value; }
            }
        }

        [Serializable]
        public class ResourceTypeKeysListDataTable : BarcodeDataTable<ResourceTypeKeysListRow>
        {
            public ResourceTypeKeysListDataTable() : base("ResourceTypeKeysList")
            {
                AddColumn("Guid", typeof(Guid), false);
                AddColumn("Name", typeof(string), true);
                AddColumn("Types", typeof(string), true);
            }
        }

        public class ResourceTypeKeysListRow : DataRow
        {
            internal ResourceTypeKeysListRow(DataRowBuilder builder) : base(builder)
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

            public string Types
            {
                get { return (string)this["Types"]; }
                set { this["Types"] = value; }
            }
        }

        [Serializable]
        public class ParentResourceTypeDataTable : BarcodeDataTable<ParentResourceTypeRow>
        {
            public ParentResourceTypeDataTable() : base("ParentResourceType")
            {
                AddColumn("BaseResourceTypeGuid", typeof(Guid), false);
            }
        }

        public class ParentResourceTypeRow : DataRow
        {
            internal ParentResourceTypeRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid BaseResourceTypeGuid
            {
                get { return (Guid)this["BaseResourceTypeGuid"]; }
                set { this["BaseResourceTypeGuid"] = value; }
            }
        }

        [Serializable]
        public class EditableResourceAssociationsDataTable : BarcodeDataTable<EditableResourceAssociationsRow>
        {
            public EditableResourceAssociationsDataTable() : base("EditableResourceAssociations")
            {
                AddColumn("Guid", typeof(Guid), false);
            }
        }

        public class EditableResourceAssociationsRow : DataRow
        {
            internal EditableResourceAssociationsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid Guid
            {
                get { return (Guid)this["Guid"]; }
                set { this["Guid"] = value; }
            }
        }

        [Serializable]
        public class EditableDataClassDataTable : BarcodeDataTable<EditableDataClassRow>
        {
            public EditableDataClassDataTable() : base("EditableDataClass")
            {
                AddColumn("Guid", typeof(Guid), false);
            }
        }

        public class EditableDataClassRow : DataRow
        {
            internal EditableDataClassRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid Guid
            {
                get { return (Guid)this["Guid"]; }
                set { this["Guid"] = value; }
            }
        }
    }
}

namespace ValmeVel.Barcode.SMPIntegration.DAL.ResourceTypeDataSetTableAdapters
{
    public class ResourceTypeHeirachyItemTableAdapter : BarcodeTableAdapter
    {
        /// <summary>
        /// The resources of the type and of the types derived from it.
        /// </summary>
        public ResourceTypeDataSet.ResourceTypeHeirachyItemDataTable GetData(Guid ResourceTypeGuid, string Culture)
        {
            SqlCommand command = NewCommand("spBCESGetResourceTypeHeirachyItems", CommandType.StoredProcedure);
            command.Parameters.Add("@ResourceTypeGuid", SqlDbType.UniqueIdentifier).Value = ResourceTypeGuid;
            command.Parameters.Add("@Culture", SqlDbType.VarChar, 10).Value = Culture;
            return Fill(new ResourceTypeDataSet.ResourceTypeHeirachyItemDataTable(), command);
        }
    }

    public class BarcodeAssetHierarchyTreeTableAdapter : BarcodeTableAdapter
    {
        /// <summary>
        /// TrusteeScope is the comma separated trustee Guids whose resources may be shown.
        /// </summary>
        public ResourceTypeDataSet.BarcodeAssetHierarchyTreeDataTable GetData(Guid ResourceTypeGuid, string TrusteeScope, string Culture)
        {
            SqlCommand command = NewCommand("spBCESGetBarcodeAssetHierarchyTree", CommandType.StoredProcedure);
            command.Parameters.Add("@ResourceTypeGuid", SqlDbType.UniqueIdentifier).Value = ResourceTypeGuid;
            command.Parameters.Add("@TrusteeScope", SqlDbType.NVarChar, -1).Value = TrusteeScope;
            command.Parameters.Add("@Culture", SqlDbType.VarChar, 10).Value = Culture;
            return Fill(new ResourceTypeDataSet.BarcodeAssetHierarchyTreeDataTable(), command);
        }
    }

    public class ResourceTypeKeysListTableAdapter : BarcodeTableAdapter
    {
        /// <summary>
        /// Every resource type key, with the names of the types it applies to in Types.
        /// </summary>
        public ResourceTypeDataSet.ResourceTypeKeysListDataTable GetData(string Culture)
        {
            SqlCommand command = NewCommand("spBCESGetResourceTypeKeysList", CommandType.StoredProcedure);
            command.Parameters.Add("@Culture", SqlDbType.VarChar, 10).Value = Culture;
            return Fill(new ResourceTypeDataSet.ResourceTypeKeysListDataTable(), command);
        }
    }

    public class ParentResourceTypeTableAdapter : BarcodeTableAdapter
    {
        /// <summary>
        /// The base types of every type in the comma separated list.
        /// </summary>
        public ResourceTypeDataSet.ParentResourceTypeDataTable GetData(string ResourceTypeGuids)
        {
            SqlCommand command = NewCommand("spBCESGetParentResourceTypes", CommandType.StoredProcedure);
            command.Parameters.Add("@ResourceTypeGuids", SqlDbType.NVarChar, -1).Value = ResourceTypeGuids;
            return Fill(new ResourceTypeDataSet.ParentResourceTypeDataTable(), command);
        }
    }

    public class EditableResourceAssociationsTableAdapter : BarcodeTableAdapter
    {
        /// <summary>
        /// An empty AssociationGuids list means every editable association type of the resource type.
        /// </summary>
        public ResourceTypeDataSet.EditableResourceAssociationsDataTable GetData(string AssociationGuids, Guid ResourceTypeGuid, Guid EditableResourceAssociationTypeGuid)
        {
            SqlCommand command = NewCommand("spBCESGetEditableResourceAssociations", CommandType.StoredProcedure);
            command.Parameters.Add("@AssociationGuids", SqlDbType.NVarChar, -1).Value = AssociationGuids;
            command.Parameters.Add("@ResourceTypeGuid", SqlDbType.UniqueIdentifier).Value = ResourceTypeGuid;
            command.Parameters.Add("@EditableResourceAssociationTypeGuid", SqlDbType.UniqueIdentifier).Value = EditableResourceAssociationTypeGuid;
            return Fill(new ResourceTypeDataSet.EditableResourceAssociationsDataTable(), command);
        }
    }

    public class EditableDataClassTableAdapter : BarcodeTableAdapter
    {
        /// <summary>
        /// Every editable data class of the resource type.
        /// </summary>
        public ResourceTypeDataSet.EditableDataClassDataTable GetData(Guid EditableResourceDataClassGuid, Guid ResourceTypeGuid)
        {
            SqlCommand command = NewCommand("spBCESGetEditableDataClasses", CommandType.StoredProcedure);
            command.Parameters.Add("@DataClassGuids", SqlDbType.NVarChar, -1).Value = DBNull.Value;
            command.Parameters.Add("@EditableResourceDataClassGuid", SqlDbType.UniqueIdentifier).Value = EditableResourceDataClassGuid;
            command.Parameters.Add("@ResourceTypeGuid", SqlDbType.UniqueIdentifier).Value = ResourceTypeGuid;
            return Fill(new ResourceTypeDataSet.EditableDataClassDataTable(), command);
        }

        /// <summary>
        /// Only those of the comma separated data classes that are editable data classes of the type.
        /// </summary>
        public ResourceTypeDataSet.EditableDataClassDataTable GetDataByDataClass(string DataClassGuids, Guid EditableResourceDataClassGuid, Guid ResourceTypeGuid)
        {
            SqlCommand command = NewCommand("spBCESGetEditableDataClasses", CommandType.StoredProcedure);
            command.Parameters.Add("@DataClassGuids", SqlDbType.NVarChar, -1).Value = DataClassGuids;
            command.Parameters.Add("@EditableResourceDataClassGuid", SqlDbType.UniqueIdentifier).Value = EditableResourceDataClassGuid;
            command.Parameters.Add("@ResourceTypeGuid", SqlDbType.UniqueIdentifier).Value = ResourceTypeGuid;
            return Fill(new ResourceTypeDataSet.EditableDataClassDataTable(), command);
        }
    }
}

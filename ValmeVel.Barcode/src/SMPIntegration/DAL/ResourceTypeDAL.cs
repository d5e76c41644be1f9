/*
 * Static data-access methods that run typed table-adapter queries for resource types and hand back
 * either the adapter's data table or a set of Guids. Each method except GetAllParentResourceTypes
 * opens its own DatabaseContext, points the adapter at its connection and disposes the context
 * when done. GetAllParentResourceTypes borrows the caller's context instead, so it can run inside
 * a context the caller already holds. The methods that take Guid sets flatten them with
 * CommonUtilities.SetGuidToString before querying and collect one Guid column of the result rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brareza.NS.ContextManagement;
using ValmeVel.Barcode.SMPIntegration.DAL.ResourceTypeDataSetTableAdapters;
using Brareza.Resource.Constants;
using ValmeVel.Barcode.Common;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    public class ResourceTypeDAL
    {
        /// <summary>
        /// The culture check runs after the context is opened, so a rejected culture still disposes
        /// the context on the way out. GetData fills the table before the using block ends, so the
        /// returned rows no longer need the connection.
        /// </summary>
        public static ResourceTypeDataSet.ResourceTypeHeirachyItemDataTable GetResourceTypeHeirachyItems(Guid resourceTypeGuid, string culture)
        {

            using (DatabaseContext dc = DatabaseContext.GetContext())
            {
                ResourceUploadDAL.ValidateCulture(culture);
                ResourceTypeHeirachyItemTableAdapter ta = new ResourceTypeHeirachyItemTableAdapter();
                ta.Connection = dc.Connection;
                return ta.GetData(resourceTypeGuid, culture);
            }
        }

        /// <summary>
        /// Works like GetResourceTypeHeirachyItems, with trustee passed straight to the query as an
        /// extra filter.
        /// </summary>
        public static ResourceTypeDataSet.BarcodeAssetHierarchyTreeDataTable GetBarcodeAssetHierarchyTree(Guid resourceTypeGuid, string trustee, string culture)
        {

            using (DatabaseContext dc = DatabaseContext.GetContext())
            {
                ResourceUploadDAL.ValidateCulture(culture);
                BarcodeAssetHierarchyTreeTableAdapter ta = new BarcodeAssetHierarchyTreeTableAdapter();
                ta.Connection = dc.Connection;
                return ta.GetData(resourceTypeGuid, trustee, culture);
            }
        }

        public static ResourceTypeDataSet.ResourceTypeKeysListDataTable GetResourceTypeKeysList(string culture)
        {

            using (DatabaseContext dc = DatabaseContext.GetContext())
            {
                ResourceUploadDAL.ValidateCulture(culture);
                ResourceTypeKeysListTableAdapter ta = new ResourceTypeKeysListTableAdapter();
                ta.Connection = dc.Connection;
                return ta.GetData(culture);
            }
        }

        /// <summary>
        /// Uses the caller's connection and never disposes it. The caller keeps ownership of that
        /// context.
        /// </summary>
        public static Brareza.Common.Collections.Generic.Set<Guid> GetAllParentResourceTypes(Brareza.Database.IDatabaseContext context, Brareza.Common.Collections.Generic.Set<Guid> resourceTypeGuids)
        {
            var resultGuids = new Brareza.Common.Collections.Generic.Set<Guid>();
            // An empty input set skips the database entirely and returns an empty set. A null set
            // fails on Count here.
            if (resourceTypeGuids.Count > 0)
            {
                var guidCommaSeperated = CommonUtilities.SetGuidToString(resourceTypeGuids);
                ParentResourceTypeTableAdapter ta = new ParentResourceTypeTableAdapter();
                ta.Connection = context.Connection;
                ResourceTypeDataSet.ParentResourceTypeDataTable dataTable = ta.GetData(guidCommaSeperated);
                // Adds the BaseResourceTypeGuid of each row, not the input Guids themselves.
                resultGuids.AddRange(dataTable.Select(x => x.BaseResourceTypeGuid));
            }
            return resultGuids;
        }

        public static Brareza.Common.Collections.Generic.Set<Guid> GetEditableResourceAssociations(Guid resourceTypeGuid, Brareza.Common.Collections.Generic.Set<Guid> associations)
        {
            var dataTable = new Brareza.Common.Collections.Generic.Set<Guid>();
            // A null or empty associations set leaves this as an empty string, and the query still
            // runs with it. GetAllParentResourceTypes returns early in that case instead.
            var resultGuids = string.Empty;
            if (associations != null && associations.Count > 0)
                resultGuids = CommonUtilities.SetGuidToString(associations);
            using (DatabaseContext dc = DatabaseContext.GetContext())
            {
                EditableResourceAssociationsTableAdapter ta = new EditableResourceAssociationsTableAdapter();
                ta.Connection = dc.Connection; 
                ResourceTypeDataSet.EditableResourceAssociationsDataTable selected = ta.GetData(resultGuids, resourceTypeGuid, GeneralConstants.EditableResourceAssociationTypeGuid);
                dataTable.AddRange(selected.Select(x => x.Guid));
            }
            return dataTable;
        }

        public static Brareza.Common.Collections.Generic.Set<Guid> GetEditableDataClasses(Guid resourceTypeGuid, Brareza.Common.Collections.Generic.Set<Guid> dataClasses)
        {
            var dataTable = new Brareza.Common.Collections.Generic.Set<Guid>();

            var resultGuids = "";
            if (dataClasses != null && dataClasses.Count > 0)
            {
                resultGuids = CommonUtilities.SetGuidToString(dataClasses);
            }

            // Picks the query overload. With dataClasses null or empty, GetData filters only by
            // the editable data-class constant and the resource type. With, say, two data classes,
            // GetDataByDataClass also receives their joined string.
            bool isUpdated = resultGuids.Length > 0;

            using (DatabaseContext dc = DatabaseContext.GetContext())
            {
                EditableDataClassTableAdapter ta = new EditableDataClassTableAdapter();
                ta.Connection = dc.Connection;
                var selected = isUpdated ? ta.GetDataByDataClass(resultGuids,GeneralConstants.EditableResourceDataClassGuid, resourceTypeGuid) : ta.GetData(GeneralConstants.EditableResourceDataClassGuid, resourceTypeGuid);
                dataTable.AddRange(selected.Select(x => x.Guid));
            }
            return dataTable;
        }
    }
}

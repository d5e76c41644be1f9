/*
 * Fills typed sync-profile DataSet tables from the database. Each public loader clears its table
 * and creates a table adapter. It points the adapter at the current DatabaseContext connection,
 * then fills the table using the culture and fixed guids. The data-class and association loaders
 * also pass a comma-joined list of mandatory resource types. They then drop rows that the current
 * user cannot write, so callers get only rows they may edit.
 */
using System;
using System.Linq;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.Common;
using ValmeVel.Barcode.SMPIntegration.DAL.SyncProfileDataSetTableAdapters;
using Brareza.Resource.Constants;
using Brareza.NS.Security;

using System.Data;
using ResourceType = ValmeVel.Barcode.Base.SharedData.Guids.ResourceType;


namespace ValmeVel.Barcode.SMPIntegration.DAL
{
	public class SyncProfileDAL
	{
        public static void LoadResourceDetails(SyncProfileDataSet.ResourceDetailsDataTable table, Set<Guid> resourceGuids, string culture)
        {
            table.Clear();
            var csv = resourceGuids.SetGuidToString();

            ResourceDetailsTableAdapter ta = new ResourceDetailsTableAdapter();
            using (DatabaseContext ctx = DatabaseContext.GetContext())
            {
                // The adapter must use the context's connection, cast to SqlConnection, and fill
                // before the using block disposes the context; a non-SQL connection would throw
                // InvalidCastException here.
                ta.Connection = (System.Data.SqlClient.SqlConnection)ctx.Connection;
                ta.Fill(table, csv, culture);
            }
        }

		public static void LoadAllEditableResourceDataClasses(SyncProfileDataSet.AllEditableResourceDataClassesDataTable table, string culture)
		{
			table.Clear();
            
			AllEditableResourceDataClassesTableAdapter ta = new AllEditableResourceDataClassesTableAdapter();
			using (DatabaseContext ctx = DatabaseContext.GetContext())
			{
				ta.Connection = (System.Data.SqlClient.SqlConnection)ctx.Connection;
				ta.Fill(table, culture, GeneralConstants.EditableResourceDataClassGuid, GeneralConstants.constBaseResourceTypeGuid, GetMandatoryResourceTypes());
			}

			//check permission for each row
			RemoveItemsUserDoesNotHavePermissionFor(table, SecurityPermissionConstant.DataClassWrite);
		}

		public static void LoadAllEditableResourceAssociations(SyncProfileDataSet.AllEditableResourceAssociationsDataTable table, string culture)
		{
			table.Clear();

			AllEditableResourceAssociationsTableAdapter ta = new AllEditableResourceAssociationsTableAdapter();
			using (DatabaseContext ctx = DatabaseContext.GetContext())
			{
				ta.Connection = (System.Data.SqlClient.SqlConnection)ctx.Connection;
				ta.Fill(table, culture, GeneralConstants.EditableResourceAssociationTypeGuid, GeneralConstants.constBaseResourceTypeGuid, GetMandatoryResourceTypes());
			}

			//check permission for each row
			RemoveItemsUserDoesNotHavePermissionFor(table, SecurityPermissionConstant.ResourceAssociationWrite);
		}

		public static void GetAllEditableResourceTypes(SyncProfileDataSet.AllEditableResourceTypesDataTable table, string culture)
		{
			table.Clear();

			AllEditableResourceTypesTableAdapter ta = new AllEditableResourceTypesTableAdapter();
			using (DatabaseContext ctx = DatabaseContext.GetContext())
			{
				ta.Connection = (System.Data.SqlClient.SqlConnection)ctx.Connection;
				// Only the asset resource type guid is passed, and unlike the other loaders no
				// permission pruning follows.
				ta.Fill(table, ResourceType.Asset,culture);
			}
		}
		

		private static string GetMandatoryResourceTypes()
		{
			string separator = ",";

			// With guids A, B, C and D this yields "A,B,C,D", with no spaces.
			var strGuidRS = new string[] { ResourceType.User.ToString(), ResourceType.CostCenter.ToString(), ResourceType.Department.ToString(), ResourceType.Location.ToString() };

			return string.Join(separator, strGuidRS);
		}

		private static void RemoveItemsUserDoesNotHavePermissionFor(DataTable table, Guid permission)
		{
			// Each row's "Guid" column is checked with SecurityCache.Demand for the given
			// permission, and rows where it returns false are marked deleted.
			foreach (DataRow row in table.Rows.Cast<DataRow>().Where(row => !SecurityCache.Demand((Guid)row["Guid"], permission)))
				row.Delete();

			// Accepting changes removes the rows marked deleted and leaves no pending edits in the
			// table.
			table.AcceptChanges();
		}
    }
}

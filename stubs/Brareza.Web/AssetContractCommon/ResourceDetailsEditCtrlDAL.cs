/*
 * Stands in for the asset solution's edit form data access
 * (Brareza.AssetContractCommon.DataAccessLayer.ResourceDetailsEditCtrlDAL): the data classes a
 * resource type must fill in (foreign keys, item references, not-null columns), read from the
 * platform database by its stored procedures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
    public class MandatoryDataClassRow
    {
        public Guid dataclassguid;
        public string Name;
    }

    public class ResourceDetailsEditCtrlDAL
    {
        public List<MandatoryDataClassRow> spCMDB_GetDataClassForeignKeys(Guid resourceTypeGuid)
        {
            return Read("spCMDB_GetDataClassForeignKeys", resourceTypeGuid);
        }

        public List<MandatoryDataClassRow> spCMDB_GetDataClassItemReference(Guid resourceTypeGuid)
        {
            return Read("spCMDB_GetDataClassItemReference", resourceTypeGuid);
        }

        public List<MandatoryDataClassRow> spCMDB_GetResourceTypeDataClassWithNotNullColumns(Guid resourceTypeGuid)
        {
            return Read("spCMDB_GetResourceTypeDataClassWithNotNullColumns", resourceTypeGuid);
        }

        private static List<MandatoryDataClassRow> Read(string procedure, Guid resourceTypeGuid)
        {
            var rows = new List<MandatoryDataClassRow>();
            using (DatabaseContext context = DatabaseContext.GetContext())
            using (var command = (SqlCommand)context.CreateCommand(procedure))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@ResourceTypeGuid", SqlDbType.UniqueIdentifier).Value = resourceTypeGuid;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        rows.Add(new MandatoryDataClassRow { dataclassguid = reader.GetGuid(0), Name = reader.GetString(1) });
                }
            }
            return rows;
        }
    }
}

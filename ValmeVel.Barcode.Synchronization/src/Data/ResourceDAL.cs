/*
 * Reads the platform's resource associations for the synchronization: the children of one
 * association type for a comma separated list of parent resources, as rows of ResourceGuid,
 * AssociationTypeGuid and ChildResourceGuid (GenerateResourceXMLHelper keeps one such table per
 * association type).
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;

namespace ValmeVel.Barcode.Data
{
    public static class ResourceDAL
    {
        private const string SelectAssociations =
            "SELECT a.ParentResourceGuid AS ResourceGuid, a.ResourceAssociationTypeGuid AS AssociationTypeGuid, a.ChildResourceGuid " +
            "FROM dbo.ResourceAssociation a JOIN {0} r ON r.Guid = a.ParentResourceGuid " +
            "WHERE a.ResourceAssociationTypeGuid = @AssociationTypeGuid " +
            "ORDER BY a.ParentResourceGuid, a.ChildResourceGuid";

        /// <summary>
        /// A large list (over a thousand resources) is split once into a keyed temporary table that
        /// the association rows are joined to; a smaller one is joined as it is split.
        /// </summary>
        public static DataTable GetAssocations(string resourceList, bool isLargeResourceList, Guid associationTypeGuid, DatabaseContext context)
        {
            string sql = isLargeResourceList
                ? "CREATE TABLE #BCESResources (Guid uniqueidentifier NOT NULL PRIMARY KEY); " +
                  "INSERT INTO #BCESResources SELECT Guid FROM dbo.fnBCESGuidList(@ResourceGuids); " +
                  string.Format(SelectAssociations, "#BCESResources") + "; DROP TABLE #BCESResources"
                : string.Format(SelectAssociations, "dbo.fnBCESGuidList(@ResourceGuids)");

            var associations = new DataTable("Associations");
            using (var command = (SqlCommand)context.CreateCommand(sql))
            {
                command.CommandType = CommandType.Text;
                command.Parameters.Add("@ResourceGuids", SqlDbType.NVarChar, -1).Value = resourceList;
                command.Parameters.Add("@AssociationTypeGuid", SqlDbType.UniqueIdentifier).Value = associationTypeGuid;
                using (var adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(associations);
                }
            }
            return associations;
        }
    }
}

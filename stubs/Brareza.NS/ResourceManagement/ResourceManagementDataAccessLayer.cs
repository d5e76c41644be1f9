/*
 * Stands in for the platform's resource management data access
 * (Brareza.NS.ResourceManagement.DataAccessLayer.ResourceManagementDataAccessLayer): the resource
 * type hierarchy (Guid, Name, ImageUrl, ParentGuid), read from the platform database by its stored
 * procedure.
 */
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.ResourceManagement.DataAccessLayer
{
    public class ResourceManagementDataAccessLayer
    {
        public DataTable spGetResourceTypeHierarchy()
        {
            var table = new DataTable();
            using (DatabaseContext context = DatabaseContext.GetContext())
            using (var command = (SqlCommand)context.CreateCommand("spGetResourceTypeHierarchy"))
            {
                command.CommandType = CommandType.StoredProcedure;
                new SqlDataAdapter(command).Fill(table);
            }
            return table;
        }
    }
}

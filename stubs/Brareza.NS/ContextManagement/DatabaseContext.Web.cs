/*
 * Stands in for the platform database context's data adapters
 * (Brareza.NS.ContextManagement.DatabaseContext): an adapter filling from one of its commands.
 */
using System.Data;
using System.Data.SqlClient;

namespace Brareza.NS.ContextManagement
{
    public partial class DatabaseContext
    {
        public IDbDataAdapter CreateDataAdapter(IDbCommand command)
        {
            return new SqlDataAdapter((SqlCommand)command);
        }
    }
}

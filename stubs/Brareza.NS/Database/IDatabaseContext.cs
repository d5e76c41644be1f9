/*
 * Stands in for the platform's database context contract (Brareza.Database.IDatabaseContext).
 */
using System.Data;
using System.Data.SqlClient;

namespace Brareza.Database
{
    public interface IDatabaseContext
    {
        SqlConnection Connection { get; }

        IDbCommand CreateCommand(string commandText);
    }
}

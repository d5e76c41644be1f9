/*
 * Stands in for the platform's database context contract (Brareza.Database.IDatabaseContext).
 */
using System.Data;

namespace Brareza.Database
{
    public interface IDatabaseContext
    {
        IDbCommand CreateCommand(string commandText);
    }
}

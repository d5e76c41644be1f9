/*
 * Stand-in for System.Data.SqlServerCe.SqlCeDataAdapter (SQL Server Compact): fills DataTables and
 * DataSets from a SqlCeCommand through the framework's DbDataAdapter, which opens a closed
 * connection for the query and closes it again.
 */
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            this.SelectCommand = selectCommand;
        }

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
            : this(new SqlCeCommand(selectCommandText, selectConnection))
        {
        }
    }
}

/*
 * Stand-in for System.Data.SqlServerCe.SqlCeEngine (SQL Server Compact), with the one task the
 * client asks of it: Upgrade, called when a database file will not open in the current format.
 * SQLite opens every version of its own format, so a file it can read needs no upgrade; a file
 * that is no SQLite database cannot be upgraded and raises SqlCeInvalidDatabaseFormatException.
 */
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string m_connectionString;

        public SqlCeEngine(string connectionString)
        {
            m_connectionString = connectionString;
        }

        public void Upgrade()
        {
            string dataSource = SqlCeConnection.GetKeyword(m_connectionString, "Data Source") ?? string.Empty;
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = SqlCeConnection.FilePath(dataSource);
            builder.FailIfMissing = true;
            using (SqliteConnection connection = new SqliteConnection(builder.ConnectionString))
            {
                try
                {
                    connection.Open();
                    using (SqliteCommand command = new SqliteCommand("PRAGMA schema_version", connection))
                    {
                        command.ExecuteScalar();
                    }
                }
                catch (SqliteException ex)
                {
                    throw SqlCeException.From(ex);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}

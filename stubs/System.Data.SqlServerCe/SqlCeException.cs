/*
 * Stand-in for System.Data.SqlServerCe.SqlCeException and SqlCeInvalidDatabaseFormatException
 * (SQL Server Compact). SQLite errors are raised as these, with the Compact NativeError for the
 * cases the client tells apart: 25016 for a duplicate value in a unique index or primary key, and
 * SqlCeInvalidDatabaseFormatException for a file that is no database of this engine. Other errors
 * carry SQLite's message and error code.
 */
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        private readonly int m_nativeError;

        internal SqlCeException(string message, int nativeError, Exception innerException)
            : base(message, innerException)
        {
            m_nativeError = nativeError;
        }

        public int NativeError
        {
            get { return m_nativeError; }
        }

        internal static SqlCeException From(SqliteException ex)
        {
            if (ex.ErrorCode == SQLiteErrorCode.NotADatabase)
                return new SqlCeInvalidDatabaseFormatException("The database file is not in a format this engine can open. " + ex.Message, ex);
            if (ex.ErrorCode == SQLiteErrorCode.Constraint && (ex.Message.Contains("UNIQUE") || ex.Message.Contains("PRIMARY KEY")))
                return new SqlCeException("A duplicate value cannot be inserted into a unique index. " + ex.Message, 25016, ex);
            return new SqlCeException(ex.Message, (int)ex.ErrorCode, ex);
        }
    }

    public class SqlCeInvalidDatabaseFormatException : SqlCeException
    {
        internal SqlCeInvalidDatabaseFormatException(string message, Exception innerException)
            : base(message, 25017, innerException)
        {
        }
    }
}

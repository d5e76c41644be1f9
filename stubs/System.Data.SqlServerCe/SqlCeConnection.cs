/*
 * Stand-in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact). The database file
 * named by the Compact connection string is opened as an SQLite database through Mono.Data.Sqlite,
 * with GUIDs stored as lower-case text. The Compact keywords that SqlDbHelper writes are mapped onto
 * SQLite's settings: Mode 'Read Only' and 'Exclusive', Default Lock Timeout (busy timeout), Max
 * Database Size (page count) and Max Buffer Size (cache size). Data Source keeps the path as given;
 * backslashes are read as folder separators when the file is opened. All work on one connection
 * is serialised on SyncRoot, since the client shares one connection between its sync threads.
 */
using System.Data.Common;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string m_connectionString = string.Empty;
        private string m_dataSource = string.Empty;
        private SqliteConnection m_connection;
        private readonly object m_syncRoot = new object();

        // Updatable result sets insert inside one implicit transaction, committed when the last
        // of them is closed, as SQL Compact keeps every row inserted before a failure.
        private SqliteTransaction m_resultSetTransaction;
        private int m_resultSetCount;

        static SqlCeConnection()
        {
            SqliteFunction.RegisterFunction(typeof(SqlCeNewId));
        }

        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return m_connectionString; }
            set
            {
                if (m_connection != null)
                    throw new InvalidOperationException("The connection string cannot be changed while the connection is open.");
                m_connectionString = value ?? string.Empty;
                m_dataSource = GetKeyword(m_connectionString, "Data Source") ?? string.Empty;
            }
        }

        public override string Database
        {
            get { return m_dataSource; }
        }

        public override string DataSource
        {
            get { return m_dataSource; }
        }

        /// <summary>
        /// This stub reports the SQLite library's version. SQL Server Compact reports its own
        /// engine version here.
        /// </summary>
        public override string ServerVersion
        {
            get { return SqliteConnection.SQLiteVersion; }
        }

        public override ConnectionState State
        {
            get { return m_connection == null ? ConnectionState.Closed : m_connection.State; }
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("ChangeDatabase is not supported by SQL Server Compact.");
        }

        public override void Open()
        {
            if (m_connection != null)
                throw new InvalidOperationException("The connection is already open.");

            string path = FilePath(m_dataSource);
            // Only Read Only and Exclusive change how the file is opened here. Shared Read, which
            // SQL Server Compact also accepts, opens read-write like the default.
            string mode = GetKeyword(m_connectionString, "Mode") ?? "Read Write";
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = path;
            builder.Version = 3;
            builder.BinaryGUID = false;
            builder.FailIfMissing = true;
            builder.ReadOnly = string.Equals(mode, "Read Only", StringComparison.OrdinalIgnoreCase);
            string lockTimeout = GetKeyword(m_connectionString, "Default Lock Timeout");
            // SQL Server Compact counts this timeout in milliseconds. SQLite's busy timeout is set
            // here in whole seconds, rounded up, so 1500 gives 2 and 0 gives 0.
            if (lockTimeout != null)
                builder.DefaultTimeout = (int.Parse(lockTimeout, CultureInfo.InvariantCulture) + 999) / 1000;

            SqliteConnection connection = new SqliteConnection(builder.ConnectionString);
            try
            {
                connection.Open();
                // SQLite reads the file lazily; the first statement finds a file that is no
                // database. Sizes are turned into pages and a cache size in kilobytes.
                long pageSize = Convert.ToInt64(Pragma(connection, "PRAGMA page_size"));
                string maxSize = GetKeyword(m_connectionString, "Max Database Size");
                if (maxSize != null)
                    Pragma(connection, "PRAGMA max_page_count = " + long.Parse(maxSize, CultureInfo.InvariantCulture) * 1024 * 1024 / pageSize);
                string maxBuffer = GetKeyword(m_connectionString, "Max Buffer Size");
                if (maxBuffer != null)
                    Pragma(connection, "PRAGMA cache_size = -" + int.Parse(maxBuffer, CultureInfo.InvariantCulture));
                if (string.Equals(mode, "Exclusive", StringComparison.OrdinalIgnoreCase))
                    Pragma(connection, "PRAGMA locking_mode = EXCLUSIVE");
            }
            catch (SqliteException ex)
            {
                connection.Dispose();
                if (ex.ErrorCode == SQLiteErrorCode.CantOpen)
                {
                    string folder = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                        throw new SqlCeException("The path is not valid. Check the directory for the database. [ Path = " + m_dataSource + " ]", 25009, ex);
                    throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + m_dataSource + " ]", 25046, ex);
                }
                throw SqlCeException.From(ex);
            }
            m_connection = connection;
        }

        public override void Close()
        {
            lock (m_syncRoot)
            {
                if (m_connection == null)
                    return;
                if (m_resultSetTransaction != null)
                {
                    m_resultSetTransaction.Commit();
                    m_resultSetTransaction = null;
                    m_resultSetCount = 0;
                }
                m_connection.Dispose();
                m_connection = null;
            }
        }

        public new SqlCeTransaction BeginTransaction()
        {
            return this.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// The isolation level reaches only SqlCeTransaction, and the SQLite transaction is begun
        /// without it. SQL Server Compact runs the transaction at the level asked for.
        /// </summary>
        public new SqlCeTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            lock (m_syncRoot)
            {
                try
                {
                    return new SqlCeTransaction(this, this.Inner.BeginTransaction(), isolationLevel);
                }
                catch (SqliteException ex)
                {
                    throw SqlCeException.From(ex);
                }
            }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return this.BeginTransaction(isolationLevel);
        }

        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(null, this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return this.CreateCommand();
        }

        internal object SyncRoot
        {
            get { return m_syncRoot; }
        }

        internal SqliteConnection Inner
        {
            get
            {
                if (m_connection == null)
                    throw new InvalidOperationException("The connection is not open.");
                return m_connection;
            }
        }

        internal void EnterResultSet()
        {
            lock (m_syncRoot)
            {
                if (m_resultSetCount++ == 0)
                    m_resultSetTransaction = this.Inner.BeginTransaction();
            }
        }

        internal void LeaveResultSet()
        {
            lock (m_syncRoot)
            {
                if (m_resultSetCount > 0 && --m_resultSetCount == 0 && m_resultSetTransaction != null)
                {
                    m_resultSetTransaction.Commit();
                    m_resultSetTransaction = null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.Close();
            base.Dispose(disposing);
        }

        // A Compact path such as '\Data\Shop.sdf' names the same file as /Data/Shop.sdf here.
        internal static string FilePath(string dataSource)
        {
            return dataSource.Replace('\\', '/');
        }

        internal static string GetKeyword(string connectionString, string keyword)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            object value;
            return builder.TryGetValue(keyword, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        private static object Pragma(SqliteConnection connection, string text)
        {
            using (SqliteCommand command = new SqliteCommand(text, connection))
            {
                return command.ExecuteScalar();
            }
        }
    }
}

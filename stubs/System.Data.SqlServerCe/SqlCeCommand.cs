/*
 * Stand-in for System.Data.SqlServerCe.SqlCeCommand (SQL Server Compact). The command text is
 * turned into SQLite's dialect (SqlCeDialect) and run on the connection's SQLite database with the
 * command's parameters bound, under the connection's lock. A TableDirect command names a table:
 * it reads the whole table, and ExecuteResultSet gives the table's result set (updatable when
 * asked for). SQLite errors are raised as SqlCeException.
 */
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private string m_commandText = string.Empty;
        private CommandType m_commandType = CommandType.Text;
        private SqlCeConnection m_connection;
        private SqlCeTransaction m_transaction;
        private readonly SqlCeParameterCollection m_parameters = new SqlCeParameterCollection();

        public SqlCeCommand()
        {
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            this.CommandText = commandText;
            m_connection = connection;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
            : this(commandText, connection)
        {
            m_transaction = transaction;
        }

        public override string CommandText
        {
            get { return m_commandText; }
            set { m_commandText = value ?? string.Empty; }
        }

        public override CommandType CommandType
        {
            get { return m_commandType; }
            set { m_commandType = value; }
        }

        public override int CommandTimeout { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeConnection Connection
        {
            get { return m_connection; }
            set { m_connection = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return m_connection; }
            set { m_connection = (SqlCeConnection)value; }
        }

        public new SqlCeTransaction Transaction
        {
            get { return m_transaction; }
            set { m_transaction = value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return m_transaction; }
            set { m_transaction = (SqlCeTransaction)value; }
        }

        public new SqlCeParameterCollection Parameters
        {
            get { return m_parameters; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return m_parameters; }
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlCeParameter();
        }

        public new SqlCeParameter CreateParameter()
        {
            return new SqlCeParameter();
        }

        public override void Cancel()
        {
        }

        /// <summary>
        /// SQLite compiles the statement each time it runs, so there is nothing to do beforehand.
        /// </summary>
        public override void Prepare()
        {
            this.CheckConnection();
        }

        public override int ExecuteNonQuery()
        {
            return this.Run(command => command.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            using (SqlCeDataReader reader = this.ExecuteReader(CommandBehavior.SingleRow))
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        public new SqlCeDataReader ExecuteReader()
        {
            return this.ExecuteReader(CommandBehavior.Default);
        }

        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            return this.Run(command => new SqlCeDataReader(m_connection, command, behavior));
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return this.ExecuteReader(behavior);
        }

        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            if (m_commandType == CommandType.TableDirect)
            {
                this.CheckConnection();
                try
                {
                    return new SqlCeResultSet(m_connection, m_commandText, options);
                }
                catch (SqliteException ex)
                {
                    throw SqlCeException.From(ex);
                }
            }
            // Only a TableDirect command gives an updatable result set in this stub. SQL Server
            // Compact can also make the result set of a query over a single table updatable.
            if ((options & ResultSetOptions.Updatable) != 0)
                throw new NotSupportedException("Only a TableDirect result set is updatable here.");
            return this.Run(command => new SqlCeResultSet(m_connection, command, options));
        }

        private void CheckConnection()
        {
            if (m_connection == null || m_connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The command needs an open connection.");
        }

        private T Run<T>(Func<SqliteCommand, T> action)
        {
            this.CheckConnection();
            lock (m_connection.SyncRoot)
            {
                string text = m_commandType == CommandType.TableDirect
                    ? "SELECT * FROM [" + m_commandText.Replace("]", "]]") + "]"
                    : SqlCeDialect.Translate(m_commandText);
                using (SqliteCommand command = new SqliteCommand(text, m_connection.Inner))
                {
                    if (m_transaction != null && m_transaction.Inner != null)
                        command.Transaction = m_transaction.Inner;
                    foreach (SqlCeParameter parameter in m_parameters)
                        command.Parameters.AddWithValue(parameter.SqliteName, parameter.SqliteValue);
                    try
                    {
                        return action(command);
                    }
                    catch (SqliteException ex)
                    {
                        throw SqlCeException.From(ex);
                    }
                }
            }
        }
    }
}

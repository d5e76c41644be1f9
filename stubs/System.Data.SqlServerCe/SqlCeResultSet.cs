/*
 * Stand-in for System.Data.SqlServerCe.SqlCeResultSet, ResultSetOptions, ResultSetView and
 * SqlCeUpdatableRecord (SQL Server Compact). A result set is a reader whose rows stay in memory,
 * so it can be scrolled (ReadAbsolute) and counted (ResultSetView) after its command is disposed.
 * An updatable result set of a TableDirect command is the table itself: CreateRecord gives a
 * record with the table's columns in their order, and Insert writes the values set on it as a
 * new row. The inserts of the open updatable result sets of a connection share one transaction,
 * committed when the last of them is closed. SqlCeUpdatableRecord is disposable here, as the
 * client uses it in using blocks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [Flags]
    public enum ResultSetOptions
    {
        None = 0,
        Updatable = 1,
        Scrollable = 2,
        Sensitive = 4,
        Insensitive = 8
    }

    public class SqlCeResultSet : SqlCeDataReader
    {
        private readonly string m_tableName;
        private readonly bool m_updatable;
        private readonly List<string> m_columns = new List<string>();

        internal SqlCeResultSet(SqlCeConnection connection, SqliteCommand command, ResultSetOptions options)
            : base(connection, command, CommandBehavior.Default)
        {
        }

        // The result set of a TableDirect command on tableName.
        internal SqlCeResultSet(SqlCeConnection connection, string tableName, ResultSetOptions options)
            : base(connection, null, CommandBehavior.Default)
        {
            m_tableName = tableName;
            m_updatable = (options & ResultSetOptions.Updatable) != 0;
            lock (connection.SyncRoot)
            {
                using (SqliteCommand command = new SqliteCommand("PRAGMA table_info(" + Quote(tableName) + ")", connection.Inner))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        m_columns.Add(Convert.ToString(reader["name"]));
                }
                if (m_columns.Count == 0)
                    throw new SqlCeException("The specified table does not exist. [ " + tableName + " ]", 25046, null);
                if (m_updatable)
                    connection.EnterResultSet();
            }
        }

        internal override void LoadRows()
        {
            lock (this.Connection.SyncRoot)
            {
                using (SqliteCommand command = new SqliteCommand("SELECT * FROM " + Quote(m_tableName), this.Connection.Inner))
                {
                    this.Load(command, CommandBehavior.Default);
                }
            }
        }

        /// <summary>
        /// Moves to the row at position (from 0); false when there is no such row.
        /// </summary>
        public bool ReadAbsolute(int position)
        {
            if (position < 0 || position >= this.Rows.Count)
            {
                this.Position = this.Rows.Count;
                return false;
            }
            this.Position = position;
            return true;
        }

        public ResultSetView ResultSetView
        {
            get { return new ResultSetView(this.Rows); }
        }

        public SqlCeUpdatableRecord CreateRecord()
        {
            if (!m_updatable)
                throw new InvalidOperationException("The result set is not updatable.");
            return new SqlCeUpdatableRecord(m_columns.Count);
        }

        public void Insert(SqlCeUpdatableRecord record)
        {
            if (!m_updatable)
                throw new InvalidOperationException("The result set is not updatable.");
            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();
            lock (this.Connection.SyncRoot)
            {
                using (SqliteCommand command = new SqliteCommand(this.Connection.Inner))
                {
                    for (int i = 0; i < m_columns.Count; i++)
                    {
                        if (!record.IsSet(i))
                            continue;
                        names.Append(names.Length > 0 ? ", " : "").Append(Quote(m_columns[i]));
                        values.Append(values.Length > 0 ? ", " : "").Append("@p").Append(i);
                        command.Parameters.AddWithValue("@p" + i, SqlCeParameter.ToSqlite(record[i]));
                    }
                    command.CommandText = names.Length == 0 ? "INSERT INTO " + Quote(m_tableName) + " DEFAULT VALUES"
                        : "INSERT INTO " + Quote(m_tableName) + " (" + names + ") VALUES (" + values + ")";
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (SqliteException ex)
                    {
                        throw SqlCeException.From(ex);
                    }
                }
            }
        }

        public override void Close()
        {
            if (!this.IsClosed && m_updatable)
                this.Connection.LeaveResultSet();
            base.Close();
        }

        private static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }

    public sealed class ResultSetView : ICollection
    {
        private readonly List<object[]> m_rows;

        internal ResultSetView(List<object[]> rows)
        {
            m_rows = rows;
        }

        public int Count
        {
            get { return m_rows.Count; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)m_rows).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return m_rows; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_rows.GetEnumerator();
        }
    }

    public sealed class SqlCeUpdatableRecord : IDisposable
    {
        private readonly object[] m_values;
        private readonly bool[] m_set;

        internal SqlCeUpdatableRecord(int fieldCount)
        {
            m_values = new object[fieldCount];
            m_set = new bool[fieldCount];
        }

        internal object this[int ordinal]
        {
            get { return m_values[ordinal]; }
        }

        internal bool IsSet(int ordinal)
        {
            return m_set[ordinal];
        }

        public void SetValue(int ordinal, object value)
        {
            m_values[ordinal] = value;
            m_set[ordinal] = true;
        }

        public void SetGuid(int ordinal, Guid value)
        {
            this.SetValue(ordinal, value);
        }

        public void SetString(int ordinal, string value)
        {
            this.SetValue(ordinal, value);
        }

        public void Dispose()
        {
        }
    }
}

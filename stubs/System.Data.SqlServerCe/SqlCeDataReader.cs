/*
 * Stand-in for System.Data.SqlServerCe.SqlCeDataReader (SQL Server Compact). The rows of the
 * query are read from SQLite at once, under the connection's lock, and then served from memory,
 * so a reader may stay open while other commands run on the connection. Columns keep the types
 * their declared column types give. A computed column has no declared type in SQLite, so its
 * values are given the type SQL Compact would give them: whole numbers (COUNT, SUM, literals) as
 * Int32 where they fit, GUID text (as from coalesce(Id, 0x0)) as Guid.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Serves a buffered result as a list of object arrays beside parallel arrays of column names,
    /// declared type names and CLR types; Load fills them and retypes the columns whose declared
    /// type is empty. A cursor position that starts at -1 is shared by Read, which stops advancing
    /// one past the last row, and by the value getters, which throw unless the reader is open and
    /// the position points at a row. Most typed getters pass the stored value through Convert
    /// instead of casting it. Close closes the connection only when CloseConnection was asked for.
    /// </summary>
    public class SqlCeDataReader : DbDataReader
    {
        private readonly SqlCeConnection m_connection;
        private readonly bool m_closeConnection;
        private string[] m_names = new string[0];
        private string[] m_typeNames = new string[0];
        private Type[] m_types = new Type[0];
        private List<object[]> m_rows;
        private int m_recordsAffected = -1;
        private int m_position = -1;
        private bool m_closed;

        internal SqlCeDataReader(SqlCeConnection connection, SqliteCommand command, CommandBehavior behavior)
        {
            m_connection = connection;
            m_closeConnection = (behavior & CommandBehavior.CloseConnection) != 0;
            if (command != null)
                this.Load(command, behavior);
        }

        // Reads the columns and rows of the command; the table of a TableDirect result set is
        // read the first time its rows are asked for.
        internal void Load(SqliteCommand command, CommandBehavior behavior)
        {
            using (SqliteDataReader reader = command.ExecuteReader(behavior & ~CommandBehavior.CloseConnection))
            {
                int count = reader.FieldCount;
                m_names = new string[count];
                m_typeNames = new string[count];
                m_types = new Type[count];
                for (int i = 0; i < count; i++)
                {
                    m_names[i] = reader.GetName(i);
                    m_typeNames[i] = reader.GetDataTypeName(i);
                    m_types[i] = reader.GetFieldType(i);
                }
                m_rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] row = new object[count];
                    reader.GetValues(row);
                    m_rows.Add(row);
                    if ((behavior & CommandBehavior.SingleRow) != 0)
                        break;
                }
                m_recordsAffected = reader.RecordsAffected;
            }
            for (int i = 0; i < m_names.Length; i++)
            {
                if (string.IsNullOrEmpty(m_typeNames[i]))
                    this.TypeComputedColumn(i);
            }
        }

        private void TypeComputedColumn(int ordinal)
        {
            bool allInt32 = true, allGuid = true, any = false;
            foreach (object[] row in m_rows)
            {
                object value = row[ordinal];
                if (value is DBNull)
                    continue;
                any = true;
                allInt32 &= value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue;
                Guid guid;
                allGuid &= (value is string && ((string)value).Length == 36 && Guid.TryParse((string)value, out guid))
                    || (value is byte[] && ((byte[])value).Length == 16);
            }
            if (!any)
                return;
            if (allInt32)
                m_types[ordinal] = typeof(int);
            else if (allGuid)
                m_types[ordinal] = typeof(Guid);
            else
                return;
            foreach (object[] row in m_rows)
            {
                object value = row[ordinal];
                if (!(value is DBNull))
                    row[ordinal] = allInt32 ? (object)(int)(long)value : value is byte[] ? new Guid((byte[])value) : new Guid((string)value);
            }
        }

        internal List<object[]> Rows
        {
            get
            {
                if (m_rows == null)
                    this.LoadRows();
                return m_rows;
            }
        }

        internal virtual void LoadRows()
        {
            m_rows = new List<object[]>();
        }

        internal SqlCeConnection Connection
        {
            get { return m_connection; }
        }

        internal int Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        private object[] Current
        {
            get
            {
                if (m_closed)
                    throw new InvalidOperationException("The reader is closed.");
                if (m_position < 0 || m_position >= this.Rows.Count)
                    throw new InvalidOperationException("No data exists for the row/column.");
                return this.Rows[m_position];
            }
        }

        public override bool Read()
        {
            if (m_closed)
                throw new InvalidOperationException("The reader is closed.");
            if (m_position < this.Rows.Count)
                m_position++;
            return m_position < this.Rows.Count;
        }

        public override void Close()
        {
            if (m_closed)
                return;
            m_closed = true;
            if (m_closeConnection && m_connection != null)
                m_connection.Close();
        }

        public override bool IsClosed
        {
            get { return m_closed; }
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override int FieldCount
        {
            get { return m_names.Length; }
        }

        public override bool HasRows
        {
            get { return this.Rows.Count > 0; }
        }

        public override int RecordsAffected
        {
            get { return m_recordsAffected; }
        }

        public override bool NextResult()
        {
            return false;
        }

        public override object this[int ordinal]
        {
            get { return this.GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return this.GetValue(this.GetOrdinal(name)); }
        }

        public override string GetName(int ordinal)
        {
            return m_names[ordinal];
        }

        public override int GetOrdinal(string name)
        {
            int ordinal = Array.FindIndex(m_names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (ordinal < 0)
                throw new IndexOutOfRangeException(name);
            return ordinal;
        }

        public override string GetDataTypeName(int ordinal)
        {
            return m_typeNames[ordinal];
        }

        public override Type GetFieldType(int ordinal)
        {
            return m_types[ordinal];
        }

        public override object GetValue(int ordinal)
        {
            return this.Current[ordinal];
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, this.FieldCount);
            Array.Copy(this.Current, values, count);
            return count;
        }

        public override bool IsDBNull(int ordinal)
        {
            return this.GetValue(ordinal) is DBNull;
        }

        public override bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(this.GetValue(ordinal));
        }

        public override byte GetByte(int ordinal)
        {
            return Convert.ToByte(this.GetValue(ordinal));
        }

        public override short GetInt16(int ordinal)
        {
            return Convert.ToInt16(this.GetValue(ordinal));
        }

        public override int GetInt32(int ordinal)
        {
            return Convert.ToInt32(this.GetValue(ordinal));
        }

        public override long GetInt64(int ordinal)
        {
            return Convert.ToInt64(this.GetValue(ordinal));
        }

        public override float GetFloat(int ordinal)
        {
            return Convert.ToSingle(this.GetValue(ordinal));
        }

        public override double GetDouble(int ordinal)
        {
            return Convert.ToDouble(this.GetValue(ordinal));
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(this.GetValue(ordinal));
        }

        public override DateTime GetDateTime(int ordinal)
        {
            return Convert.ToDateTime(this.GetValue(ordinal));
        }

        public override string GetString(int ordinal)
        {
            return (string)this.GetValue(ordinal);
        }

        public override char GetChar(int ordinal)
        {
            return Convert.ToChar(this.GetValue(ordinal));
        }

        public override Guid GetGuid(int ordinal)
        {
            object value = this.GetValue(ordinal);
            return value is Guid ? (Guid)value : value is byte[] ? new Guid((byte[])value) : new Guid((string)value);
        }

        // With a null buffer the whole length of the value is returned.
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            byte[] data = (byte[])this.GetValue(ordinal);
            if (buffer == null)
                return data.Length;
            int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string data = this.GetString(ordinal);
            if (buffer == null)
                return data.Length;
            int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            data.CopyTo((int)dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }
    }
}

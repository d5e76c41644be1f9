/*
 * Stand-in for System.Data.SqlServerCe.SqlCeParameter and SqlCeParameterCollection (SQL Server
 * Compact). A parameter keeps its name, SqlDbType, size and value; the command binds it to SQLite
 * when it runs. Names without '@' bind to @name as they do in Compact. Values are stored as the
 * declared column types read them back: null as NULL, an enum as its number, a GUID (also one
 * given as text for a uniqueidentifier parameter) as lower-case text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameter : DbParameter
    {
        private string m_name = string.Empty;
        private SqlDbType m_sqlDbType = SqlDbType.NVarChar;
        private int m_size;
        private object m_value;

        public SqlCeParameter()
        {
        }

        public SqlCeParameter(string name, SqlDbType sqlDbType, int size)
        {
            m_name = name;
            m_sqlDbType = sqlDbType;
            m_size = size;
        }

        /// <summary>
        /// The SqlDbType stays NVarChar whatever the value is, where SqlCeParameter infers the type
        /// from the value.
        /// </summary>
        public SqlCeParameter(string name, object value)
        {
            m_name = name;
            m_value = value;
        }

        public SqlDbType SqlDbType
        {
            get { return m_sqlDbType; }
            set { m_sqlDbType = value; }
        }

        /// <summary>
        /// DbType is a plain property in this stub, kept apart from SqlDbType, whereas in
        /// SqlCeParameter setting either one changes the other.
        /// </summary>
        public override DbType DbType { get; set; }
        /// <summary>
        /// Direction starts at 0 here, which is no ParameterDirection member, where the library's
        /// parameters start as Input.
        /// </summary>
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }

        public override string ParameterName
        {
            get { return m_name; }
            set { m_name = value ?? string.Empty; }
        }

        public override int Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public override object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public override void ResetDbType()
        {
            m_sqlDbType = SqlDbType.NVarChar;
        }

        internal string SqliteName
        {
            get { return m_name.Length > 0 && "@:$".IndexOf(m_name[0]) >= 0 ? m_name : "@" + m_name; }
        }

        internal object SqliteValue
        {
            get
            {
                string text = m_value as string;
                if (text != null && m_sqlDbType == SqlDbType.UniqueIdentifier)
                    return new Guid(text).ToString();
                return ToSqlite(m_value);
            }
        }

        internal static object ToSqlite(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is Guid)
                return ((Guid)value).ToString();
            if (value is Enum)
                return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            return value;
        }
    }

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<SqlCeParameter> m_parameters = new List<SqlCeParameter>();

        public SqlCeParameter Add(string parameterName, SqlDbType type)
        {
            return this.Add(new SqlCeParameter(parameterName, type, 0));
        }

        public SqlCeParameter Add(string parameterName, SqlDbType type, int size)
        {
            return this.Add(new SqlCeParameter(parameterName, type, size));
        }

        public SqlCeParameter Add(string parameterName, object value)
        {
            return this.Add(new SqlCeParameter(parameterName, value));
        }

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            m_parameters.Add(parameter);
            return parameter;
        }

        public override int Add(object value)
        {
            this.Add((SqlCeParameter)value);
            return m_parameters.Count - 1;
        }

        public void AddRange(SqlCeParameter[] values)
        {
            m_parameters.AddRange(values);
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
                this.Add(value);
        }

        public new SqlCeParameter this[int index]
        {
            get { return m_parameters[index]; }
            set { m_parameters[index] = value; }
        }

        public new SqlCeParameter this[string parameterName]
        {
            get { return m_parameters[this.IndexOf(parameterName)]; }
            set { m_parameters[this.IndexOf(parameterName)] = value; }
        }

        public override int Count
        {
            get { return m_parameters.Count; }
        }

        public override void Clear()
        {
            m_parameters.Clear();
        }

        public override bool Contains(object value)
        {
            return m_parameters.Contains(value as SqlCeParameter);
        }

        public override bool Contains(string value)
        {
            return this.IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)m_parameters).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return m_parameters.GetEnumerator();
        }

        public override int IndexOf(object value)
        {
            return m_parameters.IndexOf(value as SqlCeParameter);
        }

        public override int IndexOf(string parameterName)
        {
            string name = new SqlCeParameter(parameterName, null).SqliteName;
            return m_parameters.FindIndex(p => string.Equals(p.SqliteName, name, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value)
        {
            m_parameters.Insert(index, (SqlCeParameter)value);
        }

        public override bool IsFixedSize
        {
            get { return false; }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override bool IsSynchronized
        {
            get { return false; }
        }

        public override object SyncRoot
        {
            get { return m_parameters; }
        }

        public override void Remove(object value)
        {
            m_parameters.Remove(value as SqlCeParameter);
        }

        public override void RemoveAt(int index)
        {
            m_parameters.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            m_parameters.RemoveAt(this.IndexOf(parameterName));
        }

        protected override DbParameter GetParameter(int index)
        {
            return m_parameters[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            return this[parameterName];
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            m_parameters[index] = (SqlCeParameter)value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            this[parameterName] = (SqlCeParameter)value;
        }
    }
}

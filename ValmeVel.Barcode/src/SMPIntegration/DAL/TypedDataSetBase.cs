/*
 * What the barcode DAL's typed DataSets share: a table typed by its row class, and a table adapter
 * that runs its query or procedure on the connection it is given (a platform context's).
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    [Serializable]
    public abstract class BarcodeDataTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        protected BarcodeDataTable(string tableName)
        {
            TableName = tableName;
        }

        public TRow this[int index]
        {
            get { return (TRow)Rows[index]; }
        }

        protected DataColumn AddColumn(string name, Type type, bool allowNull)
        {
            DataColumn column = Columns.Add(name, type);
            column.AllowDBNull = allowNull;
            return column;
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return (DataRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { builder }, null);
        }
    }

    public abstract class BarcodeTableAdapter
    {
        public SqlConnection Connection { get; set; }

        /// <summary>
        /// A command on the adapter's connection; with CommandType.StoredProcedure the text is the
        /// procedure's name.
        /// </summary>
        protected SqlCommand NewCommand(string text, CommandType type)
        {
            return new SqlCommand(text, Connection) { CommandType = type };
        }

        protected TTable Fill<TTable>(TTable table, SqlCommand command) where TTable : DataTable
        {
            using (command)
            using (var adapter = new SqlDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return table;
        }
    }
}

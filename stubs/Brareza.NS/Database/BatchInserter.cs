/*
 * Stands in for the platform's bulk insert helper (Brareza.Database.BatchInsertion): writes a
 * column of Guids into a table, or into a temp table it first creates, on the context's own
 * connection and transaction, so a procedure run next on that context sees the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Brareza.Database.BatchInsertion
{
    [Flags]
    public enum TableCreationOptions
    {
        None = 0,
        DoNotCreateIndexOnGuidColumn = 1
    }

    public class BatchInserter
    {
        private readonly IDatabaseContext context;

        public BatchInserter(IDatabaseContext context)
        {
            this.context = context;
        }

        public void SimpleBulkTableInsert(string table, string column, IEnumerable<Guid> values)
        {
            using (var command = (SqlCommand)context.CreateCommand(string.Format("INSERT INTO [{0}] ([{1}]) VALUES (@Value)", table, column)))
            {
                SqlParameter value = command.Parameters.Add("@Value", SqlDbType.UniqueIdentifier);
                foreach (Guid guid in values)
                {
                    value.Value = guid;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The temp table is named #table, so it lives as long as the context's connection.
        /// </summary>
        public void SimpleBulkTempTableInsert(string table, string column, IEnumerable<Guid> values, TableCreationOptions options)
        {
            string tempTable = "#" + table;
            string create = string.Format("CREATE TABLE [{0}] ([{1}] uniqueidentifier NOT NULL)", tempTable, column);
            if ((options & TableCreationOptions.DoNotCreateIndexOnGuidColumn) == 0)
                create += string.Format("; CREATE INDEX IX_{1} ON [{0}] ([{1}])", tempTable, column);
            using (IDbCommand command = context.CreateCommand(create))
            {
                command.ExecuteNonQuery();
            }
            SimpleBulkTableInsert(tempTable, column, values);
        }
    }
}

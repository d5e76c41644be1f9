/*
 * Keeps at most one ChangeLog row per record Id, holding the pending change type and the source
 * that made it. LogItemChanged reads the current status through CheckChangeStatus and then
 * inserts, deletes or updates that row, merging successive changes to the same record into one
 * entry. ReadLog returns all pending rows as a DataSet and ClearLog removes them. Change types are
 * stored as SmallInt values of ChangeType.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace FenriNor.Data.Synchronization
{
    /// <summary>
    /// Helper class for logging changes to the ChangeLog SQLCE table.
    /// </summary>
    public static class ChangeLog
    {
        /// <summary>
        /// Checks the change status for the specified id by reading the ChangeLog.
        /// </summary>
        /// <remarks>
        /// If the value returned is ChangeType.Synchronised then the specified
        /// id was not found in the ChangeLog.
        /// </remarks>
        public static ChangeType CheckChangeStatus(SqlCeConnection connection, Guid id)
        {
            // If no row is found, the record is reported as Synchronised.
            var status = ChangeType.Synchronised;

            string sql = "SELECT ChangeType FROM ChangeLog WHERE Id = @Id";
            using (var command = new SqlCeCommand(sql, connection))
            {
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;

                // Only the first row is read, relying on one entry per Id.
                using (SqlCeDataReader dataReader = command.ExecuteReader(CommandBehavior.SingleResult))
                {
                    if (dataReader.Read())
                    {
                        // GetInt16 matches the SmallInt column; for example, 2 casts to Deleted.
                        status = (ChangeType)dataReader.GetInt16(0);
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Logs item differences in the ChangeLog.
        /// </summary>
        public static void LogItemChanged(SqlCeConnection connection, string source, Guid id, ChangeType changeType)
        {
            // Only the three cases below write anything; every other pair keeps the stored entry.
            // A Created record later Changed stays Created, a repeated Changed stays Changed, and
            // a Deleted entry stays Deleted whatever arrives next.
            var currChangeType = CheckChangeStatus(connection, id);

            if (currChangeType == ChangeType.Synchronised)
            {
                //The incoming change has not been logged, simple enough...
                InsertLogEntry(connection, source, id, changeType);
            }
            else if (currChangeType == ChangeType.Created && changeType == ChangeType.Deleted)
            {
                //Creation followed by deletion is ignored over several synchronisations
                DeleteLogEntry(connection, id);
            }
            else if (currChangeType == ChangeType.Changed && changeType == ChangeType.Deleted)
            {
                //Deletion overrides changes
                UpdateLogEntry(connection, source, id, changeType);
            }
        }

        /// <summary>
        /// Reads the latest changes from the ChangeLog.
        /// </summary>
        /// <returns>A DataSet containing all the changes.</returns>
        public static DataSet ReadLog(SqlCeConnection connection)
        {
            var log = new DataSet("ChangeLog");
            // The DataSet and its table are both named ChangeLog, so callers can look the table up
            // by that name.
            using (var da = new SqlCeDataAdapter("SELECT Id, Source, ChangeType FROM ChangeLog", connection))
            using (da.SelectCommand)
            {
                // Fill opens a closed connection for the query and closes it again, leaving an already
                // open one open.
                da.Fill(log, "ChangeLog");
            }

            return log;
        }

        /// <summary>
        /// Clears all transactions from the ChangeLog.
        /// </summary>
        public static void ClearLog(SqlCeConnection connection)
        {
            // Removes every row, including any logged after a preceding ReadLog.
            using (var command = new SqlCeCommand("DELETE FROM ChangeLog", connection))
            {
                command.ExecuteNonQuery();
            }
        }

        //insert a new log entry
        private static void InsertLogEntry(SqlCeConnection connection, string source, Guid id, ChangeType changeType)
        {
            string sql = @"INSERT ChangeLog (Id, Source, ChangeType) VALUES (@Id, @Source, @ChangeType)";
            using (var command = new SqlCeCommand(sql, connection))
            {
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
                // The Source parameter is sized to 255 characters.
                command.Parameters.Add("@Source", SqlDbType.NVarChar, 255).Value = source;
                // The enum values -1 to 2 fit the SmallInt column.
                command.Parameters.Add("@ChangeType", SqlDbType.SmallInt).Value = (int)changeType;
                command.ExecuteNonQuery();
            }
        }

        //update an existing log entry
        private static void UpdateLogEntry(SqlCeConnection connection, string source, Guid id, ChangeType changeType)
        {
            string sql = @"UPDATE ChangeLog SET Source = @Source, ChangeType = @ChangeType WHERE Id = @Id";
            using (var command = new SqlCeCommand(sql, connection))
            {
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
                command.Parameters.Add("@Source", SqlDbType.NVarChar, 255).Value = source;
                command.Parameters.Add("@ChangeType", SqlDbType.SmallInt).Value = (int)changeType;
                command.ExecuteNonQuery();
            }
        }

        //delete an existing log entry
        private static void DeleteLogEntry(SqlCeConnection connection, Guid id)
        {
            string sql = @"DELETE FROM ChangeLog WHERE Id = @Id";
            using (var command = new SqlCeCommand(sql, connection))
            {
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
                command.ExecuteNonQuery();
            }
        }

        //update an existing log entry (slightly different)
        private static void UpdateLogEntry(SqlCeConnection connection, SqlCeParameter[] parameters)
        {
            string sql = @"UPDATE ChangeLog SET Source = @Source, ChangeType = @ChangeType WHERE Id = @Id";
            using (var command = new SqlCeCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }
    }
}

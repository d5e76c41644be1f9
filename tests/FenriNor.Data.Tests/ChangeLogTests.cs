/*
 * The ChangeLog keeps one pending entry per record: successive changes to a record merge into it,
 * a record created and deleted again leaves none, and the log is read as a DataSet and cleared.
 */
using System;
using System.Data;
using System.Linq;
using FenriNor.Data.Synchronization;
using Xunit;

namespace FenriNor.Data.Tests
{
    /// <summary>
    /// Checks how the change log merges successive changes to one record and how the log is read
    /// and cleared, against the ChangeLog table that TestDatabase creates. xUnit builds a new
    /// instance of the class for each test, so each test gets its own database file, and Dispose
    /// deletes it afterwards. Each test writes entries with LogItemChanged and then inspects them
    /// through CheckChangeStatus and ReadLog, on the same connection.
    /// </summary>
    public class ChangeLogTests : IDisposable
    {
        private readonly TestDatabase m_database = new TestDatabase();

        public void Dispose()
        {
            m_database.Dispose();
        }

        /// <summary>
        /// Each row gives the first change, the second change and the status expected after both.
        /// For example, Created then Deleted leaves Synchronised, which means no entry is left.
        /// Deleted then Created stays Deleted.
        /// </summary>
        [Theory]
        [InlineData(ChangeType.Created, ChangeType.Changed, ChangeType.Created)]
        [InlineData(ChangeType.Created, ChangeType.Deleted, ChangeType.Synchronised)]
        [InlineData(ChangeType.Changed, ChangeType.Changed, ChangeType.Changed)]
        [InlineData(ChangeType.Changed, ChangeType.Deleted, ChangeType.Deleted)]
        [InlineData(ChangeType.Deleted, ChangeType.Created, ChangeType.Deleted)]
        public void SuccessiveChangesMergeIntoOneEntry(ChangeType first, ChangeType second, ChangeType expected)
        {
            Guid id = Guid.NewGuid();
            ChangeLog.LogItemChanged(m_database.Connection, "Resource", id, first);
            // After one change, the status reported must be exactly the type that was logged.
            Assert.Equal(first, ChangeLog.CheckChangeStatus(m_database.Connection, id));

            ChangeLog.LogItemChanged(m_database.Connection, "Resource", id, second);
            Assert.Equal(expected, ChangeLog.CheckChangeStatus(m_database.Connection, id));
            // Synchronised is the only outcome that leaves no row. Every other outcome leaves
            // exactly one row, which shows that the second change merged into the first entry
            // instead of adding a second one.
            Assert.Equal(expected == ChangeType.Synchronised ? 0 : 1, ChangeLog.ReadLog(m_database.Connection).Tables["ChangeLog"].Rows.Count);
        }

        [Fact]
        public void ReadLogListsThePendingEntriesAndClearLogRemovesThem()
        {
            Guid created = Guid.NewGuid();
            Guid deleted = Guid.NewGuid();
            ChangeLog.LogItemChanged(m_database.Connection, "Resource", created, ChangeType.Created);
            ChangeLog.LogItemChanged(m_database.Connection, "Template", deleted, ChangeType.Deleted);

            // The adapter opens a closed connection for the query and closes it again.
            m_database.Connection.Close();
            DataTable log = ChangeLog.ReadLog(m_database.Connection).Tables["ChangeLog"];
            Assert.Equal(ConnectionState.Closed, m_database.Connection.State);
            // Single throws if no row or more than one row carries this Id, so this line also
            // checks that the Id is unique.
            DataRow row = log.Rows.Cast<DataRow>().Single(r => (Guid)r["Id"] == deleted);
            Assert.Equal("Template", row["Source"]);
            // The schema stores ChangeType as smallint, so the value is converted with
            // Convert.ToInt32. Unboxing it directly to int would throw.
            Assert.Equal((int)ChangeType.Deleted, Convert.ToInt32(row["ChangeType"]));
            Assert.Equal(2, log.Rows.Count);

            m_database.Connection.Open();
            ChangeLog.ClearLog(m_database.Connection);
            Assert.Empty(ChangeLog.ReadLog(m_database.Connection).Tables["ChangeLog"].Rows);
        }
    }
}

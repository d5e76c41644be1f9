/*
 * SqlDbHelper: connection strings layered from the data source outwards, the row-exists check by
 * Id, and the reset of an open database from a template file.
 */
using System;
using System.Data;
using System.IO;
using FenriNor.Data.Synchronization;
using Xunit;

namespace FenriNor.Data.Tests
{
    /// <summary>
    /// Checks the connection-string builder, the lookup of a row by Id, and Purge, which resets an
    /// open database from a template file. Each test gets a fresh TestDatabase, and rows are put in
    /// through ChangeLog.LogItemChanged. For Purge, the test copies the database file as the
    /// template before logging an entry. Restoring that copy must therefore remove the entry, keep
    /// the connection open and delete a temp file lying in the folder.
    /// </summary>
    public class SqlDbHelperTests : IDisposable
    {
        private readonly TestDatabase m_database = new TestDatabase();

        public void Dispose()
        {
            m_database.Dispose();
        }

        [Fact]
        public void ConnectionStringsAppendTheirOptionsAfterTheDataSource()
        {
            // With only a folder and a name, the result holds just Data Source, built as folder
            // plus name plus ".sdf", and Temp Path set to the folder.
            Assert.Equal(@"Data Source = '\Data\Shop.sdf'; Temp Path = '\Data'", SqlDbHelper.CreateConnectionString(@"\Data", "Shop"));
            // Sizes of 0 are left out, a lock timeout of 0 is kept.
            Assert.Equal(@"Data Source = '\Data\Shop.sdf'; Temp Path = '\Data'; Password = 'pw'; Mode = 'Read Only'; Max Database Size = 64; Default Lock Timeout = 0",
                SqlDbHelper.CreateConnectionString(@"\Data", "Shop", "pw", SqlDbAccessMode.ReadOnly, 64, 0, 0));
            // A null password and a database size of 0 are left out. A lock timeout of -1 is also
            // dropped, while 0 was kept in the previous case.
            Assert.Equal(@"Data Source = '\Data\Shop.sdf'; Temp Path = '\Data'; Mode = 'Read Write'; Max Buffer Size = 512",
                SqlDbHelper.CreateConnectionString(@"\Data", "Shop", null, SqlDbAccessMode.ReadWrite, 0, 512, -1));
        }

        [Fact]
        public void CheckIfRecordExistsFindsARowById()
        {
            Guid id = Guid.NewGuid();
            ChangeLog.LogItemChanged(m_database.Connection, "Resource", id, ChangeType.Created);

            Assert.True(SqlDbHelper.CheckIfRecordExists(m_database.Connection, "ChangeLog", id));
            Assert.False(SqlDbHelper.CheckIfRecordExists(m_database.Connection, "ChangeLog", Guid.NewGuid()));
        }

        [Fact]
        public void PurgeCopiesTheTemplateOverTheDatabaseAndReopensIt()
        {
            string template = Path.Combine(m_database.Folder, "Barcoder.sdx");
            // The copy is taken while the ChangeLog table is still empty, so it is a template that
            // holds no entries.
            File.Copy(m_database.FileName, template);
            Guid id = Guid.NewGuid();
            ChangeLog.LogItemChanged(m_database.Connection, "Resource", id, ChangeType.Created);
            string tempFile = Path.Combine(m_database.Folder, "sql1.tmp");
            // This sql1.tmp file in the database folder must be gone after Purge.
            File.WriteAllText(tempFile, "");

            // An empty template path is refused with false. The connection stays usable for the
            // next call.
            Assert.False(SqlDbHelper.Purge(m_database.Connection, ""));
            Assert.True(SqlDbHelper.Purge(m_database.Connection, template));

            Assert.Equal(ConnectionState.Open, m_database.Connection.State);
            // Synchronised means the entry logged before the purge no longer exists in the
            // restored file.
            Assert.Equal(ChangeType.Synchronised, ChangeLog.CheckChangeStatus(m_database.Connection, id));
            Assert.False(File.Exists(tempFile));
        }
    }
}

/*
 * A database file in a folder of its own, opened as DataManager opens the client's store, with
 * the ChangeLog table of the client's schema. Deleted with the folder.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;

namespace FenriNor.Data.Tests
{
    public class TestDatabase : IDisposable
    {
        public readonly string Folder;
        public readonly string FileName;
        public readonly SqlCeConnection Connection;

        public TestDatabase()
        {
            Folder = Path.Combine(Path.GetTempPath(), "fenrinor-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // An empty file is an empty database to the engine.
            FileName = Path.Combine(Folder, "Barcoder.sdf");
            File.WriteAllBytes(FileName, new byte[0]);
            Connection = SqlDbHelper.Open(SqlDbHelper.CreateConnectionString(Folder, "Barcoder", null, SqlDbAccessMode.ReadWrite, 64, 512, 5000));
            using (SqlCeCommand command = new SqlCeCommand("CREATE TABLE [ChangeLog] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [Source] nvarchar(255), [ChangeType] smallint)", Connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Connection.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}

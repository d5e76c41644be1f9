/*
 * Stand-in for System.Data.SqlServerCe.SqlCeTransaction (SQL Server Compact): an SQLite
 * transaction on the connection's database file. SQLite has one transaction per connection, so a
 * command that runs on the connection without naming the transaction still runs inside it.
 */
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection m_connection;
        private readonly IsolationLevel m_isolationLevel;
        private SqliteTransaction m_transaction;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction transaction, IsolationLevel isolationLevel)
        {
            m_connection = connection;
            m_transaction = transaction;
            m_isolationLevel = isolationLevel;
        }

        public new SqlCeConnection Connection
        {
            get { return m_connection; }
        }

        protected override DbConnection DbConnection
        {
            get { return m_connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return m_isolationLevel; }
        }

        internal SqliteTransaction Inner
        {
            get { return m_transaction; }
        }

        public override void Commit()
        {
            this.End(true);
        }

        public override void Rollback()
        {
            this.End(false);
        }

        protected override void Dispose(bool disposing)
        {
            // A transaction neither committed nor rolled back is rolled back when disposed.
            if (disposing && m_transaction != null)
                this.End(false);
            base.Dispose(disposing);
        }

        private void End(bool commit)
        {
            if (m_transaction == null)
                throw new InvalidOperationException("This transaction has already been committed or rolled back.");
            lock (m_connection.SyncRoot)
            {
                try
                {
                    if (commit)
                        m_transaction.Commit();
                    else
                        m_transaction.Rollback();
                }
                catch (SqliteException ex)
                {
                    throw SqlCeException.From(ex);
                }
                finally
                {
                    m_transaction.Dispose();
                    m_transaction = null;
                }
            }
        }
    }
}

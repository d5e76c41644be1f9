/*
 * Stands in for the platform's database context (Brareza.NS.ContextManagement.DatabaseContext): a
 * real SqlConnection to the platform database, from the connection string "Brareza.Database" in
 * the configuration, opened at once and, when asked, with a transaction that Commit or Rollback
 * ends. Commands it creates, and its bulk inserter, carry that connection and transaction. SQL
 * Server cannot run here, so a job that needs the database ends at Open.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Brareza.Database;
using Brareza.Database.BatchInsertion;

namespace Brareza.NS.ContextManagement
{
    public partial class DatabaseContext : IDatabaseContext, IDisposable
    {
        public const string ConnectionStringName = "Brareza.Database";

        private SqlTransaction transaction;

        private DatabaseContext(bool beginTransaction, IsolationLevel isolationLevel)
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[ConnectionStringName];
            Connection = new SqlConnection(setting == null ? string.Empty : setting.ConnectionString);
            try
            {
                Connection.Open();
                if (beginTransaction)
                    transaction = Connection.BeginTransaction(isolationLevel);
            }
            catch
            {
                Connection.Dispose();
                throw;
            }
        }

        public SqlConnection Connection { get; private set; }

        public static DatabaseContext GetContext()
        {
            return new DatabaseContext(false, IsolationLevel.ReadCommitted);
        }

        public static DatabaseContext GetContext(bool beginTransaction)
        {
            return new DatabaseContext(beginTransaction, IsolationLevel.ReadCommitted);
        }

        public static DatabaseContext GetContext(bool beginTransaction, IsolationLevel isolationLevel)
        {
            return new DatabaseContext(beginTransaction, isolationLevel);
        }

        public BatchInserter BatchInserter
        {
            get { return new BatchInserter(this); }
        }

        public IDbCommand CreateCommand()
        {
            return CreateCommand(null);
        }

        public IDbCommand CreateCommand(string commandText)
        {
            return new SqlCommand(commandText, Connection, transaction);
        }

        public void Commit()
        {
            if (transaction != null)
            {
                transaction.Commit();
                transaction = null;
            }
        }

        public void Rollback()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction = null;
            }
        }

        /// <summary>
        /// A transaction neither committed nor rolled back is rolled back here.
        /// </summary>
        public void Dispose()
        {
            if (transaction != null)
                Rollback();
            Connection.Dispose();
        }
    }
}

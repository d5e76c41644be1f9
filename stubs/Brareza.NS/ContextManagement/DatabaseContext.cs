/*
 * Stands in for the platform's database context (Brareza.NS.ContextManagement.DatabaseContext): a
 * real SqlConnection to the platform database, from the connection string "Brareza.Database" in
 * the configuration, opened when a command or the connection is first used and, when asked, with
 * a transaction that Commit or Rollback ends. Commands it creates, and its bulk inserter, carry
 * that connection and transaction. SQL Server cannot run here, so a job that queries the database
 * ends at Open; a context nothing is asked of opens nothing.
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

        private readonly SqlConnection connection;
        private readonly bool beginTransaction;
        private readonly IsolationLevel isolationLevel;
        private SqlTransaction transaction;

        private DatabaseContext(bool beginTransaction, IsolationLevel isolationLevel)
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[ConnectionStringName];
            connection = new SqlConnection(setting == null ? string.Empty : setting.ConnectionString);
            this.beginTransaction = beginTransaction;
            this.isolationLevel = isolationLevel;
        }

        /// <summary>
        /// Opened on first use, and the transaction asked for begun with it.
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                    if (beginTransaction)
                        transaction = connection.BeginTransaction(isolationLevel);
                }
                return connection;
            }
        }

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
            // Connection is read first, so a transaction it begins goes with the command.
            return new SqlCommand(commandText, Connection, transaction);
        }

        /// <summary>
        /// Without an opened connection there is no transaction, and nothing to commit.
        /// </summary>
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
            connection.Dispose();
        }
    }
}

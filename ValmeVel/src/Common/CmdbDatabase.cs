/*
 * Runs SQL against the database described by DbConfiguration, through one shared ICmdbDatabase
 * held in Instance, which callers can replace. Every execute method takes its connection from
 * UnitOfWork.Current, so a unit of work with a usable connection must exist before any call.
 * ExecuteNonQuery wraps each command in its own transaction. ExecuteSqlScript sends each
 * GO-separated batch through ExecuteNonQuery, so batches commit one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Brareza.NS;
using Brareza.NS.Installation;

namespace ValmeVel.Common
{

    public class CmdbDatabase : ICmdbDatabase
    {

        /// <summary>
        /// Instance is filled before the type is first used; assigning a new Instance later swaps
        /// the implementation for every caller that reads it afterwards.
        /// </summary>
        static CmdbDatabase()
        {
            Instance = new CmdbDatabase();
        }

        public static ICmdbDatabase Instance { get; set; }

        public bool IsIntegratedSecurityEnabled
        {
            get
            {
                // A null or empty user name means Windows authentication, the same test
                // ConnectionString uses to choose its credentials branch.
                return string.IsNullOrEmpty( DbConfiguration.User );
            }
        }

        public string ConnectionString
        {
            get
            {
                // Built again on each read, so changes to DbConfiguration show up in the next
                // string. MultipleActiveResultSets lets several readers stay open on one
                // connection.
                var csb = new SqlConnectionStringBuilder
                {
                    DataSource = DbConfiguration.Server,
                    InitialCatalog = DbConfiguration.Catalog,
                    MultipleActiveResultSets = true,
                    ApplicationName = AppDomain.CurrentDomain.FriendlyName
                };

                if ( !string.IsNullOrEmpty( DbConfiguration.User ) )
                {
                    csb.IntegratedSecurity = false;
                    csb.UserID = DbConfiguration.User;
                    csb.Password = DbConfiguration.Password;
                }
                else
                {
                    csb.IntegratedSecurity = true;
                }

                return csb.ConnectionString;
            }
        }

        //----------------------------------------------------------------------
        public void ExecuteNonQuery( string commandText )
        {
            ExecuteNonQuery( commandText, new List<SqlParameter>() );
        }
        //----------------------------------------------------------------------
        public void ExecuteNonQuery( string commandText, List<SqlParameter> parameters )
        {
            var uoW = UnitOfWork.Current;
            var connection = uoW.DbConnection;

            // BeginTransaction needs the shared connection to be open already, and the transaction
            // covers this one command only.
            using ( var transaction = connection.BeginTransaction() )
            {
                try
                {
                    using ( var command = connection.CreateCommand() )
                    {
                        command.Transaction = transaction;
                        command.CommandText = commandText;
                        foreach ( var parameter in parameters )
                        {
                            command.Parameters.Add( parameter );
                        }
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                catch ( Exception )
                {
                    // A failed command or commit is rolled back, and the bare throw rethrows the
                    // original exception with its stack trace.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        //----------------------------------------------------------------------
        public DataSet ExecuteDataSet( string commandText )
        {
            var dataSet = new DataSet();
            var connection = UnitOfWork.Current.DbConnection;
            // The adapter needs the unit of work's connection to be a SqlConnection. Fill opens a
            // closed connection and closes it again, and leaves an open one open.
            var adapter = new SqlDataAdapter( commandText, connection as SqlConnection );
            adapter.Fill( dataSet );
            return dataSet;
        }

        //----------------------------------------------------------------------
        public object ExecuteScalar( string commandText )
        {
            var connection = UnitOfWork.Current.DbConnection;

            using ( var command = connection.CreateCommand() )
            {
                command.CommandText = commandText;
                // Returns the first column of the first row, or null when the query yields no
                // rows.
                return command.ExecuteScalar();
            }
        }

        //----------------------------------------------------------------------
        public void ExecuteSqlScript( string scriptText )
        {
            // Batches are split on a line break followed by GO alone on its line, so GO must begin a line; a GO on
            // the script's first line is not matched.
            var separator = string.Format( "{0}GO(?=[ \\t]*(?:\\r?\\n|$))", Regex.Escape( Environment.NewLine ) );
            var sqlCommandLines = Regex.Split( scriptText, separator );

            foreach ( var commandLine in sqlCommandLines )
            {
                // Trimming removes the line breaks left around each GO, and blank pieces, such as
                // the one after a trailing GO, are skipped. A failing batch rolls back only
                // itself; batches that ran before it stay committed and later ones do not run.
                string text = commandLine.Trim();

                if ( !string.IsNullOrEmpty( text ) )
                {
                    ExecuteNonQuery( text );
                }
            }
        }
    }
}

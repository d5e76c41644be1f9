/*
 * Stands in for the platform's database settings (Brareza.NS.Installation.DbConfiguration): the
 * server, catalog and SQL login of the platform database, read from the connection string the
 * platform's context uses ("Brareza.Database"). An empty user means Windows authentication.
 */
using System.Configuration;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.Installation
{
    public static class DbConfiguration
    {
        private static SqlConnectionStringBuilder Settings
        {
            get
            {
                ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[DatabaseContext.ConnectionStringName];
                return new SqlConnectionStringBuilder(setting == null ? string.Empty : setting.ConnectionString);
            }
        }

        public static string Server
        {
            get { return Settings.DataSource; }
        }

        public static string Catalog
        {
            get { return Settings.InitialCatalog; }
        }

        public static string User
        {
            get { return Settings.UserID; }
        }

        public static string Password
        {
            get { return Settings.Password; }
        }
    }
}

/*
 * Units of work over the barcode tables (the EF model BCESSMPDBEntities) and plain SQL on a
 * platform database context.
 */
using System.Data;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;

namespace ValmeVel.Barcode.SMPIntegration
{
    /// <summary>
    /// Units of work over the barcode tables and plain SQL on a platform context. The barcode
    /// tables live in the platform database, so the model is opened on the platform's own
    /// connection string, with multiple active result sets, since the batch commit reads one
    /// query while it runs others.
    /// </summary>
    public static class Database
    {
        public const string ModelMetadata = "res://*/SMPIntegration.BCESSMPDB.csdl|res://*/SMPIntegration.BCESSMPDB.ssdl|res://*/SMPIntegration.BCESSMPDB.msl";

        /// <summary>
        /// A new context on its own connection; the caller disposes it.
        /// </summary>
        public static BCESSMPDBEntities NewUOW()
        {
            var store = new SqlConnectionStringBuilder(System.Configuration.ConfigurationManager.ConnectionStrings[DatabaseContext.ConnectionStringName]?.ConnectionString ?? string.Empty);
            store.MultipleActiveResultSets = true;
            var entity = new EntityConnectionStringBuilder
            {
                Metadata = ModelMetadata,
                Provider = "System.Data.SqlClient",
                ProviderConnectionString = store.ConnectionString
            };
            return new BCESSMPDBEntities(entity.ConnectionString);
        }

        /// <summary>
        /// Runs the text on the context's connection and transaction, as a stored procedure name
        /// when isStoredProcedure is set; returns the rows affected.
        /// </summary>
        public static int ExecuteSQL(string sql, DatabaseContext context, bool isStoredProcedure)
        {
            using (IDbCommand command = context.CreateCommand(sql))
            {
                command.CommandType = isStoredProcedure ? CommandType.StoredProcedure : CommandType.Text;
                return command.ExecuteNonQuery();
            }
        }
    }
}

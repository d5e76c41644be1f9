/*
 * Extension methods that put the context's SQL Server session into READ UNCOMMITTED by running a
 * raw SET statement on the underlying store connection.
 */
using System.Data.Entity.Core.Objects.DataClasses;


namespace ValmeVel.Barcode.SMPIntegration
{
    public static class SMPDBModelExtensions
    {
        public static void SetIsolationLevelReadUncomitted(this BCESSMPDBEntities db)
        {
            ExecuteStoreCommand(db, "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;");
        }

        private static int ExecuteStoreCommand(this BCESSMPDBEntities db, string sql)
        {
            // Unwraps the entity connection to reach the SqlConnection beneath it, where the SET
            // statement must run to affect the context's session.
            var connection = db.Connection as System.Data.Entity.Core.EntityClient.EntityConnection;
            var store = connection.StoreConnection as System.Data.SqlClient.SqlConnection;

            store.Open();
            var command = store.CreateCommand();
            command.CommandText = sql;
            // Returns the affected-row count from ExecuteNonQuery.
            return command.ExecuteNonQuery();
        }
    }

}

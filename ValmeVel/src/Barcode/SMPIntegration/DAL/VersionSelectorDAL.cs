/*
 * Fetches, for one resource and culture, the name versions that spBCESGetNameVersionSelectorData
 * returns, as an untyped DataTable, through a database context that the caller supplies.
 */
namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Brareza.NS.ContextManagement;

    /// <summary>
    /// Reads the versions of a resource's name from the uploads, for the version selector's name
    /// conflict.
    /// </summary>
    public static class VersionSelectorDAL
    {
        /// <summary>
        /// Only the command is disposed here; the caller still owns the context and must dispose
        /// it.
        /// </summary>
        public static DataTable GetNameVersionSelectorData(DatabaseContext context, Guid resourceId, string culture)
        {
            // The culture is checked before any command is built, so a bad value fails without
            // calling the database.
            ResourceUploadDAL.ValidateCulture(culture);
            var table = new DataTable();
            using (var cmd = (SqlCommand)context.CreateCommand("spBCESGetNameVersionSelectorData"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@ResourceGuid", SqlDbType.UniqueIdentifier) { Value = resourceId });
                cmd.Parameters.Add(new SqlParameter("@Culture", SqlDbType.NVarChar, 10) { Value = culture });
                new SqlDataAdapter(cmd).Fill(table);
            }
            return table;
        }
    }
}

/*
 * Loads every row that spBCESGetCustomTemplates returns into a typed CustomTemplate table, opening
 * its own database context and disposing it, with the command, once the table is filled.
 */
namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    using System.Data;
    using System.Data.SqlClient;
    using Brareza.NS.ContextManagement;

    /// <summary>
    /// Reads the custom barcode templates (the template items that are not standard templates).
    /// </summary>
    public static class CustomTemplatesDAL
    {
        public static CustomTemplatesDataSet.CustomTemplateDataTable GetAllCustomTemplates()
        {
            var table = new CustomTemplatesDataSet.CustomTemplateDataTable();
            using (DatabaseContext context = DatabaseContext.GetContext())
            using (var cmd = (SqlCommand)context.CreateCommand("spBCESGetCustomTemplates"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                new SqlDataAdapter(cmd).Fill(table);
            }
            // The rows were copied into the table, so it stays usable after the context is
            // disposed.
            return table;
        }
    }
}

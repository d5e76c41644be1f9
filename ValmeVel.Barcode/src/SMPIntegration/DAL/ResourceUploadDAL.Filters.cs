/*
 * The resource uploads page's filter values, read by one stored procedure whose four result sets
 * fill the filter tables in order (versions, users, devices, resource types).
 */
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    public static partial class ResourceUploadDAL
    {
        public static ResourceUploadFilterSettingsDataSet GetResourceUploadsFilterValues(DatabaseContext context, string culture)
        {
            ValidateCulture(culture);
            var dataSet = new ResourceUploadFilterSettingsDataSet();
            using (var cmd = (SqlCommand)context.CreateCommand("spBCESGetResourceUploadsFilterValues"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@Culture", SqlDbType.NVarChar, 10) { Value = culture });
                var adapter = new SqlDataAdapter(cmd);
                adapter.TableMappings.Add("Table", "VersionFilter");
                adapter.TableMappings.Add("Table1", "UserFilter");
                adapter.TableMappings.Add("Table2", "DeviceFilter");
                adapter.TableMappings.Add("Table3", "ResourceTypeFilter");
                adapter.Fill(dataSet);
            }
            return dataSet;
        }
    }
}

/*
 * Supplies a grid with assets that have no barcode by running spBCESGetAssetsWithoutBarcode with
 * the current UI culture name and the current user's comma-joined security memberships. The table
 * is filled on the first GetDataTable call, and later calls return that same instance.
 */
using Brareza.NS.ResourceManagement.DataAccessLayer;
using Brareza.NS.UI.DataProviders;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;

namespace ValmeVel.GridProviders
{
    public class NoBarcodeAssetsGridDataProvider : SimpleGridProvider
    {
        private DataTable _dt;

        public override DataTable GetDataTable()
        {
            if (_dt == null)
            {
                using (DatabaseContext c = DatabaseContext.GetContext())
                {
                    SqlCommand cmd = (SqlCommand) c.CreateCommand("spBCESGetAssetsWithoutBarcode");
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Culture", SqlDbType.NVarChar, 10).Value = Thread.CurrentThread.CurrentUICulture.Name;
                    // Size -1 declares the parameter as nvarchar(max), so a long membership list
                    // is not truncated.
                    cmd.Parameters.Add("@Trustee", SqlDbType.NVarChar, -1).Value = string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships());

                    _dt = new DataTable();
                    SqlDataAdapter sa = (SqlDataAdapter) c.CreateDataAdapter(cmd);
                    sa.Fill(_dt);
                }
            }
            return _dt;
        }
    }
}

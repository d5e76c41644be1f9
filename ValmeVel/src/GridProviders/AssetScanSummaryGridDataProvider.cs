/*
 * Supplies a grid with asset scan summary rows by running the spBCESGetAssetScanSummary stored
 * procedure. The FromDays, ToDays and Location setters each mark the arguments as changed.
 * GetDataTable builds a new table whenever that flag is set or no table exists yet. It passes the
 * current location, day range, UI culture name and the current user's comma-joined security
 * memberships, then keeps the filled table in a field and returns it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;
using Brareza.NS.UI.DataProviders;
using ValmeVel.BLL;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SMPIntegration.DAL;

namespace ValmeVel.GridProviders
{   
    public class AssetScanSummaryGridDataProvider : SimpleGridProvider
    {
        DataTable _dataTable;
        /// <summary>
        /// Starts true, so the first GetDataTable call queries the database. Each property setter
        /// sets it again.
        /// </summary>
        private bool _argsChanged = true;
        private Guid _location = Guid.Empty;
        private int _fromDays;
        public int FromDays
        {
            get { return _fromDays; }
            set { _fromDays = value; _argsChanged = true; }
        }

        private int _toDays;
        public int ToDays
        {
            get { return _toDays; }
            set { _toDays = value; _argsChanged = true; }
        }

        public Guid Location
        {
            get { return _location; }
            set { _location = value; _argsChanged = true; }
        }

        public override DataTable GetDataTable()
        {
            if (_argsChanged || _dataTable == null)
            {
                using (DatabaseContext c = DatabaseContext.GetContext())
                {
                    _dataTable = new DataTable();

                    SqlCommand cmd = (SqlCommand)c.CreateCommand("spBCESGetAssetScanSummary");
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@location", _location);
                    cmd.Parameters.AddWithValue("@minDay", _fromDays);
                    cmd.Parameters.AddWithValue("@maxDay", _toDays);
                    cmd.Parameters.AddWithValue("@Culture", CultureInfo.CurrentUICulture.Name);

                    // The memberships are joined with commas into one nvarchar value, so two
                    // entries "a" and "b" reach the procedure as "a,b".
                    cmd.Parameters.Add("@Trustee", SqlDbType.NVarChar).Value = string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships());
                    SqlDataAdapter adapter = (SqlDataAdapter)c.CreateDataAdapter(cmd);
                    adapter.Fill(_dataTable);
                }
            }
            return _dataTable;
        }

    }
}

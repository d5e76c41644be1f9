/*
 * Fetches a localized string by calling a database function with a string reference, base guid and
 * culture, on a connection the caller supplies.
 */
using System;
using System.Data.SqlClient;

namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    public class BrarezaFunctionsDAL
    {
        private class Param
        {
            public const string StringRef = "@StringRef";
            public const string BaseGuid = "@BaseGuid";
            public const string Culture = "@Culture";
        }
        public static String DBLocalizeStringByGuid(String stringRef, Guid baseGuid, String culture, SqlConnection conn)
        {
            // Only a closed connection is opened here, and it is left open afterwards, so the
            // caller keeps ownership of it.
            if (conn.State == System.Data.ConnectionState.Closed)
            {
                conn.Open();
            }
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = String.Format("select * from dbo.fnLocalizeStringByGuid({0}, {1}, {2})",
                Param.StringRef, Param.BaseGuid, Param.Culture);
            cmd.Parameters.AddWithValue(Param.StringRef, stringRef);
            cmd.Parameters.AddWithValue(Param.BaseGuid, baseGuid);
            cmd.Parameters.AddWithValue(Param.Culture, culture);
            // ExecuteScalar yields the first column of the first row, or null when no row comes
            // back.
            return (String)(cmd.ExecuteScalar());
        }
    }
}

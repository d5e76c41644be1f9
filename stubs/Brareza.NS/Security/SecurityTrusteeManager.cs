/*
 * Stands in for the platform's trustee lookup (Brareza.NS.Security.SecurityTrusteeManager): the
 * security roles and groups the current user belongs to, read from the platform database by the
 * user's name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Brareza.Common;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.Security
{
    public static class SecurityTrusteeManager
    {
        public static GuidCollection GetCurrentUserMemberships()
        {
            var memberships = new GuidCollection();
            using (var context = DatabaseContext.GetContext())
            using (var command = (SqlCommand)context.CreateCommand("spSecurityGetTrusteeMemberships"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@UserName", SqlDbType.NVarChar, 256).Value = Thread.CurrentPrincipal.Identity.Name;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        memberships.Add(reader.GetGuid(0));
                }
            }
            return memberships;
        }
    }
}

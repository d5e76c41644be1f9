/*
 * Helpers the add-on's parts share: the one-time set-up of logging, Guid lists for SQL and for
 * platform lookups, the device's dates, the current user's trustees, and two reads of the barcode
 * tables (the users of departments, the details of procurement line items).
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel.Barcode.Common
{
    public static class CommonUtilities
    {
        private static readonly object configureLock = new object();
        private static bool siteConfigured;

        /// <summary>
        /// Runs the Bootstrapper unless something has already, then applies the site's logging
        /// settings from Web.config once: appSettings "BarcodeDebugLoggingFolder" turns the debug
        /// log on in that folder and "BarcodeConflictResolutionFolder" sets where conflict
        /// resolution logs go.
        /// </summary>
        public static void ConfigureApplication()
        {
            lock (configureLock)
            {
                if (!Bootstrapper.IsConfigured)
                    Bootstrapper.Configure(new IOCContainer());
                if (siteConfigured)
                    return;
                siteConfigured = true;

                string loggingFolder = ConfigurationManager.AppSettings["BarcodeDebugLoggingFolder"];
                if (!string.IsNullOrEmpty(loggingFolder))
                    Logger.EnableDebugLoggingMode(loggingFolder);
                string conflictResolutionFolder = ConfigurationManager.AppSettings["BarcodeConflictResolutionFolder"];
                if (!string.IsNullOrEmpty(conflictResolutionFolder))
                    Logger.ConflictResolutionPath = conflictResolutionFolder;
            }
        }

        /// <summary>
        /// "g1,g2,g3" with no spaces, the form the stored procedures split.
        /// </summary>
        public static string SetGuidToString(this IEnumerable<Guid> guids)
        {
            return SetGuidToString(guids, ',');
        }

        public static string SetGuidToString(this IEnumerable<Guid> guids, char separator)
        {
            return string.Join(separator.ToString(), guids.Select(g => g.ToString()));
        }

        /// <summary>
        /// With skipEmptyGuid, Guid.Empty is left out, since it names no item.
        /// </summary>
        public static GuidCollection GuidSetToCollection(Set<Guid> guids, bool skipEmptyGuid)
        {
            return new GuidCollection(skipEmptyGuid ? guids.Where(g => g != Guid.Empty) : guids);
        }

        /// <summary>
        /// Reads a date as the device writes it, universal time in the "u" form
        /// ("2024-01-05 14:03:09Z"); the result is UTC.
        /// </summary>
        public static DateTime GetDateTime(string value)
        {
            return DateTime.ParseExact(value, "u", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }

        public static IEnumerable<Guid> GetUserTrusteeMemberships()
        {
            return SecurityTrusteeManager.GetCurrentUserMemberships();
        }

        public static IEnumerable<Guid> GetUsersFromDepartments(Set<Guid> departments)
        {
            var users = new List<Guid>();
            using (var context = DatabaseContext.GetContext())
            using (var command = (SqlCommand)context.CreateCommand("spBCESGetUsersFromDepartments"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@DepartmentGuids", SqlDbType.NVarChar, -1).Value = departments.SetGuidToString();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        users.Add(reader.GetGuid(0));
                }
            }
            return users;
        }

        /// <summary>
        /// One row per line item asked for; the columns, in order, are what the device receives
        /// for each line.
        /// </summary>
        public static DataTable GetProcurementLineItemDetails(DatabaseContext context, IEnumerable<Guid> lineItemGuids)
        {
            var lineItems = new DataTable("LineItems");
            using (var command = (SqlCommand)context.CreateCommand("spBCESGetProcurementLineItemDetails"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@LineItemGuids", SqlDbType.NVarChar, -1).Value = lineItemGuids.SetGuidToString();
                using (var adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(lineItems);
                }
            }
            return lineItems;
        }
    }
}

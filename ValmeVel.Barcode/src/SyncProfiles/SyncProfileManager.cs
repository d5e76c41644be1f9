using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel.Barcode.SyncProfiles
{
    public static class SyncProfileManager
    {
        /// <summary>
        /// Retrieves a list of synchronization profiles stored in the Brareza database.
        /// </summary>
        /// <returns>ItemCollection pointer containing a list of SynchProfiles</returns>
        public static ItemCollection GetProfileList()
        {
            return GetProfileList(ItemLoadFlags.None);
        }

        /// <summary>
        /// Retrieves a list of synchronization profiles stored in the Brareza database.
        /// </summary>
        /// <param name="itemLoadFlags">Item Load Flags indicating what resources items should be retrieved with.</param>
        /// <returns>ItemCollection pointer containing a list of SynchProfiles</returns>
        public static ItemCollection GetProfileList(ItemLoadFlags itemLoadFlags)
        {

            Brareza.Common.Collections.Generic.ISet<Guid> itemGuids = new Set<Guid>();
            var items = new ItemCollection();

            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                using (var command = (SqlCommand)context.CreateCommand("spGARRERIXGetSyncProfiles"))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    var cultureParameter = command.Parameters.Add("@Culture", SqlDbType.VarChar, 10);
                    // The parameter holds up to 10 characters, for culture names such as en-US.
                    cultureParameter.Value = Thread.CurrentThread.CurrentUICulture.Name;

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            itemGuids.Add(reader.GetGuid(0));
                        }
                    }
                }
            }

            // Filter for security rights
            var requiredRights = new Set<Guid> {SecurityPermissionConstant.Read};
            itemGuids = SecurityCache.Demand(itemGuids, requiredRights);

            // Add the items
            foreach (Guid g in itemGuids)
            {
                try
                {
                    Item i = (Item)Item.GetItem(g, itemLoadFlags);

                    if (i != null && i.CanRead())
                        items.Add(i);
                }
                catch (Exception ex)
                {
                    Logger.LogInfoToBrarezaLog(string.Format("SUPPRESSED: Failed to download a profile from the collection for Guid {0}. {1}", g, ex.Message)); 
                }
            }

            // return the list of items
            return items;
        }
    }
}

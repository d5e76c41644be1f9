/*
 * Supplies a grid with one row per barcode sync profile, holding its Guid, name, description and a
 * resource count. The counts come from a static map that every instance shares and that one lock
 * guards. GetProfileToResourceCountMap refills that map from each profile's CompleteResourceCount,
 * and GetDataTable shows "..." for any profile not yet in it. A table built before the map is
 * filled, or for a profile added since, therefore shows the placeholder until the map is refilled
 * and the table is rebuilt.
 */
using Brareza.NS.UI.DataProviders;
using System;
using System.Collections.Generic;
using System.Data;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;

namespace ValmeVel.GridProviders
{
    public class ProfileSummaryGridDataProvider : SimpleGridProvider
    {
        /// <summary>
        /// The map is static, so counts gathered through one instance appear in tables built by any
        /// other.
        /// </summary>
        static private Dictionary<Guid, int> profileToResourceCountMap = new Dictionary<Guid, int>();
        static private readonly object profileMapLock = new object();

        public override DataTable GetDataTable()
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("_ResourceGuid"));
            dataTable.Columns.Add(new DataColumn("Name"));
            dataTable.Columns.Add(new DataColumn("Description"));
            dataTable.Columns.Add(new DataColumn("TotalResources"));

            foreach (BarcodeSyncProfile profile in SyncProfileManager.GetProfileList())
            {
                string numRes = "...";
                lock (profileMapLock)
                {
                    if (profileToResourceCountMap.ContainsKey(profile.Guid))
                    {
                        int count = profileToResourceCountMap[profile.Guid];
                        numRes = count.ToString();
                    }
                }

                // The values follow the column order added above: Guid, name, description, then
                // the count text.
                dataTable.Rows.Add(new object[]{
                    profile.Guid,
                    profile.Name,
                    profile.Description,
                    numRes
                });
            }

            return dataTable;
        }

        public Dictionary<Guid, int> GetProfileToResourceCountMap()
        {
            // Clearing and filling are done under a lock, so a concurrent GetDataTable never reads
            // the map while it is being changed; the caller gets a copy to enumerate.
            lock (profileMapLock)
            {
                // Clearing first drops profiles that are no longer in the list. If a Guid appears
                // twice, the last profile's count wins.
                profileToResourceCountMap.Clear();
                foreach (BarcodeSyncProfile profile in SyncProfileManager.GetProfileList())
                {
                    profileToResourceCountMap[profile.Guid] = profile.CompleteResourceCount;
                }
                return new Dictionary<Guid, int>(profileToResourceCountMap);
            }
        }
    }
}

/*
 * Shared helpers for the barcode UI: a license-expiry check, filling a list control with
 * locations, and permission checks. CheckHasRequiredPermissions calls LogPermissionCheckFailed
 * when a check fails, and that method uses SetGuidPermisssionToString to turn permission guids
 * into readable names. MaxResourcesPerNSE is a process-wide, settable value that starts at 200.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Web.UI.WebControls;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.Licensing;
using Brareza.NS.Organization;
using Brareza.NS.Security;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.Common;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SMPIntegration.DAL;

using BaseGuids = ValmeVel.Barcode.Base.SharedData.Guids;

namespace ValmeVel
{
    public static class Utils
    {
        static Utils()
        {
            // This runs once, before the type is first used. Because the setter is public and
            // static, any caller can change the value for the whole process.
            MaxResourcesPerNSE = 200;
        }

        public static int MaxResourcesPerNSE { get; set; }

        public static bool IsBarcodeLicenseExpired()
        {
            try
            {
                var licensingPolicy = LicensingPolicy.GetInstance(Barcode.Base.SharedData.Guids.BarcodeSolution.Product, Barcode.Base.SharedData.Guids.BarcodeSolution.Product) as BarcodeLicensingPolicy;
                return licensingPolicy.Expired;
            }
            catch (Exception exception)
            {
                Logger.LogExceptionToBrarezaLog("Failed to get licensing policy instance", exception);
                // Any failure is treated as expired, which includes a policy of another type,
                // where the as cast yields null and reading Expired throws.
                return true;
            }
        }

        public static void GetLocationListItems(ListItemCollection items, bool addEmptyItem, bool append)
        {
            // When append is false, existing items are removed first; when it is true, the new
            // items go after the existing ones.
            if (!append)
            {
                items.Clear();
            }
            if (addEmptyItem)
            {
                // The placeholder's value is the empty-guid string, so callers can detect "no
                // location" by comparing against Guid.Empty.
                items.Add(new ListItem("< None >", Guid.Empty.ToString()));
            }
            // Passes the current user's memberships as a comma-separated trustee list, along with
            // the current UI culture name.
            var trusteeList = string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships());
            var locations = ValmeVel.Barcode.SMPIntegration.DAL.ResourceTypeDAL.GetBarcodeAssetHierarchyTree(BaseGuids.ResourceType.Location, trusteeList, CultureInfo.CurrentUICulture.Name);
            foreach (var location in locations)
            {
                items.Add(new ListItem(location.Name, location.Guid.ToString()));
            }
        }

        public static bool CheckHasRequiredPermissions(string userName, Brareza.Common.Collections.Generic.ISet<Guid> permissionGuidItems, Brareza.Common.Collections.Generic.ISet<Guid> requiredPermissionsGuids)
        {
            var userPermissionsSet = SecurityCache.Demand(permissionGuidItems, requiredPermissionsGuids);

            // The check passes only when the set returned by Demand has as many entries as the
            // items asked about; any shortfall counts as failure.
            if (permissionGuidItems.Count == userPermissionsSet.Count)
                return true;

            // requiredPermissionsGuids must actually be a Set<Guid> instance, or this cast throws
            // InvalidCastException.
            LogPermissionCheckFailed(userName, permissionGuidItems, (Set<Guid>)requiredPermissionsGuids);
            return false;
        }

        public static void LogPermissionCheckFailed(string userName, IEnumerable<Guid> itemList, Set<Guid> permissionGuidList)
        {
            string itemsListNames = CommonUtilities.SetGuidToString(itemList);
            string permissionsListNames = SetGuidPermisssionToString(permissionGuidList);
            
            // The message gives the user, then the readable permission names, then the item names.
            var error = string.Format("User does not have all the Permissions/Privileges required\n\nUser: ({0})\nRequires the following permissions: ({1}) \nFor the following items: ({2})", 
                userName, permissionsListNames, itemsListNames);

            Logger.LogErrorToBrarezaLog(error);
        }

        public static string SetGuidPermisssionToString(IEnumerable<Guid> permissionGuidList)
        {
            var sb = new StringBuilder();

            foreach (var guid in permissionGuidList)
            {
                string permissionName;
                // Only these six permissions have names. Any other guid maps to "" and is skipped,
                // so the list can come out empty.
                if (guid == SecurityPermissionConstant.Read)
                    permissionName = "Read";
                else if (guid == SecurityPermissionConstant.Write)
                    permissionName = "Write";
                else if (guid == SecurityPermissionConstant.DataClassRead)
                    permissionName = "Data Class Read";
                else if (guid == SecurityPermissionConstant.DataClassWrite)
                    permissionName = "Data Class Write";
                else if (guid == SecurityPermissionConstant.ResourceAssociationRead)
                    permissionName = "Resource Association Read";
                else if (guid == SecurityPermissionConstant.ResourceAssociationWrite)
                    permissionName = "Resource Association Write";
                else
                    permissionName = "";

                if (permissionName != "")
                {
                    // Each name is followed by a comma; for example, Read and Write give
                    // "Read,Write," before the trim below.
                    sb.Append(string.Format("{0},", permissionName));
                }
            }

            if (sb.Length > 0)
            {
                // Drops the trailing comma, turning "Read,Write," into "Read,Write". The length
                // check keeps an empty builder from going negative.
                sb.Length -= 1;
            }

            return sb.ToString();
        }
    }
}

/*
 * Stands in for the platform's resource operations (Brareza.NS.ResourceManagement.Resource): the
 * type of a stored resource, a new resource item not yet saved, and the merge of one resource into
 * another, after which only the target remains.
 */
using System;
using Brareza.NS.ItemManagement;
using Brareza.Resource;

namespace Brareza.NS.ResourceManagement
{
    public partial class Resource : Item
    {
        public Guid ResourceTypeGuid { get; set; }

        /// <summary>
        /// Guid.Empty for a Guid that names no resource.
        /// </summary>
        public static Guid GetResourceType(Guid resourceGuid)
        {
            var resource = Item.GetItem(resourceGuid) as ResourceItem;
            return resource == null ? Guid.Empty : resource.ResourceTypeGuid;
        }

        public static void MergeResources(Guid sourceResourceGuid, Guid targetResourceGuid)
        {
            ResourceStore.Merge(sourceResourceGuid, targetResourceGuid);
            Item.Delete(sourceResourceGuid);
        }

        public static IItem CreateItem(Guid productGuid, Guid resourceTypeGuid, Guid resourceGuid)
        {
            return new ResourceItem { Guid = resourceGuid, ResourceTypeGuid = resourceTypeGuid };
        }
    }
}

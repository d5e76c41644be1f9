/*
 * Stands in for what the console's edit forms read of a resource's data (Brareza.Resource): the
 * association lists by type, both the resource's children (ParentResourceAssociations) and the
 * resources that hold it as a child (ChildResourceAssociations), and a data class's table looked
 * up by the data class's table name.
 */
using System;
using System.Data;
using System.Linq;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
    public class ResourceAssociationsCollection : GuidLookup<ResourceAssociations>
    {
        public ResourceAssociationsCollection(Func<Guid, ResourceAssociations> lookup) : base(lookup)
        {
        }
    }

    public partial class GuidLookup<T>
    {
        /// <summary>
        /// A data class's table by the data class's table name.
        /// </summary>
        public T this[string dataTableName]
        {
            get
            {
                ResourceDataClass dataClass = Item.GetItemsOfType<ResourceDataClass>().FirstOrDefault(d => d.DataTableName == dataTableName);
                return dataClass == null ? default(T) : this[dataClass.Guid];
            }
        }
    }

    public partial class ResourceData
    {
        public ResourceAssociationsCollection ChildResourceAssociations
        {
            get
            {
                return new ResourceAssociationsCollection(type => new ResourceAssociations(new GuidCollection(
                    Item.GetItemsOfType<ResourceItem>().Where(r => ResourceStore.GetChildren(r.Guid, type).Contains(resourceGuid)).Select(r => r.Guid))));
            }
        }
    }
}

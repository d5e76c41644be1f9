/*
 * Stands in for what the console's pages read of a resource type (Brareza.Resource.ResourceTypeItem):
 * the data classes of a type (with those of its base types when asked), its keys by name, and its
 * presentation (the data classes its edit form hides).
 */
using System;
using System.Collections;
using System.Linq;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
    public partial class ResourceTypeItem
    {
        private readonly ResourceTypePresentation presentation = new ResourceTypePresentation();

        public static GuidCollection GetDataClasses(Guid resourceTypeGuid, bool includeInherited)
        {
            var dataClasses = new GuidCollection();
            var resourceType = GetItem(resourceTypeGuid) as ResourceTypeItem;
            while (resourceType != null)
            {
                dataClasses.AddRange(resourceType.DataClasses.Where(d => !dataClasses.Contains(d)));
                resourceType = includeInherited && resourceType.BaseResourceTypeGuid != Guid.Empty
                    ? GetItem(resourceType.BaseResourceTypeGuid) as ResourceTypeItem
                    : null;
            }
            return dataClasses;
        }

        /// <summary>
        /// The keys on the type's data classes: key name to key Guid.
        /// </summary>
        public IDictionary ResourceKeys
        {
            get
            {
                var keys = new Hashtable();
                foreach (ResourceTypeKey key in GetItemsOfType<ResourceTypeKey>().Where(k => DataClasses.Contains(k.DataClassGuid)))
                    keys[key.Name] = key.Guid;
                return keys;
            }
        }

        public ResourceTypePresentation Presentation
        {
            get { return presentation; }
        }
    }

    public class ResourceTypePresentation
    {
        private readonly GuidCollection dataClassesHiddenForEdit = new GuidCollection();

        public GuidCollection DataClassesHiddenForEdit
        {
            get { return dataClassesHiddenForEdit; }
        }
    }
}

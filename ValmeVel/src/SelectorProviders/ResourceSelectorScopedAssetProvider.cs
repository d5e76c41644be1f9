/*
 * Resource selector provider that is scoped by resource type, trustee list and hierarchy flag, and
 * whose tree shows the asset type hierarchy.
 */
using System;
using ValmeVel.Barcode.Base.SharedData;
using Brareza.NS.UI.DataProviders;
using Brareza.WebControls;


namespace ValmeVel.SelectorProviders
{
    public class ResourceSelectorScopedAssetProvider : ResourceSelectorScopedProvider
    {
        public ResourceSelectorScopedAssetProvider(Guid resourceTypeGuid, string trusteeList, bool includeHierarchy)
        {
            Init(resourceTypeGuid, trusteeList, includeHierarchy);
        }

        public override ITreeViewProvider TreeDataProvider
        {
            get
            {
                // A new provider is built on every read, always rooted at the asset resource type,
                // whatever resourceTypeGuid was passed to the constructor.
                return new AssetTypeHierarchyTreeViewProvider(Guids.ResourceType.Asset);
            }
        }

    }
}

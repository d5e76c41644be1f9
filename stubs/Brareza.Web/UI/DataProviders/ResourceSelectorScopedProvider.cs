/*
 * Stands in for the console's scoped resource selector provider
 * (Brareza.NS.UI.DataProviders.ResourceSelectorScopedProvider): the resources of a type (and,
 * with the hierarchy, of its sub types) that the listed trustees may see, read from the platform
 * database's item view; and the resource target view's provider
 * (ResourceTargetViewProvider), which holds nothing of its own.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.ContextManagement;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
    public class ResourceSelectorScopedProvider : ISelectorProvider
    {
        private ScopedGridProvider gridProvider;

        protected void Init(Guid resourceTypeGuid, string trusteeList, bool includeHierarchy)
        {
            gridProvider = new ScopedGridProvider(resourceTypeGuid, trusteeList, includeHierarchy);
        }

        public virtual ITreeViewProvider TreeDataProvider
        {
            get { return null; }
        }

        public IFilterBuilderProvider FilterBuilderProvider
        {
            get { return null; }
        }

        public IGridProvider GridDataProvider
        {
            get { return gridProvider; }
        }

        public IOpenSaveProvider OpenSaveDataProvider
        {
            get { return null; }
        }

        private class ScopedGridProvider : SimpleGridProvider
        {
            private readonly Guid resourceTypeGuid;
            private readonly string trusteeList;
            private readonly bool includeHierarchy;

            public ScopedGridProvider(Guid resourceTypeGuid, string trusteeList, bool includeHierarchy)
            {
                this.resourceTypeGuid = resourceTypeGuid;
                this.trusteeList = trusteeList;
                this.includeHierarchy = includeHierarchy;
            }

            public override DataTable GetDataTable()
            {
                var data = new DataTable();
                using (DatabaseContext context = DatabaseContext.GetContext())
                using (var command = (SqlCommand)context.CreateCommand("spGetScopedResources"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@ResourceTypeGuid", SqlDbType.UniqueIdentifier).Value = resourceTypeGuid;
                    command.Parameters.Add("@TrusteeList", SqlDbType.NVarChar, -1).Value = trusteeList ?? string.Empty;
                    command.Parameters.Add("@IncludeHierarchy", SqlDbType.Bit).Value = includeHierarchy;
                    new SqlDataAdapter(command).Fill(data);
                }
                return data;
            }
        }
    }

    public class ResourceTargetViewProvider : IResourceTargetViewProvider
    {
    }
}

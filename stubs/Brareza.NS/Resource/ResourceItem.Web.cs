/*
 * Stands in for the console page of a resource (Brareza.Resource.ResourceItem): its summary page.
 */
namespace Brareza.Resource
{
    public partial class ResourceItem
    {
        public string GetSummaryPageUrl()
        {
            return "/Brareza/Resource/ResourceSummary.aspx?ItemGuid=" + Guid;
        }
    }
}

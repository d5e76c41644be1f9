/*
 * Stands in for the cardinality of an association type (Brareza.Resource.ResourceAssociationType):
 * the most children one resource may have of it, -1 for no limit.
 */
namespace Brareza.Resource
{
    public partial class ResourceAssociationType
    {
        private int maximumCardinality = -1;

        public int MaximumCardinality
        {
            get { return maximumCardinality; }
            set { maximumCardinality = value; }
        }
    }
}

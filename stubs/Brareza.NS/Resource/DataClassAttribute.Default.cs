/*
 * Stands in for the default value of a data class column (Brareza.Resource.DataClassAttribute):
 * whether the column has one, whether that default is NULL, and its text.
 */
namespace Brareza.Resource
{
    public partial class DataClassAttribute
    {
        public bool HasDefaultValueSpecified;
        public bool IsDefaultValueNull;
        public string DefaultValue;
    }
}

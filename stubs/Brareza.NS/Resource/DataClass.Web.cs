/*
 * Stands in for what the console's pages read of a data class (Brareza.Resource): whether it holds
 * several rows per resource, whether users edit it, the name of its table and its invariant name.
 */
namespace Brareza.Resource
{
    public partial class DataClass
    {
        public bool MultiRow { get; set; }
    }

    public partial class ResourceDataClass
    {
        private string dataTableName;

        public bool UserEditable { get; set; }

        /// <summary>
        /// The platform names a data class's table Inv_ and its name without spaces.
        /// </summary>
        public string DataTableName
        {
            get { return dataTableName ?? "Inv_" + (Name ?? string.Empty).Replace(" ", "_"); }
            set { dataTableName = value; }
        }

        public string InvariantName
        {
            get { return Name; }
        }
    }
}

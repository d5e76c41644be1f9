/*
 * Stands in for the console's simple grid provider (Brareza.NS.UI.DataProviders.SimpleGridProvider):
 * a grid provider whose subclass gives one DataTable, handed to the grid in a DataSet.
 */
using System.Data;
using System.Xml;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
    public abstract class SimpleGridProvider : IGridProvider
    {
        public abstract DataTable GetDataTable();

        public IMenuProvider ContextMenuDataProvider
        {
            get { return null; }
        }

        public XmlDocument FilterXml { get; set; }

        public bool IsGridDataComplete
        {
            get { return true; }
        }

        public string SelectedId { get; set; }

        public DataSet GetGridData(string id)
        {
            SelectedId = id;
            return GetGridData();
        }

        public DataSet GetGridData()
        {
            var set = new DataSet();
            DataTable table = GetDataTable();
            if (table != null)
                set.Tables.Add(table);
            return set;
        }
    }
}

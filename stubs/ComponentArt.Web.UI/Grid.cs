/*
 * Stands in for ComponentArt.Web.UI's Grid and its items (Grid, GridItem, GridItemCollection and
 * the event argument classes). The grid renders its items as a plain HTML table: one header row
 * of the item keys, then one row per item, in the order its Sort expression ("Column ASC|DESC")
 * gives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
    public class GridItem
    {
        private readonly IDictionary<string, object> values;

        public GridItem(object dataItem, IDictionary<string, object> values)
        {
            DataItem = dataItem;
            this.values = values;
        }

        /// <summary>
        /// A row of a table becomes an item keyed by its column names.
        /// </summary>
        public static GridItem FromRow(DataRow row)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (DataColumn column in row.Table.Columns)
                values[column.ColumnName] = row[column];
            return new GridItem(row, values);
        }

        public object DataItem { get; private set; }

        public IEnumerable<string> Keys
        {
            get { return values.Keys; }
        }

        public object this[string columnName]
        {
            get
            {
                object value;
                return values.TryGetValue(columnName, out value) ? value : null;
            }
        }
    }

    public class GridItemCollection : IEnumerable
    {
        private readonly List<GridItem> items = new List<GridItem>();

        public GridItem this[int index]
        {
            get { return items[index]; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public void Add(GridItem item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class GridItemEventArgs : EventArgs
    {
        public GridItemEventArgs(GridItem item)
        {
            Item = item;
        }

        public GridItem Item { get; private set; }
    }

    public class CallBackEventArgs : EventArgs
    {
        public CallBackEventArgs(string parameter)
        {
            Parameter = parameter;
        }

        public string Parameter { get; private set; }
    }

    public class Grid : WebControl
    {
        private readonly GridItemCollection items = new GridItemCollection();

        public Grid() : base(HtmlTextWriterTag.Table)
        {
        }

        public string Sort { get; set; }

        public object DataSource { get; set; }

        public string EmptyGridText { get; set; }

        public GridItemCollection Items
        {
            get { return items; }
        }

        /// <summary>
        /// Takes the rows of a DataTable, a DataSet's first table or a DataView as the items.
        /// </summary>
        public override void DataBind()
        {
            items.Clear();
            DataView view = null;
            if (DataSource is DataSet && ((DataSet)DataSource).Tables.Count > 0)
                view = ((DataSet)DataSource).Tables[0].DefaultView;
            else if (DataSource is DataTable)
                view = ((DataTable)DataSource).DefaultView;
            else if (DataSource is DataView)
                view = (DataView)DataSource;
            if (view != null)
            {
                if (!string.IsNullOrEmpty(Sort))
                    view.Sort = Sort;
                foreach (DataRowView row in view)
                    items.Add(GridItem.FromRow(row.Row));
            }
            base.DataBind();
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (items.Count == 0)
            {
                writer.Write("<tr><td>" + HttpUtility.HtmlEncode(EmptyGridText ?? string.Empty) + "</td></tr>");
                return;
            }
            List<string> keys = items[0].Keys.ToList();
            writer.Write("<tr>");
            foreach (string key in keys)
                writer.Write("<th>" + HttpUtility.HtmlEncode(key) + "</th>");
            writer.Write("</tr>");
            foreach (GridItem item in items)
            {
                writer.Write("<tr>");
                foreach (string key in keys)
                    writer.Write("<td>" + HttpUtility.HtmlEncode(Convert.ToString(item[key])) + "</td>");
                writer.Write("</tr>");
            }
        }
    }
}

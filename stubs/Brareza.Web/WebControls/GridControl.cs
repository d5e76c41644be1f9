/*
 * Stands in for the platform console's grid (Brareza.WebControls.GridControl) and its columns. The
 * grid wraps a ComponentArt Grid (private field Grid, ID "CAGrid") and renders a plain HTML table:
 * its toolbar, one header row of the columns, one row per record with a check box carrying the
 * record's key (DataKeyField, kept in the view state). Its data comes from the DataSource a page
 * binds, else from its DataProvider, and is kept in the session between requests until
 * ClearGridDataCache; a grid without declared columns gets one per column of its data. A table
 * bound as DataSource is held in a DataSet. The keys the user checked come back with the post as
 * SelectedKeys and SelectedItems; a request that carries "<grid client id>_CallbackParameter" is
 * the grid's callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
    public class GridControlColumn : WebControl
    {
        public string HeadingText { get; set; }

        public string DataField { get; set; }

        public string TemplateId { get; set; }
    }

    public class GridControlServerTemplate : WebControl
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(GridControlServerTemplate))]
        public ITemplate Template { get; set; }
    }

    public class GridControlColumnCollection : Collection<GridControlColumn>
    {
        public GridControlColumn this[string dataField]
        {
            get { return this.FirstOrDefault(c => string.Equals(c.DataField, dataField, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    [ParseChildren(true)]
    [PersistChildren(false)]
    public class GridControl : WebControl, INamingContainer, IPostBackDataHandler
    {
        public enum SortOrderEnum
        {
            Ascending,
            Descending
        }

        private readonly Grid Grid = new Grid { ID = "CAGrid" };
        private readonly GridControlColumnCollection columns = new GridControlColumnCollection();
        private readonly ToolbarControl toolbar = new ToolbarControl { ID = "Toolbar" };
        private List<string> selectedKeys = new List<string>();
        private object dataSource;

        public GridControl() : base(HtmlTextWriterTag.Div)
        {
        }

        public bool AllowSorting { get; set; }

        public string ClientSideOnDeleteButtonClick { get; set; }

        /// <summary>
        /// Kept in the view state, so that the rows of a post-back carry their keys.
        /// </summary>
        public string DataKeyField
        {
            get { return (string)ViewState["DataKeyField"]; }
            set { ViewState["DataKeyField"] = value; }
        }

        public IGridProvider DataProvider { get; set; }

        public string EmptyGridText { get; set; }

        public bool EnableDataSourceResetOnCallback { get; set; }

        public string GroupBy { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridControlColumnCollection GridControlColumns
        {
            get { return columns; }
        }

        public ToolbarControl Toolbar
        {
            get { return toolbar; }
        }

        public event EventHandler<CallBackEventArgs> PreGridCallback;

        public event EventHandler<GridItemEventArgs> ItemDelete;

        public event EventHandler<GridItemEventArgs> ItemUpdate;

        private string CacheKey
        {
            get { return "GridControl.Data:" + Page.AppRelativeVirtualPath + ":" + UniqueID; }
        }

        /// <summary>
        /// The data bound last, kept in the session until the cache is cleared.
        /// </summary>
        public object DataSource
        {
            get
            {
                if (dataSource == null && Page != null && Page.Session != null)
                    dataSource = Page.Session[CacheKey];
                return dataSource;
            }
            set
            {
                var table = value as DataTable;
                if (table != null && table.DataSet == null)
                {
                    var set = new DataSet();
                    set.Tables.Add(table);
                    value = set;
                }
                dataSource = value;
                if (Page != null && Page.Session != null)
                    Page.Session[CacheKey] = value;
                AddColumnsFromData(value);
            }
        }

        public bool IsCallback
        {
            get { return HttpContext.Current != null && HttpContext.Current.Request[ClientID + "_CAGrid_CallbackParameter"] != null; }
        }

        public GridItemCollection Items
        {
            get
            {
                EnsureItems();
                return Grid.Items;
            }
        }

        public int RecordCount
        {
            get { return Items.Count; }
        }

        public IList<string> SelectedKeys
        {
            get { return selectedKeys; }
        }

        public GridItemCollection SelectedItems
        {
            get
            {
                var selected = new GridItemCollection();
                foreach (GridItem item in Items)
                {
                    if (selectedKeys.Contains(KeyOf(item)))
                        selected.Add(item);
                }
                return selected;
            }
        }

        public string SortBy
        {
            get { return HttpContext.Current == null ? null : HttpContext.Current.Request[ClientID + "_SortBy"]; }
        }

        public SortOrderEnum SortOrder
        {
            get
            {
                string order = HttpContext.Current == null ? null : HttpContext.Current.Request[ClientID + "_SortOrder"];
                return string.Equals(order, "DESC", StringComparison.OrdinalIgnoreCase) ? SortOrderEnum.Descending : SortOrderEnum.Ascending;
            }
        }

        public void ClearGridColumns()
        {
            columns.Clear();
        }

        public void ClearGridDataCache()
        {
            dataSource = null;
            if (Page != null && Page.Session != null)
                Page.Session.Remove(CacheKey);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Controls.Add(toolbar);
            Controls.Add(Grid);
            Page.RegisterRequiresPostBack(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (IsCallback && PreGridCallback != null)
                PreGridCallback(this, new CallBackEventArgs(HttpContext.Current.Request[ClientID + "_CAGrid_CallbackParameter"]));
            string deleted = HttpContext.Current.Request[UniqueID + "$delete"];
            if (!string.IsNullOrEmpty(deleted) && ItemDelete != null)
            {
                foreach (GridItem item in Items)
                {
                    if (KeyOf(item) == deleted)
                        ItemDelete(this, new GridItemEventArgs(item));
                }
            }
        }

        public override void DataBind()
        {
            Grid.Items.Clear();
            EnsureItems();
            base.DataBind();
        }

        private void EnsureItems()
        {
            if (Grid.Items.Count > 0)
                return;
            object data = DataSource;
            if (data == null && DataProvider != null)
                data = DataProvider.GetGridData();
            Grid.DataSource = data;
            Grid.DataBind();
            AddColumnsFromData(data);
        }

        /// <summary>
        /// A grid without columns gets one per column of its data, named by it.
        /// </summary>
        private void AddColumnsFromData(object data)
        {
            DataTable table = data is DataSet && ((DataSet)data).Tables.Count > 0 ? ((DataSet)data).Tables[0]
                : data is DataView ? ((DataView)data).Table : data as DataTable;
            if (columns.Count > 0 || table == null)
                return;
            foreach (DataColumn column in table.Columns)
                columns.Add(new GridControlColumn { DataField = column.ColumnName });
        }

        private string KeyOf(GridItem item)
        {
            return string.IsNullOrEmpty(DataKeyField) ? null : Convert.ToString(item[DataKeyField]);
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            string posted = postCollection[UniqueID + "$selected"];
            selectedKeys = string.IsNullOrEmpty(posted) ? new List<string>() : posted.Split(',').ToList();
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            toolbar.RenderControl(writer);
            List<GridControlColumn> shown = columns.Where(c => c.Visible).ToList();
            GridItemCollection items = Items;
            writer.Write("<table id=\"" + ClientID + "_CAGrid\" class=\"Grid\">");
            writer.Write("<tr><th></th>");
            if (shown.Count > 0)
            {
                foreach (GridControlColumn column in shown)
                    writer.Write("<th>" + HttpUtility.HtmlEncode(column.HeadingText ?? column.DataField) + "</th>");
            }
            else if (items.Count > 0)
            {
                foreach (string key in items[0].Keys)
                    writer.Write("<th>" + HttpUtility.HtmlEncode(key) + "</th>");
            }
            writer.Write("</tr>");
            if (items.Count == 0)
                writer.Write("<tr><td colspan=\"" + (shown.Count + 1) + "\">" + HttpUtility.HtmlEncode(EmptyGridText ?? string.Empty) + "</td></tr>");
            foreach (GridItem item in items)
            {
                string key = KeyOf(item);
                writer.Write("<tr><td>");
                if (key != null)
                    writer.Write("<input type=\"checkbox\" name=\"" + UniqueID + "$selected\" value=\"" + HttpUtility.HtmlAttributeEncode(key) + "\""
                        + (selectedKeys.Contains(key) ? " checked=\"checked\"" : "") + "/>");
                writer.Write("</td>");
                IEnumerable<string> fields = shown.Count > 0 ? shown.Select(c => c.DataField) : item.Keys;
                foreach (string field in fields)
                    writer.Write("<td>" + HttpUtility.HtmlEncode(Convert.ToString(item[field])) + "</td>");
                writer.Write("</tr>");
            }
            writer.Write("</table>");
        }
    }
}

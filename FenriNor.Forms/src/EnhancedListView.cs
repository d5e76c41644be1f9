/*
 * A user control that stacks a search box above a data-bound list view and exposes most list view
 * members and events as its own. Typing selects the first matching row. When the list's
 * BindingSource wraps a DataSet or DataTable, the table is filtered and the row is selected by its
 * _SortIndex column; otherwise the item texts are compared. An empty search clears the selection
 * and scrolls to the top. List view events are re-raised with this control as sender.
 */
using FenriNor.Forms.Controls;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace FenriNor.Forms
{
	public class EnhancedListView : UserControl, ISupportInitialize
	{
		#region Constants
		/// <summary>
		/// Column that must exist in the bound table. Its values both order the matching rows and
		/// serve as the list view index to select.
		/// </summary>
		private const string SORT_INDEX_COLUMN_NAME = "_SortIndex"; 
		#endregion

		#region Fields
		private System.ComponentModel.IContainer components;
		private SearchTextBox SearchBox;
		private BindableListView ListView;

		/// <summary>
		/// Index of the column that was last clicked
		/// </summary>
		private int m_sortColumnIndex;

		/// <summary>
		/// Indicates if the list view component has finished initialising
		/// </summary>
		private bool m_isInitialising = true;
		#endregion

		#region Designer generated code
		/// <summary>
		/// ListView is added before SearchBox, so SearchBox is last in the collection and is docked
		/// first at the top. The Fill list view then takes the remaining area.
		/// </summary>
		private void InitializeComponent()
		{
			this.SearchBox = new SearchTextBox();
			this.ListView = new BindableListView();
			this.ListView.BindingContextChangeCompleted += new EventHandler(this.ListView_BindingContextChangeCompleted);
			this.SuspendLayout();
			// 
			// SearchBox
			// 
			this.SearchBox.Dock = DockStyle.Top;
			this.SearchBox.Location = new Point(0, 0);
			this.SearchBox.Name = "SearchBox";
			this.SearchBox.Size = new Size(177, 20);
			this.SearchBox.TabIndex = 0;
			this.SearchBox.TextChanged += new EventHandler(this.SearchBox_TextChanged);
			// 
			// ListView
			// 
			this.ListView.Dock = DockStyle.Fill;
			this.ListView.HideSelection = false;
			this.ListView.Location = new Point(0, 20);
			this.ListView.Name = "ListView";
			this.ListView.Size = new Size(177, 140);
			this.ListView.TabIndex = 1;
			this.ListView.UseCompatibleStateImageBehavior = false;
			this.ListView.View = System.Windows.Forms.View.Details;
			this.ListView.ColumnClick += new ColumnClickEventHandler(this.ListView_ColumnClick);
			this.ListView.ItemActivate += new EventHandler(this.ListView_ItemActivate);
			this.ListView.ItemCheck += new ItemCheckEventHandler(this.ListView_ItemCheck);
			this.ListView.SelectedIndexChanged += new EventHandler(this.ListView_SelectedIndexChanged);
			// 
			// EnhancedListView
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.ListView);
			this.Controls.Add(this.SearchBox);
			this.Name = "EnhancedListView";
			this.Size = new Size(177, 160);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Constructors
		public EnhancedListView()
		{
			this.InitializeComponent();
			// enable double buffering on the list view to reduce flicker when its items are drawn
			// http://msdn.microsoft.com/en-us/library/system.windows.forms.control.doublebuffered.aspx
			Reflector.SetDoubleBuffered(this.ListView);
		} 
		#endregion

		#region Search / Locate
		/// <summary>
		/// Every text change reruns the search, so the selection follows each keystroke.
		/// </summary>
		void SearchBox_TextChanged(object sender, EventArgs e)
		{
			SearchListView(SearchBox.Text);
		}

		/// <summary>
		/// Searches the list view data for an item matching the text entered in the search box.
		/// A blank search text clears the selection and returns to the top of the list.
		/// </summary>
		/// <param name="text">The text to search for.</param>
		private void SearchListView(string text)
		{			
			if (String.IsNullOrEmpty(text))
			{
				// null or blank string so clear the selection
				this.ClearListViewSelectionAndReturnToTop();
				return;
			}

			this.SearchItems(text);			
			
		}

		

		private void SearchItems(string searchText)
		{
			// get the data
			BindingSource bindingSource = this.ListView.DataSource as BindingSource;
			// The table comes from the BindingSource: a DataSet supplies the table named by
			// DataMember, and a DataTable is used as is. Any other source, or no BindingSource at
			// all, falls back to scanning the list items.
			DataTable dataTable;

			// if the binding source has dataset then get the table
			if (bindingSource != null && bindingSource.DataSource is DataSet)
			{
				DataSet ds = (DataSet)bindingSource.DataSource;
				dataTable = ds.Tables[bindingSource.DataMember];

			} // if binding source has data table then use this
			else if(bindingSource != null && bindingSource.DataSource is DataTable)
			{
				dataTable = (DataTable)bindingSource.DataSource;

			} // else search the list view items directly
			else
			{
				this.SearchItemsByListViewItem(searchText);
				return;
			}

			// Escape values in the search text
			searchText = FenriNor.DataTableHelper.EscapeLikeValue(searchText);

			StringBuilder sb = new StringBuilder();
			foreach (ColumnHeader col in this.ListView.Columns)
			{
				if (sb.Length > 0)
				{
					sb.Append(" or ");
				}

				// Builds one LIKE prefix test per column and joins them with or, so a row matches
				// if any column starts with the text. Column header Names must equal the table's
				// column names. For columns Code and Name and the text ab, this gives:
				// Convert(Code, 'System.String') like 'ab%' or Convert(Name, 'System.String') like
				// 'ab%'.
				sb.Append("Convert(").Append(col.Name).Append(", 'System.String') like '").Append(searchText).Append("%'");				
			}

			// Matches are sorted by _SortIndex, so rows[0] is the match with the lowest index,
			// whatever the table's own row order.
			DataRow[] rows = dataTable.Select(sb.ToString(),SORT_INDEX_COLUMN_NAME + " ASC");

			if (rows.Length > 0)
			{				
				this.ListView.SelectIndex(Convert.ToInt32(rows[0][SORT_INDEX_COLUMN_NAME]));
			}
			else
			{
				this.ClearListViewSelectionAndReturnToTop();
			}
		}

		private void SearchItemsByListViewItem(string searchText)
		{
			System.Windows.Forms.ListView.ListViewItemCollection items = this.ListView.Items;
			ListViewItem item;
			int itemCount = items.Count;
			bool found = false;

			// Items are deselected one by one up to the first match, which is selected and
			// scrolled into view. Later items are left as they are, and if nothing matches, every
			// item ends up deselected. The match is an ordinal, case-insensitive prefix test on
			// any sub-item: with items Apple and Banana and the text ba, Apple is deselected and
			// Banana is selected.
			for (int i = 0; i < itemCount && !found; i++)
			{
				item = items[i];
				item.Selected = false;

				foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
				{
					if (subItem.Text.StartsWith(searchText, StringComparison.OrdinalIgnoreCase) &&
						!String.IsNullOrEmpty(searchText))
					{
						found = true;
						item.Selected = true;
						this.ListView.EnsureVisible(i);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns the list view to the top of the list.
		/// </summary>
		private void ClearListViewSelectionAndReturnToTop()
		{
			if (this.ListView.SelectedIndices.Count > 0)
			{
				foreach (int index in this.ListView.SelectedIndices)
				{
					this.ListView.Items[index].Selected = false;
				}
			}

			// with multi select enabled, deselect every item
			if (this.MultiSelect == true)
			{
				System.Windows.Forms.ListView.ListViewItemCollection items = this.ListView.Items;
				int itemCount = items.Count;

				for (int i = 0; i < itemCount; i++)
				{
					ListViewItem item = items[i];

					foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
					{
						item.Selected = false;
					}
				}
			}

			// ensure that the first item is visible (ie scroll to top of list)
			if (this.ListView.Items.Count > 0)
			{
				this.ListView.EnsureVisible(0);
			}
		} 
		#endregion

		#region Properties
		public bool SearchBoxVisible
		{
			get { return this.SearchBox.Visible; }
			set { this.SearchBox.Visible = value; }
		}

		public ItemActivation Activation
		{
			get { return this.ListView.Activation; }
			set { this.ListView.Activation = value; }
		}

		public bool CheckBoxes
		{
			get { return this.ListView.CheckBoxes; }
			set { this.ListView.CheckBoxes = value; }
		}

		public System.Windows.Forms.ListView.ColumnHeaderCollection Columns
		{
			get { return this.ListView.Columns; }
		}

		public ListViewItem FocusedItem
		{
			get { return this.ListView.FocusedItem; }
		}

		public bool FullRowSelect
		{
			get { return this.ListView.FullRowSelect; }
			set { this.ListView.FullRowSelect = value; }
		}

		public ColumnHeaderStyle HeaderStyle
		{
			get { return this.ListView.HeaderStyle; }
			set { this.ListView.HeaderStyle = value; }
		}

		public System.Windows.Forms.ListView.ListViewItemCollection Items
		{
			get { return this.ListView.Items; }
		}

		public ImageList LargeImageList
		{
			get { return this.ListView.LargeImageList; }
			set { this.ListView.LargeImageList = value; }
		}

		public System.Windows.Forms.ListView.SelectedIndexCollection SelectedIndices
		{
			get { return this.ListView.SelectedIndices; }
		}

		public ImageList SmallImageList
		{
			get { return this.ListView.SmallImageList; }
			set { this.ListView.SmallImageList = value; }
		}

		public System.Windows.Forms.View View
		{
			get { return this.ListView.View; }
			set { this.ListView.View = value; }
		}

		public bool MultiSelect
		{
			get { return this.ListView.MultiSelect; }
			set { this.ListView.MultiSelect = value; }
		}

		public bool GridLines
		{
			get { return this.ListView.GridLines; }
			set { this.ListView.GridLines = value; }
		}

		public System.Windows.Forms.ListView.CheckedIndexCollection CheckedIndices
		{
			get { return this.ListView.CheckedIndices; }
		}

		public System.Windows.Forms.ListView.CheckedListViewItemCollection CheckedItems
		{
			get { return this.ListView.CheckedItems; }
		}

		public System.Windows.Forms.ListView.SelectedListViewItemCollection SelectedItems
		{
			get { return this.ListView.SelectedItems; }
		}

		public SortOrder Sorting
		{
			get { return this.ListView.Sorting; }
			set { this.ListView.Sorting = value; }
		}

		/// <summary>
		/// Passed straight to the inner list. SearchItems takes the table path only when this is a
		/// BindingSource over a DataSet or DataTable.
		/// </summary>
		public object DataSource
		{
			get { return this.ListView.DataSource; }
			set { this.ListView.DataSource = value; }
		}

		public string DataMember
		{
			get { return this.ListView.DataMember; }
			set { this.ListView.DataMember = value; }
		}
		#endregion

		#region Methods
		public void BeginUpdate()
		{
			this.ListView.BeginUpdate();
		}

		public void EndUpdate()
		{
			this.ListView.EndUpdate();
		}

		public void EnsureVisible(int index)
		{
			this.ListView.EnsureVisible(index);
		}

		/// <summary>
		/// Forwards to the inner list view's BeginInit as well as setting the local flag. Callers
		/// pair it with EndInit.
		/// </summary>
		public void BeginInit()
		{
			this.ListView.BeginInit();
			this.m_isInitialising = true;
		}

		public void EndInit()
		{
			this.ListView.EndInit();
			this.m_isInitialising = false;
		}

		protected void OnBindingContextChangeCompleted(EventArgs e)
		{
			// Raises BindingContextChangeCompleted with this control as sender and
			// EventArgs.Empty, whatever arguments came from the inner list.
			EventHandler handler = this.BindingContextChangeCompleted;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Events
		public event ColumnClickEventHandler ColumnClick;
		public event EventHandler SelectedIndexChanged;
		public event EventHandler ItemActivate;
		public event ItemCheckEventHandler ItemCheck;
		public event EventHandler BindingContextChangeCompleted;

		private void ListView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// store the sorted column
			this.m_sortColumnIndex = e.Column;
			// The clicked column is stored, but no sorting is done here. Listeners receive the
			// same arguments with this control as sender.
			ColumnClickEventHandler handler = this.ColumnClick;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void ListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Re-raises the inner list's event with this control, not the inner list view, as
			// sender.
			EventHandler handler = this.SelectedIndexChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void ListView_ItemActivate(object sender, EventArgs e)
		{
			EventHandler handler = this.ItemActivate;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void ListView_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			ItemCheckEventHandler handler = this.ItemCheck;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void ListView_BindingContextChangeCompleted(object sender, EventArgs e)
		{
			// Relays the inner list's BindingContextChangeCompleted through
			// OnBindingContextChangeCompleted.
			this.OnBindingContextChangeCompleted(e);
		}
		#endregion
	}
}

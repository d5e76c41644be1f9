/*
 * Shows the rows of a bound list or list source as list view items, with one column per bindable
 * property, and keeps the items and the selection in step with a CurrencyManager. Binding starts
 * from EndInit, from a DataSource or DataMember change after init, or from a binding context
 * change. Each of these paths runs BindDataSource, which detaches the handlers, rebuilds the
 * columns and items, then reattaches to the manager's PositionChanged and the list's ListChanged.
 * ListChanged then patches single items in place. Selection flows both ways: position changes
 * select the matching item, and user selection moves the position. With AutoHeight on, the control
 * switches between two heights by item count.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace FenriNor.Forms
{
	public class BindableListView : FlickerFreeListView, ISupportInitialize
	{
		#region Constants

		private const int BATCH_SIZE = 20;

		#endregion

		#region Private Fields

		private object m_dataSource;
		private string m_dataMember;
		private CurrencyManager m_currencyManager;
		private IBindingList m_bindingList;
		private PropertyDescriptorCollection m_properties;
		/// <summary>
		/// Counter that is above zero while SelectIndex clears other selections, so
		/// OnSelectedIndexChanged does not write those passing states back to the currency manager.
		/// </summary>
		private int m_selectionMask = 0;
		/// <summary>
		/// Transparent means unset; GetItemForeColor and GetItemBackColor then fall back to the
		/// control's own colors.
		/// </summary>
		private Color m_itemForeColor = Color.Transparent;
		private Color m_itemBackColor = Color.Transparent;
		/// <summary>
		/// Height used by AdjustHeight when AutoHeight is on and there is more than one item;
		/// DefaultHeight covers zero or one item.
		/// </summary>
		private int m_maxHeight = 44;
		private int m_defaultHeight = 16;
		private bool m_autoHeight = false;
		/// <summary>
		/// Created lazily by Items the first time it is read with AutoHeight on, then reused.
		/// </summary>
		private BindableListViewItemCollection m_ListViewItemCollection;

		#endregion

		#region Public Properties

		public int MaxHeight
		{
			get { return this.m_maxHeight; }
			set { this.m_maxHeight = value; }
		}
	
		public int DefaultHeight
		{
			get { return this.m_defaultHeight; }
			set { this.m_defaultHeight = value; }
		}

		public bool AutoHeight
		{
			get { return this.m_autoHeight; }
			set { this.m_autoHeight = value; }
		}

		public Color ItemForeColor
		{
			get { return this.m_itemForeColor; }
			set { this.m_itemForeColor = value; }
		}

		public Color ItemBackColor
		{
			get { return this.m_itemBackColor; }
			set { this.m_itemBackColor = value; }
		}

		[
			TypeConverter("System.Windows.Forms.Design.DataSourceConverter, System.Design"),
			Category("Data")
		]
		public object DataSource
		{
			get { return this.m_dataSource; }
			set
			{
				if (this.m_dataSource != value)
				{
					if (value != null)
					{
						// Only IList or IListSource is accepted; null clears the source without a
						// type check.
						if (!(value is IList) && !(value is IListSource))
							throw new ArgumentException("Data source must be IList or IListSource");
					}
					this.m_dataSource = value;
					// Before EndInit has run, the value is only stored, and binding waits for
					// EndInit or a binding context change.
					if (m_initialized)
						this.SetBindings(this.m_dataSource);
					OnDataSourceChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Example with the defaults: 3 items set Height to 44, while 0 or 1 item sets it to 16.
		/// Does nothing when AutoHeight is off or the control is disposed.
		/// </summary>
		private void AdjustHeight(int itemCount)
		{
			if (!this.IsDisposed)
			{
				if (m_autoHeight)
					this.Height = (itemCount > 1) ? m_maxHeight : m_defaultHeight;
			}
		}

		[
			Category("Data"),
			Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))
		]
		public string DataMember
		{
			get { return this.m_dataMember; }
			set
			{
				if (this.m_dataMember != value)
				{
					this.m_dataMember = value;
					if (m_initialized)
						this.SetBindings(this.m_dataSource);
					 OnDataMemberChanged(EventArgs.Empty);
				}
			}
		}

		#endregion

		#region Constructors
		public BindableListView()
		{
			this.FullRowSelect = true;
		}

		#endregion

		#region Events

		protected virtual void OnDataSourceChanged(EventArgs e)
		{
			if (this.DataSourceChanged != null)
				this.DataSourceChanged(this, e);
		}

		public event EventHandler DataSourceChanged;

		protected virtual void OnDataMemberChanged(EventArgs e)
		{
			if (this.DataMemberChanged != null)
				this.DataMemberChanged(this, e);
		}

		public event EventHandler DataMemberChanged;

		/// <summary>
		/// A new binding context yields a different CurrencyManager, so the columns and items are
		/// rebuilt from scratch.
		/// </summary>
		protected override void OnBindingContextChanged(EventArgs e)
		{
			base.OnBindingContextChanged(e);
			BindDataSource(true);
		}

		/// <summary>
		/// Mirrors single-row changes of the bound list in the items, so a full rebuild is needed
		/// only for Reset and structural changes; afterwards it re-evaluates AutoHeight from the
		/// list's count.
		/// </summary>
		private void bindingList_ListChanged(object sender, ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
			case ListChangedType.ItemChanged:
				object changed = m_currencyManager.List[e.NewIndex];
				if ((e.NewIndex > -1) && (e.NewIndex < this.Items.Count))
				{
					BeginUpdate();
					RefreshItem(this.Items[e.NewIndex], changed);
					EndUpdate();
				}
				break;
			case ListChangedType.ItemAdded:
				object row = m_currencyManager.List[e.NewIndex];
				DataRowView drw = row as DataRowView;
				// A DataRowView still being added through AddNew is skipped, so uncommitted rows
				// get no item.
				if (drw == null || !drw.IsNew)
				{
					if (e.NewIndex > -1)
					{
						BeginUpdate();
						this.Items.Insert(e.NewIndex, BuildItem(row, this.GetItemForeColor(), this.GetItemBackColor()));
						EndUpdate();
						// The inserted row becomes the selection and is scrolled into view.
						this.SelectIndex(e.NewIndex);
					}
				}
				break;
			case ListChangedType.ItemDeleted:
				if ((e.NewIndex > -1) && (e.NewIndex < this.Items.Count))
				{
					this.Items.RemoveAt(e.NewIndex);
					// Selects the row that moved up into the deleted slot; SelectIndex ignores the
					// index when the deleted row was the last one.
					this.SelectIndex(e.NewIndex);
				}
				break;
			case ListChangedType.ItemMoved:
				if ((e.NewIndex > -1) && (e.NewIndex < this.Items.Count))
				{
					BeginUpdate();
					ListViewItem oldItem = this.Items[e.OldIndex];
					this.Items.RemoveAt(e.OldIndex);
					this.Items.Insert(e.NewIndex, oldItem);
					EndUpdate();
				}
				break;
			case ListChangedType.Reset:
				// Reset keeps the existing columns and reloads the items, read with the properties
				// of the list now bound: under Mono a binding source given a new list raises Reset
				// before PropertyDescriptorChanged.
				BindDataSource(true);
				break;
			default:
				// Any other change type, such as a property descriptor change, also reloads the
				// columns.
				BindDataSource(true);
				break;
			}
			if (sender is IBindingList)
				AdjustHeight(((IBindingList)sender).Count);
		}

		/// <summary>
		/// The property set of the bound items changed, so columns and items are rebuilt.
		/// </summary>
		private void currencyManager_MetaDataChanged(object sender, EventArgs e)
		{
			BindDataSource(true);
		}

		private void currencyManager_PositionChanged(object sender, EventArgs e)
		{
			this.SelectIndex(m_currencyManager.Position);
		}

		/// <summary>
		/// Makes index the single selected item and scrolls to it; out-of-range indexes, including
		/// -1, are ignored. The mask covers only the deselection loop, so the final Selected = true
		/// still reaches OnSelectedIndexChanged. When the call comes from PositionChanged, the
		/// position already equals index and nothing is written back.
		/// </summary>
		public void SelectIndex(int index)
		{
			// Only a list on a form is marked: a screen's list left bound below a newer screen is
			// off the form, and Mono's ListView has no item layout there to select or scroll in.
			if ((index > -1) && (index < Items.Count) && FindForm() != null)
			{
				m_selectionMask++;
				try
				{
					foreach (int i in this.SelectedIndices)
					{
						if (i != index) Items[i].Selected = false;
					}
				}
				finally
				{
					m_selectionMask--;
				}
				ListViewItem item = Items[index];
				if (item != null)
				{
					if (!item.Selected)
						 item.Selected = true;
				}
				this.EnsureVisible(index);
			}
		}
		#endregion

		#region Overriden Functionality
		protected override void OnItemActivate(EventArgs e)
		{
			// With check boxes shown, activating an item toggles the check of the first selected
			// item before the base raises ItemActivate.
			if (((this.CheckBoxes)) &&
				(0 < this.SelectedIndices.Count))
			{
				int index = SelectedIndices[0];
				this.Items[index].Checked = !this.Items[index].Checked;
			}
			base.OnItemActivate(e);
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			
			base.OnSelectedIndexChanged(e);
			// User selection moves the currency manager to the first selected index. This is
			// skipped while SelectIndex is masking and when the position already matches, which
			// stops a feedback loop with currencyManager_PositionChanged.
			if ((m_currencyManager != null) && 
				(SelectedIndices.Count > 0) && 
				(m_selectionMask == 0) && 
				(m_currencyManager.Position != SelectedIndices[0]))
			{
				m_currencyManager.Position = SelectedIndices[0];
			}
		}
		#endregion

		#region Private & Protected Methods
		/// <summary>
		/// reloadMetaData decides whether the column layout is refreshed. Handlers are detached
		/// first and reattached after the rebuild. BindingContextChangeCompleted is raised on every
		/// call, even when there is no context or source.
		/// </summary>
		private void BindDataSource(bool reloadMetaData)
		{
			UnhookBindingEvents();
			if (this.BindingContext != null && this.DataSource != null)
			{
				// BindingContext hands out one CurrencyManager per data source and member pair, so
				// this is the same manager that HookBindingEvents subscribes to.
				m_currencyManager = (CurrencyManager) this.BindingContext[DataSource, this.DataMember];
				if (m_currencyManager != null)
				{
					if (reloadMetaData) this.LoadColumns();
					using (new WaitCursor())
					{
						this.BeginUpdate();
						try
						{
							this.Items.Clear();
							AddItems();
						}
						finally
						{
							this.EndUpdate();
						}
					}
				}
			}
			HookBindingEvents();
			OnBindingContextChangeCompleted(EventArgs.Empty);
		}

		private void HookBindingEvents()
		{
			// Unhooking first means handlers are never attached twice. A list that is not an
			// IBindingList gives no change notifications, so its items are rebuilt only by
			// BindDataSource.
			UnhookBindingEvents();
			if (this.BindingContext != null && this.DataSource != null)
			{
				m_currencyManager = (CurrencyManager) this.BindingContext[DataSource, this.DataMember];
				if (m_currencyManager != null)
				{
					m_currencyManager.PositionChanged += new EventHandler(this.currencyManager_PositionChanged);
					m_bindingList = m_currencyManager.List as IBindingList;
					if (m_bindingList != null)
					{
						m_bindingList.ListChanged += new ListChangedEventHandler(this.bindingList_ListChanged);
					}
				}
			}
			else
			{
				m_currencyManager = null;
				m_bindingList = null;
			}
		}

		private void UnhookBindingEvents()
		{
			// Removes the handlers from the current manager and list and clears both fields, so a
			// second call does nothing.
			if (m_currencyManager != null)
			{
				m_currencyManager.PositionChanged -= new EventHandler(this.currencyManager_PositionChanged);
				m_currencyManager = null;
			}
			if (m_bindingList != null)
			{
				m_bindingList.ListChanged -= new ListChangedEventHandler(this.bindingList_ListChanged);
				m_bindingList = null;
			}
		}
		
		private void LoadColumns()
		{
			// The property descriptors used to read cell values are always refreshed, but columns
			// are only created when there are none, so columns defined beforehand are kept. Each
			// created column's Name is the property name, which is how GetItemValues and
			// RefreshItem match columns to properties.
			m_properties = m_currencyManager.GetItemProperties();
			
			if (this.Columns.Count == 0)
			{
				//create the columns
				ColumnHeader header;
				for (int i = 0; i < m_properties.Count; i++)
				{
					string name = m_properties[i].Name;
					// Within this namespace, ColumnHeader names the subclass declared at the end
					// of this file.
					header = new ColumnHeader();
					this.Columns.Add(header);
					header.Name = name;
					header.Text = m_properties[i].DisplayName;
					header.TextAlign = HorizontalAlignment.Left;
					header.Width = -2; //autosize
				}
				if (this.Columns.Count > 0) 
				{
					this.Columns[0].Width = -2; //autosize
				}
			}
		}

		public event EventHandler BindingContextChangeCompleted;

		protected void OnBindingContextChangeCompleted(EventArgs e)
		{
			if (BindingContextChangeCompleted != null)
				BindingContextChangeCompleted(this, EventArgs.Empty);
		}
		#endregion

		#region Methods ( AddItems)
		/// <summary>
		/// Adds one item per row of the currency manager's list, in list order, all with the same
		/// resolved colors. Its caller here clears the items first and wraps this in
		/// BeginUpdate/EndUpdate.
		/// </summary>
		protected void AddItems()
		{			
			// if no colors specified use those which are defined for the control
			Color foreColor = this.GetItemForeColor();
			Color backColor = this.GetItemBackColor();
			IList rows = m_currencyManager.List;
			ListView.ListViewItemCollection items = this.Items;
			for (int rowCount = 0, lastRow = rows.Count; rowCount < lastRow; rowCount++)
			{
				items.Add(BuildItem(rows[rowCount], foreColor, backColor));
			}
			// Lets pending window messages run before returning.
			System.Windows.Forms.Application.DoEvents();
		}

		/// <summary>
		/// Builds one text per column, in column order, by matching the column Name to the property
		/// Name (ordinal, case-sensitive). A column with no matching property keeps a null text,
		/// and a null property value becomes an empty string. Example: columns Id and Note with
		/// properties Id and Name give ["7", null] for a row whose Id is 7.
		/// </summary>
		private string[] GetItemValues(object row)
		{
			string[] texts = new string[Columns.Count];
			int index = 0;
			foreach (ColumnHeader c in Columns)
			{
				for (int j = 0; j < m_properties.Count; j++)
				{
					if (m_properties[j].Name.Equals(c.Name, StringComparison.Ordinal))
					{
						texts[index] = Convert.ToString(m_properties[j].GetValue(row), CultureInfo.CurrentUICulture);
						break;
					}
				}
				index++;
			}
			return texts;
		}

		private ListViewItem BuildItem(object row, Color foreColor, Color backColor)
		{
			string[] texts = this.GetItemValues(row);
			ListViewItem item = new ListViewItem(texts);
			item.ForeColor = foreColor;
			item.BackColor = backColor;
			return item;
		}

		/// <summary>
		/// Rewrites an existing item's texts in place: column 0 maps to the item Text and column n
		/// to SubItems[n], matched by name as in GetItemValues. Columns with no match keep their
		/// old text.
		/// </summary>
		private void RefreshItem(ListViewItem item, object row)
		{
				ColumnHeader cm;
				int Count = Columns.Count;
				if (Count > 0)
				{
					cm = (ColumnHeader)Columns[0];
					for (int j = 0; j < m_properties.Count; j++)
					{
						if (m_properties[j].Name.Equals(cm.Name, StringComparison.Ordinal))
						{
							item.Text = Convert.ToString(m_properties[j].GetValue(row), CultureInfo.CurrentUICulture);
							break;
						}
					}
					for(int index = 1; index < Count; index++)
					{
						cm = (ColumnHeader)Columns[index];
						for (int j = 0; j < m_properties.Count; j++)
						{
							if (m_properties[j].Name.Equals(cm.Name, StringComparison.Ordinal))
							{
								item.SubItems[index].Text = Convert.ToString(m_properties[j].GetValue(row), CultureInfo.CurrentUICulture);
								break;
							}
						}
					}

				}
		}

		protected Color GetItemForeColor()
		{
			// Example: with ItemForeColor left as Transparent, the control's ForeColor is used;
			// any other value is used as is.
			return (this.m_itemForeColor == Color.Transparent) ? this.ForeColor : this.m_itemForeColor;
		}

		protected Color GetItemBackColor()
		{
			return (this.m_itemBackColor == Color.Transparent) ? this.BackColor : this.m_itemBackColor;
		}

		/// <summary>
		/// For items added by hand; resets the height for the now-empty list.
		/// </summary>
		public void ClearItems()
		{
			Items.Clear();
			AdjustHeight(Items.Count);
		}

		/// <summary>
		/// Builds an item from the first text plus one subitem per extra text, all using the
		/// resolved item colors and the control font, then re-evaluates AutoHeight.
		/// </summary>
		public ListViewItem AddItem(string name, params string[] subItemNames)
		{
			ListViewItem item = new ListViewItem(name);
			item.BackColor = this.GetItemBackColor();
			item.ForeColor = this.GetItemForeColor();
			item.Font = this.Font;
			
			foreach (string subItemName in subItemNames)
			{
				item.SubItems.Add(subItemName, item.ForeColor, item.BackColor, item.Font);
			}
			Items.Add(item);
			AdjustHeight(Items.Count);
			return item;
		}
		#endregion

		#region Hide Items property
		/// <summary>
		/// Hides the base property. With AutoHeight on, code going through a BindableListView
		/// reference gets a collection that resizes the control on Add, Remove and Clear. Access
		/// through a ListView reference reaches base.Items and skips the resizing.
		/// </summary>
		new public ListView.ListViewItemCollection Items
		{
			get 
			{
				if (m_autoHeight)
				{
					if (m_ListViewItemCollection == null)
					{
						m_ListViewItemCollection = new BindableListViewItemCollection(this);
					}
					return m_ListViewItemCollection;
				}
				return base.Items;
			}
		}

		/// <summary>
		/// Overrides only Add, Remove and Clear; other members such as Insert and RemoveAt do not
		/// resize.
		/// </summary>
		private class BindableListViewItemCollection : ListView.ListViewItemCollection
		{
			readonly private BindableListView m_owner;

			public BindableListViewItemCollection(BindableListView owner) : base(owner)
			{
				m_owner = owner;
			}

			public override ListViewItem Add(ListViewItem value)
			{
				ListViewItem item = base.Add(value);
				m_owner.AdjustHeight(Count);
				return item;
			}

			public override void Remove(ListViewItem item)
			{
				base.Remove(item);
				m_owner.AdjustHeight(Count);
			}

			public override void Clear()
			{
				base.Clear();
				m_owner.AdjustHeight(Count);
			}
		}

		#endregion

		#region ISupportInitialize Members

		/// <summary>
		/// False until EndInit completes; BeginInit sets it back, so the property setters defer
		/// binding.
		/// </summary>
		bool m_initialized;
		public void BeginInit()
		{
			m_initialized = false;
		}

		public void EndInit()
		{
			// Binds the stored DataSource once when init was pending, then marks the control
			// initialized.
			if (!m_initialized)
			{
				SetBindings(this.m_dataSource);
			}
			m_initialized = true;
		}

		/// <summary>
		/// Rebinds fully, then sizes from the source's own item count. For an IListSource that is
		/// the count of its GetList result, not of the DataMember list.
		/// </summary>
		void SetBindings(object datasource)
		{
			BindDataSource(true);
			int count = 0;
			if (datasource != null)
			{
				if (datasource is System.Collections.IList)
				{
					count = ((IList)datasource).Count;
				}
				else if (datasource is System.ComponentModel.IListSource)
				{
					count = ((System.ComponentModel.IListSource)datasource).GetList().Count;
				}
			}
			AdjustHeight(count);
		}

		#endregion

		#region IDisposable Implementation

		protected override void Dispose(bool disposing)
		{
			// Detaches from the currency manager and list first, so they no longer call into this
			// control after it is gone.
			UnhookBindingEvents();
			base.Dispose(disposing);
		}

		#endregion
	}

	/// <summary>
	/// Adds nothing to the base header; LoadColumns creates this type.
	/// </summary>
	public class ColumnHeader : System.Windows.Forms.ColumnHeader
	{
		public ColumnHeader() : base()
		{
		}
	}

}

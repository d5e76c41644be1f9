/*
 * Compact control showing a single value in a list box, with edit and clear buttons beside it. The
 * list box accepts no selection: SelectedItem is simply its first item, and setting it replaces
 * all items. The edit button only raises EditClick, while the clear button empties whatever list
 * backs the control and then raises Cleared. With AutoHeight on, the height switches between
 * MaxHeight and DefaultHeight by item count. This happens when DataSource is set, on layout passes
 * and on list change notifications.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenriNor.Forms
{
  /// <summary>
  /// A small single column picker control.
  /// </summary>
  public class Picker : UserControl, ISupportInitialize
  {
    #region Private Variables

    /// <summary>
    /// Heights used by AdjustHeight: MaxHeight when more than one item is shown, DefaultHeight
    /// otherwise.
    /// </summary>
    private int m_maxHeight = 44;
    private int m_defaultHeight = 16;

    private bool m_autoHeight;
    private bool m_isInitializing = true;

    EventHandler m_handleEditClick;

    EventHandler m_handleClearClick;

    bool disposed ;

    #endregion
  private System.ComponentModel.IContainer components;
    private FenriNor.Forms.ImageButton btnClear;
    private FenriNor.Forms.ImageButton btnEdit;
    private FenriNor.Forms.FlickerFreeListBox listbox;
    private System.Windows.Forms.Panel pnlBtns;

    #region Constructors

    public Picker()
    {
      InitializeComponent();
      this.Layout += new LayoutEventHandler(Picker_Layout);
      // No selection is possible, so the list box serves only to display the value.
      listbox.SelectionMode = SelectionMode.None;
    }

    #endregion

    #region Events

    /// <summary>
    /// A binding context given to the picker (as the owner pickers get a new one to bind their
    /// list again) goes on to the list box; Mono's list box keeps the context it first took from
    /// its parent.
    /// </summary>
    protected override void OnBindingContextChanged(EventArgs e)
    {
      base.OnBindingContextChanged(e);
      listbox.BindingContext = BindingContext;
    }

    /// <summary>
    /// Only grows the control. With one item or none nothing is adjusted here, so shrinking back
    /// depends on a DataSource assignment or a list change notification.
    /// </summary>
    void Picker_Layout(object sender, LayoutEventArgs e)
    {
      if (listbox.Items.Count > 1)
        AdjustHeight(listbox.Items.Count);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Hiding the clear button moves the edit button into its position. Showing it puts the edit
    /// button back to the clear button's left, separated by the current gap. The list box width is
    /// then set to end that gap before the edit button.
    /// </summary>
    public bool ClearButton
    {
      get { return btnClear.Visible; }
      set
      {
        if (value != btnClear.Visible)
        {
          var gap = btnEdit.Left - (listbox.Right - pnlBtns.Left);
          if (value)
          {
            btnEdit.Left = btnClear.Left - btnEdit.Width - gap;
          }
          else
          {
            btnEdit.Left = btnClear.Left;
          }
          listbox.Width = pnlBtns.Left + btnEdit.Left - gap;
          btnClear.Visible = value;
        }
      }
    }

    public bool AutoHeight
    {
      get { return m_autoHeight; }
      set { m_autoHeight = value; }
    }

    public int MaxHeight
    {
      get { return m_maxHeight; }
      set { m_maxHeight = value; }
    }

    public int DefaultHeight
    {
      get { return m_defaultHeight; }
      set { m_defaultHeight = value; }
    }

    public Color ItemForeColor
    {
      get { return listbox.ForeColor; }
      set { listbox.ForeColor = value; }
    }

    public Color ItemBackColor
    {
      get { return listbox.BackColor; }
      set { listbox.BackColor = value; }
    }

    public String DisplayMember
    {
      get { return listbox.DisplayMember; }
      set { listbox.DisplayMember = value; }
    }

    public String ValueMember
    {
      get { return listbox.ValueMember; }
      set { listbox.ValueMember = value; }
    }

    public virtual object DataSource
    {
      get
      {
        return listbox.DataSource;
      }
      set
      {
        // The handler is detached from the old source before the source is replaced, so it stays
        // subscribed to only one list. The height is then recalculated from the new item count.
        DetachListChangedHandler(listbox.DataSource);
        // Mono's ListBox selects an item when its data source changes, which a list without
        // selection refuses, so selection is off again only after the source is assigned.
        listbox.SelectionMode = SelectionMode.One;
        listbox.DataSource = value;
        listbox.SelectionMode = SelectionMode.None;
        AttachListChangedHandler(value);
        AdjustHeight(listbox.Items.Count);
      }
    }

    /// <summary>
    /// Does nothing unless AutoHeight is already true, so AutoHeight must be set before DataSource
    /// for list changes to resize the control. IBindingList is checked first, IObservableListSource
    /// otherwise.
    /// </summary>
    private void AttachListChangedHandler(object datasource)
    {
      if (m_autoHeight == false) return;

      var bindingList = datasource as IBindingList;
      if (bindingList != null)
      {
        bindingList.ListChanged += Item_ListChanged;
      }
      else
      {
        if (datasource is IObservableListSource)
        {
          ((IObservableListSource)datasource).ListChanged += Item_ListChanged;
        }
      }
    }

    private void DetachListChangedHandler(object datasource)
    {
      var bindingList = datasource as IBindingList;
      if (bindingList != null)
      {
        bindingList.ListChanged -= Item_ListChanged;
      }
      else
      {
        if (datasource is IObservableListSource)
        {
          ((IObservableListSource)datasource).ListChanged -= Item_ListChanged;
        }
      }
    }

    /// <summary>
    /// Resizes from the sender's current count when the sender is an IBindingList.
    /// </summary>
    private void Item_ListChanged(object sender, ListChangedEventArgs e)
    {
      var list = sender as IBindingList;
      if (list != null)
      {
        AdjustHeight(list.Count);
      }
    }

    public ControlBindingsCollection DataBindings
    {
      get { return listbox.DataBindings; }
    }

    public ListBox.ObjectCollection Items
    {
      get { return listbox.Items; }
    }

    /// <summary>
    /// Returns the first item, or null when there are none; setting clears all items and adds the
    /// one value.
    /// </summary>
    public Object SelectedItem
    {
      get
      {
        if (listbox.Items.Count > 0)
        {
          return listbox.Items[0];
        }
        return null;
      }
      set
      {
        listbox.Items.Clear();
        if (value != null) listbox.Items.Add(value);
      }
    }

    public Image EditButtonImage
    {
      get { return btnEdit.Image; }
      set
      {
        btnEdit.Image = value;
      }
    }

    public Image EditButtonDisabledImage
    {
      get { return btnEdit.DisabledImage; }
      set
      {
        btnEdit.DisabledImage = value;
      }
    }

    public Image ClearButtonImage
    {
      get { return btnClear.Image; }
      set
      {
        btnClear.Image = value;
      }
    }

    public Image ClearButtonDisabledImage
    {
      get { return btnClear.DisabledImage; }
      set
      {
        btnClear.DisabledImage = value;
      }
    }

    public new bool Enabled
    {
      get { return base.Enabled; }
      set
      {
        base.Enabled = value;
        btnEdit.Enabled = value;
        btnClear.Enabled = value;
      }
    }

    /// <summary>
    /// Hides the base Font so only the list box font changes; the control's own font, which drives
    /// its auto-scaling, is untouched.
    /// </summary>
    public new Font Font
    {
      get { return listbox.Font; }
      set { listbox.Font = value; }
    }


    #endregion


    #region Public Events

    /// <summary>
    /// Raised when the edit button is clicked.
    /// </summary>
    public event EventHandler EditClick
    {
      add
      {
        m_handleEditClick += value;
      }
      remove
      {
        m_handleEditClick -= value;
      }
    }

    /// <summary>
    /// Raised when the clear button is clicked.
    /// </summary>
    public event EventHandler Cleared
    {
      add
      {
        m_handleClearClick += value;
      }
      remove
      {
        m_handleClearClick -= value;
      }
    }

    #endregion 


    #region Event Triggers

    /// <summary>
    /// Copied to a local before the null check, then raised with this control as sender.
    /// </summary>
    private void btnEdit_Click(object sender, EventArgs e)
    {
      EventHandler edit = m_handleEditClick;
      if (edit != null) edit(this, e);
    }

    #endregion


    #region Internal Methods

    private void AdjustHeight(int itemCount)
    {
      if (m_autoHeight)
      {
        // With the default values, two or more items make the control 44 pixels high, and one or
        // none make it 16.
        this.Height = (itemCount > 1) ? m_maxHeight : m_defaultHeight;
      }
    }

    private void btnClear_Click(object sender, EventArgs e)
    {
      // Clears the list that actually holds the items. That is the Items collection when unbound,
      // the first contained list of a list source that holds collections, the list source's list,
      // or the bound IList itself. Other source types are left untouched, but Cleared is raised in
      // every case.
      var datasource = listbox.DataSource;
      if (datasource == null)
      {
        listbox.Items.Clear();
      }
      else if (datasource is IListSource)
      {
        var sl = (IListSource)datasource;
        if (sl.ContainsListCollection)
        {
          ((IList)sl.GetList()[0]).Clear();
        }
        else
        {
          sl.GetList().Clear();
        }
      }
      else if (datasource is IList)
      {
        ((IList)datasource).Clear();
      }
      
      EventHandler clear = m_handleClearClick;
      if (clear != null) clear(this, e);
    }
    #endregion

    #region Public Methods

    public void Clear()
    {
      // Goes through the same path as a click, so Cleared is raised too.
      btnClear_Click(btnClear, new EventArgs());
    }

    #endregion

    #region Designer Support

    void ISupportInitialize.BeginInit()
    {
      m_isInitializing = true;
    }

    void ISupportInitialize.EndInit()
    {
      m_isInitializing = false;
    }

    protected override void Dispose(bool disposing)
    {
      // The disposed flag makes repeated calls do nothing. Child controls are disposed only when
      // disposing is true, while the list handler and Layout handler are removed either way.
      if (!disposed)
      {
        if (disposing)
        {
          foreach (Control ctrl in Controls)
          {
            if (!ctrl.IsDisposed)
            {
              ctrl.Dispose();
            }
          }
        }
        DetachListChangedHandler(listbox.DataSource);
        if (disposing && (components != null))
        {
          components.Dispose();
        }
        // A new delegate over the same method and target compares equal, so this removes the
        // subscription made in the constructor.
        Layout -= new LayoutEventHandler(Picker_Layout);
        base.Dispose(disposing);
      }
      disposed = true;
    }

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(Picker));
      this.listbox = new FenriNor.Forms.FlickerFreeListBox();
      this.pnlBtns = new System.Windows.Forms.Panel();
      this.btnEdit = new FenriNor.Forms.ImageButton();
      this.btnClear = new FenriNor.Forms.ImageButton();
      this.pnlBtns.SuspendLayout();
      this.SuspendLayout();
      // 
      // listbox
      // 
      this.listbox.Cursor = System.Windows.Forms.Cursors.Default;
      this.listbox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listbox.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.listbox.FormattingEnabled = true;
      this.listbox.IntegralHeight = false;
      this.listbox.Location = new System.Drawing.Point(0, 0);
      this.listbox.Margin = new System.Windows.Forms.Padding(0);
      this.listbox.Name = "listbox";
      this.listbox.Size = new System.Drawing.Size(154, 19);
      this.listbox.TabIndex = 0;
      // 
      // pnlBtns
      // 
      this.pnlBtns.Controls.Add(this.btnEdit);
      this.pnlBtns.Controls.Add(this.btnClear);
      this.pnlBtns.Dock = System.Windows.Forms.DockStyle.Right;
      this.pnlBtns.Location = new System.Drawing.Point(154, 0);
      this.pnlBtns.Name = "pnlBtns";
      this.pnlBtns.Size = new System.Drawing.Size(35, 19);
      this.pnlBtns.TabIndex = 3;
      // 
      // btnEdit
      // 
      this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnEdit.BorderColor = System.Drawing.SystemColors.ControlDarkDark;
      this.btnEdit.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.btnEdit.DisabledImage = null;
      this.btnEdit.Location = new System.Drawing.Point(1, 0);
      this.btnEdit.Margin = new System.Windows.Forms.Padding(0);
      this.btnEdit.Name = "btnEdit";
      this.btnEdit.Size = new System.Drawing.Size(16, 16);
      this.btnEdit.SizeMode = FenriNor.Forms.ImageButtonSizeMode.CenterImage;
      this.btnEdit.TabIndex = 1;
      this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
      // 
      // btnClear
      // 
      this.btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnClear.BorderColor = System.Drawing.SystemColors.ControlDarkDark;
      this.btnClear.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.btnClear.DisabledImage = null;
      this.btnClear.Location = new System.Drawing.Point(18, 0);
      this.btnClear.Margin = new System.Windows.Forms.Padding(0);
      this.btnClear.Name = "btnClear";
      this.btnClear.Size = new System.Drawing.Size(16, 16);
      this.btnClear.SizeMode = FenriNor.Forms.ImageButtonSizeMode.CenterImage;
      this.btnClear.TabIndex = 2;
      this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
      // 
      // Picker
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.Controls.Add(this.listbox);
      this.Controls.Add(this.pnlBtns);
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "Picker";
      this.Size = new System.Drawing.Size(189, 19);
      this.pnlBtns.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion
  }
}

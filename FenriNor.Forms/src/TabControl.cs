/*
 * Tab control that mirrors its pages in a context menu. Each added page gets a menu item with the
 * page text, and clicking an item selects the tab at the same position. The item of the selected
 * tab is checked. The menu is created lazily on first need, and m_currentTabIndex remembers which
 * item carries the check mark so it can be moved on each selection change. Menu items are matched
 * to tabs purely by index.
 */
namespace FenriNor.Forms
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class TabControl : System.Windows.Forms.TabControl, ISupportInitialize
	{
		private ContextMenu m_menu;
		private IContainer components;

		protected override void OnControlAdded(ControlEventArgs e)
		{
			TabPage page = e.Control as TabPage;
			if (page != null)
			{
				AddMenuItem(page);
			}
			base.OnControlAdded(e);
		}
		protected override void OnControlRemoved(ControlEventArgs e)
		{
			TabPage page = e.Control as TabPage;
			if (page != null)
			{
				RemoveMenuItem(page);
			}
			base.OnControlRemoved(e);
		}

		private void AddMenuItem(TabPage value)
		{
			if (m_menu == null)
			{
				InitializeContextMenu();
			}

			System.Windows.Forms.MenuItem item = new System.Windows.Forms.MenuItem();
			item.Text = value.Text;
			item.Click += new EventHandler(MenuItem_Click);
			m_menu.MenuItems.Add(item);

			// While no index has been recorded yet, the first tab is selected as soon as a page
			// arrives.
			if (m_currentTabIndex == -1)
			{
				SelectedIndex = 0;
			}
		}
		private void RemoveMenuItem(TabPage value)
		{
			RemoveMenuItemAt(TabPages.IndexOf(value));
		}
		private void RemoveMenuItemAt(int index)
		{
			// An index of -1 or past the end of the menu removes nothing; otherwise the click
			// handler is detached before the item goes.
			if (index > -1 && index < m_menu.MenuItems.Count)
			{
				System.Windows.Forms.MenuItem item = m_menu.MenuItems[index];
				item.Click -= new EventHandler(MenuItem_Click);
				m_menu.MenuItems.RemoveAt(index);
			}
		}
		private void InitializeContextMenu()
		{
			// Layout is suspended only around creating and attaching the new menu.
			this.SuspendLayout();
			m_menu = new ContextMenu();
			this.ContextMenu = m_menu;
			this.ResumeLayout();
		}
		private void MenuItem_Click(object sender, EventArgs e)
		{
			// Relies on menu item order matching tab page order.
			int index = m_menu.MenuItems.IndexOf((System.Windows.Forms.MenuItem)sender);
			SelectedIndex = index;
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			UpdateTabSelection();
			base.OnSelectedIndexChanged(e);
		}
		private void UpdateTabSelection()
		{
			if (m_menu == null)
			{
				InitializeContextMenu();
			}

			Menu.MenuItemCollection items = m_menu.MenuItems;
			// The old mark is cleared before m_currentTabIndex is overwritten, because afterwards
			// the old item could not be found again.
			if (m_currentTabIndex > -1 && m_currentTabIndex < items.Count)
			{
				items[m_currentTabIndex].Checked = false;
			}

			m_currentTabIndex = SelectedIndex;
			if (m_currentTabIndex > -1 && m_currentTabIndex < items.Count)
			{
				items[m_currentTabIndex].Checked = true;
			}
		}

		void ISupportInitialize.BeginInit()
		{
			// Gives the control its own BindingContext instead of inheriting the parent's.
			this.BindingContext = new BindingContext();
			m_isInitializing = true;
		}
		void ISupportInitialize.EndInit()
		{
			m_isInitializing = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			components = new Container();
		}

		/// <summary>
		/// -1 means no tab has been checked yet.
		/// </summary>
		private int m_currentTabIndex = -1;
		private bool m_isInitializing = true;
	}
}

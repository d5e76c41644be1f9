/*
 * A menu item whose drop-down lists earlier steps of the form workflow, newest first, and returns
 * to the chosen step after validation. Initialize sets the state manager through the base class
 * and builds the list at once. Parent_Popup rebuilds the list from the manager's States array on
 * each call. The item is enabled only when the caller-set flag is on and at least one earlier step
 * is listed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using FenriNor.Forms.Application;


namespace FenriNor.Forms
{
	public class NavigationMenu : MenuItem, IInitializable
	{
		#region Methods
		
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = new System.ComponentModel.Container();

		#region Designer generated code
		private void InitializeComponent()
		{
		}
		#endregion

		#endregion

		#region Methods

		public NavigationMenu()
		{
			InitializeComponent();
		}
		
		//--------------------------------------------------------------------

		public void Parent_Popup(object sender, EventArgs e)
		{
			ToolStripMenuItem menuItem;
			ToolStripItemCollection items = DropDownItems;
			FormWorkflowState[]    historyList = m_stateManager.States;

			items.Clear ();

			// The last entry of States is left out and the rest are added in reverse. With five
			// states, indices 3, 2, 1 and 0 become items 0 to 3.
			for (int i = historyList.Length - 2; i > -1; i--)
			{
				menuItem = new ToolStripMenuItem();
				menuItem.Text  = historyList [i].Text;
				menuItem.Click += new EventHandler(MenuItem_Click);

				items.Add (menuItem);
			}
			base.Enabled = m_enabled && (items.Count > 0);
		}

		//--------------------------------------------------------------------

		private void MenuItem_Click(object sender, EventArgs e)
		{
			if(Validate())
			{
				ToolStripMenuItem	menuItem = (ToolStripMenuItem) sender;
				ToolStripItemCollection items = DropDownItems;
				// Maps the clicked position back to its index in States. With four items, the top
				// item (index 0) gives 4 - 0 - 1 = 3, and the bottom item gives 0.
				int stateIndex = (items.Count - items.IndexOf(menuItem)) - 1;

				m_stateManager.ReturnTo(stateIndex);
			}
		}

		//--------------------------------------------------------------------

		private bool m_enabled = true;
		public new bool Enabled
		{
			get { return base.Enabled; }
			set 
			{
				m_enabled = value;
				base.Enabled = (m_enabled && (DropDownItems.Count > 0));
			}
		}

		//--------------------------------------------------------------------

		public override void Initialize(object controller)
		{
			base.Initialize(controller);

			Parent_Popup(Owner, EventArgs.Empty);
		}
		
		#endregion
	}
}

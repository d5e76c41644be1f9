/*
 * A tool strip menu item that, when CausesValidation is set, asks the current form workflow state
 * to validate before raising Click. Initialize must receive a FormWorkflowState to supply the
 * state manager. Until then, or while the manager has no current state, validation passes.
 */
using System;
using System.Windows.Forms;

using FenriNor.Forms.Application;


namespace FenriNor.Forms
{
	public class MenuItem : ToolStripMenuItem, IInitializable
	{
		#region Fields
		
		protected FormWorkflowStatesManager m_stateManager;
		private bool m_causesValidation;

		#endregion

		#region Properties
		public bool CausesValidation
		{
			get { return m_causesValidation; }
			set { m_causesValidation = value; }
		}

		#endregion

		#region Events


		protected override void OnClick(EventArgs e)
		{
			if (Validate()) base.OnClick(e);
		}
		#endregion

		#region Validation

		protected bool Validate()
		{
			if (m_causesValidation)
			{
				using (new WaitCursor())
				{
					// Any exception from the state's Validate is caught and the method returns
					// false, so the click does not go ahead.
					try
					{
						if (m_stateManager != null && m_stateManager.Current != null)
						{
							return m_stateManager.Current.Validate();
						}
					}
					catch { return false; }
				}
			}

			return true;
		}
		#endregion

		#region IInitializable Members
		public ToolStripItemCollection MenuItems
		{
			get { return DropDownItems; }
		}

		//--------------------------------------------------------------------

		public virtual void Initialize(object controller)
		{
			if (controller is FormWorkflowState)
			{
				m_stateManager = ((FormWorkflowState) controller).Manager;
			}
			else
			{
				throw new ArgumentException("Controller must be a " + typeof(FormWorkflowState).FullName
					+ " instance");
			}
		}
		#endregion
	}
}

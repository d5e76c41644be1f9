/*
 * Base for one screen state in a workflow run by a FormWorkflowStatesManager; subclasses supply
 * entering, leaving and validation. The manager is attached through SetManager. After that, the
 * state's back color is pushed to the manager's display, and resources are read from that display.
 */
using System;
using System.Collections.Generic;
using FenriNor.Application;
using System.Drawing;

namespace FenriNor.Forms.Application
{
	public abstract class FormWorkflowState : IWorkflowState
	{
		#region Protected Variables
		protected FormWorkflowStatesManager m_manager;
		protected string m_title = string.Empty;
		protected string m_name;
		protected Color m_backColor = SystemColors.Window;
		/// <summary>
		/// Stays -1 until the manager side assigns a position through the internal setter.
		/// </summary>
		private int m_index = -1;
		#endregion

		#region Protected Abstract Members
		protected internal abstract void Enter(StateEnterArgs args);
		protected internal abstract void Leave(StateLeaveArgs args);
		#endregion

		#region IWorkflowState Members
		public abstract bool Validate();
		public virtual string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		public virtual bool InvokeUIInstantiatedOnSIPVisibilityChange
		{
			get { return false; }
		}
		public virtual string Text
		{
			get { return m_title; }
			set { m_title = value; }
		}
		public virtual Color BackColor
		{
			get { return m_backColor; }
			set
			{
				// Before a manager is attached, the color is only stored; SetManager applies it
				// later.
				m_backColor = value;
				if (m_manager != null)
				{
					m_manager.Display.BackColor = value;
				}
			}
		}

		void IWorkflowState.SetManager(IWorkflowStateManager manager)
		{
			// The cast requires a FormWorkflowStatesManager; any other manager type throws
			// InvalidCastException.
			m_manager = (FormWorkflowStatesManager)manager;
			m_manager.Display.BackColor = m_backColor;
		}
		#endregion

		#region Public Properties
		public int Index
		{
			get { return m_index; }
			internal set { m_index = value; }
		}
		public FormWorkflowStatesManager Manager
		{
			get { return m_manager; }
		}
		IWorkflowStateManager IWorkflowState.Manager
		{
			get { return m_manager; }
		}
		#endregion

		#region Protected Properties
		protected object this[string name]
		{
			// Uses the dictionary indexer, so an unknown name throws KeyNotFoundException.
			get { return this.Resources[name]; }
		}
		protected Dictionary<string, object> Resources
		{
			get
			{
				// A manager must already be attached. While it has no display, reads go to an
				// empty dictionary owned by this state.
				if (this.m_manager.Display == null)
				{
					return emptyResources;
				}
				return this.m_manager.Display.Resources;
			}
		}
		#endregion

		#region Protected Methods
		protected internal virtual void Unload()
		{
		}
		protected internal virtual void UIInstantiated()
		{
		}
		protected internal virtual void UILayoutCompleted()
		{
		}
		protected void Refresh()
		{
			this.m_manager.Refresh();
		}
		#endregion

		#region Private Variables
		private Dictionary<string, object> emptyResources = new Dictionary<string, object>();
		protected EventManager m_eventManager = new EventManager();
		#endregion
	}
}

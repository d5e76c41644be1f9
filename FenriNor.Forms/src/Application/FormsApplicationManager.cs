/*
 * Runs workflow screens as a stack of FormWorkflowStatesManager instances, one per Run call, and
 * tears them down from the top. Run disables the display of the manager below before pushing the
 * new one. Return pops the top only if its Exit agrees, then re-enables the one beneath. Exit
 * drains the whole stack the same way and raises Exited once, and Dispose forces that shutdown.
 * State definitions live in a name-keyed dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WinApi = FenriNor.Interop.WinApi;

namespace FenriNor.Forms.Application
{
	public class FormsApplicationManager : FenriNor.Application.IApplicationManager, IDisposable
	{
		private bool m_isDisposed;
		private bool m_isExited;
		
		protected IApplicationHost m_host;
		private IntPtr m_hMutex = IntPtr.Zero;
		
		/// <summary>
		/// Registering an existing name overwrites its definition; GetStateDefinition throws
		/// KeyNotFoundException for a name never registered.
		/// </summary>
		protected Dictionary<string, string> m_states = new Dictionary<string, string>();
		protected Stack<FormWorkflowStatesManager> m_stateManagers = new Stack<FormWorkflowStatesManager>();

		public FormsApplicationManager(IApplicationHost host)
		{
			m_host = host;
			Reflector.SetEntryAssembly(m_host.GetType().Assembly);
		}

		public FormsApplicationManager(IApplicationHost host, string title): this(host)
		{
			this.Title = title;
		}

		/// <summary>
		/// Returns the value of Host property
		/// </summary>
		public IApplicationHost Host
		{
			get { return this.m_host; }
		}

		#region IApplicationManager Members

		public bool IsInitialized
		{
			// True only with two or more managers stacked, that is, once a second Run is active on
			// top of the first.
			get { return (m_stateManagers.Count > 1); }
		}

		public string Title
		{
			get;
			set;
		}

		public bool IsRegisteredState(string name)
		{
			return m_states.ContainsKey(name);
		}

		public void RegisterState(string name, string definition)
		{
			m_states[name] = definition;
		}

		public string GetStateDefinition(string name)
		{
			return m_states[name];
		}
		#endregion

		#region Other Methods

		public bool ActivateFirstInstance()
		{
			return ActivateFirstInstance((string[])null);
		}

		public bool ActivateFirstInstance(string[] args)
		{
			throw new NotSupportedException();
		}

		public void Run(string stateName)
		{
			Run(stateName, null);
		}

		public void Run(string stateName, object data)
		{
			FormWorkflowStatesManager manager = new FormWorkflowStatesManager(this);
			if (m_stateManagers.Count > 0)
			{
				m_stateManagers.Peek().Display.Enabled = false;
			}
			// Pushed before Initialize, so during initialization ActiveStateManager already
			// returns the new manager.
			m_stateManagers.Push(manager);
			manager.Initialize(stateName, data);
		}

		public void Run(string stateName, object data, string definition)
		{
			RegisterState(stateName, definition);
			Run(stateName, data);
		}

		public FormWorkflowStatesManager ActiveStateManager
		{
			get
			{
				FormWorkflowStatesManager manager = null;
				if (m_stateManagers.Count > 0)
				{
					manager = m_stateManagers.Peek();
				}
				return manager;
			}
		}
		#endregion

		#region IStateRunner Members

		public void Return()
		{
			// If the top manager refuses to exit, the stack is left unchanged and its display
			// stays as it was.
			if (m_stateManagers.Count > 0)
			{
				FormWorkflowStatesManager manager = m_stateManagers.Peek();
				if (!manager.Exit())
					return;
				m_stateManagers.Pop();
				if (m_stateManagers.Count > 0)
				{
					m_stateManagers.Peek().Display.Enabled = true;
				}
			}
		}

		#endregion

		#region IExitRunner Members

		public bool Exit()
		{
			return Exit(false);
		}

		public virtual bool Exit(bool forceShutdown)
		{
			// Exits from the top down. The first manager that refuses stops the loop and returns
			// false, leaving it and those beneath on the stack, with its display enabled again as
			// Return does. After one full drain, m_isExited makes later calls return true without
			// raising Exited again.
			if (!m_isExited)
			{
				FormWorkflowStatesManager manager = null;
				while (m_stateManagers.Count > 0)
				{
					manager = m_stateManagers.Peek();
					if (!manager.Exit(forceShutdown))
					{
						manager.Display.Enabled = true;
						return false;
					}
					else
						m_stateManagers.Pop();
				}
				m_isExited = true;
				OnExited();
			}
			return true;
		}

		public event CancelEventHandler Exiting;

		protected internal void OnExiting(CancelEventArgs e)
		{
			if (this.Exiting != null)
				this.Exiting(this, e);
		}

		public event EventHandler Exited;

		protected void OnExited()
		{
			if (this.Exited != null)
				this.Exited(this, EventArgs.Empty);
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Runs once; Exit(true) asks every remaining manager to shut down with force before
			// the handle, if one was ever opened, is closed.
			if (!m_isDisposed)
			{
				Exit(true);
				if (m_hMutex != IntPtr.Zero)
					WinApi.CloseHandle(m_hMutex);
				m_hMutex = IntPtr.Zero;
				m_isDisposed = true;
			}
		}

		~FormsApplicationManager()
		{
			Dispose(false);
		}

		#endregion
	}
}

/*
 * Base class for state-driven application managers: it keeps a map from state names to definition
 * strings, leaves running a state and exiting to subclasses, and offers Exiting and Exited events
 * that subclasses raise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace FenriNor.Application
{
    /// <summary>
    /// Manages the main application window and a single collection of states that
    /// implement all of the application's functionality.
    /// </summary>
    public abstract class ApplicationManager : IApplicationManager
    {
        /// <summary>
        /// Registering a name again replaces its definition instead of throwing.
        /// </summary>
        protected Dictionary<string, string> m_states = new Dictionary<string, string>();

        public abstract bool IsInitialized { get; }

        public string Title
        {
            get;
            set;
        }

        public bool IsRegisteredState(string name)
        {
            return this.m_states.ContainsKey(name);
        }

        public void RegisterState(string name, string definition)
        {
            this.m_states[name] = definition;
        }

        public string GetStateDefinition(string name)
        {
            // Throws KeyNotFoundException for a name that was never registered.
            return this.m_states[name];
        }

        public abstract void Run(string stateName, object data);

        public void Run(string stateName)
        {
            this.Run(stateName, null);
        }

        public void Run(string stateName, object data, string definition)
        {
            // Registers or overwrites the definition before the subclass runs the state.
            this.RegisterState(stateName, definition);
            this.Run(stateName, data);
        }

        public abstract bool Exit();

        public virtual void Return()
        {
            // The default Return just exits, and the result of Exit is discarded.
            this.Exit();
        }

        public event CancelEventHandler Exiting;

        protected void OnExiting(CancelEventArgs e)
        {
            // Copies the handler to a local so that an unsubscribe between the null check and the
            // call cannot leave it null. Subscribers set e.Cancel to ask to stay open; whether
            // that is honored is up to the subclass's Exit.
            CancelEventHandler handler = this.Exiting;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler Exited;

        protected void OnExited()
        {
            EventHandler handler = this.Exited;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

    }
}

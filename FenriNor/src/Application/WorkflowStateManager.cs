/*
 * Holds a stack of workflow states whose last element is the current state and whose first is
 * home. Every move first asks the current state to leave, giving it the destination and a chance
 * to cancel. Only then does it change the stack and let the new top enter, passing the state that
 * was left. Entering pushes one state; returning pops one, several, or all but home; exiting
 * leaves and removes states until one cancels. Returning from home is handed to the application
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

using FenriNor;
using FenriNor.Application;

namespace FenriNor.Application
{
    public abstract class WorkflowStateManager : IWorkflowStateManager
    {
        /// <summary>
        /// Index 0 is home and the last index is the current state; Current, AtHome and every
        /// return path rely on this order.
        /// </summary>
        protected List<State> m_states = new List<State>();
        protected ApplicationManager m_appManager;

        internal WorkflowStateManager(ApplicationManager appManager)
        {
            m_appManager = appManager;
        }

        internal State[] States
        {
            // Returns a copy, so callers cannot change the stack through it.
            get { return m_states.ToArray(); }
        }

        #region States

        public abstract bool Enter(string stateName, object data);

        public bool Enter(string stateName)
        {
            return this.Enter(stateName, null);
        }

        protected virtual bool Enter(State state)
        {
            return this.Enter(state, null);
        }

        protected virtual bool Enter(State state, object data)
        {
            // With an empty stack LeaveCurrent succeeds at once, so the first Enter goes straight
            // to the push; the previous state is read before the push and passed to the new one.
            if (this.LeaveCurrent(new StateLeaveArgs(StateTransitionReason.New, state, data)))
            {
                State current = this.Current;
                this.Push(state);
                if (this.EnterCurrent(new StateEnterArgs(StateTransitionReason.New, current, data)))
                {
                    return true;
                }
                else
                {
                    // If the new state cancels its entry it is popped again; the previous state
                    // has already been told it left and is not entered again.
                    this.Pop();
                }
            }
            return false;
        }

        protected virtual bool EnterCurrent(StateEnterArgs args)
        {
            State current = this.Current;
            current.Enter(args);
            // Cancellation is read from the args after State.Enter returns, so a state vetoes by
            // setting Cancel.
            if (args.Cancel)
            {
                return false;
            }
            return true;
        }

        protected virtual bool LeaveCurrent(StateLeaveArgs args)
        {
            if (m_states.Count > 0)
            {
                State current = this.Current;
                current.Leave(args);
                if (args.Cancel)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Return

        public void Return()
        {
            this.Return(null);
        }

        public virtual void Return(object data)
        {
            // With only home, or nothing, on the stack there is no earlier state in this workflow,
            // so the request goes to the application manager.
            if (m_states.Count <= 1)
            {
                m_appManager.Return();
                return;
            }
            // The state just below the top is given to the current state as its destination.
            if (this.LeaveCurrent(new StateLeaveArgs(StateTransitionReason.Returning, m_states[m_states.Count - 2], data)))
            {
                State state = this.Pop();
                // The popped state is passed as the one that was left; the cancel result of this
                // entry is not checked.
                this.EnterCurrent(new StateEnterArgs(StateTransitionReason.Returning, state, data));
            }
        }

        #region Return to

        internal void ReturnTo(int index)
        {
            // Rejects indexes outside the stack and the index of the current state.
            if (index < 0 || index >= m_states.Count)
            {
                throw new ArgumentException("Index out of range."); 
            }
            if (index == m_states.Count - 1)
            {
                throw new ArgumentException("Already at specified state.");
            }
            this.ReturnTo(m_states[index], null);
        }

        public void ReturnTo(string stateName)
        {
            this.ReturnTo(stateName, null);
        }

        public virtual void ReturnTo(string stateName, object data)
        {
            if (string.IsNullOrEmpty(stateName))
            {
                throw new ArgumentException("Invalid state name."); 
            }
            if (m_states.Count > 0 && m_states[m_states.Count - 1].Name == stateName)
            {
                throw new ArgumentException("Already at specified state.");
            }
            // The search starts at home, so with repeated names the lowest match wins: for [Home,
            // A, B, A'] ReturnTo("A") pops A' and B and stops at A. A name that is not found
            // leaves state null, which the call below rejects with ArgumentNullException.
            State state = m_states.Find(delegate(State obj) 
                    { 
                        return obj != null && obj.Name == stateName; 
                    });
            this.ReturnTo(state, data);
        }

        protected void ReturnTo(State state, object data)
        {
            if(state == null)
            {
                throw new ArgumentNullException("state");
            }
            // Does nothing while only home or nothing is on the stack.
            if(m_states.Count > 1)
            {
                if(this.LeaveCurrent(new StateLeaveArgs(StateTransitionReason.Returning, state, data)))
                {
                    State current = this.Current;
                    State s = current;
                    // Pops until the target, compared by reference, is on top; if it is not in the
                    // stack the loop stops at home.
                    while (m_states.Count > 1)
                    {
                        if(s == state)
                        {
                            break;
                        }
                        this.Pop();
                        s = this.Current;
                    } 
                    // The state that was current before popping is passed to the new top.
                    this.EnterCurrent(new StateEnterArgs(StateTransitionReason.Returning, current, data));
                }
            }
        }
        #endregion

        protected void Push(State state)
        {
            m_states.Add(state);
        }

        protected State Pop()
        {
            State state = m_states[m_states.Count - 1];
            m_states.RemoveAt(m_states.Count - 1);
            return state;
        }
        #endregion

        #region Return home

        public void ReturnHome()
        {
            this.ReturnHome(null);
        }

        public virtual void ReturnHome(object data)
        {
            // Leaves the current state toward home, then pops everything above it; the home state
            // itself is never removed here.
            if (m_states.Count > 1)
            {
                if (this.LeaveCurrent(new StateLeaveArgs(StateTransitionReason.Returning, m_states[0], data)))
                {
                    State current = this.Current;
                    while (m_states.Count > 1)
                    {
                        this.Pop();
                    }
                    this.EnterCurrent(new StateEnterArgs(StateTransitionReason.Returning, current, data));
                }
            }
        }
        #endregion

        #region Properties

        IWorkflowState IWorkflowStateManager.Current
        {
            get { return this.Current; }
        }

        public State Current
        {
            get { return m_states.Count <= 0 ? null : m_states[m_states.Count - 1]; }
        }
        #endregion

        #region Inquires

        public bool At(string stateName)
        {
            State current = this.Current;
            return current != null && current.Name == stateName;
        }

        public bool AtHome()
        {
            // True only with exactly one state; an empty stack does not count as home.
            return m_states.Count == 1;
        }
        #endregion

        #region Exit
        public virtual bool Exit()
        {
            // One args object is reused; OnExit overwrites Cancel each round, so a single cancel
            // ends the loop at once.
            CancelEventArgs args = new CancelEventArgs();
            while (m_states.Count > 0)
            {
                this.OnExit(this, args);
                //A state triggered cancellation of the Exit event, cease processing exit
                if (args.Cancel)
                {
                    return false;
                }
                // A state is removed only after it agreed to leave; states removed before a cancel
                // stay removed.
                m_states.RemoveAt(m_states.Count - 1);
            } 
            return true;
        }

        protected virtual void OnExit(object sender, CancelEventArgs e)
        {
            // Exiting has no destination, so To is null and no data is passed.
            e.Cancel = !this.LeaveCurrent(new StateLeaveArgs(StateTransitionReason.Exiting, null, null));
        }
        #endregion
    }
}

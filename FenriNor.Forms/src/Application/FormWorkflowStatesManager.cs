/*
 * Keeps the history of workflow screens as a stack and drives forward, back, back-to, home and
 * exit navigation over it. A Display control hosts the screens, and rendering a state makes the
 * renderer call back into InitializeState, which leaves the current state, pushes the new one and
 * enters it. Every move asks the current state to Leave and the new current state to Enter, and
 * either can stop the move by setting Cancel on its arguments. After a successful render,
 * UIInstantiated runs at once, while UILayoutCompleted is queued on the deferred command manager
 * to run later from the message loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace FenriNor.Forms.Application
{
    public class FormWorkflowStatesManager : FenriNor.Application.IWorkflowStateManager
    {
        protected FormsApplicationManager m_appManager = null;
        protected Display m_display = null;
        internal Display Display { get { return m_display; } }
        /// <summary>
        /// The call is marshalled to the display's thread, and nothing happens before Initialize or
        /// after Exit, when there is no display.
        /// </summary>
        public void Invoke(Delegate method, params object[] args)
        {
            if (m_display != null)
                m_display.Invoke(method, args);
        }
        /// <summary>
        /// Navigation history: the last entry is the current state and entry 0 is home.
        /// </summary>
        protected List<FormWorkflowState> m_states = new List<FormWorkflowState>();
        protected Renderer m_renderer = new StyledRenderer();
        /// <summary>
        /// Stays true except while Initialize waits for the display to close; Display_Closed sets
        /// it back.
        /// </summary>
        protected bool m_closed = true;

        internal FormWorkflowStatesManager(FormsApplicationManager appManager)
        {
            m_appManager = appManager;

            // The renderer calls InitializeState for each controller it builds, which keeps
            // rendering and the history in step.
            m_renderer.InitializeController = new InitializeControllerDelegate(InitializeState);
        }

        public FormWorkflowState[] States
        {
            get
            {
                return m_states.ToArray();
            }
        }

        /// <summary>
        /// Does nothing if a display already exists, so repeated calls keep the first display.
        /// </summary>
        internal void Initialize(string initialStateName, object data)
        {
            if (m_display == null)
            {
                // To allow making the host form visible without a message box
                // asking the user whether to close the whole application when
                // exiting any state render (e.g. login screen), m_display has
                // to be initialized and running first. To work around this, we
                // create a display using another form (IGenericHostForm), show
                // and run the first state as the dummy form's ContentControl.
                bool useGenericHostForm = !m_appManager.IsInitialized;

                m_display = new Display(
                    new DisplayInitializationSettings(initialStateName, data));
                // When the display loads, Display_Load renders the state named in its settings.
                m_display.Load += Display_Load;

                if (useGenericHostForm)
                {
                    m_display.Text = m_appManager.Title;
                    m_display.Closing += InitialDisplay_Closing;

                    m_display.Dock = DockStyle.Fill;
                }

                m_display.Closing += Display_Closing;
                m_display.Closed += Display_Closed;

                m_appManager.Host.Controls.Add(m_display);
                m_display.BringToFront();

                // Loop until display has closed to enable app start-up with
                // hidden first state (until state's UIInstantiated handler is
                // invoked).
                if (!useGenericHostForm)
                {
                    m_closed = false;
                    // DoEvents keeps messages flowing while this call blocks, checking every 100
                    // ms until Display_Closed sets m_closed.
                    while (!m_closed)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(100);
                    }
                }
            }
        }

        private void InvokeUIInstantiatedForCurrentState()
        {
            if (Current != null && Current.InvokeUIInstantiatedOnSIPVisibilityChange)
                Current.UIInstantiated();
        }

        private void InitialDisplay_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Raise application exit event because this way, the main
            // application window will not be visible when the closing
            // event is cancelled but only after the host form is closed.
            m_appManager.OnExiting(e);
        }

        protected internal bool Render(string stateName, object data)
        {
            RenderResult rendered = RenderResult.Failed;
            FormWorkflowState state = null;
            using (new WaitCursor())
            {
                // The renderer can call InitializeState during this call; when entering succeeds
                // there, Current afterwards is the new state.
                rendered = m_renderer.Render(m_appManager.GetStateDefinition(stateName), stateName, data, m_display);
                if (rendered == RenderResult.Completed)
                {
                    state = Current;
                    if (state != null)
                    {
                        state.UIInstantiated();
                        // This is queued rather than called, so it runs only after this method and
                        // its wait cursor are done and the loop reaches it.
                        DeferredCommandManager.GetInstance().Add(Current.UILayoutCompleted);
                    }
                }
            }

            // Canceled counts as success here, and only Failed returns false.
            return rendered != RenderResult.Failed;
        }

        /// <summary>
        /// Re-renders the current state into its existing controller with no data, then repeats
        /// UIInstantiated and the deferred UILayoutCompleted; any result except Canceled, Failed
        /// included, goes on.
        /// </summary>
        protected internal void Refresh()
        {
            FormWorkflowState state = null;
            using (new WaitCursor())
            {
                state = Current;
                if (state != null && m_renderer.Render(m_appManager.GetStateDefinition(state.Name), state.Name, null, m_display, state) != RenderResult.Canceled) { 
                    state.UIInstantiated();
                    DeferredCommandManager.GetInstance().Add(Current.UILayoutCompleted);
                }
            }
        }

        public bool Enter(string stateName)
        {
            return Enter(stateName, null);
        }

        protected virtual bool Enter(FormWorkflowState state)
        {
            return Enter(state, null);
        }

        /// <summary>
        /// The current state must agree to leave before the new one is pushed and entered, with the
        /// old state given as the previous one. If the new state cancels its Enter, PopOnly removes
        /// it without Unload and the old state is current again.
        /// </summary>
        protected virtual bool Enter(FormWorkflowState state, object data)
        {
            if (this.LeaveCurrent(new FenriNor.Application.StateLeaveArgs(FenriNor.Application.StateTransitionReason.None, state, data)))
            {
                var currState = this.Current;
                this.Push(state);
                if (this.EnterCurrent(new FenriNor.Application.StateEnterArgs(FenriNor.Application.StateTransitionReason.None, currState, data)))
                    return true;
                else
                    PopOnly();
            }
            return false;
        }

        public virtual bool Enter(string stateName, object data)
        {
            // Implicit validation is off while the new screen renders, so focus moving between
            // controls raises no Validating on them.
            var autoValidate = m_display.AutoValidate;
            m_display.AutoValidate = AutoValidate.Disable;
            try
            {
                if (!Render(stateName, data))
                    return false;
            }
            finally
            {
                // Exit can clear m_display, so it is checked before the saved setting is restored.
                if (m_display != null)
                    m_display.AutoValidate = autoValidate;
            }

            return true;
        }

        protected virtual bool EnterCurrent(FenriNor.Application.StateEnterArgs args)
        {
            var state = Current;
            state.Enter(args);
            if (args.Cancel == false)
            {
                // A move back re-renders the state it lands on through Refresh; forward moves were
                // already rendered by Render.
                if (args.Reason == FenriNor.Application.StateTransitionReason.Back)
                    Refresh();
                return true;
            }
            return false;
        }

        protected virtual bool LeaveCurrent(FenriNor.Application.StateLeaveArgs args)
        {
            // With an empty history there is nothing to leave, so the move goes ahead.
            if (m_states.Count > 0)
            {
                var state = Current;
                state.Leave(args);

                if (args.Cancel)
                    return false;
            }
            return true;
        }

        public void Return()
        {
            Return(null);
        }

        public virtual void Return(object data)
        {
            // With only home left, or nothing, going back is handed to the application manager
            // instead.
            if (m_states.Count <= 1)
            {
                m_appManager.Return();
                return;
            }

            // The leave arguments name the state below the top as the target. Pop is evaluated
            // before EnterCurrent runs, so Current is already the state below, and the popped,
            // unloaded state is passed as the previous one.
            if (LeaveCurrent(new FenriNor.Application.StateLeaveArgs(FenriNor.Application.StateTransitionReason.Back, m_states[m_states.Count - 2], data)))
                EnterCurrent(new FenriNor.Application.StateEnterArgs(FenriNor.Application.StateTransitionReason.Back, Pop(), data));
        }

        public void ReturnTo(int index)
        {
            // Index 0 is home; the top index is refused because that state is already current.
            if (index < 0 || index >= m_states.Count)
                throw new ArgumentException("Index out of range.");
            else if (index == m_states.Count - 1)
                throw new ArgumentException("Already at specified state.");

            ReturnTo(m_states[index], null);
        }

        public void ReturnTo(string stateName)
        {
            ReturnTo(stateName, null);
        }

        /// <exception cref="System.ArgumentException">Thrown if the state name is null or empty, the state is already current, or the specified state cannot be found in the history.</exception>
        public virtual void ReturnTo(string stateName, object data)
        {
            if (string.IsNullOrEmpty(stateName))
                throw new ArgumentException("Invalid state name.", "stateName");
            else if (At(stateName))
                throw new ArgumentException("Already at specified state.", "stateName");

            // Searches from the top down, so with duplicates the nearest entry wins: in [Home,
            // List, Detail, List, Edit], ReturnTo("List") picks index 3.
            for (int i = m_states.Count - 1; i >= 0; i--)
            {
                var state = m_states[i];
                if (state != null && state.Name.Equals(stateName, StringComparison.Ordinal))
                {
                    ReturnTo(state, data);
                    return;
                }
            }

            throw new ArgumentException("Specified state not found.", "stateName");
        }

        /// <summary>
        /// The top state leaves with Back and is popped with Unload. The states between it and the
        /// target then leave with BackTo and are dropped with PopOnly, without Unload. If one of
        /// them refuses, the walk stops and that state becomes current. Example: in [A, B, C, D],
        /// going back to B pops D, drops C, then enters B with D as the previous state. A state
        /// that is not in the history makes the walk go down to home.
        /// </summary>
        protected void ReturnTo(FormWorkflowState state, object data)
        {
            if (state == null)
                throw new ArgumentNullException("state");

            var args = new FenriNor.Application.StateLeaveArgs(FenriNor.Application.StateTransitionReason.Back, state, data);
            // Nothing happens with a single state or when the top refuses to leave.
            if (m_states.Count > 1 && LeaveCurrent(args))
            {
                var oldState = Pop();
                var args2 = new FenriNor.Application.StateLeaveArgs(FenriNor.Application.StateTransitionReason.BackTo, state, data);

                while (m_states.Count > 1 && (object)Current != (object)state)
                {
                    if (!LeaveCurrent(args2))
                        break;

                    PopOnly();
                }

                EnterCurrent(new FenriNor.Application.StateEnterArgs(FenriNor.Application.StateTransitionReason.Back, oldState, args.Data));
            }
        }

        protected void Push(FormWorkflowState state)
        {
            m_states.Add(state);
            // Index is the state's position in the history; Pop resets it to -1.
            state.Index = m_states.Count - 1;
        }

        /// <summary>
        /// Callers make sure the history is not empty. Unlike PopOnly, this also unloads the state.
        /// </summary>
        protected FormWorkflowState Pop()
        {
            var i = m_states.Count - 1;
            var state = m_states[i];
            m_states.RemoveAt(i);
            state.Index = -1;

            state.Unload();

            return state;
        }

        /// <summary>
        /// Removes the top without calling Unload or resetting its Index.
        /// </summary>
        protected void PopOnly()
        {
            m_states.RemoveAt(m_states.Count - 1);
        }

        public void ReturnHome()
        {
            ReturnHome(null);
        }

        /// <summary>
        /// Follows the same walk as ReturnTo, with entry 0 as the target: the top leaves with Back
        /// and is unloaded, then the states above home leave with BackTo and are dropped. A refusal
        /// stops the walk at that state.
        /// </summary>
        public virtual void ReturnHome(object data)
        {
            if (m_states.Count <= 1)
                return;

            if (!LeaveCurrent(
                new FenriNor.Application.StateLeaveArgs(FenriNor.Application.StateTransitionReason.Back, m_states[0], data)))
                return;

            var oldState = Pop();
            var args = new FenriNor.Application.StateLeaveArgs(FenriNor.Application.StateTransitionReason.BackTo, m_states[0], data);

            while (m_states.Count > 1)
            {
                if (!LeaveCurrent(args))
                    break;

                PopOnly();
            }

            EnterCurrent(new FenriNor.Application.StateEnterArgs(FenriNor.Application.StateTransitionReason.Back, oldState, data));
        }

        /// <summary>
        /// Only FormWorkflowState controllers are wired to this manager and entered; anything else
        /// returns false. renderElements is true only when the state became current, so a state
        /// whose Enter was cancelled gets no elements rendered.
        /// </summary>
        protected bool InitializeState(object controller, object data, out bool renderElements)
        {
            renderElements = false;

            var state = controller as FormWorkflowState;
            if (state != null)
            {
                ((FenriNor.Application.IWorkflowState)state).SetManager(this);
                var result = Enter(state, data);

                // If the state being initialized is active, then the elements should
                // be rendered afterward
                if ((object)state == (object)Current)
                    renderElements = true;

                return result;
            }
            else
            {
                return false;
            }
        }

        protected void Display_Load(object sender, EventArgs e)
        {
            Render(m_display.Settings.StateName, m_display.Settings.StateData);
        }

        protected void Display_Closing(object sender, CancelEventArgs e)
        {
            // The close is cancelled if another handler already cancelled it or a state refuses to
            // leave during Exit.
            if (e.Cancel || !Exit())
                e.Cancel = true;
            else
                // Raise the app exit event here to shut-down the underlying app 
                // as it seems it's run even if the app forms are hidden (displayed
                // using the dummy host form).
                m_appManager.Return();
        }

        protected void Display_Closed(object sender, EventArgs e)
        {
            // This ends the wait loop in Initialize.
            m_closed = true;
        }

        public FormWorkflowState Current
        {
            get
            {
                if (m_states.Count > 0)
                    return m_states[m_states.Count - 1];

                return null;
            }
        }

        FenriNor.Application.IWorkflowState FenriNor.Application.IWorkflowStateManager.Current
        {
            get { return this.Current; }
        }


        public bool At(string stateName)
        {
            var current = Current;
            return current != null && current.Name.Equals(stateName, StringComparison.Ordinal);
        }

        public bool AtHome()
        {
            // True only with exactly one state; an empty history is not home.
            return m_states.Count == 1;
        }

        protected virtual void OnExit(object sender, CancelEventArgs e)
        {
            // The target state and data are null because this leave leads to no other state.
            e.Cancel = !LeaveCurrent(new FenriNor.Application.StateLeaveArgs(FenriNor.Application.StateTransitionReason.BackTo, null, null));
        }

        public bool Exit()
        {
            return Exit(false);
        }

        /// <summary>
        /// Unwinds the history from the top and asks each state to leave. A refusal stops the
        /// unwind and returns false unless forceShutdown is set, and states already removed stay
        /// removed. Removal uses PopOnly, so no state is unloaded here. Then the display is closed
        /// and released.
        /// </summary>
        protected internal virtual bool Exit(bool forceShutdown)
        {
            CancelEventArgs ce = new CancelEventArgs();

            while (m_states.Count > 0)
            {
                OnExit(this, ce);

                if (ce.Cancel && !forceShutdown)
                    return false;

                PopOnly();
            }

            if (m_display != null)
            {
                m_display.Load -= Display_Load;
                // Closing is detached before Close, so closing the display does not call Exit
                // again through Display_Closing.
                m_display.Closing -= Display_Closing;
                m_display.Close();
                // Closed is detached only after Close, so Display_Closed still runs and ends the
                // wait loop in Initialize.
                m_display.Closed -= Display_Closed;
                m_display = null;
            }

            return true;
        }
    }
}

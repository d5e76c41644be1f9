/*
 * Carries the reason, data and cancel flag handed to a state as it is left or entered. The
 * workflow manager reads Cancel after the state's handler returns to decide whether the move goes
 * ahead. StateLeaveArgs adds the destination, which is null when exiting.
 */
using FenriNor;
using FenriNor.Application;
namespace FenriNor.Application
{
    public abstract class StateTransitionArgs
    {
        protected StateTransitionReason m_reason;
        protected object m_data;
        protected bool m_cancel;

        public StateTransitionReason Reason
        {
            get { return m_reason; }
        }

        public object Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        public bool Cancel
        {
            get { return m_cancel; }
            set { m_cancel = value; }
        }
    }

    public class StateLeaveArgs : StateTransitionArgs
    {
        protected readonly IWorkflowState m_to;

        public StateLeaveArgs(StateTransitionReason reason, IWorkflowState to, object data)
        {
            m_reason = reason;
            m_to = to;
            m_data = data;
        }

        public IWorkflowState To
        {
            get { return m_to; }
        }
    }
}

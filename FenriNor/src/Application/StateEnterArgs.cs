/*
 * Arguments handed to a state as it is entered, carrying the transition reason, the state being
 * left and optional data.
 */
namespace FenriNor.Application
{
    public class StateEnterArgs : StateTransitionArgs
    {
        protected readonly IWorkflowState m_from;

        public StateEnterArgs(StateTransitionReason reason, IWorkflowState from, object data)
        {
            m_reason = reason;
            m_from = from;
            m_data = data;
        }

        public IWorkflowState From
        {
            get { return m_from; }
        }
    }
}

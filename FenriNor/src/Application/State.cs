/*
 * Abstract base for one workflow state, whose subclasses implement Enter and Leave for the
 * transitions. A manager is attached through the explicit IWorkflowState.SetManager, which casts
 * to WorkflowStateManager and so throws InvalidCastException for any other manager type. Name
 * starts null while Text starts empty, and both are freely settable.
 */
namespace FenriNor.Application
{
    public abstract class State : IWorkflowState
    {
        protected WorkflowStateManager m_manager;
        protected string m_name;
        protected string m_title = string.Empty;

        protected State()
        {
        }

        protected internal abstract void Enter(StateEnterArgs args);

        protected internal abstract void Leave(StateLeaveArgs args);

        public virtual string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public virtual string Text
        {
            get { return m_title; }
            set { m_title = value; }
        }

        void IWorkflowState.SetManager(IWorkflowStateManager manager)
        {
            m_manager = (WorkflowStateManager)manager;
        }

        public WorkflowStateManager Manager
        {
            get { return m_manager; }
        }

        IWorkflowStateManager IWorkflowState.Manager
        {
            get { return m_manager; }
        }
    }
}

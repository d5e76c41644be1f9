/*
 * One screen or step of a workflow as its manager sees it. The manager attaches itself through
 * SetManager when it first creates the state; both implementers do so explicitly.
 */
namespace FenriNor.Application
{
    public interface IWorkflowState
    {
        void SetManager(IWorkflowStateManager manager);

        IWorkflowStateManager Manager { get; }
    }
}

/*
 * A stack of workflow states whose top is the current state.
 */
namespace FenriNor.Application
{
    public interface IWorkflowStateManager
    {
        IWorkflowState Current { get; }
    }
}

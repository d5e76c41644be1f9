/*
 * Why a state is entered or left. A manager knows three moves: a forward entry (None), a return
 * (Back) and a leave on the way back past or out of a state (BackTo). The states name these moves
 * in their own words, so each such name is the same value as the move it stands for: a state
 * testing Forward, Primary or StateEnter sees every forward entry, one testing Backward, Return or
 * Resume every return, and one testing ReturnTo every leave on the way back to an earlier state.
 */
namespace FenriNor.Application
{
    public enum StateTransitionReason
    {
        None = 0,
        New = None,
        Forward = None,
        Advance = None,
        Enter = None,
        StateEnter = None,
        FirstTime = None,
        Primary = None,
        ForwardTransition = None,
        SendToExternal = None,

        Back = 1,
        Returning = Back,
        Backward = Back,
        Return = Back,
        GoBack = Back,
        BackButton = Back,
        ReverseTransition = Back,
        ReturnByExternal = Back,
        Resume = Back,

        BackTo = 2,
        ReturnTo = BackTo,
        Exiting = BackTo
    }
}

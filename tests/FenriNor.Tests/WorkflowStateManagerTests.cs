/*
 * Workflow navigation through FenriNor's WorkflowStateManager: entering, returning, returning to a
 * named state and home, exiting, and states that cancel a move.
 */
using System.Collections.Generic;
using FenriNor.Application;
using Xunit;

namespace FenriNor.Tests
{
    public class WorkflowStateManagerTests
    {
        // The reason names are aliases of three moves, so the log names the move.
        static readonly string[] Moves = { "None", "Back", "BackTo" };

        /// <summary>
        /// Each state writes its enter and leave calls, with the reason and the state it came from,
        /// into the log shared by the test. It then cancels the move if the matching flag is set.
        /// </summary>
        class TestState : State
        {
            public readonly List<string> Log;
            public bool CancelEnter, CancelLeave;

            public TestState(string name, List<string> log) { Name = name; Log = log; }

            protected internal override void Enter(StateEnterArgs args)
            {
                // The reason is used as an index into Moves, so only values 0 to 2 can be logged.
                // A state entered with no previous state logs "-" as its source.
                Log.Add("enter " + Name + " " + Moves[(int)args.Reason] + " from " + (args.From == null ? "-" : ((State)args.From).Name));
                args.Cancel = CancelEnter;
            }

            protected internal override void Leave(StateLeaveArgs args)
            {
                Log.Add("leave " + Name + " " + Moves[(int)args.Reason]);
                args.Cancel = CancelLeave;
            }
        }

        /// <summary>
        /// Run does nothing and Exit always succeeds. Exits counts how many requests reached the
        /// application manager.
        /// </summary>
        class TestApplication : ApplicationManager
        {
            public int Exits;
            public override bool IsInitialized { get { return true; } }
            public override void Run(string stateName, object data) { }
            public override bool Exit() { Exits++; return true; }
        }

        class TestManager : WorkflowStateManager
        {
            public readonly Dictionary<string, TestState> States = new Dictionary<string, TestState>();
            public TestManager(ApplicationManager app) : base(app) { }
            /// <summary>
            /// A name is looked up in States. An unknown name makes the Dictionary indexer throw
            /// KeyNotFoundException.
            /// </summary>
            public override bool Enter(string stateName, object data) { return Enter(States[stateName], data); }
        }

        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so every test starts with
        /// an empty log and a fresh manager.
        /// </summary>
        readonly List<string> m_log = new List<string>();
        readonly TestApplication m_app = new TestApplication();
        readonly TestManager m_manager;

        public WorkflowStateManagerTests()
        {
            m_manager = new TestManager(m_app);
            foreach (string name in new[] { "Home", "A", "B", "C" })
                m_manager.States[name] = new TestState(name, m_log);
        }

        /// <summary>
        /// Builds the stack Home, A, B, C and then clears the log, so each assertion sees only the
        /// moves made afterwards.
        /// </summary>
        void EnterAll()
        {
            foreach (string name in new[] { "Home", "A", "B", "C" })
                Assert.True(m_manager.Enter(name));
            m_log.Clear();
        }

        [Fact]
        public void EnterAndReturnMoveAlongTheStack()
        {
            Assert.True(m_manager.Enter("Home"));
            Assert.True(m_manager.AtHome());
            Assert.True(m_manager.Enter("A", 5));
            // Going forward, Home's leave is logged before A's enter, and both carry reason 0.
            Assert.Equal(new[] { "enter Home None from -", "leave Home None", "enter A None from Home" }, m_log);
            m_log.Clear();

            m_manager.Return();
            Assert.True(m_manager.At("Home"));
            // Return leaves A and re-enters Home, both with reason 1, and Home sees A as its
            // source.
            Assert.Equal(new[] { "leave A Back", "enter Home Back from A" }, m_log);

            // Returning from home hands the request to the application manager.
            m_manager.Return();
            Assert.Equal(1, m_app.Exits);
        }

        [Fact]
        public void ReturnToAndReturnHomePopTheStatesAbove()
        {
            EnterAll();
            m_manager.ReturnTo("A");
            Assert.True(m_manager.At("A"));
            // Only C's leave is logged, not B's, and A's entry names C as its source.
            Assert.Equal(new[] { "leave C Back", "enter A Back from C" }, m_log);
            // A name that is not on the stack makes ReturnTo throw ArgumentNullException.
            Assert.Throws<System.ArgumentNullException>(() => m_manager.ReturnTo("X"));

            m_manager.Enter("B");
            m_log.Clear();
            m_manager.ReturnHome("data");
            Assert.True(m_manager.AtHome());
            Assert.Equal(new[] { "leave B Back", "enter Home Back from B" }, m_log);
        }

        [Fact]
        public void StatesThatCancelStopTheMove()
        {
            EnterAll();
            m_manager.States["C"].CancelLeave = true;
            m_manager.Return();
            // C refused to be left, so it stays current.
            Assert.True(m_manager.At("C"));

            // A state that refuses its entry is taken off the stack again.
            m_manager.States["C"].CancelLeave = false;
            m_manager.Return();
            m_manager.States["C"].CancelEnter = true;
            // Enter returns false when the entered state cancels.
            Assert.False(m_manager.Enter("C"));
            Assert.True(m_manager.At("B"));
        }

        [Fact]
        public void ExitLeavesEveryStateUntilOneCancels()
        {
            EnterAll();
            m_manager.States["A"].CancelLeave = true;
            Assert.False(m_manager.Exit());
            Assert.True(m_manager.At("A"));
            // Exit leaves the states from the top down with reason 2. It stops at A, which
            // refuses, so Home is never asked to leave.
            Assert.Equal(new[] { "leave C BackTo", "leave B BackTo", "leave A BackTo" }, m_log);

            m_manager.States["A"].CancelLeave = false;
            Assert.True(m_manager.Exit());
            // When no state refuses, Exit leaves every state and no state is current afterwards.
            Assert.Null(m_manager.Current);
        }
    }
}

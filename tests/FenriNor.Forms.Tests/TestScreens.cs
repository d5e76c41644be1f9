/*
 * What the tests run the screens with: a host form standing where the application's host control
 * stands, a controller for the test XPD that logs its moves, and one long-lived UI thread. The
 * deferred command queue belongs to the thread that first used it, so every screen test runs on
 * that same thread and pumps its messages there.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using FenriNor.Application;
using FenriNor.Forms.Application;
using FenriNor.Forms.Validation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenriNor.Forms.Tests
{
    public class TestHost : Form, IApplicationHost
    {
    }

    public class TestState : FormWorkflowState
    {
        public static readonly List<string> Log = new List<string>();

        public static string Move(string state, string move, StateTransitionReason reason)
        {
            return state + " " + move + " " + (int)reason;
        }

        /// <summary>
        /// The name of a state that refuses to be left, or null.
        /// </summary>
        public static string Refusing;

        public string Value { get; set; }
        public bool Clicked { get; private set; }

        public object Find(string name)
        {
            return this[name];
        }

        protected override void Enter(StateEnterArgs args)
        {
            Log.Add(Move(Name, "enter", args.Reason));
        }

        protected override void Leave(StateLeaveArgs args)
        {
            Log.Add(Move(Name, "leave", args.Reason));
            args.Cancel = Name == Refusing;
        }

        protected override void UIInstantiated()
        {
            Log.Add(Name + " instantiated");
        }

        protected override void UILayoutCompleted()
        {
            Log.Add(Name + " laid out");
        }

        public override bool Validate()
        {
            return true;
        }

        public void Go_Click(object sender, EventArgs e)
        {
            Clicked = true;
        }

        protected void Value_Validating(object sender, CustomValidator.ValidationCancelEventArgs e)
        {
            int value;
            e.Valid = !int.TryParse(e.ControlToValidate.Text, out value) || value < 1000;
        }
    }

    public static class UiThread
    {
        private static readonly BlockingCollection<Action> s_work = new BlockingCollection<Action>();

        static UiThread()
        {
            var thread = new Thread(() => { foreach (var work in s_work.GetConsumingEnumerable()) work(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                s_work.Add(() => { try { body(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// A host showing the test screens, with the screen named first running on it.
        /// </summary>
        public static FormsApplicationManager Start(TestHost host, string firstState)
        {
            var app = new FormsApplicationManager(host, "Test");
            foreach (var state in new[] { "Form", "Second", "Third" })
                app.RegisterState(state, "#FenriNor.Forms.Tests.Screens.xpd");
            host.Show();
            System.Windows.Forms.Application.DoEvents();
            TestState.Log.Clear();
            app.Run(firstState);
            return app;
        }
    }
}

/*
 * Runs queued commands later, on the message loop of the thread that created the single shared
 * instance. Add puts a command in a FIFO queue and posts one private message to a hidden native
 * window. When the loop dispatches that message, WndProc raises RunCommand and Run executes
 * exactly one queued command. Because each Add posts one message, every command gets its own turn
 * after the messages already waiting in the loop. Mono has no user32 PostMessage, so there the
 * window's companion control takes the turn through BeginInvoke, which queues the same way.
 */
using FenriNor.Interop;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FenriNor.Forms
{
    internal class DeferredCommandManager : IDisposable
    {
        private static DeferredCommandManager m_instance;

        /// <summary>
        /// The instance is created on the first call, and every later call returns it, so all
        /// commands share one queue and one window.
        /// </summary>
        public static DeferredCommandManager GetInstance()
        {
            if (m_instance == null)
                m_instance = new DeferredCommandManager();
            return m_instance;
        }

        private Queue<MethodInvoker> queue = new Queue<MethodInvoker>();
        private DeferredCommandMessageWindow winApiWindow = new DeferredCommandMessageWindow();

        private bool m_isDisposed = false;

        private DeferredCommandManager()
        {
            winApiWindow.RunCommand += winApiWindow_RunCommand;
        }

        private void winApiWindow_RunCommand(object sender, EventArgs e)
        {
            try
            {
                Run();
            }
            catch (InvalidOperationException)
            {
                throw;
            }
        }

        public void Add(MethodInvoker command)
        {
            queue.Enqueue(command);

            // The post returns at once; the command runs only when the message loop reaches this
            // message.
            winApiWindow.EnqueueToMessagePump();
        }

        private void Run()
        {
            // Each message runs one command, so an empty queue makes a message a no-op.
            if (queue.Count > 0)
            {
                var command = queue.Dequeue();

                command();
            }
        }

        /// <summary>
        /// The queue and window are released only when called from Dispose, and the flag makes
        /// repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    queue.Clear();
                    queue = null;

                    winApiWindow.Dispose();
                    winApiWindow = null;
                }

                m_isDisposed = true;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DeferredCommandManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// This hidden window is only a target for posted messages; every message still goes on to
        /// the default handling.
        /// </summary>
        protected class DeferredCommandMessageWindow : NativeWindow, IDisposable
        {
            private static readonly IntPtr CustomMessageParam = new IntPtr(1001);
            public event EventHandler RunCommand;
            private const Int32 RunDeferredCommandMessage = 0x401;

            private bool m_isDisposed = false;
            /// <summary>
            /// Mono only: a hidden control made on the creating thread, whose BeginInvoke stands in
            /// for PostMessage. The window itself gets no handle there.
            /// </summary>
            private readonly Control m_monoInvoker = Type.GetType("Mono.Runtime") != null ? new Control() : null;

            public DeferredCommandMessageWindow()
            {
                if (m_monoInvoker != null)
                {
                    m_monoInvoker.CreateControl();
                    return;
                }

                var cp = new CreateParams();
                cp.Caption = "FenriNor.Forms.DeferredCommandMessageWindow";

                try
                {
                    // The handle belongs to the creating thread, so posted messages, and with them
                    // the deferred commands, are handled on that thread.
                    CreateHandle(cp);
                }
                catch (Exception)
                {
                }
            }

            protected virtual void OnRunCommand()
            {
                if (RunCommand != null)
                    RunCommand(this, EventArgs.Empty);
            }

            protected override void WndProc(ref Message m)
            {
                // Both the message id and the lParam must match, so another message that only
                // shares the id starts no command.
                if (m.Msg == RunDeferredCommandMessage && m.LParam == CustomMessageParam)
                    OnRunCommand();

                base.WndProc(ref m);
            }

            internal void EnqueueToMessagePump()
            {
                if (m_monoInvoker != null)
                    m_monoInvoker.BeginInvoke(new MethodInvoker(OnRunCommand));
                else
                    WinApi.PostMessage(Handle, RunDeferredCommandMessage, 0, (int)CustomMessageParam);
            }

            private void Dispose(bool disposing)
            {
                if (!m_isDisposed)
                {
                    if (disposing)
                    {
                        RunCommand = null;
                        if (m_monoInvoker != null)
                            m_monoInvoker.Dispose();
                    }

                    DestroyHandle();

                    m_isDisposed = true;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~DeferredCommandMessageWindow()
            {
                Dispose(false);
            }
        }
    }
}

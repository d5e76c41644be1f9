/*
 * Hosts one application view as a panel and keeps what that view owns: a component container, a
 * named resource dictionary and an EventManager, all emptied together by ClearAllResources. It
 * runs a small lifecycle of its own. Load is raised each time the panel gets a parent, and Close
 * raises a cancelable Closing, then detaches the panel from its parent and raises Closed.
 * AutoValidate is forwarded to the parent, which must be an IApplicationHost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Schema;
using FenriNor.Forms.Application;

namespace FenriNor.Forms
{
    public class Display : Panel, IDisplay
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null after disposing it.
        /// </summary>
        private IContainer components = new Container();

        /// <summary>
        /// Null when the parameterless constructor is used.
        /// </summary>
        private readonly DisplayInitializationSettings m_settings;
        private readonly EventManager m_eventManager;

        private readonly Dictionary<string, object> m_resources = new Dictionary<string, object>();

        public Display()
        {
            InitializeComponent();
            m_eventManager = new EventManager();
        }

        public Display(DisplayInitializationSettings settings) : this()
        {
            m_settings = settings;
        }

        public DisplayInitializationSettings Settings
        {
            get { return m_settings; }
        }

        public IContainer Components
        {
            get { return components; }
        }

        /// <summary>
        /// Menu returns the panel's own Controls collection, not a separate menu.
        /// </summary>
        public ControlCollection Menu
        {
            get { return Controls; }
        }

        public Dictionary<string, object> Resources
        {
            get { return m_resources; }
        }

        public EventManager AttachmentManager
        {
            get { return m_eventManager; }
        }

        /// <summary>
        /// Detaches events first, then drops resources and child controls, then removes and
        /// disposes each component. Removing the component before disposing it lets the loop end
        /// even when Dispose throws, and such exceptions are swallowed.
        /// </summary>
        public void ClearAllResources()
        {
            m_eventManager.DetachAll();
            m_resources.Clear();
            List<Control> disposeList = new List<Control>();
            foreach (Control child in Controls)
                BuildControlsList(child, ref disposeList);
            Controls.Clear();
            ThreadPool.QueueUserWorkItem(state => DisposeAllControls(disposeList));
            while (components.Components.Count > 0)
            {
                IComponent c = components.Components[0];
                components.Remove(c);
                try
                {
                    c.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Flattens a control tree in pre-order, with each control followed by all of its
        /// descendants. Every element of ctrls must be a Control, or the foreach cast throws.
        /// </summary>
        public static List<Control> GetAllControls(IList ctrls)
        {
            List<Control> controls = new List<Control>();
            foreach (Control c in ctrls)
            {
                controls.Add(c);
                var subTree = GetAllControls(c.Controls);
                controls.AddRange(subTree);
            }
            return controls;
        }

        /// <summary>
        /// Collects controls in post-order, children before their parent. DataGrid and DataGridView
        /// are skipped together with their children, and for a TabControl only the first child of
        /// each tab page is walked.
        /// </summary>
        private void BuildControlsList(Control root, ref List<Control> list)
        {
            if (root is DataGrid || root is DataGridView)
                return;
            if (root is TabControl)
            {
                foreach (Control tab in root.Controls)
                {
                    if (tab.Controls.Count > 0)
                        BuildControlsList(tab.Controls[0], ref list);
                }
            }
            else
                foreach (Control c in root.Controls)
                    BuildControlsList(c, ref list);

            list.Add(root);
        }

        /// <summary>
        /// Waits two seconds, then disposes the controls one by one on the UI thread through
        /// Invoke, 50 ms apart. If the panel is disposed or has no handle, the remaining controls
        /// are left alone and the exception is swallowed.
        /// </summary>
        private void DisposeAllControls(List<Control> list)
        {
            Thread.Sleep(2000);
            try
            {
                foreach (Control c in list)
                {
                    Thread.Sleep(50);
                    //It is safest to let UI thread handle the disposal of controls that are tied to the UI thread 
                    this.Invoke(new OnDisposeControl(DisposeControl), c);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        private delegate void OnDisposeControl(Control c);

        private void DisposeControl(Control c)
        {
            try
            {
                c?.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Get and set both throw InvalidOperationException unless the parent is an
        /// IApplicationHost.
        /// </summary>
        public AutoValidate AutoValidate
        {
            get 
            {
                if (Parent != null && Parent is IApplicationHost)
                {
                    return ((IApplicationHost)Parent).AutoValidate;
                }
                throw new InvalidOperationException("The Display does not have a valid IApplicationHost parent assigned.");
            }
            set
            {
                if (Parent != null && Parent is IApplicationHost)
                {
                     ((IApplicationHost)Parent).AutoValidate = value;
                    return;
                }
                throw new InvalidOperationException("The Display does not have a valid IApplicationHost parent assigned.");
            }
        }


        /// <summary>
        /// Load fires on every change to a non-null parent, so a display moved between parents
        /// loads again; losing the parent raises nothing.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent != null)
                OnLoad(EventArgs.Empty);
        }


        public event EventHandler Load;
        public event CancelEventHandler Closing;
        public event EventHandler Closed;

        /// <summary>
        /// Closing handlers may set Cancel to keep the display open; otherwise it is detached and
        /// Closed is raised.
        /// </summary>
        public void Close()
        {
            CancelEventArgs cv = new CancelEventArgs();
            OnClosing(cv);
            if (!cv.Cancel)
            {
                if (Parent != null)
                    Parent = null;
                OnClosed(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Closed is also raised when the window handle is destroyed, separately from Close, so
        /// handlers may receive it more than once.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            OnClosed(EventArgs.Empty);
        }

        protected virtual void OnLoad(EventArgs e)
        {
            Load?.Invoke(this, e);
        }

        protected virtual void OnClosing(CancelEventArgs e)
        {
            Closing?.Invoke(this, e);
        }

        protected virtual void OnClosed(EventArgs e)
        {
            Closed?.Invoke(this, e);
        }

        /// <summary>
        /// Component exceptions during disposal are swallowed so that base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                try
                {
                    components.Dispose();
                }
                catch (Exception)
                {
                }
                components = null;
            }

            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            SuspendLayout();
            ClientSize = new Size(240, 294);
            Name = "Display";
            ResumeLayout(false);
        }

        /// <summary>
        /// The explicit IDisplay members forward to the panel's own control collection and layout
        /// methods.
        /// </summary>
        ControlCollection IDisplay.Controls
        {
            get
            {
                return Controls;
            }
        }

        void IDisplay.SuspendLayout()
        {
            SuspendLayout();
        }

        void IDisplay.ResumeLayout()
        {
            ResumeLayout();
        }

        void IDisplay.ResumeLayout(bool a)
        {
            ResumeLayout(a);
        }
    }


    /// <summary>
    /// Names the state to run first and the data to hand it; both are stored as given.
    /// </summary>
    public class DisplayInitializationSettings
    {
        public DisplayInitializationSettings(string initialStateToRun, object initialStateData)
        {
            StateName = initialStateToRun;
            StateData = initialStateData;
        }

        public string StateName { get; set; }

        public object StateData { get; set; }
    }
}

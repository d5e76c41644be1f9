/*
 * Hosts the barcode program as a COM-visible Windows Forms user control whose Server, UserName and
 * Culture properties must be set before the control loads. When Load fires, the control either
 * shows a localized error in its label, if the server or user name is blank, or hands itself to
 * Program.Main as the application host. Program then reaches back through the IApplicationHost
 * members to lay out controls and show errors, while SendErrorToPage raises OnErrorOccurred toward
 * COM clients. The static functions write and remove registry keys during COM registration, and
 * disposing the control, including through Exit, also shuts the program down.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using FenriNor;
using FenriNor.Forms;
using Application = FenriNor.Forms.Application;

namespace Brareza.Barcoder
{
    /// <summary>
    /// This GUID is the CLSID that RegisterClass writes under the ProgID and copies into the
    /// machine class key, and ComSourceInterfaces exposes OnErrorOccurred to COM clients through
    /// IBarcoderEvents.
    /// </summary>
    [Guid("3c9465d8-a714-40e2-9c23-17049fc0166c")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComSourceInterfaces(typeof(IBarcoderEvents))]
    [ProgId("Brareza.Barcoder.ProgramHost")]
    public class ProgramHost : UserControl, Application.IApplicationHost, FenriNor.Interop.IObjectSafety, IBarcoderActiveXParams
    {
        #region Private fields
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblErrorMsg;
        /// <summary>
        /// Returned by GetInterfaceSafetyOptions as both the supported and the enabled flags;
        /// nothing in this class changes it.
        /// </summary>
        private FenriNor.Interop.ObjectSafetyOptions m_options = FenriNor.Interop.ObjectSafetyOptions.SafeForScripting | FenriNor.Interop.ObjectSafetyOptions.SafeForInitializing;
        /// <summary>
        /// Must hold a non-blank value when Load fires, or the control shows the invalid-parameters
        /// message instead of starting the program; m_UserName below has the same rule.
        /// </summary>
        private string m_Server = "";
        private string m_UserName = "";
        /// <summary>
        /// Changed only through Culture, whose setter also applies the value to the current
        /// thread's UI culture.
        /// </summary>
        private string m_culture = "en-US";
        #endregion

        #region Event
        public event OnErrorOccurredHandler OnErrorOccurred;
        #endregion

        #region Constructor
        public ProgramHost()
        {
            // Initialization of components.
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();
            //Prevents from validating intermediate location
            this.AutoValidate = AutoValidate.EnableAllowFocusChange;
        }
        #endregion

        #region Disposing
        /// <summary>
        /// Program.ShutDown runs on every call, whether disposing is true or false, before the base
        /// control releases its resources; Exit reaches this override too, because base.Dispose()
        /// calls Dispose(true).
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            Program.ShutDown();
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        private void InitializeComponent()
        {
            this.lblErrorMsg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            //lblErrorMsg
            //
            this.lblErrorMsg.AutoSize = true;
            this.lblErrorMsg.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblErrorMsg.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorMsg.ForeColor = System.Drawing.Color.Black;
            this.lblErrorMsg.Location = new System.Drawing.Point(0, 0);
            this.lblErrorMsg.Name = "lblErrorMsg";
            this.lblErrorMsg.Size = new System.Drawing.Size(155, 13);
            this.lblErrorMsg.TabIndex = 0;
            this.lblErrorMsg.Text = "Another Instance Running";
            this.lblErrorMsg.Visible = false;
            //
            //ProgramHost
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblErrorMsg);
            this.Name = "ProgramHost";
            this.Size = new System.Drawing.Size(650, 600);
            this.Load += new System.EventHandler(this.ProgramHost_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region ActiveX specific methods
        // ActiveX specific methods.
        public delegate void OnErrorOccurredHandler(string msg, int reason);
        #endregion

        #region COM methods
        /// Called when this class is registering with COM.
        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it 
            StringBuilder sb = new StringBuilder(key);
            // Example: HKEY_CLASSES_ROOT\CLSID\{guid} becomes CLSID\{guid}, a path relative to
            // Registry.ClassesRoot.
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            // Opened writable; for a missing key OpenSubKey returns null, and the CreateSubKey
            // call below then throws out of RegisterClass, since this first block is outside any
            // try.
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

            // Open HKCR\CLSID\{<your CLSID>}\Control 
            RegistryKey ctrl = regKey.CreateSubKey("Control");
            ctrl.Close();

            RegistryKey inprocServer32 = regKey.OpenSubKey("InprocServer32", true);
            inprocServer32.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
            inprocServer32.Close();

            regKey.Close();

            // make sure HKLM\Software\Classes\Brareza.Barcoder.ProgramHost is overriden
            // with the CLSID (guid) to the new HKCR\CLSID\<guid>
            try
            {
                // Writes the ProgID under the machine-wide classes key; any exception here, such
                // as from lacking write access, is caught and registration goes on to the next
                // block.
                regKey = Registry.LocalMachine.OpenSubKey("Software\\Classes", true);
                // Open HKCR\Brareza.Barcoder.ProgramHost and set the default value to "Brareza.Barcoder.ProgramHost"
                RegistryKey progID = regKey.CreateSubKey("Brareza.Barcoder.ProgramHost");
                progID.SetValue("", "Brareza.Barcoder.ProgramHost");
                // Open HKCR\Brareza.Barcoder.ProgramHost\CLSID and set the default value to your GUID
                RegistryKey clsId = progID.CreateSubKey("CLSID");
                clsId.SetValue("", "{" + typeof(ProgramHost).GUID.ToString() + "}");
                clsId.Close();
                progID.Close();
                regKey.Close();
            }
            catch (Exception )
            {
            }

            // try to copy from local machine to classes root the class key!
            try
            {
                // Open CLSID\<guid>
                RegistryKey typeKey = Registry.ClassesRoot.OpenSubKey("CLSID\\{" + typeof(ProgramHost).GUID.ToString() + "}");
                // Runs only when the CLSID key can be read through HKEY_CLASSES_ROOT, which merges
                // the machine and the per-user class keys.
                if (typeKey != null)
                {
                    // Create the new CLSID\<guid>
                    RegistryKey localMachine = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\CLSID", true);
                    using (RegistryKey userKey = Registry.CurrentUser.OpenSubKey("Software\\Classes\\CLSID\\{" + typeof(ProgramHost).GUID.ToString() + "}"))
                    {
                        // When a per-user copy of the key exists, the machine copy is deleted
                        // first (the false argument makes a missing key no error), so CreateSubKey
                        // below starts from an empty key.
                        if (userKey != null)
                            localMachine.DeleteSubKeyTree("{" + typeof(ProgramHost).GUID.ToString() + "}", false);
                    }
                    RegistryKey typeKeyLM = localMachine.CreateSubKey("{" + typeof(ProgramHost).GUID.ToString() + "}");
                    typeKeyLM.SetValue("", "Brareza.Barcoder.ProgramHost");
                    // Copy all subkeys and values
                    foreach (string sv in typeKey.GetSubKeyNames())
                    {
                        // Copies one level only: each subkey's values are copied, but not that
                        // subkey's own subkeys.
                        RegistryKey sourceKey = typeKey.OpenSubKey(sv);
                        RegistryKey safeKey = typeKeyLM.CreateSubKey(sv);
                        foreach (string sn in sourceKey.GetValueNames())
                            safeKey.SetValue(sn, sourceKey.GetValue(sn));

                        safeKey.Close();
                        sourceKey.Close();
                    }
                    typeKeyLM.Close();
                    localMachine.Close();
                    typeKey.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// Called when this class is unregistering with COM.
        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            // Removes only the Control subkey and the CodeBase value that RegisterClass wrote; the
            // ProgID and machine CLSID keys stay. Missing entries are no error, and any exception,
            // such as from a null key, ends the method quietly.
            try
            {
                // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it 
                StringBuilder sb = new StringBuilder(key);
                sb.Replace(@"HKEY_CLASSES_ROOT\", "");
                // Open HKCR\CLSID\{<your CLSID>} 
                RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

                // Delete the 'Control' subkey 
                regKey.DeleteSubKey("Control", false);

                RegistryKey inprocServer32 = regKey.OpenSubKey("InprocServer32", true);

                // Delete CodeBase value
                inprocServer32.DeleteValue("CodeBase", false);
                inprocServer32.Close();
                regKey.Close();
            }
            catch (Exception )
            {
            }
        }

        #endregion COM methods
        #region IObjectSafety interface implementation
        /// <summary>
        /// Gives m_options as both the supported and the enabled flags for any interface id, and
        /// returns 0 as the success code.
        /// </summary>
        public long GetInterfaceSafetyOptions(ref Guid iid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            pdwSupportedOptions = (int)m_options;
            pdwEnabledOptions = (int)m_options;
            return 0;
        }

        /// <summary>
        /// Returns 0 without storing the requested mask, so GetInterfaceSafetyOptions keeps
        /// reporting m_options.
        /// </summary>
        public long SetInterfaceSafetyOptions(ref Guid iid, int dwOptionSetMask, int dwEnabledOptions)
        {
            return 0;
        }
        #endregion

        #region Events handling
        private void ProgramHost_Load(Object sender, EventArgs e)
        {
            // Server is read through its property and the user name through its field; both are
            // trimmed, so whitespace-only values count as missing. Otherwise the control passes
            // itself to Program.Main as the application host.
            if (Server.Trim().Length == 0 || m_UserName.Trim().Length == 0)
            {
                SetErrorMessage(string.Format("{0}:\n{1}", Barcoder.Properties.Resources.Dialog_Title_Error, Barcoder.Properties.Resources.Program_Msg_InvalidParams));
            }
            else Program.Main(this);
        }

        #endregion

        #region IApplicationHost Implementation
        public void SetErrorMessage(string msg)
        {
            lblErrorMsg.Text = msg;
            // An empty message leaves the label as it is, so once shown the label is never hidden
            // here.
            if (msg.Length > 0)
                lblErrorMsg.Visible = true;
        }
        #endregion

        /// Calls the exit method on program, which prompts for sync prior to exiting.
        /// If user presses cancel, returns false, otherwise true.
        public Boolean Exit()
        {
            // A true result disposes the control, and Dispose in turn calls Program.ShutDown.
            Boolean b = Program.Exit(true);
            if (b)
                base.Dispose();
            return b;
        }

        /// Calls the getVersion method on program, which return version.
        public String GetVersion()
        {
            return Program.Version;
        }
        public string Culture
        {
            get { return m_culture; }
            // The CultureInfo constructor throws for an unknown name before anything is assigned,
            // so a failed set leaves both m_culture and the thread culture unchanged.
            set { System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(value); m_culture = value; }
        }

        public string Server
        {
            get { return m_Server; }
            set { m_Server = value; }
        }

        public Boolean SecureMode
        {
            get; set;
        }

        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        /// <summary>
        /// Internal, so it is left out of the COM dispatch interface that AutoDispatch builds from
        /// public members.
        /// </summary>
        internal string Password
        {
            get; set;
        }

        public void SendErrorToPage(string msg, int reason)
        {
            // Any exception from a handler is caught and dropped, so reporting an error never
            // throws back into the caller.
            try
            {
                if (OnErrorOccurred != null)
                    OnErrorOccurred(msg, reason);
            }
            catch (Exception ) { }
        }

        #region Implicit members of SetApp IApplicationHost interface.
        void Application.IApplicationHost.SuspendLayout()
        {
            this.SuspendLayout();
        }

        void Application.IApplicationHost.ResumeLayout()
        {
            this.ResumeLayout();
        }

        void Application.IApplicationHost.ResumeLayout(bool performLayout)
        {
            this.ResumeLayout(performLayout);
        }

        Control.ControlCollection Application.IApplicationHost.Controls
        {
            get { return this.Controls; }
        }
        #endregion
    }
}

/*
 * Defines the base every scanner driver derives from: subclasses supply the hardware work in
 * Initialize, Uninitialize, TriggerScan, Cancel and Flush, and report back by setting Status and
 * calling OnDataReceived. Setting Status raises PropertyChanged, which ScanManager handles to
 * update its sound timer and raise ScannerStatusChanged, while OnDataReceived raises DataReceived
 * with the read. Setting Selected routes through the owning manager, which initializes or
 * uninitializes the scanner and updates its selected list before the new value is stored.
 */
using FenriNor.Scanning.Resources;
using System;
using System.Text;

namespace FenriNor.Scanning
{
    public abstract class Scanner
        : System.ComponentModel.INotifyPropertyChanged
    {
        #region Public Methods
        #region Abstract Methods


        #region Properties
        public abstract bool IsTriggerableProgramatically { get; }
        /// <summary>
        /// Checked by the Selected setter; when false, any attempt to set Selected throws, even to
        /// false.
        /// </summary>
        public abstract bool IsSelectable { get; }
        #endregion


        #region Public Methods
        public abstract void Initialize();
        /// <summary>
        /// Internal, so only code in this assembly can pass notifyStatus false; the public overload
        /// always passes true.
        /// </summary>
        internal abstract void Uninitialize(bool notifyStatus);
        public abstract void TriggerScan();
        public abstract void Cancel();
        public abstract void Flush();
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// With a null manager, Selected only stores the value, and Index throws
        /// NullReferenceException.
        /// </summary>
        protected internal Scanner(
            ScanManager manager,
            Guid id,
            string name,
            string manufacturer,
            ScannerType type,
            ScannerConnectionType connection
            )
        {
            this.m_manager = manager;
            this.m_id = id;
            this.m_name = name;
            this.m_manufacturer = manufacturer;
            this.m_type = type;
            this.m_connectionType = connection;
        }
        #endregion

        #region Type
        public virtual ScannerType Type
        {
            get
            {
                return this.m_type;
            }
        }
        #endregion

        #region Connection Type
        public virtual ScannerConnectionType ConnectionType
        {
            get { return this.m_connectionType; }
        }
        #endregion

        #region Name
        public virtual string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }
        #endregion

        #region Id
        public virtual Guid Id
        {
            get { return this.m_id; }
        }
        #endregion

        #region Manufacturer
        public virtual string Manufacturer
        {
            get { return this.m_manufacturer; }
        }
        #endregion

        #region Status
        public virtual ScannerStatus Status
        {
            get
            {
                return this.m_status;
            }
            // Raises PropertyChanged on every assignment, even of an unchanged value; subclasses
            // that write m_status directly bypass the notification and ScanManager's timer update.
            protected set
            {
                this.m_status = value;

                this.OnPropertyChanged("Status");
            }
        }
        #endregion

        #region Selected
        /// <summary>
        /// Returns whether this scanner is currently actively being used to scan.
        /// Use  IsSelectable to determine whether this scanner is permitted or capable of being selected.
        /// </summary>
        public virtual bool Selected
        {
            get { return this.m_bSelected; }
            // The manager is told first, so if its Initialize or Uninitialize call throws,
            // m_bSelected keeps its old value and no Selected event is raised. Assigning the
            // current value again still calls the manager.
            set
            {
                // only continue with selected state if scanner supports it
                if (this.IsSelectable == true)
                {
                    // notify manager of change in status
                    if (this.m_manager != null)
                    {
                        if (value) this.m_manager.SelectScanner(this);
                        else this.m_manager.UnselectScanner(this);
                    }

                    // set the value and trigger the event
                    this.m_bSelected = value;

                    this.OnPropertyChanged("Selected");
                }
                else
                    throw new ApplicationException(Strings.ScannerNotSelectableException);
            }
        }
        #endregion

        #region Index
        /// <summary>
        /// Retrieves the index of this scanner from the Scan Manager Scanners collection, even if it is not the SelectedScanners collection.
        /// </summary>
        public virtual int Index
        {
            // Scanners returns a fresh copy, so each call builds a new list; the result is -1 when
            // the manager does not hold this scanner.
            get { return this.m_manager.Scanners.IndexOf(this); }
        }
        #endregion

        #region Uninitialize methods
        public void Uninitialize()
        {
            this.Uninitialize(true);
        }
        #endregion
        #endregion

        #region Data received events
        /// <summary>
        /// Backing delegate for DataReceived; the add and remove accessors lock on the instance.
        /// </summary>
        private event ScanDataReceivedEventHandler m_eventDataReceived;
        public event ScanDataReceivedEventHandler DataReceived
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.m_eventDataReceived += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.m_eventDataReceived -= value; }
        }
        #endregion

        public virtual void AfterStatusChanged()
        {
            return;
        }

        #region Scanner Fatal Error
        private event EventHandler eventScanFatalError;
        protected event EventHandler FatalErrorReceived
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.eventScanFatalError += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.eventScanFatalError -= value; }
        }

        /// <summary>
        /// Method for raising a FatalError
        /// </summary>
        protected void RaiseFatalError()
        {
            // Copies the delegate before the null check so a handler removed on another thread
            // between check and call cannot cause a null invocation.
            EventHandler handler = this.eventScanFatalError;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Attaches a FatalError handler if none is attached yet
        /// </summary>
        public void AttachFatalErrorHandler(EventHandler ScanFatalErrorHandler)
        {
            // Only the first handler is attached and later calls are ignored; passing null leaves
            // the event empty, so a later call can still attach.
            if (eventScanFatalError == null)
            {
                eventScanFatalError += ScanFatalErrorHandler;
            }
        }

        #endregion

        #region Preprocessing
        private readonly object syncLock = new object();
        protected virtual void OnDataReceived(ScanData data)
        {
            // The lock on a private object serializes raises from different threads, so this
            // scanner's subscribers never run concurrently; handlers run while the lock is held.
            lock (this.syncLock)
            {
                ScanDataReceivedEventHandler handler = this.m_eventDataReceived;
                if (handler != null)
                {
                    // raise the event
                    handler(this, new ScanDataReceivedEventArgs(data));
                }
            }
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Writes each byte as two lowercase hex digits, so {0x0A, 0xFF} becomes "0aff" and an
        /// empty array gives an empty string.
        /// </summary>
        protected string BytesToString(byte[] bytes)
        {
            StringBuilder buffer = new StringBuilder();
            foreach (byte each in bytes)
            {
                buffer.Append(each.ToString("x2"));
            }
            return buffer.ToString();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// The finalizer passes false, so Uninitialize runs only when a subclass disposes
        /// explicitly with true; disposed turns a second pass into a no-op.
        /// </summary>
        ~Scanner()
        {
            this.Dispose(false);
        }

        protected bool disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.Uninitialize(disposing);
                }
                this.disposed = true;
            }
        }
        #endregion

        #region Properties
        private string m_name = string.Empty;
        private readonly string m_manufacturer = string.Empty;
        protected readonly ScanManager m_manager = null;

        private readonly Guid m_id = Guid.Empty;
        private readonly ScannerType m_type = ScannerType.None;
        private readonly ScannerConnectionType m_connectionType = ScannerConnectionType.None;

        /// <summary>
        /// Starts at NotAvailable, below Ready, so a new scanner does not count toward
        /// ScanManager's active sound until a subclass raises its status.
        /// </summary>
        protected ScannerStatus m_status = ScannerStatus.NotAvailable;
        protected bool m_bSelected = false;
        #endregion

        #region INotifyPropertyChanged Members
        private event System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.propertyChanged += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.propertyChanged -= value; }
        }

        /// <summary>
        /// Uses the same copy-then-check pattern as RaiseFatalError; the name must match what
        /// ScanManager switches on, Status or Selected.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.propertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
	
}

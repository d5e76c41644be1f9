using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using FenriNor.Forms;
using FenriNor.Data;
using System.Runtime.InteropServices;
using FenriNor.Scanning;
using Brareza.Barcoder.Synchronization;

namespace Brareza.Barcoder
{
    #region OwnerReferences

    public class OwnerReferences : IObservableListSource, IListSource
    {
        #region Fields

        private Controls.OwnerPicker m_ownerPicker;

        private Association m_user;
        private OwnerReferencesMode m_mode;
        private bool m_selected;
        private Association m_department;


        #endregion

        public Controls.OwnerPicker PickerControl
        {
            get { return m_ownerPicker; }
            set { m_ownerPicker = value; }
        }

        public OwnerReferencesMode Mode
        {
            get { return m_mode; }
            set
            {
                if (value != m_mode)
                {
                    if (value == OwnerReferencesMode.Department && m_user.Count > 0)
                    {
                        m_user.Clear();
                    }
                    else if (value == OwnerReferencesMode.User && m_department.Count > 0)
                    {
                        m_department.Clear();
                    }
                }
                m_mode = value;
            }
        }

        public bool Selected
        {
            get { return m_selected; }
            set
            {
                m_selected = value;
                m_department.Selected = m_selected;
                m_user.Selected = m_selected;
            }
        }

        public Resource Resource { get; set; }

        public Association User
        {
            get { return m_user; }
            set { m_user = value; }
        }

        public Association Department
        {
            get { return m_department; }
            set { m_department = value; }
        }

        public Association Association
        {
            get { return m_department.Count > 0 ? m_department : m_user; }
        }

        internal OwnerReferences(Resource resource)
        {
            if (resource == null) throw new ArgumentNullException("resource");

            Resource = resource;
            m_user = resource.Associations[Association.UserOwners];
            m_department = resource.Associations[Association.DepartmentOwners];
            m_mode = m_department.Count > 0 ? OwnerReferencesMode.Department : OwnerReferencesMode.User;
            AttachListChangedHandler();
        }

        internal OwnerReferences(Association user, Association department)
        {
            if (!ReferenceEquals(user.Resource, department.Resource))
            {
                throw new ArgumentException("Asset User Owners and Asset Department Owners associations must be from the same resource.");
            }

            Resource = user.Resource;
            m_user = user;
            m_department = department;
            m_mode = m_department.Count > 0 ? OwnerReferencesMode.Department : OwnerReferencesMode.User;
            AttachListChangedHandler();
        }

        public void RefreshBindingContext()
        {
            if (m_ownerPicker != null)
            {
                m_ownerPicker.BindingContext = new BindingContext();
            }
        }

        public Guid[] ToGuidArray()
        {
            return Association.ToGuidArray();
        }

        #region To string

        public override string ToString()
        {
            return Association.ToString();
        }

        #endregion

        #region IObservableListSource

        private void AttachListChangedHandler()
        {
            m_department.ListChanged += Association_ListChanged;
            m_user.ListChanged += Association_ListChanged;
        }


        private void Association_ListChanged(object sender, ListChangedEventArgs e)
        {
            ListChangedEventHandler handler = ListChanged;
            if (handler != null) handler(sender, e);
        }

        public event ListChangedEventHandler ListChanged;

        public bool ContainsListCollection
        {
            get { return false; }
        }

        public IList GetList()
        {
            return Association;
        }

        #endregion
    }

    #endregion

#pragma warning disable 1591

    #region AssetReplacementStep
    enum AssetReplacementStep
    {
        Initial,
        RetiredAsset,
        ReplacementAsset
    }
    #endregion

    #region AssetScannedType

    enum AssetScannedType
    {
        RetiredAsset,
        ReplacementAsset
    }

    #endregion

    #region AssignBarcodeStep
    enum AssignBarcodeStep
    {
        Initial,
        Update
    }
    #endregion     

    #region PickerScanMode
    public enum PickerScanMode
    {
        /// <summary>
        /// Replace option selected in picker settings
        /// </summary>
        Replace,

        /// <summary>
        /// Append option is selected in picker settings
        /// </summary>
        Append
    }
    #endregion

#pragma warning restore 1591

    #region AutoScan Related classes

    /// <summary>
    /// Represents the method that will handle the AutoScanAmbiguousDataReceived event.
    /// </summary>
    public delegate void AutoScanAmbiguousDataReceivedEventHandler(object sender, AutoScanAmbiguousDataReceivedEventArgs e);

    /// <summary>
    /// Represents the method that will handle the AutoScanErrorReceived event.
    /// </summary>
    public delegate void AutoScanErrorReceivedEventHandler(object sender, AutoScanErrorReceivedEventArgs e);

    /// <summary>
    /// Represents the method that will handle the AutoScanResourceDataReceived event.
    /// </summary>
    public delegate void AutoScanResourceDataReceivedEventHandler(object sender, AutoScanResourceDataReceivedEventArgs e);

    /// <summary>
    /// Represents the method that will handle the AutoScanUnknownDataReceived event.
    /// </summary>
    public delegate void AutoScanUnknownDataReceivedEventHandler(object sender, AutoScanUnknownDataReceivedEventArgs e);

    #region ScanMode

    /// <summary>
    /// Desired behavior for scan (barcode read)
    /// </summary>
    public enum ScanMode
    {
        /// <summary>
        /// When DirectScan mode is selected, the Warehouse Application doesn't use 
        /// embedded logic to determine archeology for scanned data.  Instead, 
        /// it merely puts the data directly into the control.
        /// </summary>
        DirectScan,

        /// <summary>
        /// When AutoScan mode is selected, the handheld decides which control to place the scan data 
        /// into with its embedded logic to determine the data type (e.g. barcode useid).
        /// </summary>
        AutoScan
    }
    #endregion

    #region TextScanMode

    /// <summary>
    /// Desired action to use when data is received from the Barcode
    /// </summary>
    public enum TextScanMode
    {
        /// <summary>
        /// The replace scan mode discards an initial text of a text box and uses the barcode data.
        /// </summary>
        Replace,

        /// <summary>
        /// The append scan mode adds barcode data to the original text of the text box.
        /// </summary>
        Append,

        Insert
    }
    #endregion

    #endregion

#pragma warning disable 1591

    #region MultiStoragePropertyMasterField

    public enum MultiStoragePropertyMasterField
    {
        Association = 1,
        DataClass = 2
    }

    #endregion

    #region PersistenceState

    /// <summary>
    /// PersistenceState
    /// </summary>
    public enum PersistenceState : int
    {
        Unchanged = 0,
        New = 1,
        Modified = 2,
        Deleted = 3
    }

    #endregion

#pragma warning restore 1591

    #region ResourceSearchFields

    /// <summary>
    /// Identifies the fields to search against a resource.
    /// </summary>
    [Flags]
    public enum ResourceSearchFields
    {
        /// <summary>
        /// No search fields.
        /// </summary>
        None = 0,

        /// <summary>
        /// The barcode field.
        /// </summary>
        Barcode = 0x00000001,

        /// <summary>
        /// The serial number field.
        /// </summary>
        SerialNumber = 0x00000002,

        /// <summary>
        /// The system number field.
        /// </summary>
        SystemNumber = 0x00000004
    }

    #endregion

    #region ResourceCopyValueFlags

    /// <summary>
    /// Options for values when coping one resource to another.
    /// </summary>
    [Flags]
    public enum ResourceCopyValueFlags
    {
        /// <summary>
        /// No options set.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Values may be replaced.
        /// </summary>
        Replace = 0x01,

        /// <summary>
        /// Values must be strictly applied.
        /// </summary>
        Strict = 0x02,

        /// <summary>
        /// Empty values are ignored.
        /// </summary>
        IgnoreEmpty = 0x04
    }

    #endregion
#pragma warning disable 1591
    #region OwnerReferencesMode

    public enum OwnerReferencesMode
    {
        User,
        Department,
    }

    #endregion

    #region ClientPlatform
    public enum ClientPlatform
    {
        Handheld = 0x1,
        ConsoleActiveX = 0x2
    }
    #endregion

    #region ScanTriggerButtons

    enum ScanTriggerButtons
    {
        None = 0x0000
    }

    #endregion



    #region ForceExitReason

    public enum ForceExitReason
    {
        LicenseExpired = 1,
        LicenseCountExceeded = 2, 
        GeneralLicenseError = 3,
    }
    #endregion

#pragma warning restore 1591


}

namespace Brareza.Barcoder.Synchronization
{
    /// <summary>
    /// List of operations that can be performed when communicating with a Sync Server.
    /// </summary>
    [Flags]
    public enum SyncOperations
    {
        /// <summary>
        /// Used when there are no operation being done.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// Hand held device uploads results to a Sync Server.
        /// </summary>
        Upload = 0x0001,

        /// <summary>
        /// Hand held device downloads input files from a Sync Server.
        /// </summary>
        Download = 0x0002,
        /// <summary>
        /// Synchronize means performing upload and download operations.
        /// </summary>
        Synchronize = Upload | Download
    }

    /// <summary>
    /// Describes the compression format of streams sent to the device or to the server
    /// </summary>
    public enum Compression
    {
        /// <summary>
        /// No compression on the stream
        /// </summary>
        None = 0,

        /// <summary>
        /// Standard ZLIB compression format
        /// </summary>
        ZLIB = 1,
    }


    /// <summary>
    /// An enumeration of reasons for why a certificate might not be trusted on the hosts platform.
    /// </summary>
    public enum CertificateProblem : uint
    {
        /// <summary>
        /// No error, certificate is valid.
        /// </summary>
        None = 0,

        /// <summary>
        /// Certificate's time is not valid.
        /// </summary>
        Expired = 0x800B0101,

        /// <summary>
        /// A certificate's chain has an invalid validity period.
        /// </summary>
        ValidityPeriodNesting = 0x800B0102,

        /// <summary>
        /// A certificate is explicitly marked as untrusted and is not allowed to be trusted by end users.
        /// </summary>
        Role = 0x800B0103,

        /// <summary>
        /// A certificate chain processed, but terminated in a root certificate that is not trusted by the trust provider.
        /// </summary>
        PathLenConst = 0x800B0104,

        /// <summary>
        /// A certificate's extension contains a critical flag but Certificate For Microsoft Platform does not know how
        /// to handle the value.
        /// </summary>
        Critical = 0x800B0105,

        /// <summary>
        /// Constraint violation. Subscriber certificate is used as CA.
        /// </summary>
        Purpose = 0x800B0106,

        /// <summary>
        /// Chaining constraints are not met.
        /// </summary>
        IssuerChaining = 0x800B0107,

        /// <summary>
        /// A certificate that can only be used as an end-entity is being used as a CA or vice versa.
        /// </summary>
        Malformed = 0x800B0108,

        /// <summary>
        /// A certificate chain processed, but terminated in a root certificate which is not trusted by the
        /// trust provider.
        /// </summary>
        UntrustedRoot = 0x800B0109,

        /// <summary>
        /// A certificate chain could not be built to a trusted root authority.
        /// </summary>
        Chaining = 0x800B010A,

        /// <summary>
        /// A certificate was explicitly revoked by its issuer.
        /// </summary>
        Revoked = 0x800B010C,

        /// <summary>
        /// A certificate's basic constraint extension has a pathLenConstraint that would otherwise be violated.
        /// </summary>
        UntrustedTestRoot = 0x800B010D,

        /// <summary>
        /// Revocation status cannot be verified.
        /// </summary>
        RevocationFailure = 0x800B010E,

        /// <summary>
        /// The certificate's CN name does not match the passed value.
        /// </summary>
        CNNoMatch = 0x800B010F,

        /// <summary>
        /// The certificate is not valid for the requested usage.
        /// </summary>
        WrongUsage = 0x800B0110,

        /// <summary>
        /// The certificate was explicitly marked as untrusted by user action.
        /// </summary>
        UntrustedCA = 0x800B0112,
    }


    /// <summary>
    /// SyncServer
    /// </summary>
    public interface ISyncServer : IDisposable
    {
        /// <summary>
        /// Attempt to authenticate the username, password against the PMMobile IIS web site on the remote server.
        /// 
        /// If the authentication is successful, then Encoding, Compression are updated appropriately to match the 
        /// remote server.
        /// 
        /// If the authentication fails, a SyncServerAuthenticationException is thrown that contains the details.
        /// </summary>
        /// <param name="sUsername">
        /// Username string (domain\\username)
        /// </param>
        /// <param name="sPassword">
        /// Password
        /// </param>
        /// <param name="sDeviceId">
        /// machine name
        /// </param>
        /// <param name="sDeviceName">
        /// ActiveSync device name of the handheld
        /// </param>
        /// <exception cref="SyncServerAuthenticationException">
        /// If there was an authentication problem
        /// </exception>
        /// <returns>Indicate whether authentication succeeded.
        /// </returns>
        bool Authenticate(string sUsername, string sPassword, string sDeviceId, string sDeviceName);

        /// <summary>
        /// Executes a command on the server and processes its result
        /// </summary>
        /// <param name="data"> stream written for the command to execute</param>
        /// <returns>result of the command as an XML object</returns>
        XmlDocument RunCommandOnServer(MemoryStream data);

        /// <summary>
        /// Compression used for communications with the server
        /// </summary>
        /// <remarks>The server sends this value (based on it's configuration) upon authentication</remarks>      
        Compression Compression { get; set; }

        /// <summary>
        /// Encoding to use when calling methods that send or receive strings to the server
        /// </summary>
        /// <remarks> The server sends this value (based on it's configuration) upon authentication</remarks>
        Encoding Encoding { get; set; }

        /// <summary>
        /// started a server command input stream and writes the command in
        /// </summary>
        /// <param name="sCommand">name of command for the server to run</param>
        /// <param name="inStream">stream where you can pass parameters for the command</param>
        void StartCommand(string sCommand, Stream inStream);

        /// <summary>
        /// end the passed stream without waiting for server response
        /// </summary>
        /// <param name="inStream">stream where parameters gets passed to the command</param>
        void EndCommand(Stream inStream);
    }

    /// <summary>
    /// Indicates the type of license losse
    /// </summary>
    public enum LicenseExceptionType
    {
        /// <summary>
        /// General
        /// </summary>
        General,

        /// <summary>
        /// count exceeded
        /// </summary>
        CountExceeded,

        /// <summary>
        /// expired
        /// </summary>
        Expired

    }

    public enum MemoryValidationStatus
    {
        Success,
        InsufficentMemory,
        Error
    }
}

namespace Brareza.Barcoder.Controls
{
    /// <summary>
    /// Defines methods required by the DirectScanHelper class to facilitate working with controls in 
    /// DirectScan mode.  Implement this interface in your control to support DirectScanMode.
    /// </summary>
    public interface IDirectScanControl : IInitializable
    {
        /// <summary>
        /// Gets or sets whether or not the control is in DirectScan mode.
        /// </summary>
        bool DirectScan { get; set; }

        /// <summary>
        /// Implements logic to set the value of the control to a string
        /// </summary>
        /// <param name="value"> new value of the control</param>
        void SetValue(string value);

        /// <summary>
        /// Raised when the control is gotfocus and set to directscan mode to specify that the 
        /// next barcode has to be picked for the control.
        /// </summary>
        event EventHandler GotFocus;


        /// <summary>
        /// Raised when the control is lostfocus and set to directscan mode to specify that 
        /// control is not picking any barcode.
        /// </summary>
        event EventHandler LostFocus;
    }
}

namespace Brareza.Barcoder.CYDETORDeviceLicenseServiceReference
{
    /// <summary>
    /// Represents the method that will handle the TestCompleted event of a WebService.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void TestCompletedEventHandler(object sender, TestCompletedEventArgs e);

    /// <summary>
    /// Represents the method that will handle the ConnectionTestCompleted event of a WebService.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void ConnectionTestCompletedEventHandler(object sender, ConnectionTestCompletedEventArgs e);

    /// <summary>
    /// Represents the method that will handle the RequestLicenseCompleted event of a WebService.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void RequestLicenseCompletedEventHandler(object sender, RequestLicenseCompletedEventArgs e);
}

namespace Brareza.Barcoder
{
    [Guid("3FE80580-7694-43dd-95C5-A87617375538")]
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IBarcoderActiveXParams
    {
        [DispId(1)]
        string Server { get; set; }

        [DispId(2)]
        bool SecureMode { get; set; }

        [DispId(3)]
        string UserName { get; set; }

        [DispId(5)]
        string GetVersion();

        [DispId(6)]
        string Culture { get; set; }
    }

    [Guid("B518AE4E-E16B-41ac-93F0-C52B2932E8FD")]
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IBarcoderEvents
    {
        [DispId(4)]
        void OnErrorOccurred(string msg, int reason);
    }
     
    #region Internal Structures and Interfaces

    /// <summary>
    /// Used internally to process scan data.
    /// </summary>
    internal interface IProcessScannedData
    {
        void OnScanDataReceived(object sender, ScanDataReceivedEventArgs e);
    }

    #endregion
}

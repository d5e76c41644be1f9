using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Configuration;
using ValmeVel.Barcode.Synchronization;
using Brareza.NS.Security;
using ValmeVel.Barcode.Synchronization.DataProcessor;
using ValmeVel.Barcode.Synchronization.Command;
using ValmeVel.BLL;
using ValmeVel.Common;
using System.Linq;
using ValmeVel.DAL;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Properties;
using static ValmeVel.Barcode.Base.SharedData.Guids;
using Logger = ValmeVel.Barcode.Base.CodeQuality.Logger;

namespace ValmeVel.Services
{
    /// <summary>
    /// WebService for synchronizing between the server and Pocket PC Device.
    /// </summary>
    public class Synchronization : SharedValuesStubbedWebService
    {
        public enum BarcodeLicenseStatus
        {
            Expired = -3,
            Exceeded = -2,
            NotLicensed = -1,
            Valid = 0
        }

        public enum SessionKeys
        {
            barcodeLicense,
            deviceId,
            deviceName,
            clientPlatform
        }

        private IContainer components = null;

        public Synchronization()
        {
            //CODEGEN: This call is required by the ASP.NET Web Services Designer
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Synchronization declaration and implemenation
        /// <summary>
        /// Web method for setting up the configuration of the web service.
        /// </summary>
        /// <returns>XML document containing the following nodes, formatted appropriately :
        /// 1. encryption
        /// 2. compression
        /// 3. encoding</returns>
        [WebMethod]
        public String Configuration()
        {
            string xmlOut = null;

            try
            {
                string content = string.Format("<encryption>{0}</encryption>" + "<compression>{1}</compression>" 
                    + "<encoding>{2}</encoding>", "", "", "UTF8Encoding");

                xmlOut = XmlOutputStandard.XmlFormatConfigurationOut(content, "Public configuration");
            }
            catch (Exception ex)
            {
                Logger.LogExceptionToBrarezaLog(ex.Message, ex);
            }
            return xmlOut;
        }

        /// <summary>
        /// Web method for authenticating the the serverside of the web service.
        /// </summary>
        /// <returns>XML document containing the following nodes, formatted appropriately :
        /// 1. barcodeLicense</returns>
        [WebMethod(true, Description = "Authenticates with the Symantec Management Server")]
        public byte[] Authentication(byte[] data)
        {
            ValidateSecurityForUserToAccessBarcodeRootMenu();

            string xmlOut;
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            UTF8EncoderWithLogging encoder = new UTF8EncoderWithLogging();

            try
            {
                string xmlIn = encoder.RequestIn(data);

                xmlDocument.LoadXml(xmlIn);

                XmlNode tmpNode = xmlDocument.SelectSingleNode("sync/data/device");
                if (tmpNode != null)
                {
                    string id = tmpNode.Attributes["id"].Value;
                    string name = tmpNode.Attributes["name"].Value;
                    string platform = tmpNode.Attributes["platform"].Value;

                    SetSessionValue(SessionKeys.deviceId, id);
                    SetSessionValue(SessionKeys.deviceName, name);
                    SetSessionValue(SessionKeys.clientPlatform, platform);

                    Guid pocketPCId;
                    BarcodeLicenseStatus license = BarcodeLicenseStatus.NotLicensed;

                    // always return true for win ce
                    bool isWindowsCE = (platform == "2");
                    bool isWindown32 = (platform == "1") && Guid.TryParse(id, out pocketPCId);
                    if (isWindowsCE || isWindown32)
                    {
                        license = CheckLicense();
                    }
                    else
                    {
                        license = CheckLicense(id, name, platform);
                    }

                    xmlOut = XmlOutputStandard.XmlFormatDataOut(license.ToString("d"), "");
                }
                else
                {
                    throw new ApplicationException("Failed to Authenticate Device, invalid xml.\r\n\r\nData uploaded:\r\n" + xmlIn);
                }
            }
            catch (Exception ex)
            {
                xmlOut = XmlOutputStandard.XmlFormatDataOut(false.ToString(), ex.Message);
                Logger.LogExceptionToBrarezaLog(ex.Message, ex);
            }

            return encoder.ResponseOut(xmlOut);
        }

        /// <summary>
        /// Checks whether the current device has a valid license or not, with the following actions
        /// 1. Create a deviceLicenseManager to fetch and save device license status.
        /// 2. Create a device instance with the data sent from the mobile client.
        /// 3. Register it with the current users.
        /// 4. Get the current device's status stored in the server table
        /// 5. Use a state machine to load the device(s) license state.
        /// 6. Update the database to create a new record for the newly added device, or update the current device with new timestamp, e.t.c.
        /// 7. Save the barcode license in the session</summary>
        private BarcodeLicenseStatus CheckLicense(string deviceId, string deviceName, string clientPlatform)
        {
            // create a deviceLicenseManager to fetch and save device license status
            var deviceLicenseManager = new DeviceLicenseManager();

            // create a device instance with the data sent from the mobile client
            Device device = new Device()
            {
                DeviceId = deviceId,
                DeviceName = deviceName,
                Username = AuthenticatedUserName,
                TrialMode = DeviceTrialMode.Standard,
                Token = null
            };

            // register it with the current users
            // get the current device's status stored in the server table
            var existingStatus = GetExistingDeviceStatusOnServer(deviceLicenseManager, device);

            // use a state machine to load the device(s) license state
            var stateMachine = new LicenseRequestStateMachine(existingStatus, device.TrialMode, deviceLicenseManager, device.DeviceId);
            var newStatus = stateMachine.GetOutputState();

            // update the database to create a new record for the newly added device, or update the current device with new timestamp, e.t.c
            UpdateDeviceRowInDatabase(newStatus, deviceLicenseManager, device);

            var barcodeLicense = BarcodeLicenseStatus.NotLicensed;
            if (newStatus.SavedDeviceState == DeviceLicenseStatus.Licensed)
            {
                barcodeLicense = BarcodeLicenseStatus.Valid;
            }
            
            SetSessionValue(SessionKeys.barcodeLicense, barcodeLicense);
            return (BarcodeLicenseStatus)GetSessionValue(SessionKeys.barcodeLicense);
        }

        private BarcodeLicenseStatus CheckLicense()
        {
            // Always licensed for win ce agents so property converted to method
            SetSessionValue(SessionKeys.barcodeLicense, BarcodeLicenseStatus.Valid);
            return (BarcodeLicenseStatus)GetSessionValue(SessionKeys.barcodeLicense);
        }

        /// <summary>
        /// Updates the latest license state and an addidional timestamp when it was last accessed.
        /// newStatus.SavedDeviceState</summary>
        private static void UpdateDeviceRowInDatabase(LicenseRequestStateMachine.NewLicensingStatus newStatus, 
            DeviceLicenseManager licenseManager,
            Device device)
        {
            if (newStatus.DeviceRowChange == LicenseRequestStateMachine.DeviceRowChangeType.LastAccessed)
            {
                licenseManager.UpdateLastAccessedDetails(device);
            }
            else
            {
                licenseManager.AddOrUpdateDevice(device, newStatus.SavedDeviceState);
            }
        }

        /// <summary>
        /// Gets the status of a device, even if the device does not exists on the server
        /// </summary>
        private static DeviceLicenseStatus GetExistingDeviceStatusOnServer(DeviceLicenseManager licenseManager,
            Device device)
        {
            DeviceLicenseStatus existingStatus = DeviceLicenseStatus.None;
            if (licenseManager.IsDeviceAlreadyInDeviceLicenseList(device.DeviceId))
            {
                existingStatus = licenseManager.GetDeviceLicenseStatus(device.DeviceId);
            }
            return existingStatus;
        }

        /// <summary>
        /// If the user have no right to use barcode solution this method will throw exception
        /// </summary>
        private void ValidateSecurityForUserToAccessBarcodeRootMenu()
        {
            string authenticatedUserName = AuthenticatedUserName;

            if (!SecurityCache.Demand(BarcodeSolution.BarcodeSolutionRootItem,
                SecurityPermissionConstant.Read))
            {
                string errorMessage = string.Format("{0} User '{1}' does not have access to Barcode Solution.",
                GetServerLogContextForUserToReportToAdminToSeeLogOfError(), authenticatedUserName);
                throw new ApplicationException(errorMessage);
            }
        }

        /// <summary>
        /// Gets context details about the log, so the server admin can easily seek the issue
        /// </summary>
        /// <returns></returns>
        private static string GetServerLogContextForUserToReportToAdminToSeeLogOfError()
        {
            string result = string.Empty;
            if (HttpContext.Current != null)
            {
                result = "[" + HttpContext.Current.Request.Url.Host + " - " + DateTime.Now.ToShortTimeString() + "] ";
            }
            return result;
        }

        /// <summary>
        /// Action is the main point where the webservice starts working
        /// It will interpret the encoded data sent, find the relevant <see cref="ISynchronizationCommand"/> to execute and help return the results to that command to the mobile device.
        /// Important points in this method,
        /// 1. Return the result to client from <see cref="CommandContext"/> isntance by reading <see cref="CommandContext.OutXml"/> property
        /// 2. Gather the username when it's needed within a command by reading <see cref="CommandContext.User"/> property 
        /// </summary>
        /// <param name="data">Encoded bytes hosting the data to identify the command and the parameter sent to it</param>
        /// <returns>Encoded bytes where OutXml content is written into a 'data' tag</returns>
        [WebMethod(true)]
        public byte[] Action(byte[] data)
        {
            string xmlOut;
            UTF8EncoderWithLogging encoder = new UTF8EncoderWithLogging();

            BarcodeLicenseStatus license = CheckLicense();
            try
            {
                if (license == BarcodeLicenseStatus.Valid)
                {
                    string xmlIn = encoder.RequestIn(data);

                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    try
                    {
                        xmlDocument.LoadXml(xmlIn);
                    }
                    catch(Exception ex)
                    {
                        throw new ApplicationException("Failed to load requested/in XmlDocument\r\n\r\nRequested/In XmlDocument\r\n" + xmlIn, ex);
                    }

                    //Create CommandContext
                    CommandContext commandContext = this.CreateCommandContext(xmlDocument, AuthenticatedUserName);

                    // Get Command
                    SyncCommandFactory.Commands command = Synchronization.GetCommandFromXml(xmlDocument);
                    ISynchronizationCommand syncCommand = SyncCommandFactory.GetCommand(command);
                    syncCommand.Initialize(commandContext);
                    syncCommand.Execute();
                    string content = commandContext.OutXml;
                    syncCommand.Uninitialize();
                
                    // Return the data from the action
                    xmlOut = XmlOutputStandard.XmlFormatDataOut(content, "");
                }
                else
                {
                    xmlOut = XmlOutputStandard.XmlFormatDataOut(string.Empty, Resources.SERVICE_AUTHENTICATION_MESSAGE_UNAUTHORIZE_ACCESS);    
                }
            }
            catch (Exception ex)
            {
                Logger.LogExceptionToBrarezaLog("An exception occurred in ValmeVel.Barcode.Synchronization.Action", ex);
                xmlOut = XmlOutputStandard.XmlFormatDataOut(string.Empty, GetServerLogContextForUserToReportToAdminToSeeLogOfError() + ex.Message);
            }

            // Encode and return
            return encoder.ResponseOut(xmlOut);
        }
        #endregion

        private  string AuthenticatedUserName
        {
            get
            {
                if (_authenticatedUserName == null)
                {
                    _authenticatedUserName = Brareza.NS.Security.SecurityContextManager.GetAuthenticationNameFromContext() ?? "";
                }
                return _authenticatedUserName;
            }
        }

        private string _authenticatedUserName = null;

        #region Session variable tools

        private string GetSessionString(Synchronization.SessionKeys key)
        {
            return (string)this.GetSessionValue(key);
        }

        private int GetSessionInt(Synchronization.SessionKeys key)
        {
            return Convert.ToInt32(GetSessionValue(key));
        }
        #endregion

        // Retrieves the command xml node out of the xml
        private static ValmeVel.Barcode.Synchronization.Command.SyncCommandFactory.Commands GetCommandFromXml(XmlNode xmlNode)
        {
            XmlNode actionNode = xmlNode.SelectSingleNode("sync/action");

            if (Enum.IsDefined(typeof(ValmeVel.Barcode.Synchronization.Command.SyncCommandFactory.Commands), actionNode.InnerXml))
            {
                return (ValmeVel.Barcode.Synchronization.Command.SyncCommandFactory.Commands)Enum.Parse(typeof(ValmeVel.Barcode.Synchronization.Command.SyncCommandFactory.Commands), actionNode.InnerXml);
            }

            throw new NotImplementedException(string.Format("The command type {0} could not be found!", actionNode.InnerXml));
        }
    }
}

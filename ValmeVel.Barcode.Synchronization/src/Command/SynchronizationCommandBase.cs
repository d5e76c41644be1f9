namespace ValmeVel.Barcode.Synchronization.Command
{
    using System;
    using Base.CodeQuality;
    using ValmeVel.Barcode.SMPIntegration;
    using ValmeVel.Barcode.SyncProfiles;
    using ValmeVel.Barcode.Base.Utilities;
    using SharedData.Constants;
    using SharedData;

    /// <summary>
    /// Satisfies common data validation, error handling, and logging requirements of a synchronization (device-to-server) Command
    /// </summary>
    public abstract class SynchronizationCommandBase : ISynchronizationCommand
    {
        /// <summary>
        /// Session Values - should be set before processing the command
        /// </summary>
        private const string RequestedProfileIdSessionKey = "A65F8545-53BC-4cd3-9285-09B3D79FA01B";
        /// <summary>
        /// The cached profile object sits under the id key plus a suffix, so the two entries never
        /// collide.
        /// </summary>
        private const string RequestedProfileObjectSessionKey = "A65F8545-53BC-4cd3-9285-09B3D79FA01BObj";
        private const string DeviceIdSessionKey = "deviceId";
        private const string DeviceNameSessionKey = "deviceName";

        /// <summary>
        /// Received session info
        /// </summary>
        protected string m_userName = "";
        protected string m_deviceId = "";
        protected string m_deviceName = "";

        /// <summary>
        /// Context from the webcontrol
        /// </summary>
        protected CommandContext m_commandContext;

        /// <summary>
        /// XML received from the device
        /// </summary>
        protected System.Xml.XmlDocument m_requestedXml;

        #region Abstractness

        /// <summary>
        /// The short command name for technical logging purposes
        /// </summary>
        protected abstract string CommandName { get; }

        /// <summary>
        /// The description of the command for technical logging purposes
        /// </summary>
        protected abstract string CommandDescription { get; }

        /// <summary>
        /// The command is responsible for its own business logic
        /// </summary>
        protected abstract void ExecuteCommand();

        #endregion

        /// <summary>
        /// The profile to use for this Upload procedure
        /// </summary>
        protected BarcodeSyncProfile RequestedProfile
        {
            get
            {
                // The profile is loaded lazily from the stored Guid and cached in the session. If
                // the id key is absent, the unboxing cast throws NullReferenceException.
                if (m_commandContext.SessionValues[RequestedProfileObjectSessionKey] == null) {                    
                    Guid requestedProfileGuid = (Guid)m_commandContext.SessionValues[RequestedProfileIdSessionKey];
                    BarcodeSyncProfile profile = SyncHelper.GetDownloadProfile(requestedProfileGuid, true);
                    // Add is safe here only because the object key was found null just above.
                    m_commandContext.SessionValues.Add(RequestedProfileObjectSessionKey, profile);
                }
                return (m_commandContext.SessionValues[RequestedProfileObjectSessionKey] as BarcodeSyncProfile);
            }
        }

        /// <summary>
        /// Sets the profile guid.
        /// </summary>
        /// <param name="requestedProfileGuid">The requested profile unique identifier.</param>
        protected void SetProfileGuid(Guid requestedProfileGuid)
        {
            BarcodeSyncProfile profile = SyncHelper.GetDownloadProfile(requestedProfileGuid, true);
            // Both the id and the object are stored together, so RequestedProfile never reloads a
            // profile that differs from the stored Guid.
            m_commandContext.SessionValues.Add(RequestedProfileIdSessionKey, requestedProfileGuid);
            m_commandContext.SessionValues.Add(RequestedProfileObjectSessionKey, profile);
        }

        /// <summary>
        /// Allows the command to set the response xml string
        /// </summary>
        protected string ResponseXml
        {
            get
            {
                return m_commandContext.OutXml;
            }
            set
            {
                m_commandContext.OutXml = value;
            }
        }

        #region ISynchronizationCommand Members

        /// <summary>
        /// Sets the context with which the command will execute
        /// </summary>
        /// <param name="context"></param>
        public virtual void Initialize(CommandContext context)
        {
            m_commandContext = context;
            m_requestedXml = context.InXmlDocument;
        }

        /// <summary>
        /// Makes sure the session variables passed by the webcontrol are set and valid
        /// </summary>
        public virtual void Execute()
        {
            try
            {
                // Session values are checked before the command runs, so no command executes
                // without a device id and name.
                InitializeAndValidateRequiredSessionValues();

                ExecuteCommand();

                // The success message is logged only when ExecuteCommand returns without throwing.
                string message =
                    string.Format("{0} completed\r\nBy User:{1}\r\nFrom device:{2}", CommandDescription, m_userName, m_deviceId);
                Logger.LogInfoToBrarezaLog(message);
            }
            catch (Exception e)
            {
                string xml = "";

                if (m_requestedXml != null)
                {
                    // Replaces any CDATA terminator so the request XML can be embedded in the log
                    // without closing a CDATA section early.
                    xml = m_requestedXml.OuterXml.Replace("]]>", "))>");
                }

                string message = string.Format(
                    "Application exception in Synchronization\\{0}\r\n\r\n{1}\r\n\r\nUser:{2}\r\nDevice:{3}" +
                    "\r\n\r\nRequested XmlDocument\r\n{4}", CommandName, e.Message, m_userName, m_deviceId, xml);
                Logger.LogExceptionToBrarezaLog(message, e);

                // A bare rethrow keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// No extra uninitialization required
        /// </summary>
        public virtual void Uninitialize()
        {
            ;
        }

        #endregion

        /// <summary>
        /// Validates that the device has uploaded obligatory variables
        /// </summary>
        private void InitializeAndValidateRequiredSessionValues()
        {
            // The user name comes from the context, not from the session.
            m_userName = m_commandContext.User;
           
           if (m_commandContext.SessionValues[DeviceIdSessionKey] != null)
            {
                m_deviceId = (string)m_commandContext.SessionValues[DeviceIdSessionKey];
            }

            if (m_commandContext.SessionValues[DeviceNameSessionKey] != null)
            {
                m_deviceName = (string)m_commandContext.SessionValues[DeviceNameSessionKey];
            }

            // Both the device id and the device name are required. An empty string counts as
            // missing.
            if (String.IsNullOrEmpty(m_deviceId) || String.IsNullOrEmpty(m_deviceName))
            {
                throw new ApplicationException(Resource.SyncExceptionDeviceIDNotFound);
            }
        }

        /// <summary>
        /// Validates the guid attribute.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="errorContext">The error context.</param>
        /// <returns></returns>
        protected static Guid ValidateGuidAttribute(System.Xml.XmlElement element, string attributeName, string errorContext)
        {
            // Validation runs before parsing, so a bad attribute surfaces as ApplicationException
            // with the given context instead of a FormatException.
            ValidateAttribute(element, attributeName, errorContext,BarcodeXmlAttributeType.Guid);
            return new Guid(element.GetAttribute(attributeName));
        }

        /// <summary>
        /// Validates the int attribute.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="errorContext">The error context.</param>
        /// <returns></returns>
        protected static Int32 ValidateIntAttribute(System.Xml.XmlElement element, string attributeName, string errorContext)
        {
            ValidateAttribute(element, attributeName, errorContext, BarcodeXmlAttributeType.Int);
            // Parses with the current culture, after validation has accepted the text.
            return Int32.Parse(element.GetAttribute(attributeName));
        }

        /// <summary>
        /// Validates the long attribute.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="errorContext">The error context.</param>
        /// <returns></returns>
        protected static Int64 ValidateLongAttribute(System.Xml.XmlElement element, string attributeName, string errorContext)
        {
            ValidateAttribute(element, attributeName, errorContext, BarcodeXmlAttributeType.Long);
            return Int64.Parse(element.GetAttribute(attributeName));
        }

        /// <summary>
        /// Validates the attribute.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="errorContext">The error context.</param>
        /// <param name="attributeType">Expected type of the attribute.</param>
        private static void ValidateAttribute(System.Xml.XmlElement element, string attributeName, string errorContext, BarcodeXmlAttributeType attributeType)
        {
            string validationResult = BarcodeXml.IsAttributeValid(element, attributeName, attributeType);

            if (!String.IsNullOrEmpty(validationResult))
            {
                throw new ApplicationException(errorContext + ": " + validationResult);
            }
        }
    }
}

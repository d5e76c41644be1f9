/*
 * Puts ASP.NET session and application state behind two IMinimalDictionary fields, so callers go
 * through getter and setter methods. In test mode, those calls reach in-memory dictionaries
 * instead of the real state. Each field is created lazily from base.Session or base.Application on
 * first use, unless TEST_SetTestMode has already filled it, so that call must come before any
 * access. CreateCommandContext passes both dictionaries, along with the request XML and user name,
 * to command code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections;
using System.Xml;
using ValmeVel.Barcode.Synchronization;
using ValmeVel.Barcode.Common;

namespace ValmeVel.Services
{
    /// <summary>
    /// The WebService is a walled garden per WebMethod (page load)
    ///  the Session object is a static entity representing a thread
    ///  the Application object does not guarantee thread safety
    ///  Forms Authentication controls write-access to the Session value
    ///  therefore an intermediate layer is required to insure thread safety and 
    ///  read/write access.
    /// </summary>
    public class SharedValuesStubbedWebService : System.Web.Services.WebService
    {
        private IMinimalDictionary _sessionValues;  // Pass this when you CreateCommandContext
        private IMinimalDictionary _applicationValues;
        protected bool IsTest;

        /// <summary>
        /// This must run before any Get, Set or CreateCommandContext call. Afterwards the lazy
        /// initialisers find non-null fields and never touch the real session or application state.
        /// </summary>
        public void TEST_SetTestMode()
        {
            IsTest = true;
            _sessionValues = new MinimalDictionary();
            _applicationValues = new MinimalDictionary();
            ValmeVel.Barcode.Common.CommonUtilities.ConfigureApplication();
        }
        
        public IDictionary Session
        {
            get
            {
                // This property hides the inherited Session, so any use through this type fails at
                // run time. Code inside the class still reaches the real state through
                // base.Session.
                throw new ApplicationException("Use 'GetSessionValue' and 'SetSessionValue' instead");
            }
        }

        public object GetSessionValue(Synchronization.SessionKeys key)
        {
            InitializeSessionValues();
            object sessionValue = _sessionValues[key.ToString()];
            // A null value counts as missing, so after storing null under a key, later reads of
            // that key throw.
            if (sessionValue == null)
            {
                throw new ApplicationException("Failed to get " + key + " from Session");
            }
            return sessionValue;
        }

        public void SetSessionValue(Synchronization.SessionKeys key, object value)
        {
            InitializeSessionValues();
            _sessionValues[key.ToString()] = value;
        }

        private void InitializeSessionValues()
        {
            if (_sessionValues == null)
            {
                _sessionValues = new SessionStateDictionary(base.Session);
            }
        }
        
        public IDictionary Application
        {
            get
            {
                throw new ApplicationException("Use 'GetApplicationValue' and 'SetApplicationValue' instead");
            }
        }

        /// <summary>
        /// Unlike GetSessionValue, this does no null check; a missing key yields whatever the
        /// dictionary indexer returns.
        /// </summary>
        public object GetApplicationValue(string key)
        {
            InitializeApplicationValues();
            return _applicationValues[key];
        }

        public void SetApplicationValue(string key, object value)
        {
            InitializeApplicationValues();
            _applicationValues[key] = value;
        }

        private void InitializeApplicationValues()
        {
            if (_applicationValues == null)
            {
                _applicationValues = new ApplicationStateDictionary(base.Application);
            }
        }

        public CommandContext CreateCommandContext(XmlDocument requestData, string userName)
        {
            InitializeSessionValues();
            InitializeApplicationValues();

            return new CommandContext()
            {
                InXmlDocument = requestData,
                User = userName,
                SessionValues = _sessionValues,
                ApplicationValues = _applicationValues
            };
        }
    }
}

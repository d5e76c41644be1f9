/*
 * Signals a licence failure for the device. The parameterless and inner-exception constructors
 * supply one fixed message, and the others take the caller's text. It derives from
 * SecurityException, so handlers for that type or FrameworkException also catch it.
 */
using System;

namespace FenriNor.Security
{
	// Represents an invalid license exception.
	public class InvalidLicenseException : SecurityException
	{
        /// <summary>
        /// Shared default text, used only by the two constructors that take no message argument.
        /// </summary>
        private const string MESSAGE = "The FenriNor Framework license is not valid for this device.";
        
		#region Constructors

		// Initializes a new instance of the InvalidLicenseException class.
		public InvalidLicenseException() : base(MESSAGE) { }

        // Initializes a new instance of the InvalidLicenseException class.
        public InvalidLicenseException(Exception innerException) : 
                                        base(MESSAGE, innerException) { }

        // Initializes a new instance of the InvalidLicenseException class.
        public InvalidLicenseException(string message) : base(message) { }

        // Initializes a new instance of the InvalidLicenseException class.
        public InvalidLicenseException(string message, Exception innerException) : 
            base(message, innerException) { }
        
		#endregion
	}
}

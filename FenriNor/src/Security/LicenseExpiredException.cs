/*
 * Exception raised when the licence expiry date has passed; the parameterless and wrapping forms
 * use a fixed expiry message, and the others take the caller's message.
 */
namespace FenriNor.Security
{
    using System;

    public class LicenseExpiredException : SecurityException
    {
        private const string MESSAGE = "The FenriNor Framework License has expired.";

        public LicenseExpiredException()
            : base(MESSAGE) { }

        public LicenseExpiredException(Exception innerException)
            : base(MESSAGE, innerException) { }

        public LicenseExpiredException(string message)
            : base(message) { }

        public LicenseExpiredException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}

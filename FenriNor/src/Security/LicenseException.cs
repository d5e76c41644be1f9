/*
 * Exception for a licence file that cannot be authenticated; the parameterless and wrapping forms
 * use a fixed message, and the others take the caller's message.
 */
namespace FenriNor.Security
{
    using System;

    public class LicenseException : SecurityException
    {
        private const string MESSAGE = "Unable to authenticate license file.";

        public LicenseException()
            : base(MESSAGE) { }

        public LicenseException(Exception innerException)
            : base(MESSAGE, innerException) { }

        public LicenseException(String message)
            : base(message) { }

        public LicenseException(String message, Exception innerException)
            : base(message, innerException) { }
    }
}

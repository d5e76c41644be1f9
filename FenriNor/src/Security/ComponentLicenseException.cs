/*
 * Exception naming the component that has no valid licence; its message always begins with the
 * fixed text filled in with the component name, and any caller message is appended directly, with
 * no separator.
 */
namespace FenriNor.Security
{
    using System;

    public class ComponentLicenseException : SecurityException
    {
        private const string MESSAGE = "No valid license found for component '{0}'.";

        public ComponentLicenseException(string component)
            : base(string.Format(MESSAGE, component)) { }

        public ComponentLicenseException(string component, Exception innerException)
            : base(string.Format(MESSAGE, component), innerException) { }

        public ComponentLicenseException(string component, string message)
            : base(string.Format(MESSAGE, component) + message) { }

        public ComponentLicenseException(string component, string message, Exception innerException)
            : base(string.Format(MESSAGE, component) + message, innerException) { }
    }
}

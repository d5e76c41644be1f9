/*
 * Exception for RSA keys or certificates that cannot be found or loaded. It offers the usual
 * constructor set plus a factory that builds a standard message from a DigitalSignatureProvider.
 */
using System;
using System.Runtime.Serialization;

namespace ValmeVel.Common
{
    [Serializable()]
    public class PKIKeyNotFoundException : ApplicationException
    {
        public PKIKeyNotFoundException() : base() { }
        public PKIKeyNotFoundException(string message) : base(message) { }
        public PKIKeyNotFoundException(string format, params object[] args) : base(string.Format(format, args)) { }
        public PKIKeyNotFoundException(string message, Exception innerException) : base(message, innerException) { }
        public PKIKeyNotFoundException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException) { }
        protected PKIKeyNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static PKIKeyNotFoundException CreateNew(DigitalSignatureProvider digitalSignatureProvider, Exception innerException, bool isPrivateKey)
        {
            // FriendlyName becomes the message prefix only when it is neither null nor whitespace.
            var friendlyNameRequired = digitalSignatureProvider.FriendlyName != null && digitalSignatureProvider.FriendlyName.Trim() != string.Empty;
            string messagePrefix = friendlyNameRequired ? digitalSignatureProvider.FriendlyName : "";
            string messageSuffix = "";
            if (isPrivateKey)
            {
                messageSuffix = "Private key not found.";

            }
            else
            {
                messageSuffix = "Public key not found.";
            }
            // Prefix and suffix are always joined by a space. FriendlyName "Signer" gives "Signer
            // Private key not found.", and a blank name gives " Public key not found.".
            return new PKIKeyNotFoundException($"{messagePrefix} {messageSuffix}", innerException);
        }
    }
}

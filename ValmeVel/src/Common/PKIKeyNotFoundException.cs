/*
 * Normally built through CreateNew so the message names the provider's FriendlyName and states
 * whether the private or the public key was missing. The constructors follow the standard
 * exception set, with String.Format overloads.
 */
using System;
using System.Runtime.Serialization;

namespace ValmeVel.Common
{
    /// <summary>
    /// Thrown when unable to find a PKI key required for crypto operations.
    /// </summary>
    [Serializable]
    public class PKIKeyNotFoundException : ApplicationException
    {

        #region Constructors

        public PKIKeyNotFoundException()
        {
        }

        public PKIKeyNotFoundException(string message)
            : base(message)
        {
        }

        public PKIKeyNotFoundException(string format, params object[] args)
            : base(String.Format(format, args))
        {
        }

        public PKIKeyNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public PKIKeyNotFoundException(string format, Exception innerException, params object[] args)
            : base(string.Format(format, args), innerException)
        {
        } 
        #endregion

        #region Serialization
        /// <summary>
        /// Deserialization constructor required for a [Serializable] exception; it only restores
        /// base state.
        /// </summary>
        protected PKIKeyNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        } 
        #endregion

        #region Static Members
        /// <summary>
        /// Builds "{FriendlyName} Private key not found." or the public variant, e.g. "Licensing
        /// Solution Private key not found.". A null or whitespace-only FriendlyName leaves the name
        /// empty, so the message starts with a space. innerException may be null.
        /// </summary>
        public static PKIKeyNotFoundException CreateNew(DigitalSignatureProvider digitalSignatureProvider, Exception innerException, bool isPrivateKey)
        {
            bool isFriendlyNameNull = digitalSignatureProvider.FriendlyName == null || digitalSignatureProvider.FriendlyName.Trim() == String.Empty;
            string friendlyName = isFriendlyNameNull ? "" : digitalSignatureProvider.FriendlyName;

            string suffix = "";
            if (isPrivateKey)
            {
                suffix = "Private key not found.";
            }
            else
            {
                suffix = "Public key not found.";
            }

            return new PKIKeyNotFoundException(string.Format("{0} {1}", friendlyName, suffix), innerException);
        }
        #endregion


    }
}

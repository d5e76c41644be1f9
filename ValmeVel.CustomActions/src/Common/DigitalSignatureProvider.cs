/*
 * Holds the settings DigitalSignatureManager reads to find and use an RSA key. These are the
 * access method, the subject name or container identifier, key file bytes with an optional PFX
 * password, a display name for error messages, and the hash name.
 */
using System;
using System.Security;

namespace ValmeVel.Common
{
    public class DigitalSignatureProvider
    {
        public byte[] KeyFileAsBytes { get; protected set; }
        public SecureString PfxPassword { get; protected set; }

        private PKIAccessMethods defaultAccessPKIMethod = PKIAccessMethods.SubjectName;
        public DigitalSignatureProvider()
        {
            this.PKIAccessMethod = defaultAccessPKIMethod;
        }
        public DigitalSignatureProvider(PKIAccessMethods accessPKIMethod)
        {
            this.PKIAccessMethod = accessPKIMethod;
        }
        /// <summary>
        /// Selects PfxFile access and copies the password into a SecureString one character at a
        /// time. A null password throws when ToCharArray is called.
        /// </summary>
        public DigitalSignatureProvider(byte[] pfxResourceFileBytes, string pfxPassword)
        {            
            this.PKIAccessMethod = PKIAccessMethods.PfxFile;
            this.KeyFileAsBytes = pfxResourceFileBytes;
            var pfxPasswordSecure = new SecureString();
            Array.ForEach(pfxPassword.ToCharArray(), c => pfxPasswordSecure.AppendChar(c));
            this.PfxPassword = pfxPasswordSecure;
        }
        private string defaultHashMethod = "SHA1";
        private string hashMethod;

        /// <summary>
        /// Identifier or Signer DN
        /// </summary>
        public string Identifier { get; set; }

        public string FriendlyName { get; set; }

        public PKIAccessMethods PKIAccessMethod { get; protected set; }
        public string HashMethod
        {
            get
            {
                // A null or empty value falls back to SHA1, and the default is written back into
                // the field on first read.
                if (string.IsNullOrEmpty(hashMethod))
                {
                    hashMethod = defaultHashMethod;
                }
                return hashMethod;
            }
            set { hashMethod = value; }
        }
    }
}

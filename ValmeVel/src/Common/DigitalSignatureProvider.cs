/*
 * Describes where a signing key comes from and how to use it: an access method, an identifier, a
 * friendly name, a hash algorithm name, and for file-based keys the raw key bytes and a PFX
 * password. LicensingManagerDigitalSignatureProvider fills these values from an embedded
 * certificate resource.
 */
using System;
using System.Security;

namespace ValmeVel.Common
{
    public class DigitalSignatureProvider
    {
        private string hashMethod;

        public byte[] KeyFileAsBytes { get; protected set; }

        public SecureString PfxPassword { get; protected set; }

        private PKIAccessMethods defaultAccessPKIMethod = PKIAccessMethods.SubjectName;
        private string defaultHashMethod = "SHA1";

        public DigitalSignatureProvider()
        {
            PKIAccessMethod = defaultAccessPKIMethod;
        }

        public DigitalSignatureProvider( PKIAccessMethods accessPKIMethod )
        {
            PKIAccessMethod = accessPKIMethod;
        }

        public DigitalSignatureProvider( byte[] pfxResourceFileBytes, string pfxPassword )
        {
            {
                PKIAccessMethod = PKIAccessMethods.PfxFile;
                KeyFileAsBytes = pfxResourceFileBytes;

                SecureString secureString = new SecureString();

                // The password is copied character by character into a SecureString; a null
                // password throws at ToCharArray.
                Array.ForEach( pfxPassword.ToCharArray(), c => secureString.AppendChar( c ) );

                PfxPassword = secureString;
            }
        }

        public string Identifier
        {
            get;
            set;
        }
        public string FriendlyName
        {
            get;
            set;
        }
        public PKIAccessMethods PKIAccessMethod
        {
            get;
            protected set;
        }
        public string HashMethod
        {
            get
            {
                // Null or empty counts as unset: the getter then stores and returns SHA1, so
                // HashMethod never reads as empty.
                if ( string.IsNullOrEmpty( hashMethod ) )
                {
                    hashMethod = defaultHashMethod;
                }
                return hashMethod;
            }
            set
            {
                hashMethod = value;
            }
        }
    }

    public class LicensingManagerDigitalSignatureProvider : DigitalSignatureProvider
    {
        /// <summary>
        /// The base default constructor runs first and sets SubjectName, which this constructor
        /// then replaces with CerFile.
        /// </summary>
        public LicensingManagerDigitalSignatureProvider()
        {
            Identifier = "LicensingManager";
            HashMethod = "SHA1";

            PKIAccessMethod = PKIAccessMethods.CerFile;
            KeyFileAsBytes = Properties.Resources.LicensingManagerCERFile;
            FriendlyName = "Licensing Manager";

            // An empty or absent embedded certificate stops construction with the exception from
            // PKIKeyNotFoundException.CreateNew.
            if ( KeyFileAsBytes == null || KeyFileAsBytes.Length == 0 )
            {
                throw PKIKeyNotFoundException.CreateNew( this, null, false );
            }
        }
    }
}

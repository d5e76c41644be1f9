/*
 * Signs byte arrays with an RSA private key and verifies signatures with an RSA public key. Both
 * keys come from the certificate source chosen by the injected DigitalSignatureProvider.
 * PKIAccessMethod selects one of three sources: a LocalMachine store lookup by subject name, a PFX
 * blob with its password, or a CER blob. The provider's HashMethod name is mapped to an OID for
 * both signing and verifying. Keys are looked up again on each SignatureData or VerifySignature
 * call rather than cached, and a missing key or a wrapped CryptographicException surfaces as
 * PKIKeyNotFoundException, flagged private or public.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ValmeVel.Common
{
    public class DigitalSignatureManager : IDigitalSignatureManager
    {
        #region Properties
        /// <summary>
        /// Set only by the constructor and read by every lookup, so a null provider makes each
        /// method fail with NullReferenceException.
        /// </summary>
        DigitalSignatureProvider digitalSignatureProvider;

        /// <summary>
        /// Resolves the verification key for the configured access method. Unlike GetPrivateKey it
        /// also accepts CerFile. Any other method throws ArgumentException, and an empty result
        /// throws PKIKeyNotFoundException flagged as public.
        /// </summary>
        private RSACryptoServiceProvider GetPublicKey()
        {
            RSACryptoServiceProvider publicKey = null;

            if (digitalSignatureProvider.PKIAccessMethod == PKIAccessMethods.SubjectName)
            {
                X509Certificate2 cert = GetCertificateFromKeyStore();
                if (cert != null)
                {
                    publicKey = GetPrivateFromCertificateKey(cert);
                }
            }
            else if (digitalSignatureProvider.PKIAccessMethod == PKIAccessMethods.PfxFile)
            {
                X509Certificate2 cert = GetCertificateFromPFX();
                if (cert != null)
                {
                    publicKey = GetPublicFromCertificateKey(cert);
                }
            }
            else if (digitalSignatureProvider.PKIAccessMethod == PKIAccessMethods.CerFile)
            {
                X509Certificate2 cert = GetCertificateFromCER();
                if (cert != null)
                {
                    publicKey = GetPublicFromCertificateKey(cert);
                }
            }
            else
            {
                throw new ArgumentException("Unexpected digitalSignatureProvider.PKIAccessMethod: " + digitalSignatureProvider.PKIAccessMethod.ToString());
            }

            // A store search with no match leaves publicKey null; turning that into an exception
            // here means callers never receive null.
            if (publicKey == null)
            {
                throw PKIKeyNotFoundException.CreateNew(digitalSignatureProvider, null, false);
            }

            return publicKey;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Opens the LocalMachine "My" store read-only and searches by subject name for the
        /// provider's Identifier. Passing false for validOnly lets expired or untrusted
        /// certificates match too. Returns null when nothing matches.
        /// </summary>
        public X509Certificate2 GetCertificateFromKeyStore()
        {
            X509Store certificateStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            certificateStore.Open(OpenFlags.ReadOnly);

            X509Certificate2 cert = null;
            X509Certificate2Collection certs = certificateStore.Certificates.Find(X509FindType.FindBySubjectName, digitalSignatureProvider.Identifier, false);
            // Only the first match is used; any further matches are ignored.
            if (certs.Count > 0)
            {
                cert = certs[0];
            }
            else
            {
                cert = null;
            }

            certificateStore.Close();

            return cert;
      
        }

        /// <summary>
        /// Resolves the signing key. Only SubjectName and PfxFile are accepted, so CerFile and any
        /// other method throw ArgumentException. A null result becomes PKIKeyNotFoundException
        /// flagged as private.
        /// </summary>
        private RSACryptoServiceProvider GetPrivateKey()
        {
            RSACryptoServiceProvider privateKey = null;

            if (digitalSignatureProvider.PKIAccessMethod == PKIAccessMethods.SubjectName)
            {
                X509Certificate2 cert = GetCertificateFromKeyStore();
                if (cert != null)
                {
                    privateKey = GetPrivateFromCertificateKey(cert);
                }
            }
            else if (digitalSignatureProvider.PKIAccessMethod == PKIAccessMethods.PfxFile)
            {
                X509Certificate2 cert = GetCertificateFromPFX();
                if (cert != null)
                {
                    privateKey = GetPrivateFromCertificateKey(cert);
                }
            }
            else
            {
                throw new ArgumentException("Unknown PKI Access method.");
            }

            if (privateKey == null)
            {
                throw PKIKeyNotFoundException.CreateNew(digitalSignatureProvider, null, true);
            }

            return privateKey;
        }

        /// <summary>
        /// Returns the certificate's private key as an RSACryptoServiceProvider, or null when the
        /// certificate has none. A key of another RSA type is copied into a new provider by
        /// exporting its XML form with private parameters and importing it. A
        /// CryptographicException from that copy is rethrown as a private-key
        /// PKIKeyNotFoundException.
        /// </summary>
        private RSACryptoServiceProvider GetPrivateFromCertificateKey(X509Certificate2 cert)
        {

            try
            {
                RSACryptoServiceProvider provider = null;
                if (cert.PrivateKey != null)
                {
                    if (cert.PrivateKey is RSACryptoServiceProvider)
                    {
                        provider = cert.PrivateKey as RSACryptoServiceProvider;
                    }
                    else
                    {
                        provider = new RSACryptoServiceProvider();
                        provider.FromXmlString(cert.PrivateKey.ToXmlString(true));
                    }
                }
                return provider;
            }
            catch (CryptographicException ex)
            {
                throw PKIKeyNotFoundException.CreateNew(digitalSignatureProvider, ex, true);
            }
        }

        /// <summary>
        /// Returns the certificate's public key as an RSACryptoServiceProvider, copying it through
        /// its XML form into a new provider when the key object is of another type.
        /// CryptographicException is rethrown as a public-key PKIKeyNotFoundException.
        /// </summary>
        private RSACryptoServiceProvider GetPublicFromCertificateKey(X509Certificate2 cert)
        {
            RSACryptoServiceProvider pckey = null;

            try
            {
                if (cert.PublicKey.Key is RSACryptoServiceProvider)
                {
                    pckey = cert.PublicKey.Key as RSACryptoServiceProvider;
                }
                else
                {
                    pckey = new RSACryptoServiceProvider();
                    pckey.FromXmlString(cert.PublicKey.Key.ToXmlString(true));
                }
            }
            catch (CryptographicException ex)
            {
                throw PKIKeyNotFoundException.CreateNew(digitalSignatureProvider, ex, false);
            }

            return pckey;
        }

        /// <summary>
        /// Stores the provider without checks; every later call reads its settings from it.
        /// </summary>
        public DigitalSignatureManager(DigitalSignatureProvider digitalSignatureProvider)
        {
            this.digitalSignatureProvider = digitalSignatureProvider;
        }
        
        /// <summary>
        /// Loads the certificate from KeyFileAsBytes, using PfxPassword as a SecureString password.
        /// A wrong password or corrupt blob raises CryptographicException, which is rethrown as a
        /// private-key PKIKeyNotFoundException, so this method never returns null.
        /// </summary>
        public X509Certificate2 GetCertificateFromPFX()
        {
            System.Security.SecureString pinCode = digitalSignatureProvider.PfxPassword;
 
            try
            {
                X509Certificate2 cert = new X509Certificate2(digitalSignatureProvider.KeyFileAsBytes, pinCode);
                return cert;

            }
            catch(CryptographicException ex)
            {
                throw PKIKeyNotFoundException.CreateNew(digitalSignatureProvider, ex, true);
            }
        }
        
        /// <summary>
        /// Loads a certificate from KeyFileAsBytes with no password. Load failures are rethrown as
        /// a public-key PKIKeyNotFoundException.
        /// </summary>
        public X509Certificate2 GetCertificateFromCER() 
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(digitalSignatureProvider.KeyFileAsBytes);
                return cert;
            }
            catch(CryptographicException ex)
            {
                throw PKIKeyNotFoundException.CreateNew(digitalSignatureProvider, ex, false);
            }
        }

        /// <summary>
        /// Opens a machine-store RSA key container named by the provider's Identifier, without
        /// going through any certificate. UseExistingKey makes construction throw
        /// CryptographicException when the container is absent instead of generating a new key;
        /// that exception is not wrapped.
        /// </summary>
        public RSACryptoServiceProvider GetRSAKeysFromKeyStore()
        {

            CspParameters cspParameters = new CspParameters();
            cspParameters.KeyContainerName = digitalSignatureProvider.Identifier;
            cspParameters.Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey;

            RSACryptoServiceProvider provider = new RSACryptoServiceProvider(cspParameters);
            return provider;
        }

        /// <summary>
        /// Produces a PKCS#1 v1.5 RSA signature over data, using the key from GetPrivateKey. The
        /// hash is the OID mapped from the provider's HashMethod name, e.g. "SHA1".
        /// </summary>
        public byte[] SignatureData(byte[] data)
        {
            RSACryptoServiceProvider privateKey = GetPrivateKey();

            // Sign using the provider's hash method
            byte[] signBytes = privateKey.SignData(data, System.Security.Cryptography.CryptoConfig.MapNameToOID(digitalSignatureProvider.HashMethod));

            return signBytes;

        }

        /// <summary>
        /// Verifies signatureBytes against the ASCII bytes of message, so the signer must have
        /// signed those same bytes; non-ASCII characters are encoded as '?'. A mismatch returns
        /// false, while key lookup failures throw.
        /// </summary>
        public bool VerifySignature(string message, byte[] signatureBytes)
        {
            byte[] messageBytes = Encoding.ASCII.GetBytes(message);
            RSACryptoServiceProvider publicKey = GetPublicKey();

            return publicKey.VerifyData(messageBytes, System.Security.Cryptography.CryptoConfig.MapNameToOID(digitalSignatureProvider.HashMethod), signatureBytes);
        }
        #endregion

    }
}

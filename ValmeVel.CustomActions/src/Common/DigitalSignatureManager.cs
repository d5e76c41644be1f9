/*
 * Signs byte arrays with an RSA private key and checks ASCII messages against signatures with the
 * matching public key, using the provider's hash name. Each SignatureData or VerifySignature call
 * looks the key up again. SubjectName searches the local machine's personal certificate store for
 * Identifier. PfxFile loads KeyFileAsBytes with PfxPassword, and CerFile loads KeyFileAsBytes as a
 * certificate with no private key. A lookup that finds nothing, or that hits a
 * CryptographicException, surfaces as PKIKeyNotFoundException.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Text;

namespace ValmeVel.Common
{
    public class DigitalSignatureManager : IDigitalSignatureManager
    {
        /// <summary>
        /// Read on every lookup, so changes made to its settable properties after construction
        /// affect later calls.
        /// </summary>
        private DigitalSignatureProvider digitalSignatureProvider;

        private RSACryptoServiceProvider GetPublicKey()
        {
            RSACryptoServiceProvider publicKey = null;
            if (digitalSignatureProvider.PKIAccessMethod == PKIAccessMethods.SubjectName)
            {
                //get Public Key from Agent
                X509Certificate2 cert = GetCertificateFromKeyStore();
                if (cert != null)
                {
                    publicKey = GetPrivateFromCertificateKey(cert);
                }
            }
            else if (digitalSignatureProvider.PKIAccessMethod == PKIAccessMethods.PfxFile)
            {
                //get Public Key from PFX file                                    
                var cert = GetCertificateFromPFX();
                if (cert != null)
                {
                    publicKey = GetPublicFromCertificateKey(cert);
                }
            }
            else if (digitalSignatureProvider.PKIAccessMethod == PKIAccessMethods.CerFile)
            {
                //get Public Key from .Cer file
                X509Certificate2 cert = GetCertificateFromCER();
                if (cert != null)
                {
                    publicKey = GetPublicFromCertificateKey(cert);
                }
            }
            else
            {
                // Reached for any PKIAccessMethods value other than the three handled above.
                throw new ArgumentException("Unexpected digitalSignatureProvider.PKIAccessMethod: " + digitalSignatureProvider.PKIAccessMethod);
            }
            // Turns an absent certificate or a key the helpers could not supply into an exception,
            // so this method never returns null.
            if (publicKey == null)
            {
                throw PKIKeyNotFoundException.CreateNew(digitalSignatureProvider, null, false);
            }
            return publicKey;
        }

        /// <summary>
        /// Returns the first LocalMachine personal certificate whose subject name contains
        /// Identifier, or null if none does. Passing validOnly false also matches expired or
        /// untrusted certificates, so with several matches the result depends on store order.
        /// </summary>
        public X509Certificate2 GetCertificateFromKeyStore()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2 cert = null;
            var certs = store.Certificates.Find(X509FindType.FindBySubjectName, digitalSignatureProvider.Identifier, false);
            if (certs.Count > 0)
            {
                cert = certs[0];
            }
            else
            {
                cert = null;
            }
            store.Close();
            return cert;
        }

        /// <summary>
        /// Supports only SubjectName and PfxFile, so CerFile lands in the else branch. A null
        /// result is reported as a missing private key.
        /// </summary>
        private RSACryptoServiceProvider GetPrivateKey()
        {
            RSACryptoServiceProvider privateKey = null;
            if (digitalSignatureProvider.PKIAccessMethod == PKIAccessMethods.SubjectName)
            {
                //get Private Key from Agent
                X509Certificate2 cert = GetCertificateFromKeyStore();
                if (cert != null)
                {
                    privateKey = GetPrivateFromCertificateKey(cert);
                }
            }
            else if (digitalSignatureProvider.PKIAccessMethod == PKIAccessMethods.PfxFile)
            {
                //get Private Key from PFX file                                    
                var cert = GetCertificateFromPFX();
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
        /// Returns null when the certificate has no private key. A private key of another RSA type
        /// is copied by exporting its full parameters to XML and importing them, which needs an
        /// exportable key. CryptographicException is rethrown as PKIKeyNotFoundException, with the
        /// original as the inner exception.
        /// </summary>
        private RSACryptoServiceProvider GetPrivateFromCertificateKey(X509Certificate2 cert)
        {
            try
            {
                RSACryptoServiceProvider privateKey = null;
                if (cert.PrivateKey != null)
                {
                    if (cert.PrivateKey is RSACryptoServiceProvider)
                    {
                        privateKey = cert.PrivateKey as RSACryptoServiceProvider;
                    }
                    else
                    {
                        privateKey = new RSACryptoServiceProvider();
                        privateKey.FromXmlString(cert.PrivateKey.ToXmlString(true));
                    }
                }
                return privateKey;
            }
            catch (CryptographicException ex)
            {
                throw PKIKeyNotFoundException.CreateNew(digitalSignatureProvider, ex, true);
            }
        }

        private RSACryptoServiceProvider GetPublicFromCertificateKey(X509Certificate2 cert)
        {
            RSACryptoServiceProvider publicKey = null;
            try
            {
                if (cert.PublicKey.Key is RSACryptoServiceProvider)
                {
                    publicKey = cert.PublicKey.Key as RSACryptoServiceProvider;
                }
                else
                {
                    publicKey = new RSACryptoServiceProvider();
                    publicKey.FromXmlString(cert.PublicKey.Key.ToXmlString(true));
                }
            }
            catch (CryptographicException ex)
            {
                // Any CryptographicException from reading the public key is reported as a missing
                // public key.
                throw PKIKeyNotFoundException.CreateNew(digitalSignatureProvider, ex, false);
            }
            return publicKey;
        }
        public DigitalSignatureManager(DigitalSignatureProvider digitalSignatureProvider)
        {
            this.digitalSignatureProvider = digitalSignatureProvider;
        }
        /// <summary>
        /// A wrong password or malformed PFX data raises CryptographicException, which is reported
        /// as a missing private key.
        /// </summary>
        public X509Certificate2 GetCertificateFromPFX()
        {
            var pfxPassword = digitalSignatureProvider.PfxPassword;
            try
            {
                X509Certificate2 cert = new X509Certificate2(digitalSignatureProvider.KeyFileAsBytes, pfxPassword);
                return cert;
            }
            catch (CryptographicException ex)
            {
                throw PKIKeyNotFoundException.CreateNew(digitalSignatureProvider, ex, true);
            }
        }

        public X509Certificate2 GetCertificateFromCER()
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(digitalSignatureProvider.KeyFileAsBytes);
                return cert;
            }
            catch (CryptographicException ex)
            {
                throw PKIKeyNotFoundException.CreateNew(digitalSignatureProvider, ex, false);
            }
        }
                
        /// <summary>
        /// UseExistingKey makes the constructor throw instead of creating a container when none is
        /// named Identifier. Signing and verifying in this class do not use this method.
        /// </summary>
        public RSACryptoServiceProvider GetRSAKeysFromKeyStore()
        {
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = digitalSignatureProvider.Identifier, Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey });
            return rsaProvider;
        }

        /// <summary>
        /// Signing of message with hash applied and padding added
        /// </summary>
        public byte[] SignatureData(byte[] data)
        {
            RSACryptoServiceProvider rsaProvider = GetPrivateKey();
            // MapNameToOID turns the hash name, such as SHA1, into its OID. SignData hashes the
            // data itself and applies PKCS#1 v1.5 padding.
            return rsaProvider.SignData(data, CryptoConfig.MapNameToOID(digitalSignatureProvider.HashMethod));
        }
        /// <summary>
        /// Verification of message with hash applied with padding removed
        /// </summary>
        public bool VerifySignature(string message, byte[] signatureBytes)
        {
            // ASCII encoding turns every non-ASCII character into '?'. A signature therefore
            // verifies only if it was made over those same bytes with the same hash name.
            byte[] data = Encoding.ASCII.GetBytes(message);
            RSACryptoServiceProvider rsaProvider = GetPublicKey();
            return rsaProvider.VerifyData(data, CryptoConfig.MapNameToOID(digitalSignatureProvider.HashMethod), signatureBytes);
        }
    }
}

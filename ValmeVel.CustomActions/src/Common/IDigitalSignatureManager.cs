/*
 * Names three ways of locating a certificate and declares operations to load certificates from CER
 * or PFX, get RSA keys from a key store, sign byte data and verify a signature over a string
 * message.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;

namespace ValmeVel.Common
{
    public enum PKIAccessMethods
    {
        PfxFile,
        CerFile,
        SubjectName
    }

    public interface IDigitalSignatureManager
    {
        X509Certificate2 GetCertificateFromCER();

        X509Certificate2 GetCertificateFromPFX();

        RSACryptoServiceProvider GetRSAKeysFromKeyStore();

        byte[] SignatureData(byte[] data);

        bool VerifySignature(string message, byte[] signatureBytes);
    }
}

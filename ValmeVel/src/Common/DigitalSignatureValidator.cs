/*
 * Verifies a signature over raw bytes with the RSA key held in the machine key container named by
 * the provider's Identifier. This is a different key source from the certificate lookup that
 * DigitalSignatureManager.VerifySignature uses.
 */
using System.Security.Cryptography;
using ValmeVel.Properties;

namespace ValmeVel.Common
{
    public class DigitalSignatureValidator
    {
        private DigitalSignatureProvider digitalSignatureProvider { get; set; }

        public DigitalSignatureValidator(DigitalSignatureProvider signatureProvider)
        {
            digitalSignatureProvider = signatureProvider;
        }

        public bool Validate(byte[] data, byte[] sign)
        {
            DigitalSignatureManager digitalSignatureManager = new DigitalSignatureManager(digitalSignatureProvider);
            // A new manager and container handle are created on each Validate call.
            RSACryptoServiceProvider publicKey = digitalSignatureManager.GetRSAKeysFromKeyStore();
            return publicKey.VerifyData(data, System.Security.Cryptography.CryptoConfig.MapNameToOID(digitalSignatureProvider.HashMethod), sign);
        }
    }
}

/*
 * Signs and checks byte data with RSA over SHA-1, building a fresh provider and key from the key
 * bytes on each call through RSAKey. Signing needs a private key, while checking imports only the
 * public part.
 */
using System.Security.Cryptography;

using FenriNor.Security;

namespace FenriNor.Security
{
	internal static class RSAEncryption
	{
        public static byte[] SignData(byte[] data, byte[] key)
        {
            RSAKey RSAKey = new RSAKey(key);
            if(RSAKey.IsPrivateKey)
            {
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.ImportParameters(RSAKey.GetPrivate());
                return RSA.SignData(data, new SHA1CryptoServiceProvider());
            }
            // A key without private parts yields null rather than an exception, so callers must
            // test the result.
            return null;
        }

        public static bool VerifyData(byte[] data, byte[] signature, byte[] key)
        {
            RSAKey RSAKey = new RSAKey(key);
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.ImportParameters(RSAKey.GetPublic());
            return RSA.VerifyData(data, new SHA1CryptoServiceProvider(), signature);
        }
	}
}

/*
 * Base for licence managers; it signs and verifies data with RSA through RSAEncryption, taking
 * either byte arrays or, in the string overloads, the names of files holding the data, signature
 * and key.
 */
namespace FenriNor.Security
{
    using System.IO;

    public abstract class LicenseManager
    {
        public byte[] Sign(string data, string key)
        {
            return Sign(ReadData(data), ReadData(key));
        }

        public byte[] Sign(byte[] data, byte[] key)
        {
            return RSAEncryption.SignData(data, key);
        }

        public bool Verify(string data, string signature, string key)
        {
            return Verify(ReadData(data), ReadData(signature), ReadData(key));
        }

        public bool Verify(byte[] data, byte[] signature, byte[] key)
        {
            return RSAEncryption.VerifyData(data, signature, key);
        }

        /// <summary>
        /// Reads the whole named file into memory; FileMode.Open makes a missing file throw
        /// FileNotFoundException.
        /// </summary>
        private byte[] ReadData(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open);
            byte[] response = new byte[fs.Length];
            fs.Read(response, 0, response.Length);
            fs.Close();
            return response;
        }
    }
}

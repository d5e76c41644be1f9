/*
 * Decrypts a '$'-separated token into a SecureString using Rijndael, with the key and IV carried
 * inside the token. Every field holds bytes written as three decimal digits each. Field 1 is the
 * key, field 2 the IV, field 3 the ciphertext of the secret, and field 4 the ciphertext of a check
 * value that must equal field 0's text. Transform handles both directions through a CryptoStream,
 * with UTF-8 on the text side.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace ValmeVel.Common
{
    public class EncryptionUtil
    {
        private UTF8Encoding UTFEncoder = new UTF8Encoding();



        public SecureString Decrypt(string encryptedString)
        {
            string[] buffer1 = encryptedString.Split('$');
            if (buffer1.Length != 5)
            {
                throw new ArgumentException();
            }
            try
            {
                byte[][] buffers = Array.ConvertAll(buffer1, s => StringToByteArray(s));
                RijndaelManaged rm = new RijndaelManaged();
                rm.Key = buffers[1];
                rm.IV = buffers[2];
                string guid = ByteArrayToString(buffers[0]);
                // ByteArrayToString writes field 0's bytes back in the same three-digit form, so
                // the decrypted field 4 must equal field 0's text exactly, for example "065066". A
                // wrong key or IV fails here or during padding removal.
                string testGuid = DecryptInternal(buffers[4], rm);

                if (guid != testGuid)
                {
                    throw new ArgumentException();
                }
                var plainTextStr = DecryptInternal(buffers[3], rm);
                var plainTextSecureStr = new SecureString();
                Array.ForEach(plainTextStr.ToCharArray(), c => plainTextSecureStr.AppendChar(c));
                return plainTextSecureStr;
            }
            catch (Exception)
            {
                // Every failure, including bad digits, padding errors and a check mismatch,
                // becomes the same ArgumentException with no inner exception.
                throw new ArgumentException();
            }
        }
        private byte[] EncryptInternal(string plainText, RijndaelManaged rm)
        {
            var buffer = this.UTFEncoder.GetBytes(plainText);
            return Transform(buffer, rm.CreateEncryptor());
        }
        private string DecryptInternal(byte[] encryptedBytes, RijndaelManaged rm)
        {
            var encryptedBuffer = Transform(encryptedBytes, rm.CreateDecryptor());
            return this.UTFEncoder.GetString(encryptedBuffer);

        }
        private byte[] Transform(byte[] input, ICryptoTransform cryptoTransform)
        {
            using (var memStream = new MemoryStream())
            {
                using (CryptoStream crptStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Write))
                {
                    crptStream.Write(input, 0, input.Length);
                    // FlushFinalBlock adds padding when encrypting or strips it when decrypting.
                    // The output is read before the CryptoStream is disposed, because disposing it
                    // closes memStream as well.
                    crptStream.FlushFinalBlock();
                    memStream.Position = 0;
                    var op_buffer = new byte[memStream.Length];
                    memStream.Read(op_buffer, 0, op_buffer.Length);
                    memStream.Close();
                    return op_buffer;
                }
            }
        }
        private byte[] StringToByteArray(string stringValue)
        {
            if (stringValue.Length == 0)
            {
                throw new ArgumentException();
            }
            // Each byte takes three digits, so "005042200" gives {5, 42, 200}. A length not
            // divisible by three makes the last Substring throw, and a group above 255 makes
            // Byte.Parse throw OverflowException.
            var buffer = new byte[stringValue.Length / 3];
            int index = 0;
            int i = 0;
            do
            {
                var value = Byte.Parse(stringValue.Substring(index, 3));
                buffer[i++] = value;
                index += 3;
            }
            while (index < stringValue.Length);
            return buffer;
        }
        private string ByteArrayToString(byte[] byteArray)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i <= byteArray.GetUpperBound(0); i++)
            {
                byte b = byteArray[i];
                // Zero-pads each byte to three digits, for example 7 becomes "007", so
                // StringToByteArray can split the text at fixed widths.
                if (b < 10)
                {
                    sb.Append("00" + b.ToString());
                }
                else if (b < 100)
                {
                    sb.Append("0" + b.ToString());
                }
                else
                {
                    sb.Append(b.ToString());
                }
            }
            return sb.ToString();
        }
    }
}

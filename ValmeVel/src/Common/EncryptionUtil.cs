/*
 * Decrypts a '$'-separated string into a SecureString. The string holds five fields, each written
 * as three-digit decimal bytes: a check value, the Rijndael key, the IV, the ciphertext, and the
 * check value encrypted. The encrypted check must decrypt to the first field's digit text before
 * the ciphertext itself is decrypted. Any failure surfaces as an ArgumentException with no
 * message.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace ValmeVel.Common
{
    public class EncryptionUtil
    {
        private UTF8Encoding UTFEncoder = new UTF8Encoding();
        public SecureString Decrypt( string encryptedString )
        {
            string[] arraysAsString = encryptedString.Split( new Char[] { '$' } );

            // Anything other than five fields is rejected before any parsing.
            if ( arraysAsString.Length != 5 )
            {
                throw new ArgumentException();
            }

            try
            {
                byte[][] dataArrays = Array.ConvertAll( arraysAsString, s => StringToByteArray( s ) );

                // RijndaelManaged uses CBC with PKCS7 padding by default. A key or IV of an
                // unsupported length throws, and the catch below turns that into
                // ArgumentException.
                RijndaelManaged rm = new RijndaelManaged();
                rm.Key = dataArrays[1];
                rm.IV = dataArrays[2];

                // Field 0 is turned back into its digit text, so field 4 must decrypt to that
                // text. Example: field 0 "065066" parses to 65 and 66 and prints back as "065066".
                string key = ByteArrayToString( dataArrays[0] );
                string checkedKey = DecryptInternal( dataArrays[4], rm );
                if ( key != checkedKey )
                {
                    throw new ArgumentException();
                }

                string plainText = DecryptInternal( dataArrays[3], rm );

                SecureString plainTextAsSecureString = new SecureString();

                Array.ForEach( plainText.ToCharArray(), c => plainTextAsSecureString.AppendChar( c ) );

                return plainTextAsSecureString;
            }
            catch ( Exception )
            {
                throw new ArgumentException();
            }
        }

        private byte[] EncryptInternal( string plainText, RijndaelManaged rm )
        {
            byte[] dataIn = UTFEncoder.GetBytes( plainText );
            return Transform( dataIn, rm.CreateEncryptor() );
        }

        private string DecryptInternal( byte[] encryptedBytes, RijndaelManaged rm )
        {
            byte[] dataOut = Transform( encryptedBytes, rm.CreateDecryptor() );
            return UTFEncoder.GetString( dataOut );
        }

        private byte[] Transform( byte[] input, ICryptoTransform cryptoTransform )
        {
            using ( MemoryStream memory = new MemoryStream() )
            {
                using ( CryptoStream stream = new CryptoStream( memory, cryptoTransform, CryptoStreamMode.Write ) )
                {
                    stream.Write( input, 0, input.Length );
                    // FlushFinalBlock writes the final padded block to memory, which is read back
                    // before the CryptoStream is disposed.
                    stream.FlushFinalBlock();
                    memory.Position = 0;
                    byte[] returnBytes = new byte[memory.Length];
                    memory.Read( returnBytes, 0, returnBytes.Length );

                    memory.Close();
                    return returnBytes;
                }
            }
        }

        private byte[] StringToByteArray( string stringValue )
        {
            if ( stringValue.Length == 0 )
                throw new ArgumentException();

            // Each byte takes three digits. Example: "072101" gives 72 and 101. An empty string
            // throws; a length that is not a multiple of three makes the last Substring throw, and
            // a group above 255 makes Byte.Parse throw.
            byte[] returnBytes = new byte[stringValue.Length / 3];

            int currentIndex = 0;
            int returnIndex = 0;
            do
            {
                byte value = Byte.Parse( stringValue.Substring( currentIndex, 3 ) );
                returnBytes[returnIndex++] = value;
                currentIndex += 3;
            }
            while ( currentIndex < stringValue.Length );

            return returnBytes;
        }
        private string ByteArrayToString( byte[] byteArray )
        {
            StringBuilder returnString = new StringBuilder();
            for ( int i = 0; i <= byteArray.GetUpperBound( 0 ); i++ )
            {
                byte current = byteArray[i];

                // Zero-pads each byte to three digits, the inverse of StringToByteArray: 7 gives
                // "007", 42 gives "042" and 200 gives "200". An empty array gives an empty string.
                if ( current < 10 )
                {
                    returnString.Append( "00" + current.ToString() );
                }
                else if ( current < 100 )
                {
                    returnString.Append( "0" + current.ToString() );
                }
                else
                {
                    returnString.Append( current.ToString() );
                }
            }
            return returnString.ToString();
        }

    }
}

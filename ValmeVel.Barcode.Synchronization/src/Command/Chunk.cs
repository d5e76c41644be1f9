namespace ValmeVel.Barcode.Synchronization.Command
{
    using System;
    using System.Text;
    using Brareza.Common;

    /// <summary>
    /// Static methods to encode and decode chunks
    /// </summary>
    public static class Chunk
    {
        /// <summary>
        /// Encodes a text chunk using the zlib compression algorithm
        /// </summary>
        /// <param name="decodedText"></param>
        /// <returns></returns>
        public static string Encode(string decodedText)
        {
            byte[] uncompressed = Encoding.UTF8.GetBytes(decodedText);
            // The text becomes UTF-8 bytes, then zlib-compressed bytes, then Base64 text, and
            // Decode reverses these steps in the opposite order.
            byte[] compressed = ZlibCompressor.Compress(uncompressed);
            return Convert.ToBase64String(compressed);
        }

        /// <summary>
        /// Decodes a text chunk using the zlib compression algorithm
        /// </summary>
        /// <param name="encodedText"></param>
        /// <returns></returns>
        public static string Decode(string encodedText)
        {
            // Invalid Base64 throws FormatException before decompression is attempted.
            byte[] compressed = Convert.FromBase64String(encodedText);
            byte[] uncompressed = ZlibCompressor.Decompress(compressed);
            return Encoding.UTF8.GetString(uncompressed);
        }
    }
}

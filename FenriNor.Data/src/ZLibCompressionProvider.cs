/*
 * Compresses and decompresses byte arrays in memory with zlib. Both methods push the whole input
 * through a ZOutputStream into a MemoryStream, close the zlib stream so its final block is
 * written, and return the buffered bytes. Any failure while writing, including a null input, is
 * rethrown as CompressionException.
 */
using System;
using System.IO;
using zlib;

namespace FenriNor.Data
{
	/// <summary>
	/// Compression makes use of zlib data compression library from www.componentace.com.
	/// </summary>
	public class ZLibCompressionProvider : ICompressionProvider
	{
		private const int BUFFER_SIZE = 1024;
		
		public byte[] Compress(byte[] data)
		{
            using (var memoryStream = new MemoryStream())
            {
                // Z_BEST_COMPRESSION trades speed for the smallest output.
                var zStream = new ZOutputStream(memoryStream, zlibConst.Z_BEST_COMPRESSION);
                try
                {
                    Write(data, zStream);
                }
                catch (Exception ex)
                {
                    throw new CompressionException("Unable to compress data.", ex);
                }
                finally
                {
                    // Closing before ToArray flushes zlib's trailing data. MemoryStream.ToArray
                    // still works after the stream is closed, so it can be read outside the
                    // finally block.
                    zStream.Close();
                    zStream = null;
                }

                return memoryStream.ToArray();
            }
		}

		public byte[] Decompress(byte[] data)
		{
            using (var memoryStream = new MemoryStream())
            {
                // The same writer class is used here without a compression level. In zlib.net that
                // constructor sets the stream to inflate, so the bytes written in are expanded
                // rather than compressed.
                var zStream = new ZOutputStream(memoryStream);
                try
                {
                    Write(data, zStream);
                }
                catch (Exception ex)
                {
                    throw new CompressionException("Unable to decompress data.", ex);
                }
                finally
                {
                    zStream.Close();
                    zStream = null;
                }

                return memoryStream.ToArray();
            }
		}
		
		private void Write(byte[] source, Stream destination)
		{
			destination.Write(source, 0, source.Length);
			destination.Flush();
		}
	}
}

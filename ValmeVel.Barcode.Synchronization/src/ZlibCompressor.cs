using System;
using System.IO;
using zlib;

namespace ValmeVel.Barcode.Synchronization
{
	#region ZlibCompressor
	public static class ZlibCompressor
	{
		public static byte[] Compress(byte[] inData) { return Compression(inData, true); }
		public static byte[] Decompress(byte[] inData) { return Compression(inData, false); }

		private static byte[] Compression(byte[] inByte, bool compress)
		{
			byte[] ret;
			var msInByte = new MemoryStream();
			//copy byte array to a memory stream
			msInByte.Write(inByte, 0, inByte.Length);
			//ensure streaming is completed
			msInByte.Flush();
			//set stream position to start to read in bytes
			msInByte.Position = 0;
			//this memory stream will contain the output bytes
			var msOutByte = new MemoryStream();
			// Compression uses the best level, and without a level the output stream inflates its
			// input instead.
			var zOut = compress
				? new ZOutputStream(msOutByte, zlibConst.Z_BEST_COMPRESSION)
				: new ZOutputStream(msOutByte);
			try {
				//compress or decompress the stream
				CopyStream(msInByte, zOut);
				//ensure stream is complete
				zOut.finish();
				ret = msOutByte.ToArray();
			}
			catch (Exception ex) {
				var sMode = compress ? "Compress" : "Decompress";
				// Wraps the error with the mode while keeping the original as the inner exception.
				throw new Exception(string.Format("{0}\r\nFailed to {1} data", ex.Message, sMode), ex);
			}
			finally {
				//close streams
				msInByte.Close();
				// The zlib stream is closed only after its output was read, since closing it also
				// closes msOutByte.
				zOut.Close();
				msOutByte.Close();
			}
			return ret;
		}

		private static void CopyStream(Stream input, Stream output)
		{
			byte[] buffer = new byte[1024];
			int len;
			// Copies in 1024-byte blocks until Read returns zero, so an empty input gives no
			// writes.
			while ((len = input.Read(buffer, 0, 1024)) > 0)
				output.Write(buffer, 0, len);
			output.Flush();
		}
	}
	#endregion
}

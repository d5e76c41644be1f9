/*
 * Decodes incoming bytes as UTF-8 and encodes outgoing strings back to UTF-8, logging every
 * message, null included, to its own debug file.
 */
using System;
using System.Text;
using System.Threading;
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel.Barcode.Synchronization.DataProcessor
{
	public class UTF8EncoderWithLogging
	{
		#region RequestIn
		public string RequestIn(byte[] nData)
		{
			string sDataIn = null;
			// Null input yields a null string, which is still logged.
			if (nData != null)
				sDataIn = Encoding.UTF8.GetString(nData);
			LogResourceXml(Direction.In, sDataIn);
			return sDataIn;
		}
		#endregion

		#region ResponseOut
		public byte[] ResponseOut(string sDataIn)
		{
			LogResourceXml(Direction.Out, sDataIn);
			// Logging happens before this check, so a null response is logged too.
			if (sDataIn == null)
				return null;
			return Encoding.UTF8.GetBytes(sDataIn);
		}
		#endregion

		/// <summary>
		/// Static, so one numbering is shared by all instances; the atomic increment keeps numbers
		/// distinct across threads.
		/// </summary>
		private static long s_nLogSequence;

		private static void LogResourceXml(Direction direction, string resourceXml)
		{
			// Tick count plus a sequence number in the file name gives each logged message its own file, e.g.
			// InFile_Ticks_<ticks>_<sequence>.xml.
			long nSequence = Interlocked.Increment(ref s_nLogSequence);
			Logger.WriteDebugToFileInLogDirectory(direction + "File_Ticks_" + DateTime.Now.Ticks + "_" + nSequence + ".xml", resourceXml, false);
		}

		#region Direction
		private enum Direction
		{
			In,
			Out
		}
		#endregion
	}
}

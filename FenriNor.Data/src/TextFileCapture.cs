/*
 * Polls one file on a thread-pool timer. When the file exists, its whole content is read as UTF-16
 * text, the file is deleted, and DataReceived is raised with the text. Start replaces any running
 * timer and Stop disposes it, so at most one timer polls per instance.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace FenriNor.Data
{
	/// <summary>
	/// This class will poll a data file for changes.
	/// </summary>
	public class TextFileCapture
	{
		private readonly string m_fileName;
		private readonly int m_intervalMs = 1000;
		private Timer m_timer;
		
		/// <summary>
		/// Create an instance of the TextFileCapture.
		/// </summary>
		/// <param name="filename">The file name to poll</param>
		public TextFileCapture(string filename)
		{
			m_fileName = filename;
		}

		/// <summary>
		/// Create an instance of the TextFileCapture.
		/// </summary>
		/// <param name="filename">The file name to poll</param>
		/// <param name="interval">The polling interval in milliseconds</param>
		public TextFileCapture(string filename, int interval) : this(filename)
		{
			m_intervalMs = interval;
		}

		/// <summary>
		/// Start polling the file.
		/// </summary>
		public void Start()
		{
			Start(0);
		}

		/// <summary>
		/// Start polling the file.
		/// </summary>
		/// <param name="delay">Number of milliseconds to wait before polling the file</param>
		public void Start(int delay)
		{
			Stop();

			// The first poll runs after delay ms, with 0 meaning at once, and then every
			// m_intervalMs. Callbacks run on pool threads, so DataReceived handlers do too.
			m_timer = new Timer(Poll, null, delay, m_intervalMs);
		}

		/// <summary>
		/// Stop polling the file.
		/// </summary>
		public void Stop()
		{
			if(m_timer != null)
			{
				m_timer.Dispose();
				m_timer = null;
			}
		}

		private void Poll(object state)
		{
			if (File.Exists(m_fileName))
			{
				string data = null;
				FileStream fs = null;

                try
                {
                    // File.Open with only a mode takes read/write access without sharing. While
                    // another process still holds the file, this throws, and the catch traces
                    // the error and leaves the file for the next tick.
                    fs = File.Open(m_fileName, FileMode.Open);
                    
                    using (StreamReader sr = new StreamReader(fs, Encoding.Unicode))
                    {
                        data = sr.ReadToEnd();
                    }

                    // Deleting before raising the event keeps the same content from being
                    // delivered twice. If the delete fails, no event is raised and the file is
                    // read again next tick.
                    File.Delete(m_fileName);

                    // Copying the delegate first keeps it from becoming null if the last handler
                    // unsubscribes between the check and the call.
                    var handler = DataReceived;
                    if (handler != null)
                    {
                        handler(this, new DataReceivedEventArgs(data));
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning("TextFileCapture: polling {0} failed: {1}", m_fileName, ex);
                }
			}
		}

		public event EventHandler<DataReceivedEventArgs> DataReceived;

		/// <summary>
		/// Carries the text read from the file to DataReceived handlers.
		/// </summary>
		public class DataReceivedEventArgs : EventArgs
		{
			private readonly string m_data;

			public DataReceivedEventArgs(string data)
			{
				m_data = data;
			}

			public string Data
			{
				get { return m_data; }
			}
		}
	}
}

/*
 * TextFileCapture picks up a file that appears, hands its UTF-16 text to DataReceived and
 * deletes it.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace FenriNor.Data.Tests
{
    /// <summary>
    /// Writes a UTF-16 text file before the capture starts, then waits up to five seconds for
    /// DataReceived. The handler may run on another thread, so it stores the text and signals a
    /// ManualResetEvent. After Stop, the received text must equal what was written and the file
    /// must no longer exist.
    /// </summary>
    public class TextFileCaptureTests
    {
        [Fact]
        public void AFileIsReadAndDeleted()
        {
            string file = Path.Combine(Path.GetTempPath(), "fenrinor-capture-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "4711-ABC", Encoding.Unicode);
            TextFileCapture capture = new TextFileCapture(file, 50);
            string received = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                capture.DataReceived += (sender, e) => { received = e.Data; done.Set(); };
                capture.Start();
                Assert.True(done.WaitOne(5000));
                capture.Stop();
            }

            Assert.Equal("4711-ABC", received);
            Assert.False(File.Exists(file));
        }
    }
}

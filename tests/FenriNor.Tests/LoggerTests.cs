/*
 * Log file rollover: a write that would pass the file size moves to the next numbered file, the
 * oldest file goes once the total would pass the cap, and the index keeps the list.
 */
using System;
using System.IO;
using Xunit;

namespace FenriNor.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WritesRollOverAndTheOldestFileIsDropped()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fenrinor-log-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(folder);
            Logger.PhysicalPath = folder;
            Logger.MaxLogSizeKb = 512;

            Logger.Mode = LoggingMode.ExceptionsOnly;
            Logger.Write("Test", "dropped outside All mode");
            Assert.False(File.Exists(folder + "00000.log"));

            Logger.Mode = LoggingMode.All;
            string text = new string('x', 100 * 1024);
            for (int i = 0; i < 8; i++)
                Logger.Write("Test", text);

            // Two 100 KB records fit a 256 KB file, so eight records fill four files; the cap of
            // 512 KB keeps only the newest files.
            Assert.True(File.Exists(folder + "00003.log"));
            Assert.False(File.Exists(folder + "00000.log"));
            Assert.Contains("Category:Test", File.ReadAllText(folder + "00003.log"));
            string index = File.ReadAllText(folder + "index.xml");
            Assert.Contains("current=\"3\"", index);
            Assert.DoesNotContain("00000", index);
        }
    }
}

/*
 * The scan manager's gating: Start needs Initialize, and reads reach the listeners only while the
 * manager is started. The manager's constructor holds the licence check, so the test begins behind
 * it with the fields that the constructor would set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using FenriNor.Scanning;
using Xunit;

namespace FenriNor.Tests
{
    public class ScanManagerTests
    {
        static ScanManager BehindLicenceCheck()
        {
            // GetUninitializedObject runs no constructor, so every field starts null or zero. That
            // is why the fields the tested methods need are written in by hand.
            ScanManager manager = (ScanManager)FormatterServices.GetUninitializedObject(typeof(ScanManager));
            // The setter looks up a private instance field by name. If a field is renamed,
            // GetField returns null and SetValue fails at once.
            Action<string, object> set = (name, value) => typeof(ScanManager)
                .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, value);
            set("m_scanners", new List<Scanner>());
            set("m_selectedScanners", new List<Scanner>());
            set("m_sActiveSound", "");
            set("m_sGoodReadSound", "");
            set("m_activeSoundTimer", new Timer(state => { }, null, Timeout.Infinite, Timeout.Infinite));
            return manager;
        }

        [Fact]
        public void StartNeedsInitializeAndReadsNeedStart()
        {
            ScanManager manager = BehindLicenceCheck();
            List<string> reads = new List<string>();
            manager.ScannerDataReceived += (sender, e) => reads.Add(e.Data.Id);

            // Start before Initialize throws with this message.
            ApplicationException error = Assert.Throws<ApplicationException>(() => manager.Start());
            Assert.Equal("ScanManager is not initialized.", error.Message);

            // A read delivered before Start does not reach the listener.
            manager.OnScannerDataReceived(this, new ScanDataReceivedEventArgs(new ScanData("A1", ScanDataTypes.Unknown)));
            Assert.Empty(reads);

            manager.Initialize();
            manager.Start();
            Assert.True(manager.IsActive);
            manager.OnScannerDataReceived(this, new ScanDataReceivedEventArgs(new ScanData("A\u00012", ScanDataTypes.Unknown)));
            Assert.Equal(new[] { "A2" }, reads);

            // After Stop, reads stay at the single earlier entry.
            manager.Stop();
            manager.OnScannerDataReceived(this, new ScanDataReceivedEventArgs(new ScanData("A3", ScanDataTypes.Unknown)));
            Assert.Single(reads);
        }
    }
}

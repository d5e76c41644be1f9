/*
 * Wraps one ScanData for the data-received events; the reference is shared, not copied, so
 * ScanManager's rewrite of Data.Id reaches every subscriber.
 */
using System;

namespace FenriNor.Scanning
{
    /// <summary>
    /// EventArgs class that is passed to the <see cref="ScanManager.ScannerDataReceived"/> event.
    /// </summary>
    public class ScanDataReceivedEventArgs : EventArgs
    {
        //private fields
        protected ScanData m_data;

        public ScanDataReceivedEventArgs(
            ScanData data
            )
        {
            this.m_data = data;
        }

        public ScanData Data
        {
            get { return this.m_data; }
        }
    }
}

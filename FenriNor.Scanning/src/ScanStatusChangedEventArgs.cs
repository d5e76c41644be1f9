/*
 * Carries the status a scanner had when ScanManager raised ScannerStatusChanged; the value is
 * copied at construction and only subclasses can change the protected field.
 */
using System;

namespace FenriNor.Scanning
{
    /// <summary>
    /// EventArgs class that is passed to the <see cref="ScanManager.ScannerStatusChanged"/> event.
    /// </summary>
    public class ScanStatusChangedEventArgs : EventArgs
    {
        public ScanStatusChangedEventArgs(ScannerStatus status)
        {
            this.m_status = status;
        }

        public ScannerStatus Status
        {
            get { return this.m_status; }
        }

        protected ScannerStatus m_status;
    }
}

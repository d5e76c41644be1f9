/*
 * Suspends scanning for the length of a using block. The constructor unhooks the given handler
 * from ScannerDataReceived and stops the scan manager if it was running. Dispose hooks the handler
 * back and restarts scanning only if it had been running, so a scanner that was off stays off.
 */
using System;
using FenriNor.Scanning;

namespace Brareza.Barcoder
{
    public class ScanningScope : IDisposable
    {
        private ScanManager m_manager;
        private ScanDataReceivedEventHandler m_handler;
        private readonly bool m_scanningActive;
        private bool m_disposed;

        public ScanningScope(ScanManager manager)
            : this(manager, null)
        {
        }

        public ScanningScope(ScanManager manager, ScanDataReceivedEventHandler handler)
        {
            m_manager = manager;
            m_handler = handler;
            if (m_handler != null)
            {
                m_manager.ScannerDataReceived -= m_handler;
            }
            m_scanningActive = m_manager.IsActive;
            if (m_scanningActive)
            {
                m_manager.Stop();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The handler is reattached even when called from the finalizer, but scanning restarts
        /// only on an explicit Dispose. A second call does nothing because m_disposed is checked
        /// first.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (m_handler != null)
                {
                    m_manager.ScannerDataReceived += m_handler;
                }
                if (m_scanningActive)
                {
                    if (disposing)
                    {
                        // Restart scanning
                        try
                        {
                            // An ApplicationException triggers Initialize and one more Start. An
                            // exception from that retry is not caught by the catch below and
                            // propagates out of Dispose, while other first-attempt failures are
                            // only logged.
                            m_manager.Start();
                        }
                        catch (ApplicationException)
                        {
                            /*
                             * Scanner driver is busy... 
                             * Reinitialize the scan manager and try starting again
                             */
                            m_manager.Initialize();
                            m_manager.Start();
                        }
                        catch (Exception ex)
                        {
                            LogFile.Write("ScanningScope", ex, "Error starting scan manager...");
                        }
                    }
                }
                m_manager = null;
                m_handler = null;
            }
            m_disposed = true;
        }

        ~ScanningScope()
        {
            Dispose(false);
        }
    }
}

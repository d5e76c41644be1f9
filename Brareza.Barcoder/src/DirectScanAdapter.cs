/*
 * Routes scanner input one of two ways: with Direct off, each scan goes to ScannerDataReceived
 * subscribers; with it on, the scan's Id is written straight into the active scan control. A
 * control becomes active when it gains focus, which needs RegisterScanControl first, and stops
 * being active when it loses focus. Only one control holds DirectScan at a time, and that control
 * mirrors the Direct flag.
 */
using System;
using System.Windows.Forms;
using FenriNor.Application;
using FenriNor.Scanning;
using Brareza.Barcoder.Controls;
using System.Runtime.CompilerServices;

namespace Brareza.Barcoder
{
    public class DirectScanAdapter : IProcessScannedData
    {
        public event ScanDataReceivedEventHandler ScannerDataReceived;

        bool m_bDirect = false;

        IDirectScanControl m_activeScanControl;
        public IDirectScanControl ActiveControl
        {
            // Switching controls clears DirectScan on the previous one before the new one takes
            // the current flag.
            set
            {
                if (m_activeScanControl != null)
                    m_activeScanControl.DirectScan = false;

                m_activeScanControl = value;

                if (m_activeScanControl != null)
                    m_activeScanControl.DirectScan = m_bDirect;
            }

            get
            {
                return m_activeScanControl;
            }
        }
        public bool Direct
        {
            set
            {
                m_bDirect = value;

                if (m_activeScanControl != null)
                    m_activeScanControl.DirectScan = m_bDirect;
            }

            get
            {
                return m_bDirect;
            }
        }

        public void OnScanDataReceived(object sender, ScanDataReceivedEventArgs e)
        {
            // In direct mode, a scan that arrives with no active control is dropped rather than
            // forwarded.
            if (m_bDirect == false)
            {
                if (ScannerDataReceived != null)
                    ScannerDataReceived(sender, e);
            }
            else
            {
                if (m_activeScanControl != null)
                {
                    m_activeScanControl.SetValue(e.Data.Id);
                }
            }
        }

        public void RegisterScanControl(IDirectScanControl control)
        {
            control.GotFocus += new EventHandler(DirectScanControl_GotFocus);
            control.LostFocus += new EventHandler(DirectScanControl_LostFocus);
        }

        public void UnregisterScanControl(IDirectScanControl control)
        {
            // Removing a newly built delegate works because delegates compare equal by target and
            // method.
            control.GotFocus -= new EventHandler(DirectScanControl_GotFocus);
            control.LostFocus -= new EventHandler(DirectScanControl_LostFocus);
        }
        
        private void DirectScanControl_GotFocus(object sender, EventArgs e)
        {
            if (sender is IDirectScanControl)
            {
                m_activeScanControl = ((IDirectScanControl)sender);
                m_activeScanControl.DirectScan = m_bDirect;
            }
        }

        private void DirectScanControl_LostFocus(object sender, EventArgs e)
        {
            if (m_activeScanControl != null)
            {
                m_activeScanControl.DirectScan = false;
                m_activeScanControl = null;
            }
        }

    }
}

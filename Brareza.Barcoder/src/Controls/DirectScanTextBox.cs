/*
 * A text box that receives scanned text through SetValue and registers itself with a
 * ScanningState's DirectScanAdapter when Initialize is called. It keeps two colours: the normal
 * one set through BackColor, and HighlightColor, which is shown while DirectScan is on. Highlight
 * changes write straight to base.BackColor so the remembered normal colour is not overwritten.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using FenriNor.Forms;
using FenriNor.Scanning;

namespace Brareza.Barcoder.Controls
{
    public class DirectScanTextBox : FenriNor.Forms.TextBox, IDirectScanControl, IInitializable
    {
        /// <summary>
        /// Last colour set through the BackColor property, restored when DirectScan is turned off
        /// or focus is lost.
        /// </summary>
        private Color m_backColor;
        private bool m_directScan;
        /// <summary>
        /// Stays transparent until HighlightColor is set.
        /// </summary>
        private Color m_highlightColor = Color.Transparent;

        public DirectScanTextBox()
            : base()
        {
            m_backColor = this.BackColor;
        }

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                m_backColor = value;
            }
        }

        public Color HighlightColor
        {
            get { return m_highlightColor; }
            set { m_highlightColor = value; }
        }

        public DirectScanAdapter Adapter { get; set; }

        public bool DirectScan
        {
            get { return m_directScan; }
            // Turning DirectScan on shows the highlight at once, even without focus; turning it
            // off restores the remembered colour.
            set { base.BackColor = value ? m_highlightColor : m_backColor;
                m_directScan = value;
            }
        }

        /// <summary>
        /// Puts scanned text into the box according to the TextScanMode in Program.Preferences,
        /// cutting the scanned value so the text never exceeds MaxLength.
        /// </summary>
        public void SetValue(String value)
        {
            String strTextEnding = this.Text;
            int iCursorPosition = 0;

            int iMaxTextLength = this.MaxLength;

            switch (Program.Preferences.TextScanMode)
            {
                case TextScanMode.Replace:
                    // Example: with MaxLength 5, scanning "ABCDEFG" gives "ABCDE".
                    this.Text = value.Substring(0, Math.Min(iMaxTextLength, value.Length));
                    iCursorPosition = this.Text.Length;
                break;
                case TextScanMode.Append:
                    // Example: with text "AB" and MaxLength 5 there is room for 3, so scanning
                    // "XYZW" gives "ABXYZ".
                    iMaxTextLength -= this.Text.Length;
                    this.Text += value.Substring(0, Math.Min(iMaxTextLength, value.Length));
                    iCursorPosition = this.Text.Length;
                break;
                case TextScanMode.Insert:
                    iMaxTextLength -= this.Text.Length;
                    // A selection is replaced, so its length adds to the room. Example: with text
                    // "ABCD", "BC" selected and MaxLength 5, there is room for 3; scanning
                    // "123456" gives "A123D" with the caret at 4.
                    iMaxTextLength += this.SelectionLength;

                    value = value.Substring(0, Math.Min(iMaxTextLength, value.Length));
                    // if selections should the destination text, remove it
                    // but if there is no selection, do not remove from the entire text  
                    if (SelectionLength != 0)
                        strTextEnding = strTextEnding.Remove(this.SelectionStart, this.SelectionLength);

                    iCursorPosition = this.SelectionStart + value.Length;
                    this.Text = strTextEnding.Insert(this.SelectionStart, value);
                break;
            }

            // Puts the caret just after the new text and scrolls it into view.
            this.Select(iCursorPosition, 0);
            this.ScrollToCaret();
        }

        public void Initialize(Object controller)
        {
            if (controller is ScanningState)
            {
                (controller as ScanningState).DirectScanAdapter.RegisterScanControl(this);
            }
            else
            {
                // Only a ScanningState has a DirectScanAdapter to register with, so any other
                // controller is rejected.
                throw new ApplicationException("This State does not support DirectScan");
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (this.DirectScan)
            {
                base.BackColor = m_highlightColor;
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            if (this.DirectScan)
            {
                base.BackColor = m_backColor;
            }
            base.OnLostFocus(e);
        }

        #region IDirectScanControl Members

        /// <summary>
        /// The interface events are forwarded to the control's own focus events, so the adapter
        /// sees the same focus changes as the form.
        /// </summary>
        event EventHandler IDirectScanControl.GotFocus
        {
            add { this.GotFocus += value; }
            remove { this.GotFocus -= value; }
        }

        event EventHandler IDirectScanControl.LostFocus
        {
            add { this.LostFocus += value; }
            remove { this.LostFocus -= value; }
        }
        #endregion

    }
}

/*
 * Combines a standalone tick box and a caption label into one control. Appearance, check state and
 * bindings are forwarded to the inner box or the label, so callers can treat the pair as one
 * control. A click on the control surface or on the caption toggles the inner box. The inner box's
 * CheckStateChanged is raised again with this control as sender, and every caption resize refits
 * the control to the caption's right edge.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenriNor.Forms
{
    public partial class CheckBox : UserControl, ISupportInitialize
    {
        #region Fields
        private bool m_isInitializing = true;
        private bool disposed;
        #endregion

        public CheckBox()
        {
            InitializeComponent();
        }

        #region Properties

        #region Text

        /// <summary>
        /// The caption text lives only on the label, and the base control text is never set.
        /// </summary>
        public override string Text
        {
            get
            {
                return m_label.Text;
            }
            set
            {
                m_label.Text = value;
            }
        }

        #endregion

        #region BackColor

        /// <summary>
        /// The colour goes to both children because each child otherwise keeps its own background,
        /// which would show as a patch on a recoloured control.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                m_chkbox.BackColor = value;
                m_label.BackColor = value;
            }
        }

        #endregion

        #region Font

        /// <summary>
        /// Only the label takes the font; the inner box keeps its own.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                m_label.Font = value;
            }
        }

        #endregion

        #region ForeColor

        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                m_label.ForeColor = value;
            }
        }

        #endregion

        #region Checked

        /// <summary>
        /// Reads follow WinForms rules, so a box in the indeterminate state reports true here.
        /// </summary>
        public bool Checked
        {
            get
            {
                return m_chkbox.Checked;
            }
            set
            {
                // Set through CheckState, which raises CheckStateChanged under Mono too.
                m_chkbox.CheckState = value ? CheckState.Checked : CheckState.Unchecked;
            }
        }

        #endregion

        #region CheckState

        public CheckState CheckState
        {
            get
            {
                return m_chkbox.CheckState;
            }
            set
            {
                m_chkbox.CheckState = value;
            }
        }

        #endregion

        #region MinimumSize

        /// <summary>
        /// The label starts at x 18, so its limits are the control's limits minus that offset: a
        /// minimum of 100 by 20 gives the label 82 by 20.
        /// </summary>
        public override System.Drawing.Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }
            set
            {
                base.MinimumSize = value;
                m_label.MinimumSize = new Size(value.Width - m_label.Location.X, value.Height);
            }
        }

        #endregion

        #region AutoEllipsis

        public bool AutoEllipsis
        {
            get
            {
                return m_label.AutoEllipsis;
            }
            set
            {
                m_label.AutoEllipsis = value;
            }
        }

        #endregion

        #region MaximumSize

        /// <summary>
        /// Uses the same offset rule as MinimumSize, so a maximum width of 200 leaves the label
        /// 182.
        /// </summary>
        public override System.Drawing.Size MaximumSize
        {
            get
            {
                return base.MaximumSize;
            }
            set
            {
                base.MaximumSize = value;
                m_label.MaximumSize = new Size(value.Width - m_label.Location.X, value.Height);
            }
        }

        #endregion

        #region AutoSize

        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
                m_label.AutoSize = value;
            }
        }

        #endregion

        #region BindingContext

        /// <summary>
        /// Returns the inner box's bindings, so a binding to Checked or CheckState reaches the box
        /// that holds the value rather than this container.
        /// </summary>
        public ControlBindingsCollection DataBindings
        {
            get { return m_chkbox.DataBindings; }
        }

        #endregion

        #endregion

        #region Event Handlers

        public event EventHandler CheckStateChanged;

        /// <summary>
        /// Raises the event again with this control as sender, so handlers see the composite
        /// control and not the inner box. The null check covers the case with no subscribers.
        /// </summary>
        private void m_chkbox_CheckStateChanged(object sender, EventArgs e)
        {
            if (CheckStateChanged != null)
            {
                CheckStateChanged(this, e);
            }
        }


        /// <summary>
        /// Wired to both the control surface and the label. Because an indeterminate box reads as
        /// checked, a click from that state clears it. Focus moves to the inner box so keyboard
        /// input continues there.
        /// </summary>
        private void CheckBox_Click(object sender, EventArgs e)
        {
            // This is the same behavior as clicking the box
            this.Checked = !m_chkbox.Checked;
            m_chkbox.Focus(); // Set focus to checkbox
        }

        /// <summary>
        /// The width follows the label's right edge, and the height is the taller of box and label.
        /// A label wrapped to 40 pixels makes the control 40 tall.
        /// </summary>
        private void m_label_Resize(object sender, EventArgs e)
        {
            this.Size = new Size(m_label.Right, Math.Max(m_chkbox.Height, m_label.Height));
        }

        #endregion

        #region ISupportInitialize Members

        /// <summary>
        /// Forwards to the label so its initialization bracket matches this control's.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
            m_isInitializing = true;
            ((ISupportInitialize)m_label).BeginInit();
        }

        void ISupportInitialize.EndInit()
        {
            m_isInitializing = false;
            ((ISupportInitialize)m_label).EndInit();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Children are disposed one by one before the designer container and the base. The flag
        /// makes any later call do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    foreach (System.Windows.Forms.Control child in this.Controls)
                    {
                        if (!child.IsDisposed)
                        {
                            child.Dispose();
                        }
                    }
                }

                if (disposing && (components != null))
                {
                    components.Dispose();
                }

                base.Dispose(disposing);
            }
            disposed = true;
        }

        #endregion
    }
}

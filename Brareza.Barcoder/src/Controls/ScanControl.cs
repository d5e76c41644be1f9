/*
 * Combines a text box and an image button into one barcode entry control. Pressing Enter in the
 * box, or clicking the button, trims the text. If anything is left, it is selected and
 * ScannerDataReceived is raised with a Normal ScanData, so typed input reaches listeners the same
 * way a scan does. The constructor loads two embedded images for the button's on and off looks and
 * starts in edit mode, which makes the box writable. The BackColor and Font setters pass their
 * values on to the child controls.
 */
using System;
using System.ComponentModel;
using FenriNor.Scanning;
using System.Windows.Forms;
using FenriNor.Application;
using FenriNor.Forms;

namespace Brareza.Barcoder.Controls
{
    /// <summary>
    /// This control allows the user to edit the barcode text, or type it by hand.
    /// </summary>
    public class ScanControl : UserControl, ISupportInitialize
    {
        public ScanControl()
        {
            // InitializeComponent must run first, because the lines below size and colour the
            // controls it creates.
            InitializeComponent();

            this.m_editOnImage = new System.Drawing.Bitmap(FenriNor.Reflector.GetEmbeddedResource("Brareza.Barcoder.Images.editbarcode.jpg", null));
            this.m_editOffImage = new System.Drawing.Bitmap(FenriNor.Reflector.GetEmbeddedResource("Brareza.Barcoder.Images.editbarcode_disabled.jpg", null));

            // The button panel's width is taken from the off image, and it takes the control's own
            // background colour.
            this.pnlToggleBtn.Width = this.m_editOffImage.Width;
            this.pnlToggleBtn.BackColor = this.BackColor;
            this.toggleButton.Image = m_editOffImage;
            this.toggleButton.Size = this.toggleButton.Image.Size;
            this.toggleButton.Left = 0;
            // Starts editable, which overrides the ReadOnly = true set in the designer code.
            EnableEditMode(true);
        }

        private int m_scale = 1;
        /// <summary>
        /// Keeps the text box's ReadOnly as the opposite of edit mode, swaps the button picture,
        /// and resizes the button to fit the new image.
        /// </summary>
        private void EnableEditMode(bool value)
        {
            m_editMode = value;
            this.scanTextBox.ReadOnly = !value;

            this.toggleButton.Image = (value ? this.m_editOnImage : this.m_editOffImage);
            this.toggleButton.Size = this.toggleButton.Image.Size;
            
        }

        /// <summary>
        /// Contains the current barcode text.
        /// </summary>
        public override string Text
        {
            get { return this.scanTextBox.Text; }
            set { this.scanTextBox.Text = value; }
        }

        /// <summary>
        /// This hides Control.BackColor instead of overriding it. The panel colour follows only
        /// when the value is set through a ScanControl-typed reference.
        /// </summary>
        new public System.Drawing.Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                this.pnlToggleBtn.BackColor = value;
            }
        }

        public override System.Drawing.Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                this.scanTextBox.Font = value;
            }
        }
        
        /// <summary>
        /// The handler is copied to a local before the null check, so a listener removed between
        /// the check and the call cannot cause a null reference.
        /// </summary>
        protected void OnScanDataReceived(object sender, ScanDataReceivedEventArgs e)
        {
            ScanDataReceivedEventHandler handler = this.ScannerDataReceived;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Bubbles the scanner event.
        /// </summary>
        public event ScanDataReceivedEventHandler ScannerDataReceived;



        #region ISupportInitializer Members

        /// <summary>
        /// Sets m_isInitializing until EndInit clears it, and passes both calls on to the text box.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
            this.m_isInitializing = true;
            ((ISupportInitialize)this.scanTextBox).BeginInit();
        }

        void ISupportInitialize.EndInit()
        {
            this.m_isInitializing = false;
            ((ISupportInitialize)this.scanTextBox).EndInit();
        }
        #endregion

        #region Event Handlers
        private void ToggleButton_Click(object sender, EventArgs e)
        {

            
            // Focus is requested only when the box is able to take it.
            if (this.scanTextBox.CanFocus)
            {
                this.scanTextBox.Focus();
            }

            // Remove any spaces that might exist in the input
            this.scanTextBox.Text = this.scanTextBox.Text.Trim();

            // Text that is empty or only spaces trims to empty and raises no event. Otherwise the
            // whole text is selected, so further typing replaces it, and the trimmed text is sent
            // as a Normal scan.
            if (this.scanTextBox.Text != "")
            {
                this.scanTextBox.Select(0, this.scanTextBox.Text.Length);

                // Fire the event to bubble the user input up as if it was scanned.
                this.OnScanDataReceived(this,
                    new ScanDataReceivedEventArgs(
                        new ScanData(this.Text, ScanDataTypes.Unknown)
                       )
                   );
            }
        }

        /// <summary>
        /// Acting on Enter at key-up runs the same path as a button click, so typing a value and
        /// pressing Enter raises the same event.
        /// </summary>
        private void ScanTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // If we got sent an ENTER event, that means we should press the toggle button as well to show the "go" event.
            if (e.KeyCode == Keys.Enter)
            {
                this.ToggleButton_Click(sender, EventArgs.Empty);
            }
        }
        #endregion

        #region private vars

        /// <summary>
        /// The edit mode button is on when this control allows the user to edit the barcode value.
        /// </summary>
        private bool m_editMode;
        private readonly System.Drawing.Image m_editOnImage;
        private readonly System.Drawing.Image m_editOffImage;
        /// <summary>
        /// True from construction until EndInit runs.
        /// </summary>
        private bool m_isInitializing = true;

        #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private FenriNor.Forms.TextBox scanTextBox;
        private System.Windows.Forms.Panel pnlToggleBtn;
        private System.Windows.Forms.PictureBox toggleButton;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            if (disposing)
            {
                if (m_editOnImage != null) m_editOnImage.Dispose();
                if (m_editOffImage != null) m_editOffImage.Dispose();
            }
        }

        /// <summary>
        /// Places a text box that fills the control beside a 29-pixel panel docked on the right,
        /// which holds the picture button. The box starts read-only with a 100-character limit, and
        /// key-up and click are wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.scanTextBox = new FenriNor.Forms.TextBox();
            this.pnlToggleBtn = new System.Windows.Forms.Panel();
            this.toggleButton = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.scanTextBox)).BeginInit();
            this.pnlToggleBtn.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.toggleButton)).BeginInit();
            this.SuspendLayout();
            // 
            // scanTextBox
            // 
            this.scanTextBox.AllowUnsafeCharacters = false;
            this.scanTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scanTextBox.Font = new System.Drawing.Font("Tahoma", 8F);
            this.scanTextBox.Location = new System.Drawing.Point(0, 0);
            this.scanTextBox.MaxLength = 100;
            this.scanTextBox.Name = "scanTextBox";
            this.scanTextBox.ReadOnly = true;
            this.scanTextBox.Size = new System.Drawing.Size(223, 20);
            this.scanTextBox.TabIndex = 0;
            this.scanTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ScanTextBox_KeyUp);
            // 
            // pnlToggleBtn
            // 
            this.pnlToggleBtn.BackColor = System.Drawing.SystemColors.Control;
            this.pnlToggleBtn.Controls.Add(this.toggleButton);
            this.pnlToggleBtn.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlToggleBtn.Location = new System.Drawing.Point(223, 0);
            this.pnlToggleBtn.Name = "pnlToggleBtn";
            this.pnlToggleBtn.Size = new System.Drawing.Size(29, 19);
            this.pnlToggleBtn.TabIndex = 1;
            // 
            // toggleButton
            // 
            this.toggleButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.toggleButton.Location = new System.Drawing.Point(0, 2);
            this.toggleButton.Name = "toggleButton";
            this.toggleButton.Size = new System.Drawing.Size(29, 19);
            this.toggleButton.TabIndex = 0;
            this.toggleButton.TabStop = false;
            this.toggleButton.Click += new System.EventHandler(this.ToggleButton_Click);
            // 
            // ScanControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.scanTextBox);
            this.Controls.Add(this.pnlToggleBtn);
            this.Name = "ScanControl";
            this.Size = new System.Drawing.Size(252, 19);
            ((System.ComponentModel.ISupportInitialize)(this.scanTextBox)).EndInit();
            this.pnlToggleBtn.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.toggleButton)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}

using System;

namespace FenriNor.Forms
{
    partial class CheckBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Fields

        private System.Windows.Forms.CheckBox m_chkbox;
        private Label m_label;

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_chkbox = new System.Windows.Forms.CheckBox();
            this.m_label = new Label();
            this.SuspendLayout();
            // 
            // m_chkbox
            // 
            this.m_chkbox.Location = new System.Drawing.Point(0, 0);
            this.m_chkbox.Name = "m_chkbox";
            this.m_chkbox.Size = new System.Drawing.Size(18, 20);
            this.m_chkbox.TabIndex = 0;
            this.m_chkbox.CheckStateChanged += new System.EventHandler(this.m_chkbox_CheckStateChanged);
            // 
            // m_label
            // 
            this.m_label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_label.AutoSize = true;
            this.m_label.Location = new System.Drawing.Point(18, 1);
            this.m_label.Name = "m_label";
            this.m_label.Size = new System.Drawing.Size(80, 18);
            // 
            // CheckBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.m_chkbox);
            this.Controls.Add(this.m_label);
            this.Name = "CheckBox";
            this.Size = new System.Drawing.Size(100, 20);
            this.Click += new System.EventHandler(this.CheckBox_Click);
            this.m_label.Click += new System.EventHandler(this.CheckBox_Click);
            this.m_label.Resize += new System.EventHandler(this.m_label_Resize);
            this.ResumeLayout(false);

        }

        #endregion
    }
}

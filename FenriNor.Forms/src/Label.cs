/*
 * Caps the size of an auto-sized label to its parent's client area along the docked edge. The cap
 * is re-applied on every layout of the parent, whose Layout event the label subscribes to as it
 * moves between parents.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenriNor.Forms
{
	public class Label : System.Windows.Forms.Label, ISupportInitialize
	{
		public bool LimitAutoSize { get; set; }

		private Control m_previousParent;

		protected override void OnParentChanged(EventArgs e)
		{
			if ((this.Parent != null && m_previousParent != null) || this.Parent != m_previousParent)
			{
				if (m_previousParent != null)
				{
					m_previousParent.Layout -= OnParentLayout;
				}
				if (this.Parent != null)
				{
					this.Parent.Layout += OnParentLayout;
					m_previousParent = this.Parent;
				}
			}
			base.OnParentChanged(e);
		}

		/// <summary>
		/// Example: docked Top in a parent 300 pixels wide, MaximumSize becomes (300, old height),
		/// so the text wraps at the parent's width. Other docks, including None, leave MaximumSize
		/// unchanged.
		/// </summary>
		private void OnParentLayout(object sender, LayoutEventArgs e)
		{
			if (this.AutoSize && LimitAutoSize)
			{
				switch (this.Dock)
				{
					case DockStyle.Top:
					case DockStyle.Bottom:
						this.MaximumSize = new Size(this.Parent.ClientSize.Width, this.MaximumSize.Height);
						break;
					case DockStyle.Fill:
						this.MaximumSize = this.Parent.ClientSize;
						break;
					case DockStyle.Left:
					case DockStyle.Right:
						this.MaximumSize = new Size(this.MaximumSize.Width, this.Parent.ClientSize.Height);
						break;
				}
			}
		}

		private bool m_initialized;
		void ISupportInitialize.BeginInit()
		{
			m_initialized = true;
		}

		void ISupportInitialize.EndInit()
		{
			m_initialized = false;
		}

	}
}

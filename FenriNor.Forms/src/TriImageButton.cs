/*
 * Draws a button from three images: the left and right caps keep their width at the edges, and the
 * center image fills the gap, either stretched or repeated according to RenderMode. Each paint
 * renders into a cached off-screen bitmap, which OnResize discards, and then copies that bitmap to
 * the screen in one step. When the button is disabled, each part falls back to its enabled image
 * if no disabled image is set. Focus shows a one-pixel highlight border, arrow keys move focus to
 * sibling controls, and Return or a click raises Click unless ReadOnly is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FenriNor.Forms
{
	public class TriImageButton : Control, ISupportInitialize
	{
		#region Constants
		private const int FOCUS_RECTANGLE_PADDING = 3;
		private const int FOCUS_RECTANGLE_THICKNESS = 1;
		#endregion

		#region Constructors
		public TriImageButton()
		{
		}
		#endregion

		#region Protected members
		protected bool m_bHasFocus = false;
		/// <summary>
		/// Off-screen buffer one pixel larger than the client area in each direction; null means it
		/// is rebuilt on the next paint.
		/// </summary>
		protected Image m_renderedImage;
		protected Image m_leftImage;
		protected Image m_centerImage;
		protected Image m_rightImage;
		protected Image m_leftDisabledImage;
		protected Image m_centerDisabledImage;
		protected Image m_rightDisabledImage;
		protected TriImageButtonRenderMode m_renderMode;
		/// <summary>
		/// Blocks clicks, Return and the focus border, but not focus moves made with the arrow
		/// keys.
		/// </summary>
		protected bool m_readOnly = false;
		#endregion

		#region Properties
		public TriImageButtonRenderMode RenderMode
		{
			get { return m_renderMode; }
			set { m_renderMode = value; }
		}

		public Image LeftImage
		{
			get { return m_leftImage; }
			set { m_leftImage = value; }
		}
		public Image CenterImage
		{
			get { return m_centerImage; }
			set { m_centerImage = value; }
		}
		public Image RightImage
		{
			get { return m_rightImage; }
			set { m_rightImage = value; }
		}

		public Image LeftDisabledImage
		{
			get { return m_leftDisabledImage; }
			set { m_leftDisabledImage = value; }
		}
		public Image CenterDisabledImage
		{
			get { return m_centerDisabledImage; }
			set { m_centerDisabledImage = value; }
		}
		public Image RightDisabledImage
		{
			get { return m_rightDisabledImage; }
			set { m_rightDisabledImage = value; }
		}

		public bool ReadOnly
		{
			get { return m_readOnly; }
			set { m_readOnly = value; }
		}
		#endregion

		#region Protected event handling
		protected override void OnPaint(PaintEventArgs e)
		{
            Size sz = ClientSize;
			Graphics g = Graphics.FromImage(GetBitmap());

			// The whole buffer is cleared because OnPaintBackground does nothing.
			g.Clear(BackColor);

            Image leftImage, centerImage, rightImage;

            if (Enabled)
			{
                leftImage = m_leftImage;
                centerImage = m_centerImage;
                rightImage = m_rightImage;
            }
            else
			{
                leftImage = m_leftDisabledImage ?? m_leftImage;
                centerImage = m_centerDisabledImage ?? m_centerImage;
                rightImage = m_rightDisabledImage ?? m_rightImage;
            }

            int ratio = 1;

            // If any of the three images is missing, only the background, the focus border and the
            // text are drawn.
            if (leftImage != null && centerImage != null && rightImage != null)
            {
                Rectangle sourceBounds = new Rectangle(0, 0, leftImage.Width, leftImage.Height);
                // The caps are stretched vertically to the buffer height but keep their own width,
                // since ratio stays 1.
                Rectangle destBounds   = new Rectangle(0, 0, leftImage.Width * ratio, m_renderedImage.Height);

                g.DrawImage(leftImage, destBounds, sourceBounds, GraphicsUnit.Pixel);

                sourceBounds.Size = rightImage.Size;
                // The right cap sits flush with the buffer's right edge: a 101-pixel buffer and a
                // 10-pixel cap put it at x 91.
                destBounds = new Rectangle(m_renderedImage.Width - rightImage.Width * ratio, 0, rightImage.Width * ratio, m_renderedImage.Height);

                g.DrawImage(rightImage, destBounds, sourceBounds, GraphicsUnit.Pixel);

                // The center is drawn only when the caps leave space between them.
                if (leftImage.Width * ratio + rightImage.Width * ratio < m_renderedImage.Width)
                {
                    sourceBounds.Size = centerImage.Size;

                    if (m_renderMode == TriImageButtonRenderMode.Stretch)
                    {
                        // Stretch fills exactly the gap: with 10-pixel caps and a 101-pixel
                        // buffer, the center covers x 10 to 91.
                        destBounds = new Rectangle(leftImage.Width * ratio, 0, m_renderedImage.Width - (leftImage.Width * ratio + rightImage.Width * ratio), m_renderedImage.Height);
                        g.DrawImage(centerImage, destBounds, sourceBounds, GraphicsUnit.Pixel);
                    }
                    else
                    {
                        int offset = leftImage.Width * ratio;

                        // Otherwise, copies of the center are placed from the left cap onward,
                        // each at the center image's own width, until the start position reaches
                        // the right cap.
                        while (offset < m_renderedImage.Width - rightImage.Width * ratio)
                        {
                            destBounds = new Rectangle(offset, 0, centerImage.Width * ratio, m_renderedImage.Height);
                            g.DrawImage(centerImage, destBounds, sourceBounds, GraphicsUnit.Pixel);
                            offset += centerImage.Width * ratio;
                        }
                    }
                }
            }

			if (m_bHasFocus && !m_readOnly)
			{
				using (Pen focusPen = new Pen(SystemColors.Highlight, FOCUS_RECTANGLE_THICKNESS))
				// The border is drawn one pixel in from the right and bottom edges so that all of
				// it falls inside the client area.
				g.DrawRectangle(focusPen, 0, 0, sz.Width - 1, sz.Height - 1);
			}

            if (Text.Length > 0)
            {
                Size textSize = new Size(sz.Width - Padding.Horizontal * ratio, sz.Height - Padding.Vertical * ratio);
                GraphicsHelper.MeasureTextResult result = GraphicsHelper.MeasureText(Text, Font, g, textSize, GraphicsHelper.MeasureTextFlags.AutoEllipsis);
                // Centers the measured text vertically in the padded area: a 30-pixel area and
                // 14-pixel text give y = 7. Text taller than the area is capped to the area height
                // and starts at y = -1.
                Point pt = new Point(Padding.Left * ratio, (int)((textSize.Height - Math.Min(result.PreferredSize.Height, (float)textSize.Height)) / 2F) - 1);

                using (Brush brush = new SolidBrush(this.Enabled ? ForeColor : SystemColors.GrayText))
                {
                    // Each measured line is drawn below the previous one, advancing by that line's
                    // height.
                    foreach (GraphicsHelper.LineBreak lineBreak in result.Lines)
                    {
                        g.DrawString(lineBreak.Text, this.Font, brush, pt.X, pt.Y);
                        pt.Y += (int)lineBreak.Height;
                    }
                }
            }

			// The buffer's Graphics is released before the buffer is copied to the screen.
			g.Dispose();
			e.Graphics.DrawImage(m_renderedImage, 0, 0);

			base.OnPaint(e);
		}
		private Image GetBitmap()
		{
			if (m_renderedImage == null)
				m_renderedImage = new Bitmap(ClientSize.Width + 1, ClientSize.Height + 1);
			return m_renderedImage;
		}
		private void ClearBitmap()
		{
			m_renderedImage = null;
		}
		/// <summary>
		/// Left empty so the background is never painted apart from the buffer, which OnPaint
		/// clears itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{ }
		protected override void OnEnabledChanged(EventArgs e)
		{
			// Repaints so the image set and the text color switch with the enabled state.
			Invalidate();
			base.OnEnabledChanged(e);
		}
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);

			if (!e.Handled)
			{
				switch (e.KeyCode)
				{
					case Keys.Left:
					case Keys.Up:
					case Keys.Right:
					case Keys.Down:
						// Down and Right move forward and Up and Left move backward among the
						// parent's tab-stop children, wrapping at the ends.
						Parent.SelectNextControl(this, e.KeyCode == Keys.Down || e.KeyCode == Keys.Right, true, false, true);
						return;

					case Keys.Return:
						break;

					default:
						return;
				}
				// Only Return reaches this point, and it acts like a click.
				OnClick(EventArgs.Empty);
			}
		}

		protected override void OnClick(EventArgs e)
		{
			if (!m_readOnly)
			{
				// Takes focus before Click handlers run; when the button is read-only, neither
				// focus nor Click happens.
				this.Focus();
				base.OnClick(e);
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			m_bHasFocus = true;
			// Refresh repaints at once, so the focus border appears or disappears immediately.
			this.Refresh();
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			m_bHasFocus = false;
			this.Refresh();
			base.OnLostFocus(e);
		}
		protected override void OnResize(EventArgs e)
		{
			// Drops the buffer so that the next paint allocates one matching the new size.
			if (m_renderedImage != null)
				m_renderedImage.Dispose();
			m_renderedImage = null;
			base.OnResize(e);
		}
		#endregion

		#region ISupportInitialize Members
		private bool m_isInitializing = true;
		private int m_beginInitCounter = 0;
		private int m_endInitCounter = 0;

		void ISupportInitialize.BeginInit()
		{
			m_isInitializing = true;
			m_beginInitCounter++;
		}

		void ISupportInitialize.EndInit()
		{
			m_isInitializing = false;
			m_endInitCounter++;
		}
		#endregion
	}
}

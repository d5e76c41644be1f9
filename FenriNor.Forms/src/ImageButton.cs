/*
 * Draws a button-like control entirely by itself: every paint renders the background color, the
 * image, the border, a focus frame and centered text into an offscreen bitmap the size of the
 * client area. That bitmap is then copied to the screen in one call. The bitmap is kept between
 * paints and dropped on resize, so the next Render recreates it at the new size. Focus changes and
 * enabled changes trigger repaints, and Return and the arrow keys give keyboard behavior like a
 * standard button.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace FenriNor.Forms
{
    /// <summary>
    /// Image buttons draw an arbitrary image for the background, with the button's text on top of that.
    /// </summary>
    public class ImageButton : Control, ISupportInitialize
    {
        private const int FOCUS_RECTANGLE_PADDING = 3;
        private const int FOCUS_RECTANGLE_THICKNESS = 1;

        protected bool m_bHasFocus = false;

        /// <summary>
        /// Offscreen buffer reused across paints; null until the first Render and after every
        /// resize.
        /// </summary>
        protected Image m_renderedImage;
        protected Image m_image;
        /// <summary>
        /// Used instead of Image only while the control is disabled; when null, the normal image is
        /// drawn in both states.
        /// </summary>
        protected Image m_disabledImage;

        protected BorderStyle m_borderStyle = BorderStyle.None;
        protected Color m_borderColor = SystemColors.ControlDark;

        protected ImageButtonSizeMode m_sizeMode = ImageButtonSizeMode.StretchImage;

        public Image Image { get { return m_image; } set { m_image = value; } }
        public Image DisabledImage { get { return m_disabledImage; } set { m_disabledImage = value; } }
        public ImageButtonSizeMode SizeMode { get { return m_sizeMode; } set { m_sizeMode = value; } }

        public BorderStyle BorderStyle { get { return m_borderStyle; } set { m_borderStyle = value; } }
        public Color BorderColor { get { return m_borderColor; } set { m_borderColor = value; } }
        
        protected override void OnPaint(PaintEventArgs e)
        {
            Render(e.Graphics);
            base.OnPaint(e);
        }

        /// <summary>
        /// Render fills the whole client area itself, so skipping the base background erase avoids
        /// a visible flash before each paint.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Do not call the background painting part of the base class
        }

        /// <summary>
        /// Composes in the buffer first and copies at the end, so the screen never shows a
        /// half-drawn state. The buffer takes its size from ClientSize when it is created, which is
        /// why OnResize must null it.
        /// </summary>
        protected void Render(Graphics g)
        {
            Size size = ClientSize;

            if (m_renderedImage == null)
            {
                m_renderedImage = new Bitmap(size.Width, size.Height);
            }
            using (Graphics rg = Graphics.FromImage(m_renderedImage))
            {
                rg.Clear(BackColor);

                Image img = (Enabled || m_disabledImage == null) ? m_image : m_disabledImage;
                if (img != null)
                {
                    Rectangle rSrc = new Rectangle(0, 0, img.Width, img.Height);
                    Rectangle rDest = Rectangle.Empty;

                    // Normal draws at the top left, cropped to the buffer. CenterImage may use
                    // negative offsets: a 60 px wide image in a 100 px buffer gives x = 20, while
                    // a 140 px image gives x = -20 and is clipped on both sides. StretchImage
                    // scales the image to fill the buffer. Any other mode leaves rDest empty, so
                    // nothing visible is drawn.
                    switch (m_sizeMode)
                    {
                        case ImageButtonSizeMode.Normal:
                            rDest = new Rectangle(0, 0,
                                Math.Min(img.Width, m_renderedImage.Width),
                                Math.Min(img.Height, m_renderedImage.Height));
                            break;
                        case ImageButtonSizeMode.CenterImage:
                            int x = (m_renderedImage.Width - img.Width) / 2;
                            int y = (m_renderedImage.Height - img.Height) / 2;
                            rDest = new Rectangle(x, y, img.Width, img.Height);
                            break;
                        case ImageButtonSizeMode.StretchImage:
                            rDest = new Rectangle(0, 0, m_renderedImage.Width, m_renderedImage.Height);
                            break;
                        default:
                            break;
                    }

                    rg.DrawImage(img, rDest, rSrc, GraphicsUnit.Pixel);
                }

                if (m_borderStyle != BorderStyle.None)
                {
                    Color color = Enabled ? BorderColor : SystemColors.GrayText;
                    using (Pen pen = new Pen(color, 1))
                        rg.DrawRectangle(pen, 0, 0, size.Width - 1, size.Height - 1);
                }

                // Drawn over the same one-pixel edge as the border, so while the control has focus
                // the highlight color replaces the border color.
                if (m_bHasFocus)
                {
                    using (Pen pen = new Pen(SystemColors.Highlight, FOCUS_RECTANGLE_THICKNESS))
                        rg.DrawRectangle(pen, 0, 0, size.Width - 1, size.Height - 1);
                }

                if (Text.Length > 0)
                {
                    GraphicsHelper.MeasureTextResult result = GraphicsHelper.MeasureText(Text, Font, rg, size, GraphicsHelper.MeasureTextFlags.AutoEllipsis);
                    // Vertical start that centers the whole text block, capped so it never goes
                    // negative. A height of 40 with a measured height of 16 gives y = 12; a block
                    // taller than the control starts at 0.
                    Int32 y = (Int32)(((float)size.Height - Math.Min((float)result.PreferredSize.Height, (float)size.Height)) / 2.0f);
                    Brush brush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText);
                    try
                    {
                        foreach (GraphicsHelper.LineBreak lb in result.Lines)
                        {
                            // Each line is centered on its own width, with 2 px held back from the
                            // control width; y then advances by that line's height.
                            rg.DrawString(lb.Text, Font, brush, (float)(int)((float)(size.Width - 2 - lb.Width) / 2.0f), (float)y);
                            y += (int)lb.Height;
                        }
                    }
                    finally
                    {
                        if (brush != null)
                        {
                            brush.Dispose();
                        }
                    }
                }
            }
            g.DrawImage(m_renderedImage, 0, 0);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Runs after the base handlers, so a subscriber that sets Handled suppresses this default
        /// behavior. Arrow keys move focus through the parent, which must exist, to the next
        /// (Right/Down) or previous (Left/Up) tab stop.
        /// </summary>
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
                        Parent.SelectNextControl(this, e.KeyCode == Keys.Down || e.KeyCode == Keys.Right, true, false, true);
                        break;

                    case Keys.Return:
                        // Handle the enter key as a click
                        OnClick(EventArgs.Empty);
                        break;
                }
            }
        }

        /// <summary>
        /// Taking focus first makes the focus frame appear on mouse clicks as well as on keyboard
        /// selection.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            Focus();
            base.OnClick(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            m_bHasFocus = true;
            // Refresh repaints at once rather than waiting for a queued paint, so the frame
            // follows focus without delay.
            Refresh();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            m_bHasFocus = false;
            Refresh();
            base.OnLostFocus(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // Drops the buffer; Render builds a new one at the next ClientSize.
            if (m_renderedImage != null)
                m_renderedImage.Dispose();
            m_renderedImage = null;
            base.OnResize(e);
        }

        #region ISupportInitialize Members

        void ISupportInitialize.BeginInit()
        {
            m_isInitializing = true;
            ++m_beginInitCounter;
        }

        void ISupportInitialize.EndInit()
        {
            m_isInitializing = false;
            ++m_endInitCounter;
        }

        #endregion

        private bool m_isInitializing = true;
        private int m_beginInitCounter;
        private int m_endInitCounter;
    }
}

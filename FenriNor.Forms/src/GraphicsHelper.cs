/*
 * Measures text for layout in two ways. GDI DrawText wraps words inside a rectangle and returns
 * the resulting extent, and a managed line breaker splits text into LineBreak entries that fit a
 * width. MeasureText drives the breaker. It calls FitString once per line, starting each call at
 * the index where the previous line stopped, and stacks lines until the box height is used up. At
 * that point it either clips with an ellipsis, clips silently in single-line mode, or keeps adding
 * lines past the bottom. The GetScale methods report DpiX as a whole multiple of 96. Mono has no
 * GDI DrawText, so there the managed TextRenderer measures with the same wrapping and pads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FenriNor.Interop;
using System.Windows.Forms;

namespace FenriNor.Forms
{
    /// <summary>
    /// Provides basic measurements of strings assuming the use of the System Font.
    /// </summary>
    public static class GraphicsHelper
    {
        /// <summary>
        /// Reads DpiX from a graphics made over a 1x1 bitmap; the integer cast truncates, so 96 or
        /// 120 DPI give 1 and 192 DPI gives 2.
        /// </summary>
        public static int GetScale()
        {
            using (var bitmap = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format16bppRgb555))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    return (int) (graphics.DpiX/96);
                }
            }
        }

        /// <summary>
        /// Same truncated ratio, read from the control's own graphics, which is disposed before
        /// returning; the control must not be null.
        /// </summary>
        public static int GetScaleFast(Control control)
        {
            using (var graphics = control.CreateGraphics())
            {
                return (int)(graphics.DpiX / 96);
            }
        }

        public static int GetScaleFastest(Graphics gr)
        {
            return (int)(gr.DpiX / 96);
        }

        public static SizeF MeasureString(Graphics gr, Font font, string text)
        {
            return gr.MeasureString(text, font);
        }

        public static Size MeasureString(Control control, string text, Rectangle rectangle)
        {
            if (string.IsNullOrEmpty(text))
                return Size.Empty;
            if (control == null)
                throw new ArgumentNullException("control");
            if (IsMono)
                return MeasureStringManaged(control.Font, text, rectangle, control is TextBox);

            Size sz = Size.Empty;

            // The control's font becomes a GDI font handle that is selected into the window DC so
            // DrawText measures with it. The previous font is selected back before the DC is
            // released, and only then is the handle deleted, because a GDI object must not be
            // deleted while it is still selected.
            IntPtr hfont = control.Font.ToHfont();
            IntPtr hdc = WinApi.GetDC(control.Handle);
            using (var gr = Graphics.FromHdc(hdc))
            {
                IntPtr old_font = WinApi.SelectObject(hdc, hfont);
                // TextBox controls are measured as edit controls and get more vertical padding.
                sz = MeasureString(gr, text, rectangle, control is TextBox);
                WinApi.SelectObject(hdc, old_font);
            }
            WinApi.ReleaseDC(control.Handle, hdc);

            WinApi.DeleteObject(hfont);

            return sz;
        }

        public static Size MeasureString(Graphics gr, Font font, string text, Rectangle rectangle)
        {
            if (string.IsNullOrEmpty(text))
                return Size.Empty;
            if (font == null)
                throw new ArgumentNullException("font");
            if (IsMono)
                return MeasureStringManaged(font, text, rectangle, false);

            Size sz = Size.Empty;

            // Same sequence as the Control overload, but on the caller's Graphics: its HDC is
            // borrowed with GetHdc and must be returned with ReleaseHdc before that Graphics is
            // used again.
            IntPtr hfont = font.ToHfont();
            IntPtr hdc = gr.GetHdc();
            using (var graphics = Graphics.FromHdc(hdc))
            {
                IntPtr old_font = WinApi.SelectObject(hdc, hfont);
                sz = MeasureString(graphics, text, rectangle, false);
                WinApi.SelectObject(hdc, old_font);
            }
            gr.ReleaseHdc(hdc);

            WinApi.DeleteObject(hfont);

            return sz;
        }

        /// <summary>
        /// Asks DrawText to calculate the wrapped rectangle instead of drawing. rc starts as the
        /// given rectangle and is read back as the text's extent, and a fixed pad is then added to
        /// the height: 2 pixels normally and 6 for a TextBox, so a 100x26 extent becomes 100x28. A
        /// zero result throws InvalidOperationException carrying the system error text.
        /// </summary>
        private static Size MeasureString(Graphics gr, string text, Rectangle rectangle, bool textboxControl)
        {
            DrawTextFlags flags = DrawTextFlags.WordBreak | DrawTextFlags.CalculateRectangle;
            Point offset = new Point(0, 2);
            if (textboxControl)
            {
                flags |= DrawTextFlags.EditControl;
                offset.Y = 6;
            }

            WinApi.RECT rc = new WinApi.RECT(rectangle);
            IntPtr hdc = gr.GetHdc();
            int result = WinApi.DrawText(hdc, text, text.Length, ref rc, flags);
            gr.ReleaseHdc(hdc);
            if (result == 0)
                throw new InvalidOperationException("DrawText Failed: " + WinApi.GetErrorMessage());

            return new Size(rc.Right - rc.Left + offset.X, rc.Bottom - rc.Top + offset.Y);
        }

        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// The DrawText measure above in managed form, with the same word wrapping and pads.
        /// </summary>
        private static Size MeasureStringManaged(Font font, string text, Rectangle rectangle, bool textboxControl)
        {
            TextFormatFlags flags = TextFormatFlags.WordBreak;
            Point offset = new Point(0, 2);
            if (textboxControl)
            {
                flags |= TextFormatFlags.TextBoxControl;
                offset.Y = 6;
            }

            Size size = TextRenderer.MeasureText(text, font, rectangle.Size, flags);
            return new Size(size.Width + offset.X, size.Height + offset.Y);
        }

        #region FormatterServices Methods

        /// <summary>
        /// NoWrap keeps only the text before the first newline and limits the box to one line;
        /// AutoEllipsis ends the last fitting line with "..." when more text remains; FillText lets
        /// a line break inside a word to use the remaining width.
        /// </summary>
        [Flags]
        public enum MeasureTextFlags //can be extended to accomidate other textarea styles as needed
        {
            None = 0,
            NoWrap = 0x01,
            AutoEllipsis = 0x02,
            FillText = 4,
        }

        /// <summary>
        /// Lines holds each line in order, PreferredSize sums the line heights and tracks the
        /// widest kept line rounded up, and Clipped is set when text was dropped.
        /// </summary>
        public class MeasureTextResult
        {
            public bool Clipped;
            public Size PreferredSize = Size.Empty;
            public List<LineBreak> Lines = new List<LineBreak>();
        }

        /// <summary>
        /// One laid-out line: its text, the index in the normalized text where the next line
        /// starts, and its measured size.
        /// </summary>
        public class LineBreak
        {
            public string Text;
            public int Index;
            public SizeF Size;

            public float Width
            {
                get
                {
                    return Size.Width;
                }
                set
                {
                    Size.Width = value;
                }
            }
            public float Height
            {
                get
                {
                    return Size.Height;
                }
                set
                {
                    Size.Height = value;
                }
            }
        }

        public static SizeF MeasureStringEx(Graphics gr, Font font, int maxWidth, string text)
        {
            return MeasureString(gr, font, text);
        }

        /// <summary>
        /// Measures string without wrapping, or measures string while wrapping in given bounds. 
        /// </summary>
        /// <param name="text">Text to measue</param>
        /// <param name="font">Font</param>
        /// <param name="graphics">Graphics</param>
        /// <param name="bounds">Bounds to wrap string in, if this is specified.</param>
        /// <param name="flags">MeasureTextFlags flags</param>
        /// <returns></returns>
        public static MeasureTextResult MeasureText(string text, Font font, Graphics graphics, Size bounds, MeasureTextFlags flags)
        {
            // Empty text or a non-positive width yields a result with no lines and an empty size.
            MeasureTextResult result = new MeasureTextResult();
            if (string.IsNullOrEmpty(text) || bounds.Width <= 0)
                return result;

            bool autoEllipsis = (int)(flags & MeasureTextFlags.AutoEllipsis) > 0;
            bool noWrap = (int)(flags & MeasureTextFlags.NoWrap) > 0;
            bool fillText = (int)(flags & MeasureTextFlags.FillText) > 0;

            if (noWrap)
            {
                int n = text.IndexOf('\n');
                if (n != -1)
                    text = text.Substring(0, n);
            }

            text = StringHelper.Normalize(text);
            // The first line is measured before the loop; each pass then measures the following
            // line n and decides whether the current line bk may be kept.
            LineBreak bk = FitString(text, 0, bounds.Width, font, graphics, fillText);

            // In single-line mode the height shrinks to the first line's height, so any second
            // line fails the fit test below.
            if (noWrap)
                bounds.Height = (int)Math.Ceiling(bk.Height);

            while (bk.Index != text.Length)
            {
                LineBreak n = FitString(text, bk.Index, bounds.Width, font, graphics, fillText);
                // The fit test counts the lines already kept plus bk and n. With a 40-pixel box
                // and 15-pixel lines, the first pass tests 15+15+0=30 and keeps bk, and the second
                // tests 15+15+15=45 and fails.
                if (bk.Height + n.Height + result.PreferredSize.Height > bounds.Height) //doesnt fit now
                {
                    // The current line loses its last three characters to the ellipsis and is
                    // remeasured, so "Hello world" becomes "Hello wo..." and a line of three
                    // characters or fewer becomes just "...". After the break it is added as the
                    // final line.
                    if (autoEllipsis)
                    {
                        string str = bk.Text;
                        int si = str.Length > 3 ? str.Length - 3 : 0;
                        str = str.Substring(0, si) + "...";
                        bk.Width = graphics.MeasureString(str, font).Width;
                        bk.Text = str;
                        result.Clipped = true;
                        break;
                    }
                    if (noWrap)
                    {
                        result.Clipped = true;
                        break;
                    }
                }
                // Without either clipping flag a line is kept even when it overflows, so
                // PreferredSize.Height can exceed the bounds.
                result.Lines.Add(bk);
                result.PreferredSize.Width = Math.Max(result.PreferredSize.Width, (int)Math.Ceiling(bk.Width));
                result.PreferredSize.Height += (int)bk.Height;
                bk = n;
            }
            // The line in hand when the loop ends, either the last line of text or the ellipsis
            // line, is always added and its width and height counted.
            result.Lines.Add(bk);
            result.PreferredSize.Width = Math.Max(result.PreferredSize.Width, (int)Math.Ceiling(bk.Width));
            result.PreferredSize.Height += (int)bk.Height;

            return result;
        }

        /// <summary>
        /// Greedily takes whole words from startIndex while the text up to the next whitespace
        /// still fits the width, keeping the size of the longest fitting prefix. It stops at the
        /// end of the text or at a newline, and a newline is skipped so the next line starts after
        /// it. The returned Index is where the next line begins.
        /// </summary>
        public static LineBreak FitString(string text, int startIndex, float width, Font font, Graphics g, bool fillText)
        {
            LineBreak result = new LineBreak();
            int nextEndSpace = StringHelper.FindWhitespace(text, startIndex);
            if (nextEndSpace == -1)
                nextEndSpace = text.Length;
            int newIndex = startIndex;

            SizeF curSize = SizeF.Empty;
            //keep seeking whitespace 
            while (nextEndSpace != -1 && (curSize = GraphicsHelper.MeasureStringEx(g, font, (int)width, text.Substring(startIndex, nextEndSpace - startIndex))).Width <= width)
            {
                result.Size = curSize;
                if (nextEndSpace == text.Length)
                {
                    newIndex = nextEndSpace;
                    nextEndSpace = -1;
                    break;
                }
                else
                {
                    if (text[nextEndSpace] == '\n')
                    {
                        newIndex = nextEndSpace + 1;
                        nextEndSpace = -1;
                        break;
                    }

                    // The whitespace after a fitting word is consumed, so the next line does not
                    // begin with it.
                    newIndex = nextEndSpace + 1;
                    nextEndSpace = StringHelper.FindWhitespace(text, newIndex);
                    if (nextEndSpace == -1)//treat the remaining as last word
                    {
                        nextEndSpace = text.Length;
                    }
                }
            }

            // Fitting falls back to single characters when not even the first word fits, or when
            // FillText is set and a word that did not fit remains.
            if (newIndex == startIndex || (nextEndSpace != -1 && newIndex < text.Length && fillText))
            {
                if (nextEndSpace == -1)
                    throw new Exception("Somehow executing unreachable code while drawing text.");
                // Grows the line one character at a time from just past newIndex while the
                // measured prefix fits. The line ends after the last prefix that fit, or keeps one
                // character when none fits, and its width is capped at the box width.
                for (nextEndSpace = newIndex + 1; nextEndSpace <= text.Length && (curSize = GraphicsHelper.MeasureStringEx(g, font, (int)width, text.Substring(startIndex, nextEndSpace - startIndex))).Width <= width; nextEndSpace++)
                {
                    result.Size = curSize;
                }
                if (nextEndSpace > startIndex + 1)
                    nextEndSpace--;
                else
                    result.Size = curSize;
                result.Width = Math.Min(result.Width, width);

                string sub = text.Substring(startIndex, nextEndSpace - startIndex);
                result.Text = sub;//fit in bounds
                result.Index = nextEndSpace;
            }
            else
            {
                string sub = text.Substring(startIndex, newIndex - startIndex);
                result.Text = sub;
                result.Index = newIndex;
            }

            return result;
        }

        #endregion
    }
}

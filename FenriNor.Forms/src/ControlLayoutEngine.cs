/*
 * Places a control inside a parent's child list as markup is rendered, keeping a running position
 * in the render context. BeginLayout accepts only a Control whose target property is an IList; it
 * suspends the control's layout and moves it to the running location, adjusted by bm:Margin and
 * bm:Inline. EndLayout adds it to the list, applies bm:ZOrder, resumes layout and advances the
 * running location. It then applies bm:Margin and bm:Size and enlarges the enclosing context's
 * client size. The two calls must come in pairs, since only EndLayout resumes the layout that
 * BeginLayout suspends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace FenriNor.Forms
{
    internal class ControlLayoutEngine : ILayoutEngine
    {
        protected const String MARGIN_ATTRIBUTE_NAME = "bm:Margin";
        protected const String INLINE_ATTRIBUTE_NAME = "bm:Inline";
        protected const String FILL_ATTRIBUTE_NAME = "bm:Fill";
        protected const String AUTOSIZE_ATTRIBUTE_NAME = "bm:AutoSize";
        protected const String SIZE_ATTRIBUTE_NAME = "bm:Size";
        protected const String ZORDER_ATTRIBUTE_NAME = "bm:ZOrder";
        
        private static readonly Type IListType = typeof(IList);

        #region ILayoutEngine Members

        public void BeginLayout(Object target, RenderContext args, out Boolean handled)
        {
            handled = Reflector.Is(args.Property.Type, IListType) && target is Control;
            if (handled)
            {
                Control parent = (Control)target;
                parent.SuspendLayout();

                Dictionary<String, String> render = args.Extensions;
                if (render != null && render.Count > 0)
                {
                    String attribute = null;
                    Margin margin;
                    // A top margin pushes the running Y down before placement, so Y 40 with a top
                    // margin of 5 puts the control at Y 45.
                    if (render.TryGetValue(MARGIN_ATTRIBUTE_NAME, out attribute))
                    {
                        margin = Margin.Parse(attribute);
                        args.Location.Y += margin.Top;
                    }
                    else
                    {
                        margin = Margin.Empty;
                    }

                    if (render.TryGetValue(INLINE_ATTRIBUTE_NAME, out attribute) &&
                        attribute.Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        // Inline controls restart at the margin top and keep the running X, so
                        // they line up to the right of the previous control; all others start a
                        // new row at X 0.
                        args.Location.Y = margin.Top;
                    }
                    else
                    {
                        args.Location.X = 0;
                    }
                }
                else
                {
                    args.Location.X = 0;
                }

                parent.Location = args.Location;
            }
        }

        /// <summary>
        /// Assumes BeginLayout handled the same target: it casts without checking and expects
        /// args.Property.Value to be an IList.
        /// </summary>
        public void EndLayout(Object target, RenderContext args)
        {
            Control control = (Control)target;

            // Get the ZOrderMode, which denotes whether the control should be brought to the front of it's parent
            string attributeValue = null;
            Dictionary<String, String> render = args.Extensions;
            ZOrderMode mode = ZOrderMode.None;

            if (render != null && render.Count > 0 && render.TryGetValue(ZORDER_ATTRIBUTE_NAME, out attributeValue))
            {
                // Without the attribute the mode is None, so the control keeps the z-order
                // position that Add gave it.
                mode = Enum<ZOrderMode>.Parse(attributeValue);
            }


            IList children = (IList)args.Property.Value;
            try
            {
                children.Add(control);
                
                // Default mode is to decide by design. So to let the control design speak for itself
                if ((mode == ZOrderMode.Front) || (mode == ZOrderMode.ByDesign &&
                    (control.Dock == DockStyle.Top || control.Dock == DockStyle.Left || control.Dock == DockStyle.Fill)))
                {
                    control.BringToFront();
                }
            }
            catch (NotSupportedException exception)
            {
                // If NotSupportedException is throw from above
                throw new RenderException(
                    String.Format("Unable to add '{0}' to parent '{1}': {2}", control.Name, ((Control)args.Property.Instance).Name, exception.Message), exception);
            }
            finally
            {
                // In finally so the suspension from BeginLayout is undone even when Add fails; a
                // NotSupportedException from Add comes back as a RenderException naming both
                // controls.
                control.ResumeLayout();
            }

            // The running location never moves backwards: position (0,30) and a control ending at
            // right 200, bottom 50 give (200,50).
            args.Location.X = Math.Max(args.Location.X, control.Right);
            args.Location.Y = Math.Max(args.Location.Y, control.Bottom);

            Margin margin = Margin.Empty;
            if (render != null && render.Count > 0)
            {
                if (render.TryGetValue(MARGIN_ATTRIBUTE_NAME, out attributeValue))
                {
                    margin = Margin.Parse(attributeValue);
                    // The left margin shifts both the control and the running X; the top margin
                    // was already applied in BeginLayout.
                    control.Left += margin.Left;
                    args.Location.X += margin.Left;
                }

                if (render.TryGetValue(SIZE_ATTRIBUTE_NAME, out attributeValue))
                {
                    SizeMode sizeMode = Enum<SizeMode>.Parse(attributeValue);
                    if (sizeMode != SizeMode.Implicit)
                    {
                        Size size = ((Control)args.Property.Instance).ClientSize;
                        if (sizeMode == SizeMode.AutoWrapLabel)
                        {
                            if (control is Label)
                            {
                                Label lbl = control as Label;
                                // The parent's Tag holds the list of wrapping labels, so it must
                                // be null or already a List<Label>. The parent must also be a
                                // Panel for the resize handler.
                                if (lbl.Parent.Tag == null)
                                {
                                    lbl.Parent.Tag = new List<Label>();
                                }

                                ((List<Label>)lbl.Parent.Tag).Add(lbl);
                                lbl.Parent.Resize += new EventHandler(DynamicLable_Resize);

                            }
                            else
                            {
                                throw new NotSupportedException(
                                    "Attribute 'bm:Size' value 'AutoWrapLabel' is only supported for Label controls");
                            }
                        }
                        else if ((sizeMode & SizeMode.FillWidth) > 0)
                        {
                            // Stretches to the parent's right edge less the right margin: width
                            // 400, left 10 and right margin 10 give 380. The next control then
                            // starts a new row at X 0.
                            control.Width = size.Width - (control.Left + margin.Right);
                            args.Location.X = 0;
                        }
                        else if ((sizeMode & SizeMode.FitWidth) > 0)
                        {
                            // Fit uses the width accumulated in this context's client size rather
                            // than the parent's, and the next control follows to the right.
                            control.ClientSize = new Size(args.ClientSize.Width, control.ClientSize.Height);
                            args.Location.X = control.Right + margin.Right;
                        }

                        if ((sizeMode & SizeMode.FillHeight) > 0)
                        {
                            control.Height = size.Height - (control.Top + margin.Bottom);
                        }
                        else if ((sizeMode & SizeMode.FitHeight) > 0)
                        {
                            control.ClientSize = new Size(control.ClientSize.Width, args.ClientSize.Height);
                        }
                        // Overrides the Math.Max advance above, so the next row starts exactly
                        // below this control.
                        args.Location.Y = control.Bottom;
                    }
                }
            }

            args.Location.Y += margin.Bottom;

            if (args.Parent != null)
            {
                RenderContext parent = args.Parent;
                // The enclosing context grows to include this control plus its right and bottom
                // margins.
                parent.ClientSize.Width = Math.Max(parent.ClientSize.Width, control.Right + margin.Right);
                parent.ClientSize.Height = Math.Max(parent.ClientSize.Height, control.Bottom + margin.Bottom);
            }
        }

        /// <summary>
        /// Re-measures every registered label at the panel's new width. Switching AutoSize off and
        /// on with a maximum width of the panel width minus the label's left edge, and height 0 for
        /// no limit, makes each label wrap again; a panel of 300 and a left of 20 wrap at 280.
        /// </summary>
        void DynamicLable_Resize(Object sender, EventArgs e)
        {
            Panel pnl = sender as Panel;
            if (pnl != null && pnl.Tag != null)
            {
                List<Label> list = (pnl.Tag as List<Label>);
                pnl.SuspendLayout();
                //  Re-evaluate all the labels.
                foreach (Label lbl in list)
                {
                    lbl.AutoSize = false;
                    lbl.MaximumSize = new Size(pnl.ClientSize.Width - lbl.Left, 0);
                    lbl.AutoSize = true;
                }
                pnl.ResumeLayout();
            }
        }
        #endregion
    }
}

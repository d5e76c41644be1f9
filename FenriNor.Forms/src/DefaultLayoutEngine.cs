/*
 * Fallback layout engine that claims every target and, once the target is built, assigns it as the
 * value of the context's current property.
 */
using System;
using System.Windows.Forms;

namespace FenriNor.Forms
{
    internal class DefaultLayoutEngine : ILayoutEngine
    {
        #region ILayoutEngine Members

        public void BeginLayout(Object target, RenderContext args, out Boolean handled)
        {
            handled = true;
        }

        public void EndLayout(Object target, RenderContext args)
        {
            args.Property.Value = target;
        }

        #endregion
    }
}

/*
 * Parses a style value into a Guid and always claims it; malformed text throws.
 */
using System;

namespace FenriNor.Forms
{
    public class GuidParser : IValueParser
    {
        public object Parse(Type type, string value, RenderContext context, ref bool handled)
        {
            handled = true;
            return new Guid(value);
        }
    }
}

/*
 * Maps a format name to a DateTimeFormatInfo or a NumberFormatInfo: a leading dollar sign selects
 * the invariant culture, and the bare name selects the current culture.
 */
using System;
using System.Globalization;

namespace FenriNor.Forms
{
    public class FormatInfoParser : IValueParser
    {
			
        public object Parse(Type type, string value, RenderContext context, ref bool handled)
        {
            handled = true;
            // The match is exact and case-sensitive. Any other text, including null, throws
            // FormatException after handled has already been set.
            switch (value)
            {
                case "$DateTime":
                    return DateTimeFormatInfo.InvariantInfo;

                case "$Number":
                    return NumberFormatInfo.InvariantInfo;

                case "DateTime":
                    return DateTimeFormatInfo.CurrentInfo;

                case "Number":
                    return NumberFormatInfo.CurrentInfo;
            }

            throw new FormatException("Invalid FormatInfo value.");
        }
    }
}

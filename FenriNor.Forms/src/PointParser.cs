/*
 * Parses point text made of one or two comma-separated integers into a Point.
 */
using System;
using System.Drawing;

namespace FenriNor.Forms
{
    public class PointParser : IValueParser
    {
        public object Parse(Type type, string value, RenderContext context, ref bool handled)
        {
            // parse value
            if (value != null && value.Length > 0)
            {
                // Reference prefixes return null without setting handled, leaving the value for a
                // parser that understands references.
                switch (value[0])
                {
                    case '$': // FenriNor/FenriNor.Core TypeConverters and TypeParsers don't currently support resource references, so throw exception if not handled
                    case '!':
                    case '^':
                        return null;
                    default:
                        handled = true;
                        // Spaces are removed first, so "10, 20" gives (10,20) and a single "5"
                        // gives (5,5). Three or more parts throw, and non-numbers throw
                        // FormatException from int.Parse.
                        string[] values = value.Replace(" ", null).Split(',');

                        switch (values.Length)
                        {
                            case 1: // x and y
                                return new Point(int.Parse(values[0]), int.Parse(values[0]));

                            case 2: // x,y
                                return new Point(int.Parse(values[0]), int.Parse(values[1]));

                            default:
                                throw new ArgumentException(string.Format("Unable to parse Point value '{0}'.", value), "value");
                        }
                }
            }
            // Null or empty text returns null with handled left unchanged.
            return null;

        }
    }
}

/*
 * Turns a style value into a Font and caches each parsed font under its space-free text, so equal
 * values share one Font instance. A leading '$' looks up a system font by name, and a leading '!'
 * or '^' is left to other parsers. Anything else is read as comma-separated name, size, unit and
 * style. Null or empty text is claimed and yields no font.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace FenriNor.Forms
{
    public class FontParser : IValueParser
    {
        public object Parse(Type type, string value, RenderContext context, ref bool handled)
        {
            if (value != null)
            {
                // All spaces are removed before the text is used as the cache key, so "Tahoma, 9"
                // and "Tahoma,9" hit the same entry; fields are read from the original text, trimmed.
                string text = value;
                value = value.Replace(" ", "");
                if (value.Length > 0)
                {
                    Font font = null;

                    switch (value[0])
                    {
                        case '$':

                            string systemFontName = value.Substring(1);

                            font = SystemFonts.GetFontByName(systemFontName);

                            if (font == null)
                                return null;

                            handled = true;

                            break;
                        case '!':
                        case '^':
                            // These prefixes return null and leave handled as it was.
                            return null;
                        default:
                            handled = true;

                            if (!s_fontCache.TryGetValue(value, out font))
                            {
                                var values = text.Split(',');
                                for (int i = 0; i < values.Length; i++)
                                    values[i] = values[i].Trim();
                                switch (values.Length)
                                {
                                    case 2:
                                        // "Tahoma,9" gives a regular Tahoma of 9 points.
                                        s_fontCache[value] = font = new Font(values[0], float.Parse(values[1], CultureInfo.InvariantCulture));
                                        break;
                                    case 3:
                                        s_fontCache[value] = font = new Font(values[0], float.Parse(values[1], CultureInfo.InvariantCulture), Enum<GraphicsUnit>.Parse(values[2]));
                                        break;
                                    case 4:
                                        // The unit comes third and the style fourth, so
                                        // "Tahoma,9,Point,Bold" makes a bold 9 point Tahoma.
                                        s_fontCache[value] = font = new Font(values[0], float.Parse(values[1], CultureInfo.InvariantCulture), Enum<FontStyle>.Parse(values[3]), Enum<GraphicsUnit>.Parse(values[2]));
                                        break;
                                    default:
                                        // Any other field count throws; a bad size also throws
                                        // from float.Parse.
                                        throw new ArgumentException(string.Format("Unable to parse font value '{0}'.", value), "value");
                                }
                            }

                            break;
                    }

                    return font;
                }
            }

            handled = true;
            return null;
        }

        private static readonly Dictionary<string, Font> s_fontCache = new Dictionary<string, Font>();
    }    
}

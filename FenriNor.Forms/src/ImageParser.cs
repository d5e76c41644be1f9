/*
 * Turns an image reference from markup into an Image, chosen by its first character. '#' loads an
 * embedded resource, and '!', '$' and '^' are declined by returning null with handled left unset.
 * Anything else is read from a file relative to the application startup path, after a leading '@'
 * is stripped. Loaded images go into a static cache shared by all instances and are returned as
 * the same object on later requests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace FenriNor.Forms
{
    public class ImageParser : IValueParser
    {
        private static readonly Dictionary<string, Image> s_imageCache = new Dictionary<string, Image>();

        /// <summary>
        /// A null or empty value throws ArgumentNullException.
        /// </summary>
        public Object Parse(Type type, String value, RenderContext context, ref Boolean handled)
        {
            if (value != null && value.Length > 0)
            {
                Image image = null;

                switch (value[0])
                {
                    case '#' /* Embedded image resource */:
                        if (!s_imageCache.TryGetValue(value, out image))
                        {
                            String canonicalName;
                            String manifestName = TypeParser.GetResourceName(value, context, out canonicalName);
                            s_imageCache[value] = image = new Bitmap(Reflector.GetEmbeddedResource(manifestName, canonicalName));
                        }
                        handled = true;
                        return image;

                    case '!' /* Core endpoint call */:
                    case '$' /* Numeric constant */:
                    case '^' /* Format string */:
                        // Denotes non-image URIs
                        return null;

                    case '@' /* Relative pathname */:
                        value = value.Substring(1);
                        break;
                    case '"' /* Absolute pathname (quoted to account for any spaces, etc) */:
                        value = value.Trim('"');
                        break;
                }

                // The cache key is the combined path, so "@logo.png" and "logo.png" share one
                // entry; a rooted path stays as it is under Path.Combine.
                value = Path.Combine(Reflector.GetApplicationStartupPath(), value);
                if (!s_imageCache.TryGetValue(value, out image))
                {
                    s_imageCache[value] = image = new Bitmap(value);
                }
                handled = true;
                return image;
            }
            throw new ArgumentNullException("value");
        }
    }
}

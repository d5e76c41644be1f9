/*
 * Stands in for the platform's escaped string lookup (Brareza.NS.Utilities.BrarezaResourceManager):
 * a string made safe for where the page writes it.
 */
using Brareza.Common;

namespace Brareza.NS.Utilities
{
    public partial class BrarezaResourceManager
    {
        public string GetString(string key, EscapeFor escapeFor)
        {
            return Escaping.Escape(GetString(key), escapeFor);
        }
    }
}

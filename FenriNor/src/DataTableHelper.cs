/*
 * Escapes text so it matches literally inside a quoted LIKE pattern of a DataColumn expression or
 * DataView.RowFilter.
 */
using System.Text;

namespace FenriNor
{
    public class DataTableHelper
    {
        /// <summary>
        /// Null or empty input is returned unchanged. For example, "50%['x']" becomes
        /// "50[%][[]''x''[]]".
        /// </summary>
        public static string EscapeLikeValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder sb = new StringBuilder();
            foreach (char character in value)
            {
                sb.Append(EncodeCharacterForLike(character));
            }
            return sb.ToString();
        }

        private static string EncodeCharacterForLike(char character)
        {
            // Brackets and the * and % wildcards are wrapped in brackets so they match literally;
            // a single quote is doubled so it stays inside the quoted literal.
            if (character == '[')
                return "[[]";
            if (character == ']')
                return "[]]";
            if (character == '*')
                return "[*]";
            if (character == '%')
                return "[%]";
            if (character == '\'')
                return "''";

            return character.ToString();
        }
    }
}

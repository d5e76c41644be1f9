/*
 * Parses GUID text without throwing, screening it with a regular expression before the Guid
 * constructor runs.
 */
using System;
using System.Text.RegularExpressions;

namespace ValmeVel.Barcode.Base.Utilities
{
    public static class GuidHelper
    {
        public static bool TryParse(string input, out Guid result)
        {
            // The pattern accepts 32 hex digits, the hyphenated 8-4-4-4-12 form with optional
            // braces or parentheses, or the braced hex list form.
            if (string.IsNullOrEmpty(input) ||
                !Regex.IsMatch(input,
                    "^[A-Fa-f0-9]{32}$|^({|\\()?[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}(}|\\))?$|^({)?[0xA-Fa-f0-9]{3,10}(, {0,1}[0xA-Fa-f0-9]{3,6}){2}, {0,1}({)([0xA-Fa-f0-9]{3,4}, {0,1}){7}[0xA-Fa-f0-9]{3,4}(}})$"))
            {
                result = Guid.Empty;
                return false;
            }

            try
            {
                // Catches text that passes the pattern but that Guid still rejects, such as an
                // opening brace closed by a parenthesis.
                result = new Guid(input);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                result = Guid.Empty;
                return false;
            }
            return true;
        }
    }
}

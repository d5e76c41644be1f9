/*
 * Static string utilities: dropping characters XML cannot hold, collapsing whitespace runs,
 * finding the next space or newline, and dumping an exception's public properties as text.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections.Generic;

namespace FenriNor
{
    public class StringHelper
    {
        public static string ToSafeString(string value)
        {
            if (value == null)
            {
                return String.Empty;
            }
            int length = value.Length;
            StringBuilder result = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                char currentCharacter = value[i];
                if (IsValidXmlCharacter(currentCharacter))
                {
                    result.Append(currentCharacter);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Tests one UTF-16 code unit at a time. Surrogate halves fall inside the accepted range,
        /// so a pair for a supplementary character survives. 0xFFFE, 0xFFFF and control characters
        /// below 0x20 other than tab, LF and CR are rejected.
        /// </summary>
        public static bool IsValidXmlCharacter(char character)
        {
            // based on the XML specification...
            // http://www.w3.org/TR/REC-xml/#NT-Char
            // By definition, the following characters are those allowed in XML documents
            if (character == 0x9 /* == '\t' == 9   */ ||
                character == 0xA /* == '\n' == 10  */ ||
                character == 0xD /* == '\r' == 13  */ ||
                (character >= 0x20 && character <= 0xFFFD))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each run of tab, LF, CR or space becomes a single space, with no trimming: "a \r\n\tb  "
        /// becomes "a b ". Null or empty input gives an empty string.
        /// </summary>
        public static string Normalize(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            int length = value.Length;
            StringBuilder normalized = new StringBuilder(length);
            bool space = false; // collapse whitespace sequences

            for (int i = 0; i < length; i++)
            {
                char c = value[i];
                switch (c)
                {
                    case '\t':	// HT
                    case '\n':  // LF
                    case '\r':	// CR
                    case ' ':	// Space
                        {
                            if (space)
                            {
                                // Currently in whitespace sequence, skip...
                                continue;
                            }
                            else
                            {
                                // Beginning a new whitespace sequence
                                space = true;

                                // Normalize whitespace
                                normalized.Append(' ');

                                // Done
                                continue;
                            }
                        }
                    default:
                        {
                            // Ending a whitespace sequence?
                            space = false;

                            normalized.Append(c);
                        }
                        break;
                }
            }
            return normalized.ToString();
        }

        /// <summary>
        /// Returns the index of the first space or LF at or after startIndex; tab and CR are not
        /// matched. Null input, a negative start, a start past the end or no match all give -1.
        /// </summary>
        public static int FindWhitespace(string value, int startIndex)
        {
            if (value != null && startIndex >= 0)
            {
                int length = value.Length;

                for (int i = startIndex; i < length; i++)
                {
                    char c = value[i];
                    if (c == '\n' || c == ' ')
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Reads every public property through reflection and writes one "Name = value" line each,
        /// joined by LF; a null value prints as empty. A getter that throws surfaces as
        /// TargetInvocationException.
        /// </summary>
        public static string ConvertExceptionToString(Exception exception)
        {
            PropertyInfo[] properties = exception.GetType().GetProperties();

            List<string> exPropList = new List<string>();

            foreach (PropertyInfo prop in properties)
            {
                object propValue = prop.GetValue(exception, null);
                exPropList.Add(String.Format("{0} = {1}", prop.Name, propValue != null ? propValue.ToString() : String.Empty));
            }

            return String.Join("\n", exPropList.ToArray());
        }
    }
}

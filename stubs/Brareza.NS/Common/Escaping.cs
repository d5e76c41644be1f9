/*
 * Stands in for the platform's text escaping (Brareza.Common.Escaping): text made safe for HTML,
 * for a JavaScript string literal (single- or double-quoted) or for a SQL string literal.
 */
using System.Net;
using System.Text;

namespace Brareza.Common
{
    public enum EscapeFor
    {
        Html,
        JavaScript,
        EcmaScript,
        EcmaScriptDoubleQuote,
        Sql
    }

    public static class Escaping
    {
        /// <summary>
        /// Escapes for HTML.
        /// </summary>
        public static string Escape(string value)
        {
            return Escape(value, EscapeFor.Html);
        }

        public static string Escape(this string value, EscapeFor escapeFor)
        {
            if (value == null)
                return null;
            switch (escapeFor)
            {
                case EscapeFor.JavaScript:
                case EscapeFor.EcmaScript:
                case EscapeFor.EcmaScriptDoubleQuote:
                    return EscapeJavaScript(value);
                case EscapeFor.Sql:
                    return value.Replace("'", "''");
                default:
                    return WebUtility.HtmlEncode(value);
            }
        }

        private static string EscapeJavaScript(string value)
        {
            var escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"')
                    escaped.Append('\\').Append(c);
                else if (c < ' ' || c == '<' || c == '>' || c == '&')
                    escaped.AppendFormat("\\u{0:x4}", (int)c);
                else
                    escaped.Append(c);
            }
            return escaped.ToString();
        }
    }
}

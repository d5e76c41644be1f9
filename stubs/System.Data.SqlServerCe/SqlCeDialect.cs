/*
 * Part of the SQL Server Compact stand-in: turns the Transact-SQL that the client's statements are
 * written in into SQLite's dialect, so the given SQL runs unchanged. GETDATE() becomes the local
 * time, SELECT TOP(n) a LIMIT n at the end of that query, the 0x0 literal the all-zero GUID (other
 * 0x literals become blobs), DELETE and INSERT get the FROM and INTO that Transact-SQL lets out,
 * and nested joins (A JOIN B JOIN C ON x ON y) get the brackets that SQLite needs around
 * (B JOIN C ON x). A bare name in ORDER BY that is a qualified column of the select list (T.X,
 * ORDER BY X) is qualified the same way, as Transact-SQL takes the select list's column where
 * SQLite finds the name ambiguous. String literals and bracketed names are left as they are.
 * NEWID(), as in a column's DEFAULT (NEWID()), is a function of every connection: a new GUID in
 * the lower-case text form the stand-in stores GUIDs in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [SqliteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class SqlCeNewId : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return Guid.NewGuid().ToString();
        }
    }

    internal static class SqlCeDialect
    {
        private const string EmptyGuid = "'00000000-0000-0000-0000-000000000000'";

        private enum Kind { Word, Name, Text, Number, Hex, Parameter, Symbol }

        private struct Token
        {
            public Kind Kind;
            public int Start;
            public int Length;
            public string Text;
        }

        private static readonly HashSet<string> ClauseWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "ON", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "LIMIT", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "SET", "VALUES" };

        public static string Translate(string sql)
        {
            List<Token> tokens = Tokenize(sql);
            // Edits are kept as (position, length removed, text inserted) and applied from the end.
            List<KeyValuePair<int, KeyValuePair<int, string>>> edits = new List<KeyValuePair<int, KeyValuePair<int, string>>>();
            Action<int, int, string> edit = (start, length, text) =>
                edits.Add(new KeyValuePair<int, KeyValuePair<int, string>>(start, new KeyValuePair<int, string>(length, text)));

            for (int i = 0; i < tokens.Count; i++)
            {
                Token token = tokens[i];
                bool statementStart = i == 0 || tokens[i - 1].Text == ";";
                if (token.Kind == Kind.Word && Is(token, "GETDATE") && IsText(tokens, i + 1, "(") && IsText(tokens, i + 2, ")"))
                {
                    edit(token.Start, tokens[i + 2].Start + 1 - token.Start, "datetime('now','localtime')");
                }
                else if (token.Kind == Kind.Hex)
                {
                    string digits = token.Text.Substring(2);
                    edit(token.Start, token.Length, digits.Trim('0').Length == 0 ? EmptyGuid
                        : "X'" + (digits.Length % 2 == 1 ? "0" : "") + digits + "'");
                }
                else if (token.Kind == Kind.Word && Is(token, "SELECT"))
                {
                    QualifyOrderBy(sql, tokens, i, edit);
                    int top = i + 1;
                    if (top < tokens.Count && (Is(tokens[top], "DISTINCT") || Is(tokens[top], "ALL")))
                        top++;
                    if (top < tokens.Count && Is(tokens[top], "TOP"))
                    {
                        bool bracketed = IsText(tokens, top + 1, "(");
                        int number = bracketed ? top + 2 : top + 1;
                        int last = bracketed ? top + 3 : number;
                        if (number < tokens.Count && tokens[number].Kind == Kind.Number && (!bracketed || IsText(tokens, last, ")")))
                        {
                            edit(tokens[top].Start, tokens[last].Start + tokens[last].Length - tokens[top].Start, "");
                            edit(QueryEnd(sql, tokens, i), 0, " LIMIT " + tokens[number].Text);
                        }
                    }
                }
                else if (statementStart && token.Kind == Kind.Word && Is(token, "DELETE") && i + 1 < tokens.Count && !Is(tokens[i + 1], "FROM"))
                {
                    edit(tokens[i + 1].Start, 0, "FROM ");
                }
                else if (statementStart && token.Kind == Kind.Word && Is(token, "INSERT") && i + 1 < tokens.Count && !Is(tokens[i + 1], "INTO"))
                {
                    edit(tokens[i + 1].Start, 0, "INTO ");
                }
                else if (token.Kind == Kind.Word && Is(token, "FROM"))
                {
                    BracketNestedJoins(tokens, i + 1, edit);
                }
            }

            if (edits.Count == 0)
                return sql;
            // Applied from the last position back; edits at one position keep the order they were made in.
            StringBuilder result = new StringBuilder(sql);
            foreach (KeyValuePair<int, KeyValuePair<int, string>> e in edits.Select((e, n) => new { e, n })
                .OrderByDescending(x => x.e.Key).ThenByDescending(x => x.n).Select(x => x.e))
                result.Remove(e.Key, e.Value.Key).Insert(e.Key, e.Value.Value);
            return result.ToString();
        }

        private static void QualifyOrderBy(string sql, List<Token> tokens, int select, Action<int, int, string> edit)
        {
            Dictionary<string, string> columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int end = QueryEnd(sql, tokens, select);
            int depth = 0, item = select + 1;
            bool list = true;
            for (int i = select + 1; i < tokens.Count && tokens[i].Start < end; i++)
            {
                if (tokens[i].Text == "(") depth++;
                else if (tokens[i].Text == ")") depth--;
                // The ORDER BY of a compound query belongs to the whole of it.
                if (depth == 0 && (IsWord(tokens, i, "UNION") || IsWord(tokens, i, "EXCEPT") || IsWord(tokens, i, "INTERSECT")))
                    return;
                bool from = depth == 0 && IsWord(tokens, i, "FROM");
                if (list && depth == 0 && (from || IsText(tokens, i, ",")))
                {
                    list = !from;
                    // An item of the form T.X without an alias gives X the text T.X.
                    if (i - item == 3 && IsText(tokens, item + 1, ".") && tokens[item + 2].Kind != Kind.Symbol)
                        columns[tokens[item + 2].Text.Trim('[', ']', '"')] = tokens[item].Text + "." + tokens[item + 2].Text;
                    item = i + 1;
                }
                if (depth == 0 && IsWord(tokens, i, "ORDER") && IsWord(tokens, i + 1, "BY"))
                {
                    for (int k = i + 2; k < tokens.Count && tokens[k].Start < end && !IsWord(tokens, k, "LIMIT"); k++)
                    {
                        string column;
                        bool single = (IsText(tokens, k - 1, ",") || IsWord(tokens, k - 1, "BY")) && tokens[k].Kind != Kind.Symbol
                            && (k + 1 >= tokens.Count || !IsText(tokens, k + 1, "."));
                        if (single && columns.TryGetValue(tokens[k].Text.Trim('[', ']', '"'), out column))
                            edit(tokens[k].Start, tokens[k].Length, column);
                    }
                    return;
                }
            }
        }

        // FROM t [JOIN rhs ON c]...: where the right-hand side of a join is itself a chain of
        // joins, closed by the ON that follows it, that chain is bracketed.
        private static void BracketNestedJoins(List<Token> tokens, int index, Action<int, int, string> edit)
        {
            List<KeyValuePair<int, int>> brackets = new List<KeyValuePair<int, int>>();
            int i = SkipTable(tokens, index);
            int next;
            while (i > 0 && IsJoin(tokens, i, out next))
            {
                bool nested;
                int on = JoinRight(tokens, next, brackets, out nested);
                if (on < 0 || !IsWord(tokens, on, "ON"))
                    return;
                if (nested)
                    brackets.Add(new KeyValuePair<int, int>(next, on));
                i = SkipCondition(tokens, on + 1);
            }
            foreach (KeyValuePair<int, int> bracket in brackets)
            {
                edit(tokens[bracket.Key].Start, 0, "(");
                edit(tokens[bracket.Value].Start, 0, ") ");
            }
        }

        private static int JoinRight(List<Token> tokens, int index, List<KeyValuePair<int, int>> brackets, out bool nested)
        {
            nested = false;
            int i = SkipTable(tokens, index);
            int next;
            while (i > 0 && IsJoin(tokens, i, out next))
            {
                bool inner;
                int on = JoinRight(tokens, next, brackets, out inner);
                if (on < 0 || !IsWord(tokens, on, "ON"))
                    return -1;
                if (inner)
                    brackets.Add(new KeyValuePair<int, int>(next, on));
                i = SkipCondition(tokens, on + 1);
                nested = true;
            }
            return i;
        }

        // A table name (dotted, bracketed) or a bracketed subquery, with an optional alias.
        private static int SkipTable(List<Token> tokens, int i)
        {
            if (IsText(tokens, i, "("))
                i = SkipGroup(tokens, i);
            else if (i < tokens.Count && (tokens[i].Kind == Kind.Name || tokens[i].Kind == Kind.Word))
            {
                i++;
                while (IsText(tokens, i, ".") && i + 1 < tokens.Count)
                    i += 2;
            }
            else
                return -1;
            if (IsWord(tokens, i, "AS"))
                i++;
            if (i < tokens.Count && (tokens[i].Kind == Kind.Name || (tokens[i].Kind == Kind.Word && !ClauseWords.Contains(tokens[i].Text))))
                i++;
            return i;
        }

        private static int SkipCondition(List<Token> tokens, int i)
        {
            int next;
            while (i < tokens.Count && !IsText(tokens, i, ")") && !IsText(tokens, i, ";") && !IsJoin(tokens, i, out next)
                && !(tokens[i].Kind == Kind.Word && ClauseWords.Contains(tokens[i].Text) && !IsFunction(tokens, i)))
            {
                i = IsText(tokens, i, "(") ? SkipGroup(tokens, i) : i + 1;
            }
            return i;
        }

        private static int SkipGroup(List<Token> tokens, int i)
        {
            int depth = 0;
            do
            {
                if (tokens[i].Text == "(") depth++;
                else if (tokens[i].Text == ")") depth--;
                i++;
            }
            while (depth > 0 && i < tokens.Count);
            return i;
        }

        // [INNER | CROSS | LEFT/RIGHT/FULL [OUTER]] JOIN; next is the token after JOIN.
        private static bool IsJoin(List<Token> tokens, int i, out int next)
        {
            next = -1;
            if (IsWord(tokens, i, "INNER") || IsWord(tokens, i, "CROSS"))
                i++;
            else if (IsWord(tokens, i, "LEFT") || IsWord(tokens, i, "RIGHT") || IsWord(tokens, i, "FULL"))
            {
                i++;
                if (IsWord(tokens, i, "OUTER"))
                    i++;
            }
            if (!IsWord(tokens, i, "JOIN"))
                return false;
            next = i + 1;
            return true;
        }

        private static bool IsFunction(List<Token> tokens, int i)
        {
            return IsText(tokens, i + 1, "(");
        }

        // The end of the query that starts at the SELECT: the bracket closing it, a ';' or the end.
        private static int QueryEnd(string sql, List<Token> tokens, int select)
        {
            int depth = 0;
            for (int i = select; i < tokens.Count; i++)
            {
                if (tokens[i].Text == "(") depth++;
                else if (tokens[i].Text == ")" && depth-- == 0) return tokens[i].Start;
                else if (tokens[i].Text == ";" && depth == 0) return tokens[i].Start;
            }
            Token last = tokens[tokens.Count - 1];
            return last.Start + last.Length;
        }

        private static bool Is(Token token, string word)
        {
            return token.Kind == Kind.Word && string.Equals(token.Text, word, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsWord(List<Token> tokens, int i, string word)
        {
            return i >= 0 && i < tokens.Count && Is(tokens[i], word);
        }

        private static bool IsText(List<Token> tokens, int i, string text)
        {
            return i >= 0 && i < tokens.Count && tokens[i].Kind == Kind.Symbol && tokens[i].Text == text;
        }

        private static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                Kind kind;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                    continue;
                }
                if (c == '\'' || c == '[' || c == '"')
                {
                    // Quotes are escaped by doubling them; brackets by doubling the closing one.
                    char close = c == '[' ? ']' : c;
                    i++;
                    while (i < sql.Length && (sql[i] != close || (i + 1 < sql.Length && sql[i + 1] == close && i++ >= 0)))
                        i++;
                    i++;
                    kind = c == '\'' ? Kind.Text : Kind.Name;
                }
                else if (c == '0' && i + 1 < sql.Length && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < sql.Length && Uri.IsHexDigit(sql[i])) i++;
                    kind = Kind.Hex;
                }
                else if (char.IsDigit(c))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    kind = Kind.Number;
                }
                else if (char.IsLetter(c) || c == '_' || c == '#' || ((c == '@' || c == ':' || c == '$') && i + 1 < sql.Length && (char.IsLetterOrDigit(sql[i + 1]) || sql[i + 1] == '_')))
                {
                    i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '#')) i++;
                    kind = char.IsLetter(c) || c == '_' || c == '#' ? Kind.Word : Kind.Parameter;
                }
                else
                {
                    i++;
                    kind = Kind.Symbol;
                }
                i = Math.Min(i, sql.Length);
                tokens.Add(new Token { Kind = kind, Start = start, Length = i - start, Text = sql.Substring(start, i - start) });
            }
            return tokens;
        }
    }
}

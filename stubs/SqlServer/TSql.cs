// Stand-in for SQL Server: translates the T-SQL this project sends into SQLite, token by token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class TSql
    {
        public static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "WITH", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "EXEC", "EXECUTE", "CREATE",
        };

        private static readonly HashSet<string> SetOps = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "UNION", "ALL", "EXCEPT", "INTERSECT" };

        private static readonly HashSet<string> ListEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "FROM", "INTO", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", ")",
        };

        private static readonly HashSet<string> StringFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "LTRIM", "STR", "CONCAT", "REPLACE",
        };

        private static readonly Regex GuidLiteral = new Regex(@"^'[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}'$");

        private static readonly Regex DateLiteral = new Regex(@"^'(\d{8}|\d{4}-\d\d-\d\d( \d\d:\d\d(:\d\d(\.\d+)?)?)?)'$");

        public static bool Is(string token, string word) => string.Equals(token, word, StringComparison.OrdinalIgnoreCase);

        public static string Name(string token) => token.Trim('[', ']', '"');

        private static bool IsIdentifier(string token) => token.Length > 0 && (char.IsLetter(token[0]) || token[0] == '_' || token[0] == '[' || token[0] == '"');

        public static List<string> Tokens(string s)
        {
            var t = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int j = i + 1;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && j < s.Length && s[j] == '-')
                {
                    while (j < s.Length && s[j] != '\n')
                        j++;
                    i = j;
                    continue;
                }
                if (c == '/' && j < s.Length && s[j] == '*')
                {
                    j = s.IndexOf("*/", j, StringComparison.Ordinal);
                    i = j < 0 ? s.Length : j + 2;
                    continue;
                }
                if ((c == 'N' || c == 'n') && j < s.Length && s[j] == '\'')
                {
                    c = s[++i];
                    j++;
                }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char end = c == '[' ? ']' : c;
                    while (j < s.Length && (s[j] != end || (j + 1 < s.Length && s[j + 1] == end && ++j > 0)))
                        j++;
                    j++;
                }
                else if (char.IsDigit(c))
                {
                    while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.'))
                        j++;
                }
                else if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '#' || s[j] == '@'))
                        j++;
                }
                else if (j < s.Length && (s.Substring(i, 2) is "<=" or ">=" or "<>" or "!=" or "||"))
                {
                    j++;
                }
                t.Add(s.Substring(i, Math.Min(j, s.Length) - i));
                i = j;
            }
            return t;
        }

        public static int Close(List<string> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i] == "(")
                    depth++;
                else if (t[i] == ")" && --depth == 0)
                    return i;
            }
            throw new FormatException("Unbalanced parentheses: " + string.Join(" ", t));
        }

        /// <summary>Splits t[from..to) on commas that are not inside parentheses.</summary>
        public static List<List<string>> Commas(List<string> t, int from, int to)
        {
            var res = new List<List<string>> { new List<string>() };
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i] == "(")
                    depth++;
                else if (t[i] == ")")
                    depth--;
                if (t[i] == "," && depth == 0)
                    res.Add(new List<string>());
                else
                    res[res.Count - 1].Add(t[i]);
            }
            return res;
        }

        /// <summary>
        /// Splits a batch into statements: at ';' and where T-SQL starts a new statement without one
        /// (DECLARE, SET, EXEC, a second top-level SELECT, WITH, ...).
        /// </summary>
        public static List<List<string>> Statements(List<string> t)
        {
            var res = new List<List<string>>();
            var cur = new List<string>();
            int depth = 0, selects = 0, sets = 0;
            bool values = false;
            for (int i = 0; i < t.Count; i++)
            {
                string x = t[i];
                if (depth == 0 && cur.Count > 0 && (x == ";" || Starts(cur, x, i + 1 < t.Count ? t[i + 1] : "", selects, sets, values)))
                {
                    res.Add(cur);
                    cur = new List<string>();
                    selects = sets = 0;
                    values = false;
                }
                if (x == ";")
                    continue;
                if (depth == 0)
                {
                    selects += Is(x, "SELECT") ? 1 : 0;
                    sets += Is(x, "SET") ? 1 : 0;
                    values |= Is(x, "VALUES");
                }
                depth += x == "(" ? 1 : x == ")" ? -1 : 0;
                cur.Add(x);
            }
            if (cur.Count > 0)
                res.Add(cur);
            return res;
        }

        private static bool Starts(List<string> cur, string x, string next, int selects, int sets, bool values)
        {
            if (!Starters.Contains(x))
                return false;
            string first = cur[0].ToUpperInvariant();
            if (Is(x, "SELECT"))
                return !SetOps.Contains(cur[cur.Count - 1]) && (selects > 0 || !(first is "INSERT" or "WITH" or "CREATE") || values);
            if (Is(x, "SET"))
                return first != "UPDATE" || sets > 0;
            if (Is(x, "WITH"))
                return next != "(";
            return true;
        }

        /// <summary>Translates one statement's tokens from T-SQL to SQLite.</summary>
        public static List<string> Translate(List<string> src)
        {
            var t = new List<string>();
            for (int i = 0; i < src.Count; i++)
            {
                string x = src[i];
                string n = Name(x).ToUpperInvariant();
                if ((n is "FK" or "SSCOMMON" or "DBO") && i + 1 < src.Count && src[i + 1] == ".")
                    i++;
                else if (Is(x, "@@ROWCOUNT"))
                    t.AddRange(new[] { "changes", "(", ")" });
                else if (Is(x, "scope_identity"))
                    t.Add("last_insert_rowid");
                else if (Is(x, "ISNULL"))
                    t.Add("IFNULL");
                else if (x[0] == '#')
                    t.Add("\"" + x + "\"");
                else if (x[0] == '@')
                    t.Add(x.ToLowerInvariant());
                else if (x[0] == '\'' && DateLiteral.IsMatch(x) && SqlFunctions.TryParse(x.Trim('\''), out var d))
                    t.Add("'" + SqlFunctions.Text(d) + "'");
                else if (GuidLiteral.IsMatch(x))
                    t.Add(x.ToLowerInvariant());
                else
                    t.Add(x);
            }
            for (int i = 0; i < t.Count; i++)
            {
                string u = t[i].ToUpperInvariant();
                bool call = i + 1 < t.Count && t[i + 1] == "(";
                if (call && (u == "CONVERT" || u == "CAST"))
                {
                    int c = Close(t, i + 1);
                    List<string> type, value;
                    if (u == "CONVERT")
                    {
                        // Any third CONVERT argument, the style, is ignored here, while SQL Server
                        // formats or parses the value by it.
                        var args = Commas(t, i + 2, c);
                        type = args[0];
                        value = args[1];
                    }
                    else
                    {
                        int a = Enumerable.Range(i + 2, c - i - 2).Last(k => Is(t[k], "AS") && Depth(t, i + 1, k) == 1);
                        value = t.GetRange(i + 2, a - i - 2);
                        type = t.GetRange(a + 1, c - a - 1);
                    }
                    t.RemoveRange(i, c - i + 1);
                    t.InsertRange(i, Conversion(type, value));
                }
                else if (call && (u == "DATEADD" || u == "DATEPART"))
                {
                    // The part name is only quoted and lower-cased, so an abbreviation that SQL
                    // Server accepts reaches SqlFunctions as it stands and is refused there.
                    t[i + 2] = "'" + t[i + 2].ToLowerInvariant() + "'";
                }
                else if (u == "OFFSET" && i + 3 < t.Count && Is(t[i + 3], "FETCH"))
                {
                    // OFFSET n ROWS FETCH NEXT m ROWS ONLY is SQLite's LIMIT m OFFSET n.
                    var limit = new[] { "LIMIT", t[i + 5], "OFFSET", t[i + 1] };
                    // The offset and the count must each be a single token, while SQL Server also
                    // accepts expressions there.
                    t.RemoveRange(i, 8);
                    t.InsertRange(i, limit);
                }
                else if (u == "SELECT")
                {
                    SelectList(t, i);
                }
                else if (t[i] == "(" && i + 1 < t.Count && Is(t[i + 1], "SELECT"))
                {
                    int c = Close(t, i);
                    string prev = i > 0 ? t[i - 1] : "", next = c + 1 < t.Count ? t[c + 1] : "";
                    if (SetOps.Contains(prev) || ((prev is "" or "(") && (next is "" or ")" || SetOps.Contains(next))))
                    {
                        t.RemoveAt(c);
                        t.RemoveAt(i--);
                    }
                }
                else if (u == "+" && i > 0 && i + 1 < t.Count && (IsText(t, i - 1, false) || IsText(t, i + 1, true)))
                {
                    // A '+' becomes || only next to a string literal or one of the listed string
                    // functions. SQL Server chooses concatenation from the operand types, so two
                    // text columns joined by '+' stay an arithmetic addition here.
                    t[i] = "||";
                }
            }
            return t;
        }

        private static int Depth(List<string> t, int open, int at)
        {
            int d = 0;
            for (int i = open; i < at; i++)
                d += t[i] == "(" ? 1 : t[i] == ")" ? -1 : 0;
            return d;
        }

        /// <summary>True when the operand next to a '+' at i is a string literal or a string function call.</summary>
        private static bool IsText(List<string> t, int i, bool after)
        {
            if (t[i][0] == '\'')
                return true;
            if (after)
                return StringFunctions.Contains(t[i]);
            if (t[i] != ")")
                return false;
            int depth = 0;
            for (int k = i; k > 0; k--)
            {
                depth += t[k] == ")" ? 1 : t[k] == "(" ? -1 : 0;
                if (depth == 0)
                    return StringFunctions.Contains(t[k - 1]);
            }
            return false;
        }

        private static IEnumerable<string> Conversion(List<string> type, List<string> value)
        {
            string name = Name(type[0]).ToLowerInvariant();
            var v = value.ToArray();
            string[] Cast(string to) => new[] { "CAST", "(" }.Concat(v).Concat(new[] { "AS", to, ")" }).ToArray();
            switch (name)
            {
                case "int":
                case "smallint":
                case "bit":
                    return Cast("INTEGER");
                case "decimal":
                    return new[] { "ROUND", "(" }.Concat(v).Concat(new[] { ",", type.Contains(",") ? type[type.IndexOf(",") + 1] : "0", ")" });
                case "datetime":
                case "smalldatetime":
                    return new[] { "_dt", "(" }.Concat(v).Append(")");
                case "varchar":
                    return Cast("TEXT");
                default:
                    // Any other target type leaves the value unconverted, only wrapped in
                    // parentheses, where SQL Server would convert it.
                    return new[] { "(" }.Concat(v).Append(")");
            }
        }

        /// <summary>At a SELECT: TOP (n) becomes LIMIT n at the end of the query's level; "Alias = expr" becomes "expr AS Alias".</summary>
        private static void SelectList(List<string> t, int at)
        {
            int k = at + 1;
            if (k < t.Count && Is(t[k], "DISTINCT"))
                k++;
            // TOP is handled only with its count in parentheses, and PERCENT or WITH TIES are not
            // handled. SQL Server also accepts TOP n without parentheses.
            if (k < t.Count && Is(t[k], "TOP"))
            {
                int last = Close(t, k + 1);
                var n = t.GetRange(k + 2, last - k - 2);
                int end = last + 1, depth = 0;
                for (; end < t.Count; end++)
                {
                    if (t[end] == "(")
                        depth++;
                    else if (t[end] == ")" && depth-- == 0)
                        break;
                }
                t.InsertRange(end, new[] { "LIMIT" }.Concat(n));
                t.RemoveRange(k, last - k + 1);
            }
            int start = k;
            for (int i = k, d = 0; i <= t.Count; i++)
            {
                bool stop = i == t.Count || (d == 0 && ListEnd.Contains(t[i]));
                if (stop || (d == 0 && t[i] == ","))
                {
                    if (i - start > 2 && IsIdentifier(t[start]) && t[start + 1] == "=")
                    {
                        string alias = t[start];
                        t.RemoveRange(start, 2);
                        t.InsertRange(i - 2, new[] { "AS", alias });
                    }
                    start = i + 1;
                }
                if (stop)
                    return;
                d += t[i] == "(" ? 1 : t[i] == ")" ? -1 : 0;
            }
        }

        /// <summary>
        /// CREATE TABLE: an INT IDENTITY key gives out no id twice (AUTOINCREMENT), and VARCHAR columns
        /// compare, sort and group in Polish order, ignoring case.
        /// </summary>
        public static List<string> Table(List<string> t)
        {
            int open = t.IndexOf("(");
            var columns = Commas(t, open + 1, Close(t, open));
            foreach (var column in columns)
            {
                int at = column.FindIndex(x => Is(x, "IDENTITY"));
                if (at > 0)
                {
                    // The IDENTITY seed and increment are dropped, so ids follow SQLite's
                    // AUTOINCREMENT rowid numbering, while SQL Server starts at the seed and steps
                    // by the increment.
                    column.RemoveRange(at, Close(column, at + 1) - at + 1);
                    column[1] = "INTEGER";
                    column.Add("AUTOINCREMENT");
                }
                else if (Is(column[1], "VARCHAR"))
                    column.AddRange(new[] { "COLLATE", SqlFunctions.Collation });
            }
            var res = t.GetRange(0, open + 1);
            res.AddRange(columns.SelectMany((c, i) => i == 0 ? c : c.Prepend(",")));
            res.AddRange(t.Skip(Close(t, open)));
            return res;
        }
    }
}

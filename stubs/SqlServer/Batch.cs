// Stand-in for SQL Server: runs a T-SQL batch on SQLite statement by statement, with T-SQL variables and stored procedures.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal sealed class Batch
    {
        private readonly SqliteConnection db;
        private readonly SqliteTransaction tx;
        private readonly List<string> temps = new List<string>();

        public Batch(SqliteConnection db, SqliteTransaction tx)
        {
            this.db = db;
            this.tx = tx;
        }

        /// <summary>The first result set of the batch.</summary>
        public Result First { get; private set; }

        /// <summary>Rows changed by the batch's INSERT, UPDATE and DELETE statements.</summary>
        public int Changed { get; private set; }

        public void Run(List<string> tokens, Dictionary<string, object> vars)
        {
            if (tokens.Count > 2 && TSql.Is(tokens[0], "CREATE") && TSql.Is(tokens[1], "PROCEDURE"))
            {
                Store(tokens);
                return;
            }
            var statements = TSql.Statements(tokens);
            for (int k = 0; k < statements.Count; k++)
            {
                var s = statements[k];
                string head = s[0].ToUpperInvariant();
                bool assigns = s.Count > 2 && s[1][0] == '@' && s[2] == "=";
                if (head is "EXEC" or "EXECUTE")
                    Call(s.Skip(1).ToList(), vars);
                else if (k == 0 && head != "(" && !TSql.Starters.Contains(head))
                    Call(s, vars);
                else if (head == "DECLARE")
                {
                    foreach (var d in TSql.Commas(s, 1, s.Count))
                    {
                        int eq = d.IndexOf("=");
                        vars[d[0].Substring(1)] = eq < 0 ? DBNull.Value : Scalar(d.Skip(eq + 1), vars);
                    }
                }
                else if (head == "SET")
                    vars[s[1].Substring(1)] = Scalar(s.Skip(3), vars);
                else if (head == "SELECT" && assigns)
                    Assign(s, vars);
                else
                    Statement(s, vars);
            }
        }

        private static int TopLevel(List<string> s, string word)
        {
            for (int i = 0, depth = 0; i < s.Count; i++)
            {
                depth += s[i] == "(" ? 1 : s[i] == ")" ? -1 : 0;
                if (depth == 0 && TSql.Is(s[i], word))
                    return i;
            }
            return -1;
        }

        private void Statement(List<string> s, Dictionary<string, object> vars)
        {
            string head = s[0].ToUpperInvariant();
            int into = head == "SELECT" ? TopLevel(s, "INTO") : -1;
            if (into > 0)
            {
                string table = s[into + 1];
                if (table[0] == '#')
                    temps.Add(table);
                s.RemoveRange(into, 2);
                s.InsertRange(0, table[0] == '#' ? new[] { "CREATE", "TEMP", "TABLE", table, "AS" } : new[] { "CREATE", "TABLE", table, "AS" });
            }
            else if ((head == "INSERT" && !TSql.Is(s[1], "INTO")) || (head == "DELETE" && !TSql.Is(s[1], "FROM")))
                s.Insert(1, head == "INSERT" ? "INTO" : "FROM");
            var t = TSql.Translate(s);
            if (head == "CREATE" && TSql.Is(t[1], "TABLE"))
                t = TSql.Table(t);
            var r = Execute(t, vars);
            First ??= r;
        }

        private object Scalar(IEnumerable<string> expression, Dictionary<string, object> vars)
        {
            var r = Execute(TSql.Translate(expression.Prepend("SELECT").ToList()), vars);
            return r.Rows.Count > 0 ? r.Rows[0][0] : DBNull.Value;
        }

        /// <summary>SELECT @a = x, @b = y FROM ...: the last row wins; with no row the variables keep their values.</summary>
        private void Assign(List<string> s, Dictionary<string, object> vars)
        {
            int from = TopLevel(s, "FROM");
            var items = TSql.Commas(s, 1, from < 0 ? s.Count : from);
            var query = new List<string> { "SELECT" };
            query.AddRange(items.SelectMany((item, i) => item.Skip(2).Prepend(i == 0 ? "" : ",")).Where(x => x != ""));
            if (from > 0)
                query.AddRange(s.Skip(from));
            foreach (var row in Execute(TSql.Translate(query), vars).Rows)
            {
                for (int i = 0; i < items.Count; i++)
                    vars[items[i][0].Substring(1)] = row[i];
            }
        }

        private Result Execute(List<string> t, Dictionary<string, object> vars)
        {
            using var c = db.CreateCommand();
            c.Transaction = tx;
            c.CommandText = string.Join(" ", t);
            // A variable with no value bound becomes NULL here, whereas SQL Server rejects an
            // undeclared variable with an error.
            foreach (var p in t.Where(x => x[0] == '@').Distinct())
                c.Parameters.AddWithValue(p, vars.TryGetValue(p.Substring(1), out var v) ? v ?? DBNull.Value : DBNull.Value);
            using var r = c.ExecuteReader();
            var res = r.FieldCount > 0 ? Result.Load(r) : null;
            if (TSql.Is(t[0], "INSERT") || TSql.Is(t[0], "UPDATE") || TSql.Is(t[0], "DELETE"))
                Changed += Math.Max(0, r.RecordsAffected);
            return res;
        }

        private SqliteCommand Command(string sql, params object[] values)
        {
            var c = db.CreateCommand();
            c.Transaction = tx;
            c.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                c.Parameters.AddWithValue("$" + i, values[i]);
            return c;
        }

        /// <summary>CREATE PROCEDURE schema.name @p type, ... AS [BEGIN] body [END]: kept in the database.</summary>
        private void Store(List<string> t)
        {
            int at = 4, body = t.FindIndex(x => TSql.Is(x, "AS"));
            var parameters = t.GetRange(at + 1, body - at - 1);
            var code = t.Skip(body + 1).ToList();
            if (TSql.Is(code[0], "BEGIN") && TSql.Is(code[code.Count - 1], "END"))
                code = code.GetRange(1, code.Count - 2);
            using var create = Command("CREATE TABLE IF NOT EXISTS __procedures(name TEXT PRIMARY KEY, params TEXT, body TEXT)");
            create.ExecuteNonQuery();
            // Creating a procedure that already exists replaces it here, whereas SQL Server fails
            // because the object already exists.
            using var insert = Command("INSERT OR REPLACE INTO __procedures VALUES($0, $1, $2)", TSql.Name(t[at]).ToLowerInvariant(), string.Join(" ", parameters), string.Join(" ", code));
            insert.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs a procedure's body with the arguments (variables, in order) bound to its parameters.
        /// Temp tables that the body creates are dropped when it ends, as in SQL Server.
        /// </summary>
        private void Call(List<string> s, Dictionary<string, object> vars)
        {
            var t = TSql.Translate(s);
            string paramText, bodyText;
            using (var find = Command("SELECT params, body FROM __procedures WHERE name = $0", TSql.Name(t[0]).ToLowerInvariant()))
            using (var r = find.ExecuteReader())
            {
                if (!r.Read())
                    throw new InvalidOperationException("Could not find stored procedure '" + TSql.Name(t[0]) + "'.");
                paramText = r.GetString(0);
                bodyText = r.GetString(1);
            }
            var scope = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var paramTokens = TSql.Tokens(paramText);
            var parameters = TSql.Commas(paramTokens, 0, paramTokens.Count).Where(p => p.Count > 0).ToList();
            var args = TSql.Commas(t, 1, t.Count).Where(a => a.Count > 0).ToList();
            for (int i = 0; i < args.Count; i++)
                scope[parameters[i][0].Substring(1)] = vars.TryGetValue(args[i][0].Substring(1), out var v) ? v : DBNull.Value;
            int known = temps.Count;
            Run(TSql.Tokens(bodyText), scope);
            foreach (var table in temps.Skip(known).ToList())
            {
                using var drop = Command("DROP TABLE IF EXISTS temp.\"" + table + "\"");
                drop.ExecuteNonQuery();
                temps.Remove(table);
            }
        }
    }
}

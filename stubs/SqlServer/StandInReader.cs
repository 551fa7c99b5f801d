// Stand-in for SQL Server: the data reader over a buffered SQLite result, and the T-SQL functions SQLite lacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal sealed class Result
    {
        public string[] Names;
        public string[] Types;
        public readonly List<object[]> Rows = new List<object[]>();

        public static Result Load(SqliteDataReader r)
        {
            var res = new Result { Names = new string[r.FieldCount], Types = new string[r.FieldCount] };
            for (int i = 0; i < r.FieldCount; i++)
                res.Names[i] = r.GetName(i);
            while (r.Read())
            {
                var row = new object[r.FieldCount];
                r.GetValues(row);
                if (res.Rows.Count == 0)
                    for (int i = 0; i < row.Length; i++)
                        res.Types[i] = r.GetDataTypeName(i);
                res.Rows.Add(row);
            }
            return res;
        }
    }

    public sealed class StandInReader : DbDataReader
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly Result result;
        private int row = -1;
        private bool closed;

        internal StandInReader(Result result, int changed)
        {
            this.result = result ?? new Result { Names = new string[0], Types = new string[0] };
            RecordsAffected = changed;
        }

        private object Raw(int i) => result.Rows[row][i];

        public override int FieldCount => result.Names.Length;
        public override bool HasRows => result.Rows.Count > 0;
        public override bool IsClosed => closed;
        public override int RecordsAffected { get; }
        public override int Depth => 0;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        /// <summary>
        /// Read keeps working after Close and never throws, unlike SqlDataReader, which throws
        /// InvalidOperationException once closed. Reading past the last row leaves row beyond the
        /// list, so a later getter fails with ArgumentOutOfRangeException rather than
        /// SqlDataReader's InvalidOperationException.
        /// </summary>
        public override bool Read() => ++row < result.Rows.Count;
        /// <summary>
        /// Only one result set is ever visible here, while SqlDataReader moves through each result
        /// set of a batch.
        /// </summary>
        public override bool NextResult() => false;
        public override void Close() => closed = true;
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override string GetName(int ordinal) => result.Names[ordinal];
        public override int GetOrdinal(string name) =>
            Array.FindIndex(result.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) is var i and >= 0 ? i : throw new IndexOutOfRangeException(name);
        public override string GetDataTypeName(int ordinal) => result.Types[ordinal] ?? "";

        /// <summary>
        /// The type of a column read straight from a table is the one SqlClient gives for its declared type;
        /// INTEGER, REAL and TEXT are the storage classes of computed values (and of identity columns).
        /// </summary>
        public override Type GetFieldType(int ordinal) => Declared.TryGetValue(GetDataTypeName(ordinal), out var t) ? t
            : GetDataTypeName(ordinal) == "INTEGER" ? typeof(long) : GetDataTypeName(ordinal) == "REAL" ? typeof(double) : typeof(string);

        private static readonly Dictionary<string, Type> Declared = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            ["INT"] = typeof(int),
            ["SMALLINT"] = typeof(short),
            ["TINYINT"] = typeof(byte),
            ["BIT"] = typeof(bool),
            ["DECIMAL"] = typeof(decimal),
            ["FLOAT"] = typeof(double),
            ["DATETIME"] = typeof(DateTime),
            ["DATE"] = typeof(DateTime),
            ["UNIQUEIDENTIFIER"] = typeof(Guid),
            ["VARCHAR"] = typeof(string),
        };

        public override bool IsDBNull(int ordinal) => Raw(ordinal) is DBNull;
        public override object GetValue(int ordinal) => IsDBNull(ordinal) ? DBNull.Value : To(Raw(ordinal), GetFieldType(ordinal));
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
                values[i] = GetValue(i);
            return n;
        }

        /// <summary>As SqlClient, a typed getter refuses a table column of another type; computed values are converted.</summary>
        private T Get<T>(int ordinal) =>
            Declared.TryGetValue(GetDataTypeName(ordinal), out var declared) && declared != typeof(T)
                ? throw new InvalidCastException($"Unable to cast object of type '{GetFieldType(ordinal)}' to type '{typeof(T)}'.")
                : (T)To(Raw(ordinal), typeof(T));

        public override bool GetBoolean(int ordinal) => Get<bool>(ordinal);
        public override byte GetByte(int ordinal) => Get<byte>(ordinal);
        public override char GetChar(int ordinal) => GetString(ordinal)[0];
        public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);
        public override decimal GetDecimal(int ordinal) => Get<decimal>(ordinal);
        public override double GetDouble(int ordinal) => Get<double>(ordinal);
        public override float GetFloat(int ordinal) => Get<float>(ordinal);
        public override Guid GetGuid(int ordinal) => Get<Guid>(ordinal);
        public override short GetInt16(int ordinal) => Get<short>(ordinal);
        public override int GetInt32(int ordinal) => Get<int>(ordinal);
        public override long GetInt64(int ordinal) => Get<long>(ordinal);
        public override string GetString(int ordinal) => Get<string>(ordinal);

        /// <summary>
        /// GetBytes and GetChars always throw in this stub, while SqlDataReader reads binary and
        /// character data in chunks.
        /// </summary>
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => throw new NotSupportedException();
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => throw new NotSupportedException();

        /// <summary>Converts a value as SQLite stores it (long, double, string) to the type asked for.</summary>
        internal static object To(object v, Type t)
        {
            if (v.GetType() == t)
                return v;
            if (t == typeof(DateTime))
                return SqlFunctions.Parse(v);
            if (t == typeof(Guid))
                return Guid.Parse((string)v);
            if (t == typeof(bool))
                return v is string s ? s == "1" || bool.Parse(s) : Convert.ToInt64(v, Inv) != 0;
            if (t == typeof(string))
                return v is double d ? d.ToString("R", Inv) : Convert.ToString(v, Inv);
            return Convert.ChangeType(v, t, Inv);
        }
    }

    internal static class SqlFunctions
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>The one text form of a date: yyyy-MM-dd HH:mm:ss, with .fffffff only when there is a fraction.</summary>
        public static string Text(DateTime d) =>
            d.ToString(d.Ticks % TimeSpan.TicksPerSecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fffffff", Inv);

        public static DateTime Parse(object v) =>
            TryParse(Convert.ToString(v, Inv), out var d) ? d : throw new FormatException("Not a date: " + v);

        /// <summary>Reads yyyyMMdd (style 112) and the ISO forms (style 121, with or without time and fraction).</summary>
        public static bool TryParse(string s, out DateTime d) =>
            DateTime.TryParseExact(s.Trim(), "yyyyMMdd", Inv, DateTimeStyles.None, out d) || DateTime.TryParse(s.Trim(), Inv, DateTimeStyles.None, out d);

        private static object Date(object v, Func<DateTime, object> f) => v == null || v is DBNull ? null : f(Parse(v));

        /// <summary>The collation of text columns: Polish order, case-insensitive, as the program's database.</summary>
        public const string Collation = "Polish_CI_AS";

        private static readonly CompareInfo Polish = CultureInfo.GetCultureInfo("pl-PL").CompareInfo;

        /// <summary>T-SQL LIKE under that collation: % any run, _ one character, letters of any case.</summary>
        private static object Like(object pattern, object value) => pattern is string p && value is string v
            ? Regex.IsMatch(v, "^" + Regex.Escape(p).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline)
            : null;

        public static void Register(SqliteConnection c)
        {
            c.CreateCollation(Collation, (a, b) => Polish.Compare(a, b, CompareOptions.IgnoreCase));
            // SQLite's like is replaced by a regex in which only % and _ are wildcards, so a [ ]
            // character class, which T-SQL LIKE supports, is matched as literal text.
            c.CreateFunction("like", (object p, object v) => Like(p, v), true);
            // GETDATE gives local time as text here, where SQL Server returns a datetime value.
            c.CreateFunction("getdate", () => Text(DateTime.Now));
            c.CreateFunction("_dt", (object v) => Date(v, Text), true);
            c.CreateFunction("month", (object v) => Date(v, d => (long)d.Month), true);
            c.CreateFunction("eomonth", (object v) => Date(v, d => Text(new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1))), true);
            c.CreateFunction("datefromparts", (long y, long m, long d) => Text(new DateTime((int)y, (int)m, (int)d)), true);
            // DATEADD accepts only the month part here, and DATEPART only year, month and day,
            // while SQL Server takes many more parts and their abbreviations.
            c.CreateFunction("dateadd", (string part, long n, object v) =>
                part == "month" ? Date(v, d => Text(d.AddMonths((int)n))) : throw new NotSupportedException("DATEADD " + part), true);
            c.CreateFunction("datepart", (string part, object v) => Date(v, d => (long)(part == "year" ? d.Year : part == "month" ? d.Month : part == "day" ? d.Day
                : throw new NotSupportedException("DATEPART " + part))), true);
            c.CreateFunction("str", (object v) => v == null || v is DBNull ? null : Math.Round(Convert.ToDouble(v, Inv)).ToString("0", Inv).PadLeft(10), true);
            c.CreateFunction("concat", (object[] a) => string.Concat(a.Select(v => v is DBNull || v == null ? "" : v is double d ? d.ToString("R", Inv) : Convert.ToString(v, Inv))), true);
        }
    }
}

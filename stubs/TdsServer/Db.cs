// Stand-in for SQL Server (test/dev only): the SQLite side — connection setup, T-SQL helper functions, collation, execution.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace TdsServer;

/// <summary>What one statement produced: columns and rows for a query, an affected-row count for DML.</summary>
sealed class StmtResult
{
    public string[] Names = [], DeclTypes = [];
    public List<object[]> Rows = new();   // long, double, string, byte[] or null
    public bool IsQuery;
    public byte CurCmd;                   // TDS DONE CurCmd: 0xC1 SELECT, 0xC3 INSERT, 0xC4 DELETE, 0xC5 UPDATE, 0 other
    public long Count = -1;               // rows returned or affected; -1 = no count
}

/// <summary>One SQLite connection per client, with the linked databases attached. Callers serialise use with Db.Lock.</summary>
sealed class Db : IDisposable
{
    public static readonly object Lock = new();
    public static string MainFile = "";
    public static readonly List<(string Schema, string File)> Attached = new();

    readonly SqliteConnection conn;
    sqlite3 H => conn.Handle;
    public bool InTransaction => raw.sqlite3_get_autocommit(H) == 0;

    public Db(string file, bool attach = true)
    {
        conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, Mode = SqliteOpenMode.ReadWriteCreate }.ToString());
        conn.Open();
        Funcs.Register(conn);
        if (attach)
            foreach (var (schema, path) in Attached)
                Exec($"ATTACH DATABASE '{path.Replace("'", "''")}' AS \"{schema}\"");
    }

    public void Dispose()
    {
        if (InTransaction) raw.sqlite3_exec(H, "ROLLBACK");
        conn.Dispose();
    }

    static Dictionary<string, ISet<string>> columns;   // table → column names, for TSql's join scoping

    /// <summary>T-SQL → SQLite, with this database's tables known to the translator.</summary>
    public string Translate(string tsql) => TSql.Translate(tsql, TableColumns);

    ISet<string> TableColumns(string table)
    {
        if (columns == null)
        {
            columns = new(StringComparer.OrdinalIgnoreCase);
            foreach (var r in Run("SELECT m.name, c.name FROM main.sqlite_master m, pragma_table_info(m.name) c WHERE m.type = 'table'", null, out _)[0].Rows)
                (columns.TryGetValue((string)r[0], out var set) ? set : columns[(string)r[0]] = new HashSet<string>(StringComparer.OrdinalIgnoreCase)).Add((string)r[1]);
        }
        return columns.GetValueOrDefault(table);
    }

    public void Exec(string sql)
    {
        if (FirstWord(sql) is "CREATE" or "ALTER" or "DROP") columns = null;
        if (raw.sqlite3_exec(H, sql, null, null, out string err) != raw.SQLITE_OK)
            throw MapError(err);
    }

    /// <summary>Runs translated SQL statement by statement. Results already produced are kept when a later statement fails.</summary>
    public List<StmtResult> Run(string sql, IReadOnlyDictionary<string, object> prms, out TSqlException error)
    {
        var results = new List<StmtResult>();
        error = null;
        string rest = sql;
        while (!string.IsNullOrWhiteSpace(rest))
        {
            if (raw.sqlite3_prepare_v2(H, rest, out sqlite3_stmt stmt, out string tail) != raw.SQLITE_OK)
            {
                error = MapError(raw.sqlite3_errmsg(H).utf8_to_string());
                return results;
            }
            rest = tail;
            if (stmt == null || stmt.IsInvalid) continue;   // only comments/whitespace
            using (stmt)
            {
                try { results.Add(Step(stmt, prms)); }
                catch (TSqlException e) { error = e; return results; }
            }
        }
        return results;
    }

    StmtResult Step(sqlite3_stmt stmt, IReadOnlyDictionary<string, object> prms)
    {
        for (int i = 1; i <= raw.sqlite3_bind_parameter_count(stmt); i++)
        {
            string name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
            if (name == null || prms == null || !prms.TryGetValue(name, out var v))
                throw new TSqlException(137, $"Must declare the scalar variable \"{name}\".");
            Bind(stmt, i, v);
        }
        int n = raw.sqlite3_column_count(stmt);
        var r = new StmtResult { IsQuery = n > 0, Names = new string[n], DeclTypes = new string[n] };
        for (int c = 0; c < n; c++)
        {
            r.Names[c] = raw.sqlite3_column_name(stmt, c).utf8_to_string();
            r.DeclTypes[c] = raw.sqlite3_column_decltype(stmt, c).utf8_to_string();
        }
        int rc;
        while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
        {
            var row = new object[n];
            for (int c = 0; c < n; c++)
                row[c] = raw.sqlite3_column_type(stmt, c) switch
                {
                    raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, c),
                    raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, c),
                    raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, c).utf8_to_string(),
                    raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, c).ToArray(),
                    _ => null,
                };
            r.Rows.Add(row);
        }
        if (rc != raw.SQLITE_DONE) throw MapError(raw.sqlite3_errmsg(H).utf8_to_string());
        string verb = FirstWord(raw.sqlite3_sql(stmt).utf8_to_string());
        if (verb is "CREATE" or "ALTER" or "DROP") columns = null;
        if (r.IsQuery) { r.CurCmd = 0xC1; r.Count = r.Rows.Count; }
        else if (verb is "INSERT" or "UPDATE" or "DELETE" or "REPLACE" || (verb == "WITH" && raw.sqlite3_stmt_readonly(stmt) == 0))
        {
            r.CurCmd = verb switch { "INSERT" or "REPLACE" => 0xC3, "DELETE" => 0xC4, _ => 0xC5 };
            r.Count = raw.sqlite3_changes(H);
        }
        return r;
    }

    static string FirstWord(string sql)
    {
        var m = System.Text.RegularExpressions.Regex.Match(sql ?? "", @"^\s*([A-Za-z]+)");
        return m.Success ? m.Groups[1].Value.ToUpperInvariant() : "";
    }

    static void Bind(sqlite3_stmt stmt, int i, object v)
    {
        switch (v)
        {
            case null or DBNull: raw.sqlite3_bind_null(stmt, i); break;
            case bool b: raw.sqlite3_bind_int64(stmt, i, b ? 1 : 0); break;
            case byte or short or int or long: raw.sqlite3_bind_int64(stmt, i, Convert.ToInt64(v, CultureInfo.InvariantCulture)); break;
            // Decimals are bound as doubles here, unlike SQL Server, which keeps a decimal exact.
            // A value such as 0.1 is stored as the nearest binary double, and very large or long
            // amounts can lose digits.
            case float or double or decimal: raw.sqlite3_bind_double(stmt, i, Convert.ToDouble(v, CultureInfo.InvariantCulture)); break;
            case DateTime d: raw.sqlite3_bind_text(stmt, i, Funcs.FormatDate(d)); break;
            case byte[] bytes: raw.sqlite3_bind_blob(stmt, i, bytes); break;
            default: raw.sqlite3_bind_text(stmt, i, Convert.ToString(v, CultureInfo.InvariantCulture)); break;
        }
    }

    /// <summary>SQLite messages → SQL Server error numbers where there is an obvious counterpart.</summary>
    public static TSqlException MapError(string msg)
    {
        msg ??= "unknown error";
        var m = System.Text.RegularExpressions.Regex.Match(msg, @"^(\d+)\|(.*)$", System.Text.RegularExpressions.RegexOptions.Singleline);
        if (m.Success) return new TSqlException(int.Parse(m.Groups[1].Value), m.Groups[2].Value);   // raised by our functions
        string Tail(string prefix) => msg[prefix.Length..].Trim();
        if (msg.StartsWith("no such table:")) return new TSqlException(208, $"Invalid object name '{Tail("no such table:")}'.");
        if (msg.StartsWith("no such column:")) return new TSqlException(207, $"Invalid column name '{Tail("no such column:").Split('.')[^1]}'.");
        if (msg.StartsWith("ambiguous column name:")) return new TSqlException(209, $"Ambiguous column name '{Tail("ambiguous column name:").Split('.')[^1]}'.");
        if (msg.StartsWith("no such function:")) return new TSqlException(195, $"'{Tail("no such function:")}' is not a recognized built-in function name.");
        if (msg.Contains("syntax error")) return new TSqlException(102, "Incorrect syntax (SQLite: " + msg + ").");
        if (msg.StartsWith("UNIQUE constraint failed")) return new TSqlException(2627, "Violation of PRIMARY KEY or UNIQUE constraint (" + msg + ").");
        if (msg.StartsWith("NOT NULL constraint failed")) return new TSqlException(515, "Cannot insert the value NULL (" + msg + ").");
        return new TSqlException(50000, msg);
    }
}

/// <summary>Functions and collation that make SQLite answer like SQL Server for the program's T-SQL.</summary>
static class Funcs
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Register(SqliteConnection c)
    {
        c.CreateCollation(TSql.Collation, (a, b) => CompareCI(a, b));
        c.CreateFunction<object, object, object>("tsql_add", Add, true);
        c.CreateFunction<object, object>("tsql_num", v => v is string s && ToNumber(s) is object num ? num : v, true);
        c.CreateFunction<object[], object>("concat", args => string.Concat(args.Select(a => a == null ? "" : ToText(a))), true);
        c.CreateFunction<object, object, object>("fn_zeros", (v, n) => v == null ? null : ToText(v).PadLeft(Convert.ToInt32(n ?? 0L, Inv), '0'), true);
        // In this stub, an integer between 17530101 and 99991231 is read as yyyyMMdd digits, and
        // any other integer raises error 241. SQL Server instead treats an integer as a day count
        // from 1900-01-01, so YEAR(0) gives 1900.
        c.CreateFunction<object, object>("year", v => v == null ? null : AsDate(v) is DateTime d ? (object)(long)d.Year : throw new Exception("241|Conversion failed when converting date and/or time from character string."), true);
        c.CreateFunction("getdate", () => FormatDate(DateTime.Now), false);
        c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
        c.CreateFunction<object, object>("upper", v => v == null ? null : ToText(v).ToUpperInvariant(), true);
        c.CreateFunction<object, object>("lower", v => v == null ? null : ToText(v).ToLowerInvariant(), true);
        c.CreateFunction<object, object, object>("like", (p, v) => p == null || v == null ? null : (object)(Like(ToText(v), ToText(p), null) ? 1L : 0L), true);
        c.CreateFunction<object, object, object, object>("like", (p, v, e) => p == null || v == null ? null : (object)(Like(ToText(v), ToText(p), ToText(e ?? "").FirstOrDefault()) ? 1L : 0L), true);
        c.CreateFunction<object, object>("round", v => Round(v, 0L, null), true);
        c.CreateFunction<object, object, object>("round", (v, n) => Round(v, n, null), true);
        c.CreateFunction<object, object, object, object>("round", Round, true);
        c.CreateFunction<object, object>("tsql_dt", v => AsDate(v) is DateTime d ? FormatDate(d) : v, true);
        c.CreateFunction<string, string>("tsql_typename", t => TSql.ParseDeclType(t).Name switch { "integer" => "int", var n => n }, true);
        c.CreateFunction<string, object>("tsql_typelen", t => TSql.ParseDeclType(t) is var p && p.Name is "char" or "varchar" or "nchar" or "nvarchar" ? (object)(long)(p.A ?? 1) : null, true);
    }

    /// <summary>T-SQL '+': strings concatenate, anything else adds (a numeric string is converted), NULL propagates.</summary>
    static object Add(object a, object b)
    {
        if (a == null || b == null) return null;
        if (a is string sa && b is string sb) return sa + sb;
        // In this stub, a numeric string with decimals or an exponent is also accepted here, so
        // '1.5' + 1 gives 2.5. SQL Server converts the string to int in that case and fails with
        // error 245.
        object x = a is string s1 ? ToNumber(s1) ?? throw ConvFail(s1) : a;
        object y = b is string s2 ? ToNumber(s2) ?? throw ConvFail(s2) : b;
        if (x is long lx && y is long ly) return lx + ly;
        return Convert.ToDouble(x, Inv) + Convert.ToDouble(y, Inv);
    }

    /// <summary>T-SQL ROUND(x, n[, truncate]): decimal rounding half away from zero (SQLite rounds the binary double: 100.505 → 100.5).</summary>
    static object Round(object v, object n, object truncate)
    {
        if (v == null || n == null) return null;
        int digits = Convert.ToInt32(n, Inv);
        bool cut = truncate != null && Convert.ToInt64(truncate, Inv) != 0;
        if (v is string s) v = ToNumber(s) ?? throw new Exception($"8114|Error converting data type varchar to float.");
        decimal scale = digits < 0 ? (decimal)Math.Pow(10, -digits) : 1m;
        decimal d = v is long l ? l : (decimal)(double)v;
        d /= scale;
        d = cut ? Math.Round(d, Math.Max(digits, 0), MidpointRounding.ToZero) : Math.Round(d, Math.Max(digits, 0), MidpointRounding.AwayFromZero);
        d *= scale;
        return v is long ? (object)(long)d : (double)d;
    }

    static Exception ConvFail(string s) => new($"245|Conversion failed when converting the varchar value '{s}' to data type int.");

    public static object ToNumber(string s)
    {
        s = s.Trim();
        if (long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out long l)) return l;
        if (s.Length > 0 && double.TryParse(s, NumberStyles.Float, Inv, out double d)) return d;
        return null;
    }

    public static string ToText(object v) => v switch
    {
        string s => s,
        double d => d.ToString("0.############", Inv),
        byte[] b => Convert.ToHexString(b),
        _ => Convert.ToString(v, Inv),
    };

    // ---- dates: stored as 'yyyy-MM-dd' at midnight, else 'yyyy-MM-dd HH:mm:ss[.fff]', so text order = time order

    public static string FormatDate(DateTime d) =>
        d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", Inv)
        : d.ToString(d.Millisecond != 0 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", Inv);

    static readonly string[] DateFormats =
    {
        "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm",
        "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFFzzz",
    };

    /// <summary>
    /// In this stub, only these ISO-style layouts are parsed; any other text gives null, and the
    /// functions using it raise a conversion error. SQL Server also accepts further string formats,
    /// depending on its language and date-format settings.
    /// </summary>
    public static DateTime? ParseDate(string s) =>
        DateTime.TryParseExact(s.Trim(), DateFormats, Inv, DateTimeStyles.None, out var d) ? d : null;

    static DateTime? AsDate(object v) => v switch
    {
        string s => ParseDate(s),
        long l when l >= 17530101 && l <= 99991231 => ParseDate(l.ToString(Inv)),
        _ => null,
    };

    // ---- SQL_Latin1_General_CP1_CI_AS: case-insensitive, accent-sensitive, trailing spaces ignored

    const string Accented = "ÀÁÂÃÄÅàáâãäåÇçÈÉÊËèéêëÌÍÎÏìíîïÑñÒÓÔÕÖòóôõöÙÚÛÜùúûüÝýÿ";
    const string Plain = "AAAAAAaaaaaaCcEEEEeeeeIIIIiiiiNnOOOOOooooo" + "UUUUuuuuYyy";

    static char Fold(char c) => char.ToUpperInvariant(c);
    static char Base(char c) { int i = Accented.IndexOf(c); return Fold(i >= 0 ? Plain[i] : c); }

    public static int CompareCI(string a, string b)
    {
        a = a.TrimEnd(' ');
        b = b.TrimEnd(' ');
        int n = Math.Min(a.Length, b.Length);
        for (int i = 0; i < n; i++)   // letters first, accents only break ties (so 'Ç' sorts with 'C')
            if (Base(a[i]) != Base(b[i])) return Base(a[i]).CompareTo(Base(b[i]));
        if (a.Length != b.Length) return a.Length.CompareTo(b.Length);
        for (int i = 0; i < n; i++)
            if (Fold(a[i]) != Fold(b[i])) return Fold(a[i]).CompareTo(Fold(b[i]));
        return 0;
    }

    /// <summary>T-SQL LIKE: % _ [abc] [a-z] [^abc], case-insensitive (also for accented letters), accent-sensitive.</summary>
    public static bool Like(string s, string p, char? escape)
    {
        var memo = new Dictionary<(int, int), bool>();
        bool M(int si, int pi)
        {
            if (memo.TryGetValue((si, pi), out bool known)) return known;
            bool r;
            if (pi == p.Length) r = si == s.Length;
            else if (p[pi] == escape && pi + 1 < p.Length) r = si < s.Length && Fold(s[si]) == Fold(p[pi + 1]) && M(si + 1, pi + 2);
            else if (p[pi] == '%') r = M(si, pi + 1) || (si < s.Length && M(si + 1, pi));
            else if (si == s.Length) r = false;
            else if (p[pi] == '_') r = M(si + 1, pi + 1);
            else if (p[pi] == '[' && p.IndexOf(']', pi + 1) is int close && close > pi + 1)
            {
                string set = p[(pi + 1)..close];
                bool neg = set.StartsWith('^');
                if (neg) set = set[1..];
                bool hit = false;
                for (int k = 0; k < set.Length; k++)
                {
                    if (k + 2 < set.Length && set[k + 1] == '-') { hit |= Fold(s[si]) >= Fold(set[k]) && Fold(s[si]) <= Fold(set[k + 2]); k += 2; }
                    else hit |= Fold(s[si]) == Fold(set[k]);
                }
                r = hit != neg && M(si + 1, close + 1);
            }
            else r = Fold(s[si]) == Fold(p[pi]) && M(si + 1, pi + 1);
            return memo[(si, pi)] = r;
        }
        return M(0, 0);
    }
}

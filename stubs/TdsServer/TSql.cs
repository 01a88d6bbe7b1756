// Stand-in for SQL Server (test/dev only): rewrites the program's T-SQL into SQLite SQL (tokenizer, TOP, ISNULL, '+', linked names, schema).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace TdsServer;

/// <summary>An error to report to the client the way SQL Server numbers it.</summary>
sealed class TSqlException(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}

/// <summary>One token, or a group: "( … )" or "CASE … END" holding its own items.</summary>
sealed class Node
{
    public char Kind;          // w word, q [quoted]/"quoted", s string, n number, p @param, o operator, , ; . space ' ', r raw text, ( group, C case group
    public string Text = "";
    public List<Node> Items;   // for groups
    public Node(char kind, string text) { Kind = kind; Text = text; }
    public bool Is(string word) => (Kind == 'w') && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
    public bool IsDbo => Kind is 'w' or 'q' && Text.Equals("dbo", StringComparison.OrdinalIgnoreCase);
    public bool IsGroup => Kind == '(' || Kind == 'C';
    public override string ToString() => Kind switch
    {
        '(' => "(" + TSql.Render(Items) + ")",
        'C' => "CASE" + TSql.Render(Items) + "END",
        'q' => "\"" + Text.Replace("\"", "\"\"") + "\"",
        _ => Text,
    };
}

static class TSql
{
    /// <summary>Linked servers: "SRV..DB" (lower case) → attached SQLite schema name.</summary>
    public static Dictionary<string, string> Linked = new();

    public const string Collation = "SQL_Latin1_General_CP1_CI_AS";


    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "AS", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "FULL",
        "CROSS", "GROUP", "BY", "ORDER", "HAVING", "UNION", "ALL", "EXCEPT", "INTERSECT", "DISTINCT", "WHEN", "THEN",
        "ELSE", "IS", "IN", "LIKE", "BETWEEN", "EXISTS", "ASC", "DESC", "SET", "VALUES", "INTO", "UPDATE", "INSERT",
        "DELETE", "WITH", "LIMIT", "OFFSET", "ESCAPE", "COLLATE", "TOP", "USING", "CREATE", "TABLE", "DROP", "ALTER",
        "PRIMARY", "KEY", "DEFAULT", "REFERENCES", "OVER", "PARTITION", "GLOB", "RETURNING", "BEGIN", "COMMIT",
        "ROLLBACK", "TRANSACTION", "DECLARE", "IF", "WHILE", "EXEC", "EXECUTE",
    };
    static readonly string[] CompareOps = { "=", "<>", "!=", "<", ">", "<=", ">=", "!<", "!>", "==" };
    static readonly Regex DateLiteral = new(@"^\d{4}-\d{2}-\d{2}[ T]\d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?$");

    // ---------------------------------------------------------------- tokenizer and tree

    public static List<Node> Parse(string sql)
    {
        var tokens = Tokenize(sql);
        int pos = 0;
        return Build(tokens, ref pos, null);
    }

    static List<Node> Tokenize(string s)
    {
        var list = new List<Node>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            int start = i;
            if (char.IsWhiteSpace(c))
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                list.Add(new Node(' ', s[start..i]));
            }
            else if (c == '-' && At(s, i + 1) == '-')
            {
                while (i < s.Length && s[i] != '\n') i++;
                list.Add(new Node(' ', " "));
            }
            else if (c == '/' && At(s, i + 1) == '*')
            {
                int depth = 0; // T-SQL block comments nest
                do
                {
                    if (s[i] == '/' && At(s, i + 1) == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && At(s, i + 1) == '/') { depth--; i += 2; }
                    else i++;
                } while (depth > 0 && i < s.Length);
                list.Add(new Node(' ', new string('\n', s[start..i].Count(ch => ch == '\n')) + " "));
            }
            else if (c == '\'' || ((c == 'N' || c == 'n') && At(s, i + 1) == '\''))
            {
                // The N prefix is dropped, so N'…' and '…' give the same token here, while SQL
                // Server types the first as nvarchar and the second as varchar.
                if (c != '\'') i++;
                var sb = new StringBuilder();
                i++;
                // An unterminated string runs to the end of the batch without any error, where SQL
                // Server rejects it with error 105.
                while (i < s.Length)
                {
                    if (s[i] == '\'' && At(s, i + 1) == '\'') { sb.Append('\''); i += 2; }
                    else if (s[i] == '\'') { i++; break; }
                    else sb.Append(s[i++]);
                }
                string v = sb.ToString();
                // The rewrite applies to any string literal that matches the date pattern, even
                // where no date is meant, unlike SQL Server, which keeps a string literal exactly
                // as written.
                if (DateLiteral.IsMatch(v) && Funcs.ParseDate(v) is DateTime d) v = Funcs.FormatDate(d); // store/compare dates as the canonical text
                list.Add(new Node('s', "'" + v.Replace("'", "''") + "'"));
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                // A doubled ]] or "" inside a quoted name is not read as an escaped closing
                // character, as SQL Server reads it; here the name ends at the first closing
                // character.
                int end = s.IndexOf(close, i + 1);
                if (end < 0) end = s.Length;
                list.Add(new Node('q', s[(i + 1)..end]));
                i = end + 1;
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(At(s, i + 1)) || ((At(s, i + 1) == '-' || At(s, i + 1) == '+') && char.IsDigit(At(s, i + 2)))))
                {
                    i += 2;
                    while (i < s.Length && char.IsDigit(s[i])) i++;
                }
                list.Add(new Node('n', s[start..i]));
            }
            else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#' || c >= 0x80)
            {
                i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$' || s[i] == '#' || s[i] == '@' || s[i] >= 0x80) && !char.IsWhiteSpace(s[i])) i++;
                list.Add(new Node(c == '@' ? 'p' : 'w', s[start..i]));
            }
            else if (c == '(' || c == ')' || c == ',' || c == ';' || c == '.')
            {
                list.Add(new Node(c, c.ToString()));
                i++;
            }
            else
            {
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                string op = two is "<>" or "!=" or "<=" or ">=" or "!<" or "!>" or "||" or "==" ? two : c.ToString();
                list.Add(new Node('o', op));
                i += op.Length;
            }
        }
        return list;
    }

    static char At(string s, int i) => i < s.Length ? s[i] : '\0';

    /// <summary>Nests "( … )" and "CASE … END" into group nodes.</summary>
    static List<Node> Build(List<Node> tokens, ref int pos, string until)
    {
        var items = new List<Node>();
        while (pos < tokens.Count)
        {
            var t = tokens[pos++];
            if (until == ")" && t.Kind == ')') return items;
            if (until == "END" && t.Is("END")) return items;
            if (t.Kind == '(') items.Add(new Node('(', "") { Items = Build(tokens, ref pos, ")") });
            else if (t.Is("CASE")) items.Add(new Node('C', "") { Items = Build(tokens, ref pos, "END") });
            else if (t.Kind == ')') throw new TSqlException(102, "Incorrect syntax near ')'.");
            else items.Add(t);
        }
        if (until != null) throw new TSqlException(102, until == ")" ? "Incorrect syntax near '('." : "Incorrect syntax near the keyword 'CASE'.");
        return items;
    }

    public static string Render(List<Node> items) => string.Concat(items.Select(n => n.ToString()));

    // ---------------------------------------------------------------- client SQL

    /// <summary>Translates a T-SQL batch to SQLite SQL (statements separated by ';'); columns(table) lists a table's columns.</summary>
    public static string Translate(string sql, Func<string, ISet<string>> columns = null)
    {
        var items = Parse(sql);
        SplitStatements(items);
        QualifyJoins(items, columns ?? (_ => null));
        Rewrite(items);
        return Render(items);
    }

    /// <summary>T-SQL needs no ';' between statements; SQLite does. Also drops GO lines and SET options.</summary>
    static void SplitStatements(List<Node> items)
    {
        string[] starters = { "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER" };
        bool atStart = true, cte = false;   // "WITH x AS (…) UPDATE …" is one statement
        for (int i = 0; i < items.Count; i++)
        {
            var n = items[i];
            if (n.Kind == ' ') continue;
            // GO becomes a statement break here, whereas SQL Server itself does not accept GO,
            // which only client tools treat as a batch separator.
            if (n.Is("GO")) { items[i] = new Node(';', ";"); atStart = true; continue; }
            if (n.Kind == ';') { atStart = true; continue; }
            // Any statement that starts with SET is removed up to the next ';' or line break,
            // including SET @var = … assignments and options such as SET XACT_ABORT ON, all of
            // which SQL Server would carry out.
            if (n.Is("SET") && atStart)
            {   // SET NOCOUNT ON and friends: session options SQLite has no use for
                int j = i;
                while (j < items.Count && items[j].Kind != ';' && !(items[j].Kind == ' ' && items[j].Text.Contains('\n'))) j++;
                items.RemoveRange(i, j - i); i--;
                continue;
            }
            if (atStart) cte = n.Is("WITH");
            else if (starters.Any(n.Is) && PrevWord(items, i) is not ("INSTEAD" or "OF" or "ON" or "FOR" or "AFTER" or "BEFORE"))
            {
                if (cte) cte = false;
                else items.Insert(i++, new Node(';', ";"));
            }
            atStart = false;
        }
    }

    static string PrevWord(List<Node> items, int i)
    {
        for (int j = i - 1; j >= 0; j--)
            if (items[j].Kind != ' ') return items[j].Kind == 'w' ? items[j].Text.ToUpperInvariant() : "";
        return null;
    }

    static void Rewrite(List<Node> items)
    {
        foreach (var g in items.Where(n => n.IsGroup)) Rewrite(g.Items);
        RewriteTokens(items);
        RewriteTop(items);
        RewriteExpressions(items);
    }

    static int Next(List<Node> items, int i) => Skip(items, i + 1);

    static int Skip(List<Node> items, int i)
    {
        while (i < items.Count && items[i].Kind == ' ') i++;
        return i;
    }

    static Node At(List<Node> items, int i) => i < items.Count ? items[i] : null;

    static void RewriteTokens(List<Node> items)
    {
        for (int i = 0; i < items.Count; i++)
        {
            var n = items[i];
            int j = Next(items, i);
            var next = At(items, j);
            if (n.Is("ISNULL") && next?.Kind == '(')
                n.Text = "IFNULL";
            else if (n.IsDbo && next?.Kind == '.' && (i == 0 || items[i - 1].Kind != '.'))
                { items.RemoveRange(i, j - i + 1); i--; }   // dbo.fn_zeros → fn_zeros, dbo.Table → Table
            else if (n.Is("WITH") && next?.Kind == '(' && next.Items.All(x => x.Kind is ' ' or ',' || x.Is("NOLOCK") || x.Is("READUNCOMMITTED") || x.Is("ROWLOCK")))
                { items.RemoveRange(i, j - i + 1); i--; }   // table hints
            else if ((n.Is("VARCHAR") || n.Is("NVARCHAR") || n.Is("VARBINARY")) && next?.Kind == '(' && next.Items.Any(x => x.Is("MAX")))
            {
                n.Text = n.Is("VARBINARY") ? "BLOB" : "TEXT";
                items.RemoveRange(i + 1, j - i);
            }
            else if (n.Kind is 'w' or 'q' && next?.Kind == '.' && At(items, j + 1)?.Kind == '.' && At(items, j + 2)?.Kind is 'w' or 'q' && At(items, j + 3)?.Kind == '.')
            {   // linked server: SRV..DB.Table
                string key = (n.Text + ".." + items[j + 2].Text).ToLowerInvariant();
                if (!Linked.TryGetValue(key, out var schema))
                    throw new TSqlException(7202, $"Could not find server '{n.Text}' in sys.servers. Verify that the correct server name was specified. If necessary, execute the stored procedure sp_addlinkedserver to add the server to sys.servers.");
                items.RemoveRange(i, j + 2 - i + 1);
                items.Insert(i, new Node('q', schema));
            }
            else if (n.Is("INFORMATION_SCHEMA") && next?.Kind == '.' && At(items, j + 1) is Node col && col.Is("COLUMNS"))
            {
                items.RemoveRange(i, j + 2 - i);
                items.Insert(i, new Node('r', "(SELECT m.name COLLATE " + Collation + " AS TABLE_NAME, c.name COLLATE " + Collation + " AS COLUMN_NAME, " +
                    "tsql_typename(c.type) AS DATA_TYPE, tsql_typelen(c.type) AS CHARACTER_MAXIMUM_LENGTH, c.cid + 1 AS ORDINAL_POSITION, " +
                    "CASE c.\"notnull\" WHEN 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE " +
                    "FROM sqlite_master m, pragma_table_info(m.name) c WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%')"));
            }
        }
    }

    /// <summary>SELECT [DISTINCT] TOP n / TOP (n) … → SELECT [DISTINCT] … LIMIT n at the end of that SELECT.</summary>
    static void RewriteTop(List<Node> items)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (!items[i].Is("SELECT")) continue;
            int t = Next(items, i);
            if (At(items, t) is Node d && (d.Is("DISTINCT") || d.Is("ALL"))) t = Next(items, t);
            // Only a TOP that follows SELECT is rewritten; a TOP in UPDATE, DELETE or INSERT is
            // left as it is, though SQL Server accepts it there.
            if (!(At(items, t)?.Is("TOP") ?? false)) continue;
            int v = Next(items, t);
            var count = At(items, v) ?? throw new TSqlException(102, "Incorrect syntax near 'TOP'.");
            string n = count.Kind == '(' ? Render(count.Items).Trim() : count.Text;
            items.RemoveRange(t, v - t + 1);
            int end = i + 1;
            while (end < items.Count && !(items[end].Kind == ';' || items[end].Is("UNION") || items[end].Is("EXCEPT") || items[end].Is("INTERSECT"))) end++;
            while (end > i + 1 && items[end - 1].Kind == ' ') end--;
            items.Insert(end, new Node('r', " LIMIT " + n));
        }
    }

    // ---------------------------------------------------------------- join scoping

    static readonly string[] FromEnd = { "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "LIMIT", "SELECT", "SET" };
    static readonly string[] JoinWords = { "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER" };

    /// <summary>
    /// In SQL Server the ON clause of a join sees only the tables joined so far; SQLite resolves its names
    /// against the whole FROM list, so "A JOIN B ON … IsNull(TransferenciaCaixa, 0) … JOIN B2 …" is ambiguous
    /// there. Unqualified names in an ON clause that exactly one table in scope has get that table's alias.
    /// </summary>
    static void QualifyJoins(List<Node> items, Func<string, ISet<string>> columns)
    {
        foreach (var g in items.Where(n => n.IsGroup)) QualifyJoins(g.Items, columns);
        for (int f = 0; f < items.Count; f++)
        {
            if (!items[f].Is("FROM")) continue;
            var scope = new List<(string Alias, ISet<string> Cols)>();
            int i = Next(items, f);
            while (i < items.Count)
            {
                // table [AS] alias [WITH (hints)]
                var t = items[i];
                ISet<string> cols = null;
                string alias = t.Text;
                if (t.Kind is 'w' or 'q')
                {
                    int k = i;
                    if (t.IsDbo && At(items, k + 1)?.Kind == '.') k += 2;
                    bool dotted = At(items, k + 1)?.Kind == '.';
                    alias = items[k].Text;
                    cols = dotted ? null : columns(alias);
                    while (At(items, i + 1)?.Kind == '.') i += 2;
                }
                else if (t.Kind != '(') break;
                i = Next(items, i);
                if (At(items, i)?.Is("AS") ?? false) i = Next(items, i);
                if (At(items, i) is Node a && a.Kind is 'w' or 'q' && !Keywords.Contains(a.Text)) { alias = a.Text; i = Next(items, i); }
                if ((At(items, i)?.Is("WITH") ?? false) && At(items, Next(items, i))?.Kind == '(') i = Next(items, Next(items, i));
                scope.Add((alias, cols));
                if (At(items, i)?.Is("ON") ?? false)
                {
                    int end = Next(items, i);
                    while (end < items.Count && items[end].Kind != ';' && items[end].Kind != ',' && !JoinWords.Any(items[end].Is) && !FromEnd.Any(items[end].Is)) end++;
                    if (scope.All(s => s.Cols != null)) Qualify(items, Next(items, i), end, scope);
                    i = end;
                }
                if (At(items, i)?.Kind == ',') { i = Next(items, i); continue; }
                if (i >= items.Count || !JoinWords.Any(items[i].Is)) break;
                while (i < items.Count && JoinWords.Any(items[i].Is)) i = Next(items, i);
            }
        }
    }

    static void Qualify(List<Node> items, int from, int to, List<(string Alias, ISet<string> Cols)> scope)
    {
        for (int i = from; i < to && i < items.Count; i++)
        {
            var n = items[i];
            if (n.Kind == 'C' || (n.Kind == '(' && !n.Items.Any(x => x.Is("SELECT")))) { Qualify(n.Items, 0, n.Items.Count, scope); continue; }
            if (n.Kind is not ('w' or 'q') || (n.Kind == 'w' && (Keywords.Contains(n.Text) || n.Is("NULL"))) || (i > 0 && items[i - 1].Kind == '.')) continue;
            int next = Skip(items, i + 1);
            if (At(items, next)?.Kind is '.' or '(') continue;
            var owners = scope.Where(s => s.Cols.Contains(n.Text)).ToList();
            if (owners.Count != 1) continue;
            items.InsertRange(i, [new Node('q', owners[0].Alias), new Node('.', ".")]);
            i += 2; to += 2;
        }
    }

    // ---------------------------------------------------------------- expressions: '+' and text/number comparisons

    /// <summary>A run of operands joined by arithmetic operators, e.g. "a.b + f(x) * 2".</summary>
    sealed class Chain
    {
        public string Text = "";
        public bool Bare, Number, Literal;   // bare column reference; numeric literal; any literal or parameter
        public bool Changed;                 // rewritten ('+' or wrapped), else the original nodes are kept
        public List<Node> Nodes;
        public override string ToString() => Text;
    }

    /// <summary>
    /// T-SQL '+' concatenates when both sides are strings and adds otherwise (SQLite's '+' always adds), so
    /// each '+' becomes tsql_add(a, b), which decides per value. Comparisons of an expression with a numeric
    /// literal, e.g. ISNULL(ContaExportacao, 0) &lt;&gt; 70083 on a varchar column, compare numerically in SQL
    /// Server (the text is converted to int); SQLite would call any text greater than any number. So the
    /// non-literal side, when it is not a bare column (columns already get SQLite's affinity conversion), is
    /// wrapped in tsql_num(), which turns numeric text into a number. Same for "expr IN (1, 2)".
    /// </summary>
    static void RewriteExpressions(List<Node> items)
    {
        var elems = new List<object>();
        for (int i = 0; i < items.Count;)
        {
            if (IsBoundary(items, i) || items[i].Kind == ' ') { elems.Add(items[i++]); continue; }
            int start = i;
            var chain = ParseChain(items, ref i);
            if (chain == null) elems.Add(items[i++]);
            else { chain.Nodes = items.GetRange(start, i - start); elems.Add(chain); }
        }
        for (int k = 0; k < elems.Count; k++)
        {
            if (elems[k] is not Node op) continue;
            if (op.Kind == 'o' && CompareOps.Contains(op.Text))
            {
                var left = Neighbour(elems, k, -1) as Chain;
                var right = Neighbour(elems, k, +1) as Chain;
                if (left == null || right == null) continue;
                if (left.Number && !right.Literal && !right.Bare) Wrap(right);
                else if (right.Number && !left.Literal && !left.Bare) Wrap(left);
            }
            else if (op.Is("IN") && Neighbour(elems, k, +1) is Chain list && list.Text.StartsWith('('))
            {
                int back = k;
                if (Neighbour(elems, k, -1) is Node not && not.Is("NOT")) back = elems.IndexOf(not);
                var left = Neighbour(elems, back, -1) as Chain;
                var inner = Parse(list.Text[1..^1]);
                bool numbers = inner.Any(x => x.Kind == 'n') && !inner.Any(x => x.Is("SELECT"));
                if (left != null && numbers && !left.Literal && !left.Bare) Wrap(left);
            }
        }
        items.Clear();
        foreach (var e in elems)
            if (e is Node node) items.Add(node);
            else if (e is Chain { Changed: true } changed) items.Add(new Node('r', changed.Text));
            else items.AddRange(((Chain)e).Nodes);
    }

    static void Wrap(Chain c) { c.Text = "tsql_num(" + c.Text + ")"; c.Bare = false; c.Changed = true; }

    static object Neighbour(List<object> elems, int k, int step)
    {
        for (int j = k + step; j >= 0 && j < elems.Count; j += step)
            if (!(elems[j] is Node n && n.Kind == ' ')) return elems[j];
        return null;
    }

    static bool IsBoundary(List<Node> items, int i)
    {
        var n = items[i];
        if (n.Kind is ',' or ';') return true;
        if (n.Kind == 'o' && CompareOps.Contains(n.Text)) return true;
        if (n.Kind == 'w' && Keywords.Contains(n.Text))
            return !((n.Is("LEFT") || n.Is("RIGHT") || n.Is("IF")) && At(items, Next(items, i))?.Kind == '('); // LEFT(x, 2) is a call
        return false;
    }

    static Chain ParseChain(List<Node> items, ref int i)
    {
        var units = new List<string>();
        var ops = new List<string>();
        bool bare = false, number = false, literal = false;
        int pos = i, end = i;
        while (true)
        {
            string sign = "";
            while (At(items, pos) is Node s && s.Kind == 'o' && s.Text is "-" or "+") { sign += s.Text; pos = Next(items, pos); }
            int unitStart = pos;
            string unit = ParsePrimary(items, ref pos, out bool uBare, out char kind);
            if (unit == null) { if (units.Count == 0) return null; break; }
            units.Add(sign + unit);
            end = pos;
            if (units.Count == 1) { bare = uBare && sign == ""; number = kind == 'n'; literal = kind is 'n' or 's' or 'p' || (kind == 'w' && items[unitStart].Is("NULL")); }
            int k = pos;
            while (At(items, k)?.Kind == ' ') k++;
            if (At(items, k) is Node op && op.Kind == 'o' && op.Text is "+" or "-" or "*" or "/" or "%" or "||" or "&" or "|" or "^")
            {
                ops.Add(op.Text);
                pos = Next(items, k);
                continue;
            }
            break;
        }
        i = end;
        if (ops.Count > 0) { bare = false; number = false; literal = false; }
        return new Chain { Text = Combine(units, ops), Bare = bare, Number = number, Literal = literal, Changed = ops.Contains("+") };
    }

    /// <summary>Rebuilds "u0 op u1 op u2…" with '*', '/', '%' binding tighter and each '+' as tsql_add.</summary>
    static string Combine(List<string> units, List<string> ops)
    {
        var terms = new List<string> { units[0] };
        var addOps = new List<string>();
        for (int k = 0; k < ops.Count; k++)
        {
            if (ops[k] is "*" or "/" or "%") terms[^1] = terms[^1] + " " + ops[k] + " " + units[k + 1];
            else { addOps.Add(ops[k]); terms.Add(units[k + 1]); }
        }
        string acc = terms[0];
        for (int k = 0; k < addOps.Count; k++)
            acc = addOps[k] == "+" ? $"tsql_add({acc}, {terms[k + 1]})" : $"{acc} {addOps[k]} {terms[k + 1]}";
        return acc;
    }

    static string ParsePrimary(List<Node> items, ref int pos, out bool bare, out char kind)
    {
        bare = false;
        var n = At(items, pos);
        kind = n?.Kind ?? '\0';
        if (n == null || IsBoundary(items, pos)) return null;
        if (n.Kind is 's' or 'n' or 'p' or '(' or 'C' or 'r') { pos++; return n.ToString(); }
        if (n.Kind is not ('w' or 'q')) return null;
        var sb = new StringBuilder(n.ToString());
        pos++;
        while (At(items, pos)?.Kind == '.' && At(items, pos + 1) is Node part && (part.Kind is 'w' or 'q' || part.Text == "*"))
        {
            sb.Append('.').Append(part.ToString());
            pos += 2;
        }
        int call = Skip(items, pos);
        if (At(items, call)?.Kind == '(' && !n.Is("NULL"))
        {
            sb.Append(Render(items.GetRange(pos, call - pos + 1)));
            pos = call + 1;
        }
        else bare = true;
        return sb.ToString();
    }

    // ---------------------------------------------------------------- schema (CREATE TABLE)

    /// <summary>
    /// Translates the schema file: CREATE TABLE statements get SQLite types that keep the T-SQL name as the
    /// declared type (so result columns can be typed like SQL Server's), money/decimal get REAL storage,
    /// text columns the case-insensitive collation, IDENTITY keys become INTEGER PRIMARY KEY AUTOINCREMENT,
    /// and datetime columns get triggers that store values as canonical text. Other statements pass through
    /// Translate.
    /// </summary>
    public static List<string> TranslateSchema(string sql)
    {
        var result = new List<string>();
        var items = Parse(sql);
        SplitStatements(items);
        var stmt = new List<Node>();
        foreach (var n in items.Append(new Node(';', ";")))
        {
            if (n.Kind != ';') { stmt.Add(n); continue; }
            var sig = stmt.Where(x => x.Kind != ' ').ToList();
            if (sig.Count >= 3 && sig[0].Is("CREATE") && sig[1].Is("TABLE"))
                result.AddRange(CreateTable(sig));
            else if (sig.Count > 0)
                result.Add(Translate(Render(stmt)));
            stmt.Clear();
        }
        return result;
    }

    static IEnumerable<string> CreateTable(List<Node> sig)
    {
        int k = 2;
        if (sig[k].IsDbo && At(sig, k + 1)?.Kind == '.') k += 2;
        string table = sig[k].Text;
        var body = sig.Skip(k + 1).FirstOrDefault(x => x.Kind == '(') ?? throw new TSqlException(102, $"Incorrect syntax near '{table}'.");
        var defs = new List<List<Node>> { new() };
        foreach (var x in body.Items)
            if (x.Kind == ',') defs.Add(new()); else if (x.Kind != ' ') defs[^1].Add(x);
        var cols = new List<string>();
        var dates = new List<string>();
        bool hasPk = defs.Any(d => d.Any(x => x.Is("PRIMARY")) && !d.Any(x => x.Is("IDENTITY")));
        foreach (var d in defs.Where(d => d.Count > 0))
        {
            // Table-level constraints pass through with CLUSTERED and NONCLUSTERED dropped, so SQL
            // Server's choice of index layout has no effect here.
            if (d[0].Is("PRIMARY") || d[0].Is("CONSTRAINT") || d[0].Is("UNIQUE") || d[0].Is("FOREIGN") || d[0].Is("CHECK"))
            {
                cols.Add(string.Join(" ", d.Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED"))));
                continue;
            }
            string name = d[0].Text;
            int p = 1;
            var typeWords = new List<string>();
            while (p < d.Count && d[p].Kind is 'w' or 'q' && !IsConstraintWord(d[p])) typeWords.Add(d[p++].Text.ToLowerInvariant());
            string args = p < d.Count && d[p].Kind == '(' ? Render(d[p++].Items).Replace(" ", "").ToLowerInvariant() : null;
            string type = string.Join(" ", typeWords);
            bool identity = false;
            var rest = new List<string>();
            for (; p < d.Count; p++)
            {
                // IDENTITY's seed and increment are skipped: numbering comes from SQLite's
                // AUTOINCREMENT, which starts at 1 and steps by 1, whatever SQL Server's
                // IDENTITY(seed, increment) would give.
                if (d[p].Is("IDENTITY")) { identity = true; if (At(d, p + 1)?.Kind == '(') p++; }
                else if (d[p].Is("CLUSTERED") || d[p].Is("NONCLUSTERED")) { }
                else if (d[p].Is("COLLATE")) p++;
                else if (d[p].Is("DEFAULT") && At(d, p + 1)?.Kind == 'w' && At(d, p + 2)?.Kind == '(')
                { rest.Add($"DEFAULT ({d[p + 1]}{d[p + 2]})"); p += 2; }   // SQLite wants DEFAULT (getdate())
                else rest.Add(d[p].ToString());
            }
            string constraints = string.Join(" ", rest);
            string decl;
            // When another column holds the primary key, an IDENTITY column gets only its plain
            // type, so it is not numbered automatically as SQL Server would number it.
            if (identity && !hasPk)
            {
                decl = "integer PRIMARY KEY AUTOINCREMENT";
                constraints = Regex.Replace(constraints, @"\bPRIMARY\s+KEY\b|\bNOT\s+NULL\b", "", RegexOptions.IgnoreCase).Trim();
            }
            else decl = SqliteType(type, args);
            if (type is "datetime" or "smalldatetime" or "date" or "datetime2") dates.Add(name);
            if (type is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext") decl += " COLLATE " + Collation;
            cols.Add($"{Quote(name)} {decl} {constraints}".TrimEnd());
        }
        yield return $"CREATE TABLE {Quote(table)} (\n  {string.Join(",\n  ", cols)}\n)";
        if (dates.Count > 0)
        {
            string set = string.Join(", ", dates.Select(c => $"{Quote(c)} = tsql_dt({Quote(c)})"));
            yield return $"CREATE TRIGGER {Quote(table + "_dates_ins")} AFTER INSERT ON {Quote(table)} BEGIN UPDATE {Quote(table)} SET {set} WHERE rowid = NEW.rowid; END";
            yield return $"CREATE TRIGGER {Quote(table + "_dates_upd")} AFTER UPDATE OF {string.Join(", ", dates.Select(Quote))} ON {Quote(table)} BEGIN UPDATE {Quote(table)} SET {set} WHERE rowid = NEW.rowid; END";
        }
    }

    static bool IsConstraintWord(Node n) =>
        new[] { "NOT", "NULL", "PRIMARY", "IDENTITY", "DEFAULT", "UNIQUE", "CONSTRAINT", "COLLATE", "CHECK", "REFERENCES", "CLUSTERED", "NONCLUSTERED" }.Any(n.Is);

    static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    /// <summary>T-SQL column type → SQLite declared type; the declared type keeps the T-SQL name for typing results.</summary>
    static string SqliteType(string type, string args)
    {
        if (args == "max") args = "-1";
        string withArgs = args == null ? type : $"{type}({args})";
        return type switch
        {
            "money" or "smallmoney" or "decimal" or "numeric" => "real " + withArgs,   // REAL storage: 100.00 stays a real number
            _ => withArgs,
        };
    }

    /// <summary>Parses a declared type back: "real decimal(15,2)" → ("decimal", 15, 2); "varchar(-1)" → ("varchar", -1, null).</summary>
    public static (string Name, int? A, int? B) ParseDeclType(string decl)
    {
        if (string.IsNullOrEmpty(decl)) return (null, null, null);
        var m = Regex.Match(decl.Trim().ToLowerInvariant(), @"^(?:real\s+(?=\w))?([a-z0-9_ ]+?)\s*(?:\(\s*(-?\d+|max)\s*(?:,\s*(\d+)\s*)?\))?$");
        if (!m.Success) return (decl.ToLowerInvariant(), null, null);
        int? a = m.Groups[2].Success ? (m.Groups[2].Value == "max" ? -1 : int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)) : null;
        int? b = m.Groups[3].Success ? int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) : null;
        return (m.Groups[1].Value.Trim(), a, b);
    }
}

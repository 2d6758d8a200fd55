// A stand-in for SQL Server: rewrites one T-SQL statement (already split and with variables substituted) into PostgreSQL.
using System.Collections.Concurrent;
using System.Globalization;

namespace SqlServerStandIn;

// What the stand-in learned from the DDL it ran: declared spellings and column kinds (num, text, date, bit, other, mixed).
public class Catalog
{
    public ConcurrentDictionary<string, string> Names = new();
    public ConcurrentDictionary<string, string> Kinds = new();

    public string Kind(string col) => Kinds.TryGetValue(col.ToLowerInvariant(), out var k) ? k : null;

    public void AddColumn(string name, string kind, List<(string, string, string)> persist)
    {
        string l = name.ToLowerInvariant();
        if (Names.TryAdd(l, name)) persist?.Add(("name", l, name));
        if (kind == null) return;
        string k = Kinds.AddOrUpdate(l, kind, (_, old) => old == kind ? old : "mixed");
        persist?.Add(("kind", l, k));
    }
}

public class Translator
{
    readonly Catalog cat;
    readonly Func<string, List<string>> columnsOf;
    // Spellings of the result columns this statement names (aliases, written column names), lower → as written.
    public Dictionary<string, string> Spell = new();
    // The lower-case names of Spell that are aliases (AS x, x = …): a star over a derived table keeps them as written.
    public HashSet<string> Aliases = new();
    // Columns declared by CREATE TABLE statements translated here: (name, kind).
    public List<(string Name, string Kind)> Declared = new();
    // Names of the statement's result columns by position ("*" where a star stands, "" for an unnamed expression).
    public List<string> TopNames;
    public bool DeclaredTemp;

    public Translator(Catalog catalog, Func<string, List<string>> columnsOfQuery)
    {
        cat = catalog;
        columnsOf = columnsOfQuery;
    }

    static readonly HashSet<string> Clause = new(StringComparer.OrdinalIgnoreCase)
        { "FROM", "INTO", "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "FOR", "OPTION", "WINDOW" };
    static readonly HashSet<string> SetOps = new(StringComparer.OrdinalIgnoreCase) { "UNION", "EXCEPT", "INTERSECT" };
    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
        { "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "READUNCOMMITTED", "TABLOCK", "TABLOCKX", "PAGLOCK", "XLOCK", "NOWAIT" };
    static readonly HashSet<string> CompareOps = new() { "=", "<>", "!=", "<", ">", "<=", ">=" };

    public string Translate(List<Tok> st)
    {
        if (st.Count == 0) return "";
        var f = st[0];
        if (f.Is("CREATE") || f.Is("ALTER"))
        {
            var ddl = Ddl(st);
            if (ddl != null) return ddl;
        }
        var t = Rw(st, true);
        if (t[0].Is("INSERT")) t = Insert(t);
        else if (t[0].Is("UPDATE")) t = Update(t);
        else if (t[0].Is("DELETE")) t = Delete(t);
        return Sql.Emit(t);
    }

    // ---- expressions and queries, recursively through groups ----

    public List<Tok> Rw(List<Tok> l, bool top = false)
    {
        l = SetTypes(l);
        var o = new List<Tok>();
        for (int i = 0; i < l.Count; i++)
        {
            var t = l[i];
            var next = i + 1 < l.Count ? l[i + 1] : null;
            // The dbo schema prefix is dropped, so PostgreSQL's search path picks the table, where
            // SQL Server looks in schema dbo.
            if ((t.Is("dbo") || (t.Kind == K.Name && t.Lower == "dbo")) && next != null && next.IsOp(".")) { i++; continue; }
            if (t.IsIdent && next != null && next.IsOp(".") && i + 2 < l.Count && l[i + 2].IsOp(".")) { i += 2; continue; }
            // Table hints such as NOLOCK or UPDLOCK are removed, so they change no locking here,
            // unlike SQL Server, where they change locks and isolation.
            if (t.Is("WITH") && next?.Kind == K.Group && IsHints(next)) { i++; continue; }
            if (t.Kind == K.Group && IsHints(t) && o.Count > 0 && o[^1].IsIdent) continue;
            if (t.Kind == K.Word && next?.Kind == K.Group && !t.Is("TOP"))
            {
                o.AddRange(Call(t, next));
                i++;
                continue;
            }
            if (t.Kind == K.Group) { o.Add(Tok.G(Rw(t.Kids))); continue; }
            // ILIKE ignores case on every string, where SQL Server's LIKE follows the collation of
            // its operands and is case-sensitive under a CS collation.
            if (t.Is("LIKE")) { o.Add(Tok.W("ILIKE")); continue; }
            if (t.Is("CROSS") && next != null && next.Is("APPLY")) { o.Add(Tok.R("CROSS JOIN LATERAL")); i++; continue; }
            o.Add(t);
        }
        Collate(o);
        EmptyStrings(o);
        UnionOrder(o);
        OrderNulls(o);
        Pivot(o);
        var selects = new List<int>();
        for (int i = 0; i < o.Count; i++) if (o[i].Is("SELECT")) selects.Add(i);
        for (int k = selects.Count - 1; k >= 0; k--) Select(o, selects[k], top);
        return o;
    }

    // SELECT t.a x, … UNION SELECT … ORDER BY t.a: SQL Server finds t.a in the first select list; PostgreSQL needs its position.
    static void UnionOrder(List<Tok> o)
    {
        int set = o.FindIndex(t => t.Kind == K.Word && SetOps.Contains(t.Text));
        int ord = o.FindLastIndex(t => t.Is("ORDER"));
        int sel = o.FindIndex(t => t.Is("SELECT"));
        if (set < 0 || ord < set || sel < 0 || sel > set || ord + 1 >= o.Count || !o[ord + 1].Is("BY")) return;
        int p = sel + 1, q = p;
        while (q < set && !(o[q].Kind == K.Word && Clause.Contains(o[q].Text))) q++;
        if (p < q && (o[p].Is("DISTINCT") || o[p].Is("ALL"))) p++;
        if (p < q && o[p].Is("TOP")) { p += 2; if (p < q && o[p].Is("PERCENT")) p++; }
        var exprs = Sql.SplitCommas(o.GetRange(p, q - p)).Select(it =>
        {
            int c = it.Count;
            if (c >= 3 && it[1].IsOp("=") && it[0].IsIdent) return it.GetRange(2, c - 2);
            if (c >= 3 && it[c - 2].Is("AS")) return it.GetRange(0, c - 2);
            if (c >= 2 && it[c - 1].IsIdent && EndsExpr(it[c - 2])) return it.GetRange(0, c - 1);
            return it;
        }).Select(e => Sql.Emit(e)).ToList();
        int end = ord + 2;
        while (end < o.Count && !(o[end].Kind == K.Word && OrderEnd.Contains(o[end].Text))) end++;
        var items = Sql.SplitCommas(o.GetRange(ord + 2, end - ord - 2));
        foreach (var it in items)
        {
            int n = it.Count > 1 && (it[^1].Is("ASC") || it[^1].Is("DESC")) ? it.Count - 1 : it.Count;
            if (!it.GetRange(0, n).Any(t => t.IsOp("."))) continue;
            int k = exprs.FindIndex(e => e.Equals(Sql.Emit(it.GetRange(0, n)), StringComparison.OrdinalIgnoreCase));
            if (k < 0) continue;
            it.RemoveRange(0, n);
            it.Insert(0, new Tok(K.Num, (k + 1).ToString(CultureInfo.InvariantCulture)));
        }
        o.RemoveRange(ord + 2, end - ord - 2);
        o.InsertRange(ord + 2, Sql.JoinCommas(items));
    }

    static readonly HashSet<string> OrderEnd = new(StringComparer.OrdinalIgnoreCase)
        { "OFFSET", "FETCH", "FOR", "OPTION", "UNION", "EXCEPT", "INTERSECT" };

    // ORDER BY x [ASC|DESC]: SQL Server sorts NULL as the lowest value, so NULLS FIRST ascending and NULLS LAST descending.
    static void OrderNulls(List<Tok> o)
    {
        for (int k = 0; k + 1 < o.Count; k++)
        {
            if (!o[k].Is("ORDER") || !o[k + 1].Is("BY")) continue;
            for (int i = k + 2; ; i++)
            {
                bool end = i == o.Count || (o[i].Kind == K.Word && OrderEnd.Contains(o[i].Text));
                if (!end && !o[i].IsOp(",")) continue;
                o.Insert(i, Tok.R(o[i - 1].Is("DESC") ? "NULLS LAST" : "NULLS FIRST"));
                k = ++i;
                if (end) break;
            }
        }
    }

    // SELECT CAST(x AS varchar) … UNION SELECT 0 / a decimal column …: SQL Server converts the string branch to the number
    // (or date) by type precedence, PostgreSQL refuses; the string items of such a column are cast to numeric (timestamp),
    // and a '' item becomes 0 (1900-01-01), as SQL Server reads it.
    List<Tok> SetTypes(List<Tok> l)
    {
        if (!l.Any(t => t.Kind == K.Word && SetOps.Contains(t.Text))) return l;
        var lists = new List<(int At, int End, List<List<Tok>> Items)>();
        for (int s = 0; s < l.Count; s++)
        {
            if (!l[s].Is("SELECT")) continue;
            int p = s + 1;
            if (p < l.Count && (l[p].Is("DISTINCT") || l[p].Is("ALL"))) p++;
            if (p < l.Count && l[p].Is("TOP"))
            {
                p += 2;
                if (p < l.Count && l[p].Is("PERCENT")) p++;
                if (p + 1 < l.Count && l[p].Is("WITH") && l[p + 1].Is("TIES")) p += 2;
            }
            int e = p;
            while (e < l.Count && !(l[e].Kind == K.Word && Clause.Contains(l[e].Text))) e++;
            lists.Add((p, e, Sql.SplitCommas(l.GetRange(p, e - p))));
        }
        lists.RemoveAll(x => x.Items.Any(it => it.Count > 0 && it[^1].IsOp("*")));
        if (lists.Count < 2 || lists.Any(x => x.Items.Count != lists[0].Items.Count)) return l;
        int cols = lists[0].Items.Count;
        var exprs = lists.Select(x => x.Items.Select(ItemExpr).ToList()).ToList();
        for (int c = 0; c < cols; c++)
        {
            var kinds = lists.Select((x, b) => ExprKind(x.Items[c].GetRange(exprs[b][c].Item1, exprs[b][c].Item2))).ToList();
            string to = kinds.Contains("num") ? "numeric" : kinds.Contains("date") ? "timestamp(3)" : null;
            if (to == null || !kinds.Contains("text")) continue;
            for (int b = 0; b < lists.Count; b++)
            {
                if (kinds[b] != "text") continue;
                var (at, n) = exprs[b][c];
                var item = lists[b].Items[c];
                if (n == 1 && IsEmpty(item[at])) { item[at] = ForKind(to == "numeric" ? "num" : "date", item[at]); continue; }
                var wrapped = new List<Tok> { Tok.R("CAST"), Tok.G(item.GetRange(at, n).Append(Tok.W("AS")).Append(Tok.R(to)).ToList()) };
                item.RemoveRange(at, n);
                item.InsertRange(at, wrapped);
            }
        }
        l = new List<Tok>(l);
        for (int b = lists.Count - 1; b >= 0; b--)
        {
            l.RemoveRange(lists[b].At, lists[b].End - lists[b].At);
            l.InsertRange(lists[b].At, Sql.JoinCommas(lists[b].Items));
        }
        return l;
    }

    // The expression of a select item without its alias: (start, count) in the item.
    static (int, int) ItemExpr(List<Tok> it)
    {
        int c = it.Count;
        if (c >= 3 && it[1].IsOp("=") && (it[0].IsIdent || it[0].Kind == K.Str)) return (2, c - 2);
        if (c >= 3 && it[c - 2].Is("AS")) return (0, c - 2);
        if (c >= 2 && (it[c - 1].IsIdent || it[c - 1].Kind == K.Str) && EndsExpr(it[c - 2])) return (0, c - 1);
        return (0, c);
    }

    string ExprKind(List<Tok> x)
    {
        if (x.Count == 1 && x[0].Kind == K.Str) return "text";
        if (x.Count == 1 && x[0].Kind == K.Num) return "num";
        if (x.Count >= 1 && x[^1].IsIdent && (x.Count == 1 || (x.Count == 3 && x[1].IsOp(".")))) return cat.Kind(x[^1].Text);
        if (x.Count != 2 || x[1].Kind != K.Group || x[0].Kind != K.Word) return null;
        var kids = x[1].Kids;
        List<Tok> type = null;
        if (x[0].Is("CAST")) { int k = kids.FindLastIndex(t => t.Is("AS")); if (k >= 0) type = kids.GetRange(k + 1, kids.Count - k - 1); }
        else if (x[0].Is("CONVERT")) type = Sql.SplitCommas(kids)[0];
        else if (x[0].Is("ISNULL") || x[0].Is("COALESCE")) return ExprKind(Sql.SplitCommas(kids)[0]);
        return type == null || type.Count == 0 ? null : KindOf(DataType(type, false));
    }

    static bool IsHints(Tok g) => g.Kids.Count > 0 && g.Kids.All(k => k.IsOp(",") || (k.Kind == K.Word && Hints.Contains(k.Text)));

    List<Tok> RwPart(List<Tok> l) => Rw(l);

    static List<Tok> Fn(string name, params List<Tok>[] args) => new() { Tok.R(name), Tok.G(Sql.JoinCommas(args)) };
    static List<Tok> One(Tok t) => new() { t };

    List<Tok> Call(Tok name, Tok group)
    {
        var args = group.Kids.Count == 0 ? new List<List<Tok>>() : Sql.SplitCommas(group.Kids);
        string n = name.Kind == K.Word ? name.Text.ToUpperInvariant() : "";
        switch (n)
        {
            case "CAST":
            case "TRY_CAST":
            {
                int k = -1;
                for (int i = group.Kids.Count - 1; i >= 0; i--) if (group.Kids[i].Is("AS")) { k = i; break; }
                if (k < 0) break;
                return Cast(RwPart(group.Kids.GetRange(0, k)), group.Kids.GetRange(k + 1, group.Kids.Count - k - 1), null);
            }
            case "CONVERT":
            case "TRY_CONVERT":
                if (args.Count < 2) break;
                return Cast(RwPart(args[1]), args[0], args.Count > 2 ? RwPart(args[2]) : null);
            case "CHAR":
            case "NCHAR":
                return Fn("chr", args.Select(RwPart).ToArray());
            case "DATEADD":
            case "DATEDIFF":
            case "DATEPART":
            case "DATENAME":
            {
                var rest = args.Skip(1).Select(RwPart).Prepend(One(Tok.S(DatePart(args[0])))).ToArray();
                return Fn(n.ToLowerInvariant(), rest);
            }
            case "IIF":
                if (args.Count != 3) break;
                return new List<Tok> { Tok.W("CASE"), Tok.W("WHEN") }.Concat(RwPart(args[0])).Append(Tok.W("THEN"))
                    .Concat(RwPart(args[1])).Append(Tok.W("ELSE")).Concat(RwPart(args[2])).Append(Tok.W("END")).ToList();
            case "OBJECT_ID":
                if (args.Count >= 1 && args[0].Count == 1 && args[0][0].Kind == K.Str)
                    return new List<Tok> { Tok.R("CAST(CAST(to_regclass(" + Sql.Quote(RegName(args[0][0].Text)) + ") AS oid) AS bigint)") };
                break;
            case "COUNT_BIG":
                return Fn("count", args.Select(RwPart).ToArray());
            case "LEN":
            case "DATALENGTH":
                return Fn(n.ToLowerInvariant(), args.Select(RwPart).ToArray());
        }
        return new List<Tok> { name, Tok.G(Rw(group.Kids)) };
    }

    static string DatePart(List<Tok> a)
    {
        string p = a.Count == 1 ? (a[0].Kind == K.Str ? a[0].Text : a[0].Text).ToLowerInvariant() : "day";
        return p switch
        {
            "yy" or "yyyy" or "year" => "year",
            "qq" or "q" or "quarter" => "quarter",
            "mm" or "m" or "month" => "month",
            "dy" or "y" or "dayofyear" => "dayofyear",
            "dd" or "d" or "day" => "day",
            "wk" or "ww" or "week" => "week",
            "dw" or "w" or "weekday" => "weekday",
            "hh" or "hour" => "hour",
            "mi" or "n" or "minute" => "minute",
            "ss" or "s" or "second" => "second",
            "ms" or "millisecond" => "millisecond",
            _ => p
        };
    }

    // 'tempdb..#t' → pg_temp."#t"; 'dbo.t' → t
    static string RegName(string s)
    {
        var parts = s.Split('.').Select(p => p.Trim('[', ']', ' ')).Where(p => p.Length > 0).ToList();
        string last = parts.Count > 0 ? parts[^1] : s;
        return last.StartsWith("#") ? "pg_temp." + Sql.PgName(last) : Sql.PgName(last);
    }

    // CAST(x AS type) and CONVERT(type, x, style) with SQL Server's meaning.
    List<Tok> Cast(List<Tok> x, List<Tok> type, List<Tok> style)
    {
        string tn = type.Count > 0 ? type[0].Text.ToLowerInvariant() : "";
        List<Tok> targs = type.Count > 1 && type[1].Kind == K.Group ? type[1].Kids : null;
        switch (tn)
        {
            case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
            {
                var inner = style != null ? Fn("tsql_convert_str", x, style) : Fn("tsql_str", x);
                string len = targs != null && targs.Count == 1 ? targs[0].Text : (tn is "text" or "ntext" ? "max" : "30");
                if (tn == "sysname") len = "128";
                if (len.Equals("max", StringComparison.OrdinalIgnoreCase)) return inner;
                return Fn("left", inner, One(new Tok(K.Num, len)));
            }
            case "int": case "integer": return Fn("tsql_int", x);
            case "smallint": case "tinyint": return Fn("tsql_smallint", x);
            case "bigint": return Fn("tsql_bigint", x);
            case "datetime": case "datetime2": case "smalldatetime":
                return style != null ? Fn("tsql_convert_date", x, style) : CastTo(x, "timestamp(3)");
            case "date":
                return CastTo(style != null ? Fn("tsql_convert_date", x, style) : x, "date");
        }
        return CastTo(x, DataType(type, false));
    }

    static List<Tok> CastTo(List<Tok> x, string pgType) =>
        new List<Tok> { Tok.R("CAST") , Tok.G(x.Append(Tok.W("AS")).Append(Tok.R(pgType)).ToList()) };

    // A T-SQL data type as PostgreSQL's (text types as citext in tables).
    public static string DataType(List<Tok> type, bool ddl)
    {
        string tn = type.Count > 0 ? type[0].Text.ToLowerInvariant() : "";
        List<Tok> a = type.Count > 1 && type[1].Kind == K.Group ? type[1].Kids.Where(k => !k.IsOp(",")).ToList() : null;
        switch (tn)
        {
            case "int": case "integer": return "integer";
            case "bigint": return "bigint";
            case "smallint": case "tinyint": return "smallint";
            case "bit": return "boolean";
            // timestamp(3) keeps any millisecond, where SQL Server's datetime rounds to steps of
            // 1/300 second and smalldatetime to whole minutes.
            case "datetime": case "smalldatetime": return "timestamp(3)";
            // At most six fractional digits are kept and a bare datetime2 gets PostgreSQL's
            // default, where SQL Server allows seven digits and uses seven when none are given.
            case "datetime2": return a != null ? "timestamp(" + Math.Min(6, int.Parse(a[0].Text)) + ")" : "timestamp";
            case "datetimeoffset": return "timestamptz";
            case "date": return "date";
            case "time": return "time";
            case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
            case "xml": case "sql_variant":
                return ddl ? "citext" : "text";
            case "decimal": case "numeric":
                return a != null ? "numeric(" + a[0].Text + (a.Count > 1 ? "," + a[1].Text : "") + ")" : "numeric(18,0)";
            case "money": return "numeric(19,4)";
            case "smallmoney": return "numeric(10,4)";
            case "float": return a != null && int.Parse(a[0].Text) <= 24 ? "real" : "double precision";
            case "real": return "real";
            case "uniqueidentifier": return "uuid";
            // rowversion and timestamp become a plain bytea column that gets no value by itself,
            // where SQL Server fills and renews it on every insert and update.
            case "varbinary": case "binary": case "image": case "rowversion": case "timestamp": return "bytea";
        }
        return Sql.Emit(type);
    }

    public static string KindOf(string pgType) => pgType switch
    {
        "integer" or "bigint" or "smallint" or "real" or "double precision" => "num",
        "citext" or "text" => "text",
        "boolean" => "bit",
        "date" => "date",
        _ when pgType.StartsWith("numeric") => "num",
        _ when pgType.StartsWith("timestamp") => "date",
        _ => "other"
    };

    // x LIKE 'p' COLLATE Latin1_General_CI_AI → tsql_ai(x) ILIKE tsql_ai('p'), accents folded; other COLLATE clauses go.
    static void Collate(List<Tok> o)
    {
        for (int k = 0; k < o.Count; k++)
        {
            if (!o[k].Is("COLLATE")) continue;
            string coll = k + 1 < o.Count ? o[k + 1].Text : "";
            o.RemoveRange(k, Math.Min(2, o.Count - k));
            int op = -1;
            if (coll.Contains("_AI", StringComparison.OrdinalIgnoreCase))
                for (int j = k - 1; j >= 0; j--)
                {
                    if (o[j].Is("ILIKE") || (o[j].Kind == K.Op && CompareOps.Contains(o[j].Text))) { op = j; break; }
                    if (IsBoundary(o[j])) break;
                }
            if (op < 1) { k--; continue; }
            int opStart = o[op - 1].Is("NOT") ? op - 1 : op;
            int ls = opStart - 1;
            while (ls >= 0 && !IsBoundary(o[ls])) ls--;
            ls++;
            var repl = Fn("tsql_ai", o.GetRange(ls, opStart - ls)).Concat(o.GetRange(opStart, op - opStart + 1))
                .Concat(Fn("tsql_ai", o.GetRange(op + 1, k - op - 1))).ToList();
            o.RemoveRange(ls, k - ls);
            o.InsertRange(ls, repl);
            k = ls + repl.Count - 1;
        }
    }

    static bool IsBoundary(Tok t) => t.IsOp(",") || t.Is("AND") || t.Is("OR") || t.Is("WHERE") || t.Is("ON") || t.Is("WHEN")
        || t.Is("THEN") || t.Is("ELSE") || t.Is("HAVING") || t.Is("SELECT") || t.Is("SET") || t.Is("IF") || t.Is("WHILE") || t.Is("RETURN");

    // col = '' where col is numeric (or a date, or a bit) in the tables: SQL Server reads '' as 0 (1900-01-01).
    void EmptyStrings(List<Tok> o)
    {
        for (int k = 0; k < o.Count; k++)
        {
            if (o[k].Kind != K.Op || !CompareOps.Contains(o[k].Text)) continue;
            if (k + 1 < o.Count && IsEmpty(o[k + 1]) && k > 0) o[k + 1] = ForKind(ColKind(o, k - 1), o[k + 1]);
            else if (k > 0 && IsEmpty(o[k - 1]) && k + 1 < o.Count) o[k - 1] = ForKind(ColKind(o, k + 1), o[k - 1]);
        }
    }

    static bool IsEmpty(Tok t) => t.Kind == K.Str && t.Text.Trim().Length == 0;

    string ColKind(List<Tok> o, int k) => k >= 0 && k < o.Count && o[k].IsIdent ? cat.Kind(o[k].Text) : null;

    static Tok ForKind(string kind, Tok t) => kind switch
    {
        "num" or "bit" => new Tok(K.Num, "0"),
        "date" => Tok.S("1900-01-01"),
        _ => t
    };

    // ---- SELECT: TOP, select-list aliases, FOR XML PATH('') ----

    void Select(List<Tok> o, int s, bool top)
    {
        int end = s + 1;
        while (end < o.Count && !(o[end].Kind == K.Word && SetOps.Contains(o[end].Text))) end++;
        int p = s + 1;
        bool distinct = false;
        if (p < end && (o[p].Is("DISTINCT") || o[p].Is("ALL"))) { distinct = o[p].Is("DISTINCT"); p++; }
        List<Tok> limit = null;
        int topAt = p;
        if (p < end && o[p].Is("TOP"))
        {
            int q = p + 1;
            var n = q < end ? o[q] : null;
            q++;
            // With PERCENT no LIMIT is set, so every row comes back, where SQL Server returns that
            // share of the rows.
            bool percent = q < end && o[q].Is("PERCENT");
            if (percent) q++;
            // WITH TIES is dropped, so exactly n rows come back, where SQL Server also returns the
            // rows that tie with the last one in ORDER BY.
            if (q + 1 < end && o[q].Is("WITH") && o[q + 1].Is("TIES")) q += 2;
            if (!percent && n != null) limit = n.Kind == K.Group ? n.Kids : One(n);
            o.RemoveRange(p, q - p);
            end -= q - p;
        }
        int listEnd = p;
        while (listEnd < end && !(o[listEnd].Kind == K.Word && Clause.Contains(o[listEnd].Text))) listEnd++;
        var items = Sql.SplitCommas(o.GetRange(p, listEnd - p));
        // A unary plus opening a select item (SELECT TOP(1) + ' - ' + x) changes nothing in T-SQL, also on text.
        foreach (var it in items) if (it.Count > 1 && it[0].IsOp("+")) it.RemoveAt(0);
        int forAt = -1;
        for (int i = listEnd; i < end; i++) if (o[i].Is("FOR") && i + 1 < end && o[i + 1].Is("XML")) { forAt = i; break; }
        if (forAt >= 0)
        {
            ForXml(o, s, p, listEnd, forAt, end, items, distinct);
            return;
        }
        if (listEnd + 1 < end && o[listEnd].Is("INTO") && o[listEnd + 1].Text.StartsWith("#"))
        {
            o.Insert(listEnd + 1, Tok.W("TEMP"));
            end++;
        }
        var names = new List<string>();
        var newItems = items.Select(it => Item(it, names)).ToList();
        if (top) TopNames = names;
        var list = Sql.JoinCommas(newItems);
        o.RemoveRange(p, listEnd - p);
        o.InsertRange(p, list);
        end += list.Count - (listEnd - p);
        if (limit != null)
        {
            var lim = new List<Tok> { Tok.W("LIMIT") };
            lim.AddRange(limit);
            if (end < o.Count)
            {
                var spec = o.GetRange(s, end - s);
                spec.AddRange(lim);
                o.RemoveRange(s, end - s);
                o.Insert(s, Tok.G(spec));
            }
            else o.AddRange(lim);
        }
    }

    List<Tok> Item(List<Tok> it, List<string> names)
    {
        if (it.Count == 0) return it;
        if (it.Count >= 3 && it[1].IsOp("=") && (it[0].IsIdent || it[0].Kind == K.Str) && it[0].Kind != K.Var)
            return Aliased(it.GetRange(2, it.Count - 2), it[0].Text, names);
        int c = it.Count;
        if (c >= 3 && it[c - 2].Is("AS") && (it[c - 1].IsIdent || it[c - 1].Kind == K.Str))
            return Aliased(it.GetRange(0, c - 2), it[c - 1].Text, names);
        if (c >= 2 && (it[c - 1].IsIdent || it[c - 1].Kind == K.Str) && EndsExpr(it[c - 2]))
            return Aliased(it.GetRange(0, c - 1), it[c - 1].Text, names);
        var last = it[c - 1];
        if (last.IsOp("*")) names.Add("*");
        else if (last.IsIdent && (c == 1 || it[c - 2].IsOp(".")))
        {
            Remember(last.Text);
            names.Add(last.Text);
        }
        else names.Add("");
        return it;
    }

    static bool EndsExpr(Tok t) => t.Kind is K.Name or K.Str or K.Num or K.Group or K.Raw or K.Var
        || (t.Kind == K.Word && (!Sql.Reserved.Contains(t.Text) || t.Is("END") || t.Is("NULL")));

    List<Tok> Aliased(List<Tok> expr, string alias, List<string> names)
    {
        names.Add(alias);
        Remember(alias);
        Aliases.Add(alias.ToLowerInvariant());
        return expr.Append(Tok.W("AS")).Append(new Tok(K.Name, alias)).ToList();
    }

    void Remember(string name) => Spell[name.ToLowerInvariant()] = name;

    // (SELECT [DISTINCT] x FROM … [ORDER BY …] FOR XML PATH('')) → (SELECT string_agg(x::text, '' …) FROM …)
    void ForXml(List<Tok> o, int s, int p, int listEnd, int forAt, int end, List<List<Tok>> items, bool distinct)
    {
        // FOR XML PATH('') becomes string_agg over text, so &, < and > come back unchanged, where
        // SQL Server escapes them as XML entities unless TYPE and .value() are used.
        var exprs = items.Select(it =>
        {
            int c = it.Count;
            if (c >= 3 && it[c - 2].Is("AS")) return it.GetRange(0, c - 2);
            return it;
        }).ToList();
        var x = exprs.Count == 1 ? exprs[0] : Fn("concat", exprs.ToArray());
        var xs = new List<Tok> { Tok.G(x), Tok.R("::text") };
        int orderAt = -1;
        for (int i = listEnd; i < forAt; i++) if (o[i].Is("ORDER") && i + 1 < forAt && o[i + 1].Is("BY")) { orderAt = i; break; }
        var agg = new List<Tok>();
        if (distinct) agg.Add(Tok.W("DISTINCT"));
        agg.AddRange(xs);
        agg.Add(Tok.R(", ''"));
        if (orderAt >= 0) agg.AddRange(o.GetRange(orderAt, forAt - orderAt));
        else if (distinct) { agg.Add(Tok.R("ORDER BY")); agg.AddRange(xs); }
        int forEnd = forAt + 2;
        while (forEnd < end && !(o[forEnd].Kind == K.Word && Clause.Contains(o[forEnd].Text))) forEnd++;
        int tailEnd = orderAt >= 0 ? orderAt : forAt;
        var rebuilt = new List<Tok> { o[s] };
        rebuilt.AddRange(new List<Tok> { Tok.R("string_agg"), Tok.G(agg) });
        rebuilt.AddRange(o.GetRange(listEnd, tailEnd - listEnd));
        rebuilt.AddRange(o.GetRange(forEnd, end - forEnd));
        o.RemoveRange(s, end - s);
        o.InsertRange(s, rebuilt);
    }

    // src [AS] a PIVOT (agg(v) FOR col IN ([x], [y])) [AS] p
    //   → (SELECT others, agg(CASE WHEN col = 'x' THEN v END) AS "x", … FROM src [AS] a GROUP BY others) AS p
    void Pivot(List<Tok> o)
    {
        int k = Sql.IndexOfWord(o, "PIVOT");
        if (k < 0 || k + 1 >= o.Count || o[k + 1].Kind != K.Group) return;
        int srcStart = k - 1;
        if (srcStart > 0 && o[srcStart].IsIdent && (o[srcStart - 1].Kind == K.Group || o[srcStart - 1].Is("AS") || o[srcStart - 1].IsIdent)) srcStart--;
        if (srcStart > 0 && o[srcStart].Is("AS")) srcStart--;
        if (srcStart < 0) return;
        var src = o.GetRange(srcStart, k - srcStart);
        var spec = o[k + 1].Kids;
        int forAt = Sql.IndexOfWord(spec, "FOR");
        if (forAt < 2 || spec[0].Kind != K.Word || spec[1].Kind != K.Group) return;
        string agg = spec[0].Text;
        var val = spec[1].Kids;
        var col = spec[forAt + 1];
        var inList = spec[^1].Kids.Where(t => !t.IsOp(",")).ToList();
        string srcSql = Sql.Emit(src);
        var all = columnsOf("SELECT * FROM " + srcSql + (src.Count == 1 ? " AS _p" : "") + " LIMIT 0");
        string valName = val[^1].Lower, colName = col.Lower;
        var others = all.Where(c => c != valName && c != colName).Select(Sql.PgName).ToList();
        var parts = new List<string>(others);
        foreach (var v in inList)
        {
            Remember(v.Text);
            parts.Add(agg + "(CASE WHEN " + Sql.Emit(One(col)) + " = " + Sql.Quote(v.Text) + " THEN " + Sql.Emit(val) + " END) AS " + Sql.PgName(v.Text));
        }
        string sql = "(SELECT " + string.Join(", ", parts) + " FROM " + srcSql + (others.Count > 0 ? " GROUP BY " + string.Join(", ", others) : "") + ")";
        int after = k + 2;
        var repl = new List<Tok> { Tok.R(sql) };
        if (after < o.Count && o[after].Is("AS")) after++;
        if (after < o.Count && o[after].IsIdent) { repl.Add(Tok.W("AS")); repl.Add(o[after]); after++; }
        else repl.Add(Tok.R("AS _pivot"));
        o.RemoveRange(srcStart, after - srcStart);
        o.InsertRange(srcStart, repl);
    }

    // ---- INSERT / UPDATE / DELETE ----

    List<Tok> Insert(List<Tok> t)
    {
        int i = 1;
        var o = new List<Tok> { t[0] };
        if (i < t.Count && t[i].Is("INTO")) i++;
        o.Add(Tok.W("INTO"));
        int cols = -1;
        while (i < t.Count && !t[i].Is("OUTPUT") && !t[i].Is("VALUES") && !t[i].Is("SELECT") && !t[i].Is("DEFAULT") && !t[i].Is("WITH"))
        {
            if (t[i].Kind == K.Group) cols = o.Count;
            o.Add(t[i]);
            i++;
        }
        List<Tok> returning = null;
        if (i < t.Count && t[i].Is("OUTPUT"))
        {
            int j = i + 1;
            while (j < t.Count && !t[j].Is("VALUES") && !t[j].Is("SELECT") && !t[j].Is("DEFAULT") && !(t[j].Kind == K.Group && t[j].Kids.Count > 0 && t[j].Kids[0].Is("SELECT"))) j++;
            returning = StripPrefix(t.GetRange(i + 1, j - i - 1), "INSERTED");
            i = j;
        }
        var rest = t.GetRange(i, t.Count - i);
        if (cols >= 0 && rest.Count > 1 && rest[0].Is("VALUES"))
        {
            var names = Sql.SplitCommas(o[cols].Kids).Select(c => c.Count > 0 ? c[^1].Text : "").ToList();
            for (int r = 1; r < rest.Count; r++)
            {
                if (rest[r].Kind != K.Group) continue;
                var vals = Sql.SplitCommas(rest[r].Kids);
                for (int v = 0; v < vals.Count && v < names.Count; v++)
                    if (vals[v].Count == 1 && IsEmpty(vals[v][0])) vals[v][0] = ForKind(cat.Kind(names[v]), vals[v][0]);
                rest[r] = Tok.G(Sql.JoinCommas(vals));
            }
        }
        o.AddRange(rest);
        if (returning != null) { o.Add(Tok.W("RETURNING")); o.AddRange(returning); }
        return o;
    }

    static List<Tok> StripPrefix(List<Tok> l, string prefix)
    {
        var o = new List<Tok>();
        for (int i = 0; i < l.Count; i++)
        {
            if (l[i].Is(prefix) && i + 1 < l.Count && l[i + 1].IsOp(".")) { i++; continue; }
            o.Add(l[i]);
        }
        return o;
    }

    class FromItem { public List<Tok> Join = new(); public List<Tok> Src = new(); public List<Tok> On; }

    static readonly HashSet<string> JoinWords = new(StringComparer.OrdinalIgnoreCase) { "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER" };

    static List<FromItem> FromItems(List<Tok> f)
    {
        var items = new List<FromItem> { new() };
        bool inOn = false;
        for (int i = 0; i < f.Count; i++)
        {
            var t = f[i];
            if (t.IsOp(",") || (t.Kind == K.Word && JoinWords.Contains(t.Text)))
            {
                if (items[^1].Src.Count > 0) { items.Add(new FromItem()); inOn = false; }
                items[^1].Join.Add(t);
                continue;
            }
            if (t.Is("ON")) { inOn = true; items[^1].On = new List<Tok>(); continue; }
            if (inOn) items[^1].On.Add(t); else items[^1].Src.Add(t);
        }
        return items;
    }

    static string AliasOf(FromItem it)
    {
        var s = it.Src;
        if (s.Count == 0) return "";
        if (s.Count >= 2 && s[^1].IsIdent && !s[^2].IsOp(".")) return s[^1].Lower;
        return s[^1].Lower;
    }

    static List<Tok> TableOf(FromItem it)
    {
        var s = it.Src;
        int n = s.Count;
        if (n >= 3 && s[n - 2].Is("AS")) return s.GetRange(0, n - 2);
        if (n >= 2 && s[n - 1].IsIdent && !s[n - 2].IsOp(".")) return s.GetRange(0, n - 1);
        return s;
    }

    static (int from, int where, int end) Clauses(List<Tok> t, int start)
    {
        int from = -1, where = -1, end = t.Count;
        for (int i = start; i < t.Count; i++)
        {
            if (t[i].Is("FROM") && from < 0 && where < 0) from = i;
            else if (t[i].Is("WHERE") && where < 0) where = i;
            else if (t[i].Is("OPTION")) { end = i; break; }
        }
        return (from, where, end);
    }

    static List<Tok> Conds(IEnumerable<List<Tok>> conds)
    {
        var o = new List<Tok>();
        foreach (var c in conds.Where(c => c != null && c.Count > 0))
        {
            if (o.Count > 0) o.Add(Tok.W("AND"));
            o.Add(Tok.G(c));
        }
        return o;
    }

    List<Tok> Update(List<Tok> t)
    {
        int setAt = Sql.IndexOfWord(t, "SET");
        if (setAt < 2) return t;
        var target = t.GetRange(1, setAt - 1);
        var (from, where, end) = Clauses(t, setAt + 1);
        int setEnd = from >= 0 ? from : where >= 0 ? where : end;
        var sets = StripQualifiers(t.GetRange(setAt + 1, setEnd - setAt - 1));
        var whereCond = where >= 0 ? t.GetRange(where + 1, end - where - 1) : null;
        if (from < 0)
            return Build(new List<Tok> { Tok.W("UPDATE") }, target, One(Tok.W("SET")), sets, whereCond != null ? One(Tok.W("WHERE")) : null, whereCond);
        var items = FromItems(t.GetRange(from + 1, (where >= 0 ? where : end) - from - 1));
        string tgt = target[^1].Lower;
        int m = items.FindIndex(it => AliasOf(it) == tgt);
        var named = items.FindAll(it => TableOf(it)[^1].Lower == tgt);
        if (m < 0 && named.Count == 1) { m = items.IndexOf(named[0]); tgt = AliasOf(named[0]); }
        if (m < 0) return t;
        bool inner = items.Skip(1).All(it => it.Join.All(j => j.Is("JOIN") || j.Is("INNER") || j.IsOp(",") || j.Is("CROSS")));
        if (m == 0 && inner)
        {
            var o = Build(One(Tok.W("UPDATE")), items[0].Src, One(Tok.W("SET")), sets);
            if (items.Count > 1)
            {
                o.Add(Tok.W("FROM"));
                for (int i = 1; i < items.Count; i++)
                {
                    if (i > 1) o.Add(new Tok(K.Op, ","));
                    o.AddRange(items[i].Src);
                }
            }
            var c = Conds(items.Skip(1).Select(it => it.On).Append(whereCond));
            if (c.Count > 0) { o.Add(Tok.W("WHERE")); o.AddRange(c); }
            return o;
        }
        var res = Build(One(Tok.W("UPDATE")), TableOf(items[m]), One(Tok.R("AS _u SET")), sets, One(Tok.W("FROM")), t.GetRange(from + 1, (where >= 0 ? where : end) - from - 1));
        res.Add(Tok.W("WHERE"));
        res.AddRange(Conds(new[] { new List<Tok> { Tok.R("_u.ctid = " + Sql.PgName(tgt) + ".ctid") }, whereCond }));
        return res;
    }

    List<Tok> Delete(List<Tok> t)
    {
        int i = 1;
        if (i < t.Count && t[i].Is("FROM")) i++;
        int targetStart = i;
        while (i < t.Count && !t[i].Is("FROM") && !t[i].Is("WHERE") && !t[i].Is("OUTPUT") && !t[i].Is("OPTION")) i++;
        var target = t.GetRange(targetStart, i - targetStart);
        if (i >= t.Count || !t[i].Is("FROM"))
        {
            var o = new List<Tok> { Tok.W("DELETE"), Tok.W("FROM") };
            o.AddRange(t.GetRange(targetStart, t.Count - targetStart));
            return o;
        }
        var (_, where, end) = Clauses(t, i + 1);
        var fromList = t.GetRange(i + 1, (where >= 0 ? where : end) - i - 1);
        var items = FromItems(fromList);
        string tgt = target[^1].Lower;
        int m = items.FindIndex(it => AliasOf(it) == tgt);
        if (m < 0) m = 0;
        var res = Build(new List<Tok> { Tok.W("DELETE"), Tok.W("FROM") }, TableOf(items[m]), One(Tok.R("AS _d USING")), fromList);
        res.Add(Tok.W("WHERE"));
        var whereCond = where >= 0 ? t.GetRange(where + 1, end - where - 1) : null;
        res.AddRange(Conds(new[] { new List<Tok> { Tok.R("_d.ctid = " + Sql.PgName(AliasOf(items[m])) + ".ctid") }, whereCond }));
        return res;
    }

    static List<Tok> Build(params List<Tok>[] parts)
    {
        var o = new List<Tok>();
        foreach (var p in parts) if (p != null) o.AddRange(p);
        return o;
    }

    // SET a.x = 1, b = 2 → SET x = 1, b = 2
    static List<Tok> StripQualifiers(List<Tok> sets)
    {
        var parts = Sql.SplitCommas(sets);
        foreach (var p in parts)
            if (p.Count >= 4 && p[1].IsOp(".") && (p[3].IsOp("=") || p[3].Kind == K.Op && p[3].Text.EndsWith("=")))
                p.RemoveRange(0, 2);
        return Sql.JoinCommas(parts);
    }

    // ---- DDL ----

    string Ddl(List<Tok> st)
    {
        int i = 1;
        if (st[0].Is("CREATE") && i < st.Count && st[i].Is("TABLE")) return CreateTable(st);
        if (st[0].Is("ALTER") && i < st.Count && st[i].Is("TABLE")) return AlterTable(st);
        if (st[0].Is("CREATE"))
        {
            int k = i;
            bool unique = false;
            while (k < st.Count && (st[k].Is("UNIQUE") || st[k].Is("CLUSTERED") || st[k].Is("NONCLUSTERED"))) { unique |= st[k].Is("UNIQUE"); k++; }
            if (k < st.Count && st[k].Is("INDEX")) return CreateIndex(st, k, unique);
        }
        return null;
    }

    string CreateTable(List<Tok> st)
    {
        var rw = new List<Tok>();
        int g = st.FindIndex(t => t.Kind == K.Group);
        if (g < 0) throw new TsqlException("CREATE TABLE without columns.");
        var name = Rw(st.GetRange(2, g - 2));
        bool temp = name.Count == 1 && name[0].Text.StartsWith("#");
        DeclaredTemp = temp;
        var defs = new List<string>();
        foreach (var d in Sql.SplitCommas(st[g].Kids))
        {
            if (d.Count == 0) continue;
            if (d[0].Is("INDEX")) continue;
            if (d[0].Is("CONSTRAINT") || d[0].Is("PRIMARY") || d[0].Is("UNIQUE") || d[0].Is("FOREIGN") || d[0].Is("CHECK"))
            {
                defs.Add(Sql.Emit(CleanConstraint(d)));
                continue;
            }
            defs.Add(ColumnDef(d));
        }
        return "CREATE " + (temp ? "TEMP " : "") + "TABLE " + Sql.Emit(name) + " (" + string.Join(", ", defs) + ")";
    }

    string ColumnDef(List<Tok> d)
    {
        var name = d[0];
        int i = 1;
        if (i < d.Count && d[i].Is("AS") && i + 1 < d.Count && d[i + 1].Kind == K.Group)
            throw new TsqlException("The stand-in does not support computed columns (" + name.Text + ").");
        var type = new List<Tok>();
        if (i < d.Count) { type.Add(d[i]); i++; }
        if (i < d.Count && d[i].Kind == K.Group) { type.Add(d[i]); i++; }
        string pg = DataType(type, true);
        var rest = new List<Tok>();
        string identity = null;
        for (; i < d.Count; i++)
        {
            var t = d[i];
            if (t.Is("IDENTITY"))
            {
                // GENERATED BY DEFAULT takes explicit values in any INSERT, where SQL Server
                // rejects them unless IDENTITY_INSERT is ON for the table.
                identity = "GENERATED BY DEFAULT AS IDENTITY";
                if (i + 1 < d.Count && d[i + 1].Kind == K.Group)
                {
                    var a = d[i + 1].Kids.Where(k => !k.IsOp(",")).ToList();
                    if (a.Count == 2) identity += " (START WITH " + a[0].Text + " INCREMENT BY " + a[1].Text + ")";
                    i++;
                }
                continue;
            }
            // The column's collation is dropped, so text columns compare by citext rules, which
            // fold case but not accents, whatever collation SQL Server was given.
            if (t.Is("COLLATE")) { i++; continue; }
            if (t.Is("CLUSTERED") || t.Is("NONCLUSTERED") || t.Is("ROWGUIDCOL") || t.Is("SPARSE") || t.Is("FILESTREAM")) continue;
            if (t.Is("NOT") && i + 2 < d.Count && d[i + 1].Is("FOR") && d[i + 2].Is("REPLICATION")) { i += 2; continue; }
            rest.Add(t);
        }
        // An IDENTITY on any other type, such as decimal(10,0), becomes bigint here, where SQL
        // Server keeps the declared decimal or numeric type.
        if (identity != null && pg != "integer" && pg != "bigint" && pg != "smallint") pg = "bigint";
        Declared.Add((name.Text, KindOf(pg)));
        var restSql = Sql.Emit(Rw(rest));
        return Sql.Emit(One(name)) + " " + pg + (identity != null ? " " + identity : "") + (restSql.Length > 0 ? " " + restSql : "");
    }

    static List<Tok> CleanConstraint(List<Tok> d)
    {
        var o = new List<Tok>();
        for (int i = 0; i < d.Count; i++)
        {
            var t = d[i];
            if (t.Is("CLUSTERED") || t.Is("NONCLUSTERED")) continue;
            if (t.Is("WITH") && i + 1 < d.Count && (d[i + 1].Kind == K.Group || d[i + 1].Is("CHECK") || d[i + 1].Is("NOCHECK"))) { i++; continue; }
            if (t.Is("ON") && i + 1 < d.Count && (d[i + 1].Is("PRIMARY") || d[i + 1].Kind == K.Name) && !(i + 1 < d.Count && (d[i + 1].Is("DELETE") || d[i + 1].Is("UPDATE")))) { i++; continue; }
            if (t.Is("dbo") && i + 1 < d.Count && d[i + 1].IsOp(".")) { i++; continue; }
            if (t.Kind == K.Group) { o.Add(Tok.G(t.Kids.Where(k => !k.Is("ASC") && !k.Is("DESC")).ToList())); continue; }
            o.Add(t);
        }
        return o;
    }

    string AlterTable(List<Tok> st)
    {
        int i = 2;
        var name = new List<Tok>();
        while (i < st.Count && !st[i].Is("ADD") && !st[i].Is("ALTER") && !st[i].Is("DROP") && !st[i].Is("WITH") && !st[i].Is("CHECK") && !st[i].Is("NOCHECK")) name.Add(st[i++]);
        name = Rw(name);
        string tn = Sql.Emit(name);
        if (i < st.Count && st[i].Is("WITH")) i += 2;
        // ALTER TABLE … CHECK or NOCHECK CONSTRAINT does nothing here, where SQL Server turns the
        // named constraints on or off.
        if (i >= st.Count || st[i].Is("CHECK") || st[i].Is("NOCHECK")) return "";
        var rest = st.GetRange(i + 1, st.Count - i - 1);
        if (st[i].Is("ADD"))
        {
            if (rest.Count > 0 && (rest[0].Is("CONSTRAINT") || rest[0].Is("PRIMARY") || rest[0].Is("FOREIGN") || rest[0].Is("UNIQUE") || rest[0].Is("CHECK")))
            {
                int def = Sql.IndexOfWord(rest, "DEFAULT");
                int forAt = Sql.IndexOfWord(rest, "FOR");
                if (def >= 0 && forAt > def)
                    return "ALTER TABLE " + tn + " ALTER COLUMN " + Sql.Emit(One(rest[forAt + 1])) + " SET DEFAULT " + Sql.Emit(Rw(rest.GetRange(def + 1, forAt - def - 1)));
                return "ALTER TABLE " + tn + " ADD " + Sql.Emit(Rw(CleanConstraint(rest)));
            }
            return "ALTER TABLE " + tn + " " + string.Join(", ", Sql.SplitCommas(rest).Select(c => "ADD " + ColumnDef(c)));
        }
        if (st[i].Is("ALTER") && rest.Count >= 3 && rest[0].Is("COLUMN"))
        {
            var col = rest[1];
            var type = new List<Tok> { rest[2] };
            if (rest.Count > 3 && rest[3].Kind == K.Group) type.Add(rest[3]);
            string cn = Sql.Emit(One(col));
            string sql = "ALTER TABLE " + tn + " ALTER COLUMN " + cn + " TYPE " + DataType(type, true);
            int nn = Sql.IndexOfWord(rest, "NOT");
            if (nn > 0) sql += ", ALTER COLUMN " + cn + " SET NOT NULL";
            else if (Sql.IndexOfWord(rest, "NULL") > 0) sql += ", ALTER COLUMN " + cn + " DROP NOT NULL";
            return sql;
        }
        return "ALTER TABLE " + tn + " " + Sql.Emit(Rw(st.GetRange(i, st.Count - i)));
    }

    string CreateIndex(List<Tok> st, int k, bool unique)
    {
        var name = st[k + 1];
        int on = Sql.IndexOfWord(st, "ON", k);
        int g = st.FindIndex(on, t => t.Kind == K.Group);
        var table = Rw(st.GetRange(on + 1, g - on - 1));
        var cols = Tok.G(st[g].Kids.Where(t => !t.Is("ASC") && !t.Is("DESC")).ToList());
        var tail = new List<Tok>();
        for (int i = g + 1; i < st.Count; i++)
        {
            if (st[i].Is("WITH") || (st[i].Is("ON") && i > g)) break;
            tail.Add(st[i]);
        }
        // The index name gets the table name as a prefix, since PostgreSQL index names must be
        // unique across the schema, while SQL Server's need only be unique within their table.
        string idx = Sql.PgName(Sql.Emit(table).Trim('"') + "_" + name.Text);
        return "CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + idx + " ON " + Sql.Emit(table) + " " + Sql.Emit(One(cols)) + (tail.Count > 0 ? " " + Sql.Emit(Rw(tail)) : "");
    }
}

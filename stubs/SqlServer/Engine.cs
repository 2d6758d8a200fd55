// A stand-in for SQL Server: runs T-SQL batches and procedures on one PostgreSQL session.
using System.Collections.Concurrent;
using System.Globalization;
using Npgsql;

namespace SqlServerStandIn;

public class Var
{
    public string Type;   // T-SQL base type name, lower case ("int", "varchar", "datetime" …)
    public int Len = -1;  // varchar(n) length
    public object Value;
    public bool Typed;    // substituted as a typed literal (procedure variables) or left untyped (sp_executesql values)
}

public class Frame
{
    public Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public bool NoCount;
    public int Return;
    public long RowCount;
    public List<Tok> Capture;  // INSERT INTO t (cols) … of INSERT … EXEC
    public int Depth;
}

public enum Flow { Next, Break, Continue, Return }

public abstract class Stmt { }
public class SimpleStmt : Stmt { public List<Tok> T; }
public class BlockStmt : Stmt { public List<Stmt> Body = new(); }
public class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
public class WhileStmt : Stmt { public List<Tok> Cond; public Stmt Body; }
public class TryStmt : Stmt { public BlockStmt Try, Catch; }

public class Param { public string Name, Type; public int Len = -1; public List<Tok> Default; public bool Output; }
public class Proc { public string Name; public List<Param> Params = new(); public List<Stmt> Body; }

// Splits a token list into statements: by ';' or where a new statement begins, as SQL Server does.
public class StmtParser
{
    public static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "MERGE", "CREATE", "ALTER", "DROP", "TRUNCATE", "DECLARE", "SET", "IF", "ELSE",
        "WHILE", "BEGIN", "END", "EXEC", "EXECUTE", "RETURN", "PRINT", "USE", "COMMIT", "ROLLBACK", "SAVE", "BREAK", "CONTINUE",
        "RAISERROR", "GRANT", "DENY", "REVOKE", "GO", "THROW"
    };
    static readonly HashSet<string> Objects = new(StringComparer.OrdinalIgnoreCase) { "PROC", "PROCEDURE", "FUNCTION", "VIEW", "TRIGGER" };

    readonly List<Tok> t;
    int p;
    public StmtParser(List<Tok> tokens) { t = tokens; }

    public List<Stmt> All()
    {
        var l = new List<Stmt>();
        while (true)
        {
            Skip();
            if (p >= t.Count) return l;
            l.Add(One());
        }
    }

    void Skip() { while (p < t.Count && t[p].IsOp(";")) p++; }

    Stmt One()
    {
        Skip();
        if (p >= t.Count) throw new TsqlException("Incorrect syntax near the end of the batch.", 102);
        var f = t[p];
        var n = p + 1 < t.Count ? t[p + 1] : null;
        if (f.Is("BEGIN") && n != null && n.Is("TRY"))
        {
            p += 2;
            var tr = new TryStmt { Try = Until("TRY") };
            if (p + 1 >= t.Count || !t[p].Is("BEGIN") || !t[p + 1].Is("CATCH")) throw new TsqlException("BEGIN TRY needs BEGIN CATCH.", 102);
            p += 2;
            tr.Catch = Until("CATCH");
            return tr;
        }
        if (f.Is("BEGIN") && !(n != null && (n.Is("TRAN") || n.Is("TRANSACTION") || n.Is("DISTRIBUTED"))))
        {
            p++;
            var b = new BlockStmt();
            while (true)
            {
                Skip();
                if (p >= t.Count) throw new TsqlException("BEGIN without END.", 102);
                if (t[p].Is("END")) { p++; return b; }
                b.Body.Add(One());
            }
        }
        if (f.Is("IF") || f.Is("WHILE"))
        {
            p++;
            var cond = Cond();
            var body = One();
            if (f.Is("WHILE")) return new WhileStmt { Cond = cond, Body = body };
            var st = new IfStmt { Cond = cond, Then = body };
            int save = p;
            Skip();
            if (p < t.Count && t[p].Is("ELSE")) { p++; st.Else = One(); }
            else p = save;
            return st;
        }
        return Simple();
    }

    BlockStmt Until(string word)
    {
        var b = new BlockStmt();
        while (true)
        {
            Skip();
            if (p + 1 >= t.Count) throw new TsqlException("BEGIN " + word + " without END " + word + ".", 102);
            if (t[p].Is("END") && t[p + 1].Is(word)) { p += 2; return b; }
            b.Body.Add(One());
        }
    }

    List<Tok> Cond()
    {
        int start = p, depth = 0;
        while (p < t.Count)
        {
            var x = t[p];
            if (x.Is("CASE")) depth++;
            else if (x.Is("END") && depth > 0) depth--;
            else if (depth == 0 && x.Kind == K.Word && Starts.Contains(x.Text)) break;
            p++;
        }
        return t.GetRange(start, p - start);
    }

    Stmt Simple()
    {
        int start = p;
        var f = t[p];
        string kind = f.Kind == K.Word ? f.Text.ToUpperInvariant() : "";
        if (kind is "CREATE" or "ALTER")
        {
            int q = p + 1;
            if (q + 1 < t.Count && t[q].Is("OR")) q += 2;
            if (q < t.Count && Objects.Contains(t[q].Text))
            {
                p = t.Count;
                return new SimpleStmt { T = t.GetRange(start, p - start) };
            }
        }
        bool setSeen = false, srcSeen = false, withMain = false;
        int caseDepth = 0;
        p++;
        while (p < t.Count)
        {
            var x = t[p];
            var prev = t[p - 1];
            if (x.IsOp(";")) break;
            if (x.Is("CASE")) caseDepth++;
            else if (x.Is("END"))
            {
                if (caseDepth == 0) break;
                caseDepth--;
            }
            else if (kind == "INSERT" && x.Is("VALUES")) srcSeen = true;
            else if (caseDepth == 0 && x.Kind == K.Word && Starts.Contains(x.Text))
            {
                string w = x.Text.ToUpperInvariant();
                var next = p + 1 < t.Count ? t[p + 1] : null;
                bool part =
                    (w == "SELECT" && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || (prev.Is("FOR") && kind == "DECLARE")))
                    || (kind == "INSERT" && !srcSeen && w is "SELECT" or "EXEC" or "EXECUTE")
                    || (kind == "UPDATE" && w == "SET" && !setSeen)
                    || (w is "DELETE" or "UPDATE" && prev.Is("ON"))
                    || (w == "SET" && (prev.Is("DELETE") || prev.Is("UPDATE")) && p >= 2 && t[p - 2].Is("ON"))
                    || (kind == "DROP" && w == "IF" && (Objects.Contains(prev.Text) || prev.Is("TABLE") || prev.Is("INDEX")))
                    || (kind == "ALTER" && w is "ALTER" or "DROP" && next != null && (next.Is("COLUMN") || next.Is("CONSTRAINT")))
                    || (kind is "GRANT" or "DENY" or "REVOKE" && w is "SELECT" or "INSERT" or "UPDATE" or "DELETE" or "EXEC" or "EXECUTE");
                if (kind == "WITH" && !withMain && w is "SELECT" or "INSERT" or "UPDATE" or "DELETE" or "MERGE")
                {
                    withMain = true;
                    kind = w;
                    part = true;
                }
                if (!part) break;
                if (kind == "INSERT" && w is "SELECT" or "EXEC" or "EXECUTE") srcSeen = true;
                if (kind == "UPDATE" && w == "SET") setSeen = true;
            }
            p++;
        }
        return new SimpleStmt { T = t.GetRange(start, p - start) };
    }
}

public class Engine
{
    public NpgsqlConnection Pg;
    public Catalog Cat;
    public TdsWriter Out;     // null while loading files
    public bool Rpc;          // statements answer with DONEINPROC
    public bool InTx, TxFailed;
    public List<Tok> LastStatement;
    public string LastSql;
    long txId;

    /// <summary>
    /// Procedures are cached once per process and keyed by the last part of the name in lower case.
    /// So dbo.p and another schema's p are the same procedure here, while SQL Server keeps them
    /// apart.
    /// </summary>
    static readonly ConcurrentDictionary<string, Proc> Procs = new();

    public Engine(NpgsqlConnection pg, Catalog cat) { Pg = pg; Cat = cat; }

    public void Batch(string text, Frame f) => Run(new StmtParser(Sql.Parse(text)).All(), f);

    public Flow Run(List<Stmt> list, Frame f)
    {
        foreach (var s in list)
        {
            var fl = Run(s, f);
            if (fl != Flow.Next) return fl;
        }
        return Flow.Next;
    }

    Flow Run(Stmt s, Frame f)
    {
        switch (s)
        {
            case BlockStmt b: return Run(b.Body, f);
            case IfStmt i:
                if (Cond(i.Cond, f)) return Run(i.Then, f);
                return i.Else != null ? Run(i.Else, f) : Flow.Next;
            case WhileStmt w:
                while (Cond(w.Cond, f))
                {
                    var fl = Run(w.Body, f);
                    if (fl == Flow.Break) break;
                    if (fl == Flow.Return) return fl;
                }
                return Flow.Next;
            case TryStmt tr:
                try { return Run(tr.Try.Body, f); }
                catch (TsqlException e)
                {
                    f.Vars["@@error_message"] = new Var { Type = "nvarchar", Value = e.Message };
                    return Run(tr.Catch.Body, f);
                }
            default:
                return Simple(((SimpleStmt)s).T, f);
        }
    }

    Flow Simple(List<Tok> t, Frame f)
    {
        LastStatement = t;
        LastSql = null;
        var x = t[0];
        string w = x.Kind == K.Word ? x.Text.ToUpperInvariant() : "";
        switch (w)
        {
            case "DECLARE": Declare(t, f); return Flow.Next;
            case "SET": Set(t, f); return Flow.Next;
            case "SELECT":
            {
                int a = t.Count > 2 && t[1].Is("TOP") ? 3 : 1;
                if (t.Count > a + 1 && t[a].Kind == K.Var && t[a + 1].Kind == K.Op && t[a + 1].Text.EndsWith("=")) { SelectAssign(t, a, f); return Flow.Next; }
                break;
            }
            case "EXEC":
            case "EXECUTE":
                Exec(t.GetRange(1, t.Count - 1), f);
                return Flow.Next;
            case "RETURN":
                if (t.Count > 1) f.Return = Convert.ToInt32(ToType(Eval(t.GetRange(1, t.Count - 1), f), "int"));
                return Flow.Return;
            case "BREAK": return Flow.Break;
            case "CONTINUE": return Flow.Continue;
            // PRINT sends nothing to the client, while SQL Server returns its text as an
            // informational message. The other statements in this list are dropped in the same
            // way.
            case "PRINT": case "USE": case "GO": case "GRANT": case "DENY": case "REVOKE": case "CHECKPOINT":
                return Flow.Next;
            case "RAISERROR":
            {
                // Only the message and the severity are read. Arguments after the state are not
                // put into the text, while SQL Server replaces %s and %d with them. A severity of
                // 10 or less returns silently instead of sending an informational message.
                var args = t.Count > 1 && t[1].Kind == K.Group ? Sql.SplitCommas(t[1].Kids) : new List<List<Tok>>();
                string msg = args.Count > 0 ? Convert.ToString(Eval(args[0], f), CultureInfo.InvariantCulture) : "";
                int sev = args.Count > 1 ? Convert.ToInt32(Eval(args[1], f)) : 16;
                if (sev >= 11) throw new TsqlException(msg);
                return Flow.Next;
            }
            case "THROW":
            {
                var args = Sql.SplitCommas(t.GetRange(1, t.Count - 1));
                // A bare THROW rethrows with only the message saved by the CATCH block, because
                // the caught error's number is not kept. SQL Server rethrows the original number
                // as well.
                if (args.Count < 2) throw new TsqlException(f.Vars.TryGetValue("@@error_message", out var em) ? (string)em.Value : "THROW");
                throw new TsqlException(Convert.ToString(Eval(args[1], f)), Convert.ToInt32(Eval(args[0], f)));
            }
            case "BEGIN": Begin(); return Flow.Next;
            case "COMMIT": Commit(); return Flow.Next;
            case "ROLLBACK": Rollback(); return Flow.Next;
            // SAVE TRANSACTION creates no savepoint, and ROLLBACK ignores any name. So ROLLBACK
            // TRANSACTION name undoes the whole transaction, where SQL Server would go back to the
            // savepoint only.
            case "SAVE": return Flow.Next;
            case "CREATE":
            case "ALTER":
            {
                int q = 1;
                if (t.Count > 3 && t[1].Is("OR")) q = 3;
                string obj = t.Count > q ? t[q].Text.ToUpperInvariant() : "";
                if (obj is "PROC" or "PROCEDURE") { DefineProc(t, q + 1); return Flow.Next; }
                if (obj == "FUNCTION") { DefineFunction(t, q + 1); return Flow.Next; }
                if (obj == "VIEW") { DefineView(t, q + 1, w == "ALTER" || q == 3); return Flow.Next; }
                if (obj == "TRIGGER") throw new TsqlException("The stand-in does not support triggers.");
                break;
            }
            case "DROP":
                if (t.Count > 1 && (t[1].Is("PROC") || t[1].Is("PROCEDURE"))) { DropProc(t); return Flow.Next; }
                break;
            case "INSERT":
            {
                int e = t.FindIndex(k => k.Is("EXEC") || k.Is("EXECUTE"));
                if (e > 0) { InsertExec(t, e, f); return Flow.Next; }
                break;
            }
        }
        if (x.Kind == K.Name || (x.Kind == K.Word && !Sql.Reserved.Contains(x.Text) && !StmtParser.Starts.Contains(x.Text) && !x.Is("WITH") && !x.Is("TRUNCATE") && !x.Is("MERGE")))
        {
            Exec(t, f);
            return Flow.Next;
        }
        RunSql(t, f);
        return Flow.Next;
    }

    // ---- variables ----

    static (string type, int len) TypeOf(List<Tok> type)
    {
        string tn = type.Count > 0 ? type[0].Text.ToLowerInvariant() : "sql_variant";
        int len = -1;
        if (type.Count > 1 && type[1].Kind == K.Group && type[1].Kids.Count == 1 && int.TryParse(type[1].Kids[0].Text, out int n)) len = n;
        if (len < 0 && tn is "varchar" or "char" or "nvarchar" or "nchar" && !(type.Count > 1 && type[1].Kind == K.Group)) len = 1;
        return (tn, len);
    }

    void Declare(List<Tok> t, Frame f)
    {
        foreach (var d in Sql.SplitCommas(t.GetRange(1, t.Count - 1)))
        {
            if (d.Count < 2 || d[0].Kind != K.Var) throw new TsqlException("Incorrect syntax near DECLARE.", 102);
            int i = 1;
            if (d[i].Is("AS")) i++;
            if (d[i].Is("TABLE") || d[i].Is("CURSOR")) throw new TsqlException("The stand-in does not support table variables or cursors; use a #temp table.");
            int eq = d.FindIndex(k => k.IsOp("="));
            var type = d.GetRange(i, (eq < 0 ? d.Count : eq) - i);
            var (tn, len) = TypeOf(type);
            var v = new Var { Type = tn, Len = len, Typed = true };
            // A second DECLARE of the same name replaces the variable, while SQL Server stops with
            // error 134.
            f.Vars[d[0].Text] = v;
            if (eq > 0) v.Value = ToVar(Eval(d.GetRange(eq + 1, d.Count - eq - 1), f), v);
        }
    }

    void Set(List<Tok> t, Frame f)
    {
        // Assignments and SET options leave f.RowCount as it was, so @@ROWCOUNT still gives the
        // previous statement's count. SQL Server sets it to 1 after SET @v = … and to 0 after SET
        // options.
        if (t.Count >= 4 && t[1].Kind == K.Var && t[2].Kind == K.Op && t[2].Text.EndsWith("="))
        {
            var v = GetVar(t[1].Text, f);
            var expr = Compound(t[1], t[2].Text, t.GetRange(3, t.Count - 3));
            v.Value = ToVar(Eval(expr, f), v);
            return;
        }
        if (t.Count >= 3 && t[1].Is("NOCOUNT")) { f.NoCount = t[2].Is("ON"); return; }
        // Other SET options, such as XACT_ABORT or DATEFORMAT, are accepted and ignored, while SQL
        // Server applies them. IDENTITY_INSERT … OFF moves each identity sequence in the public
        // schema up to its column's current maximum.
        if (t.Count >= 3 && t[1].Is("IDENTITY_INSERT") && t[^1].Is("OFF")) SyncIdentity();
    }

    static List<Tok> Compound(Tok var, string op, List<Tok> expr)
    {
        if (op == "=") return expr;
        return new List<Tok> { var, new Tok(K.Op, op.Substring(0, 1)), Tok.G(expr) };
    }

    Var GetVar(string name, Frame f)
    {
        if (f.Vars.TryGetValue(name, out var v)) return v;
        throw new TsqlException("Must declare the scalar variable \"" + name + "\".", 137);
    }

    void SelectAssign(List<Tok> t, int start, Frame f)
    {
        int end = start;
        while (end < t.Count && !(t[end].Kind == K.Word && (t[end].Is("FROM") || t[end].Is("WHERE") || t[end].Is("GROUP") || t[end].Is("ORDER") || t[end].Is("HAVING") || t[end].Is("UNION")))) end++;
        var items = Sql.SplitCommas(t.GetRange(start, end - start));
        var q = t.GetRange(0, start);
        var vars = new List<Var>();
        foreach (var it in items)
        {
            if (it.Count < 3 || it[0].Kind != K.Var) throw new TsqlException("A SELECT that assigns to a variable cannot return rows too.", 141);
            vars.Add(GetVar(it[0].Text, f));
            if (q.Count > start) q.Add(new Tok(K.Op, ","));
            q.AddRange(Compound(it[0], it[1].Text, it.GetRange(2, it.Count - 2)));
        }
        q.AddRange(t.GetRange(end, t.Count - end));
        var rs = Query(q, f);
        f.RowCount = rs.Rows.Count;
        if (rs.Rows.Count == 0) return;
        var last = rs.Rows[^1];
        for (int i = 0; i < vars.Count; i++) vars[i].Value = ToVar(last[i], vars[i]);
    }

    // Substitutes variables by literals, recursively.
    List<Tok> Subst(List<Tok> l, Frame f)
    {
        var o = new List<Tok>(l.Count);
        foreach (var t in l)
        {
            if (t.Kind == K.Group) { o.Add(Tok.G(Subst(t.Kids, f))); continue; }
            if (t.Kind != K.Var) { o.Add(t); continue; }
            if (t.Text.StartsWith("@@"))
            {
                string n = t.Text.Substring(2).ToUpperInvariant();
                // @@ERROR always reads 0, @@FETCH_STATUS always reads -1 and @@SPID is fixed. Any
                // other @@ name, @@VERSION among them, gives one fixed text. SQL Server instead
                // reports the last error number, the cursor's fetch state and the session's own
                // id.
                o.Add(n switch
                {
                    "IDENTITY" => Tok.R("scope_identity()"),
                    "ROWCOUNT" => new Tok(K.Num, f.RowCount.ToString(CultureInfo.InvariantCulture)),
                    "ERROR" => new Tok(K.Num, "0"),
                    "TRANCOUNT" => new Tok(K.Num, InTx ? "1" : "0"),
                    "SPID" => new Tok(K.Num, "51"),
                    "FETCH_STATUS" => new Tok(K.Num, "-1"),
                    _ => Tok.S("SQL Server stand-in")
                });
                continue;
            }
            o.Add(Literal(GetVar(t.Text, f)));
        }
        return o;
    }

    static Tok Literal(Var v)
    {
        object x = v.Value;
        switch (x)
        {
            case null: return Tok.R("NULL");
            case bool b: return new Tok(K.Num, b ? "1" : "0");
            case string s: return Tok.S(s);
            case DateTime d:
                string ds = d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                return v.Typed ? Tok.R("CAST(" + Sql.Quote(ds) + " AS timestamp)") : Tok.S(ds);
            case Guid g: return Tok.S(g.ToString());
            case byte[] bytes: return Tok.R("'\\x" + Convert.ToHexString(bytes) + "'::bytea");
            case TimeSpan ts: return Tok.S(ts.ToString());
            case IFormattable n:
                string txt = n.ToString(x is double or float ? "R" : null, CultureInfo.InvariantCulture);
                return txt.StartsWith("-") ? Tok.R("(" + txt + ")") : new Tok(K.Num, txt);
            default: return Tok.S(x.ToString());
        }
    }

    // Converts a value to a variable's type (and length), as an assignment in SQL Server does.
    object ToVar(object x, Var v)
    {
        var r = ToType(x, v.Type);
        if (r is string s && v.Len > 0 && s.Length > v.Len) r = s.Substring(0, v.Len);
        return r;
    }

    public object ToType(object x, string type)
    {
        if (x == null || x is DBNull) return null;
        var inv = CultureInfo.InvariantCulture;
        switch (type)
        {
            case "int": case "integer": case "smallint": case "tinyint": case "bigint":
            {
                long l = x switch
                {
                    bool b => b ? 1 : 0,
                    string s => s.Trim().Length == 0 ? 0 : (long)decimal.Truncate(decimal.Parse(s.Trim(), NumberStyles.Float, inv)),
                    _ => (long)decimal.Truncate(Convert.ToDecimal(x, inv))
                };
                return type == "bigint" ? l : (object)(int)l;
            }
            case "decimal": case "numeric": case "money": case "smallmoney":
                return x switch
                {
                    bool b => b ? 1m : 0m,
                    string s => s.Trim().Length == 0 ? 0m : decimal.Parse(s.Trim(), NumberStyles.Float, inv),
                    _ => Convert.ToDecimal(x, inv)
                };
            case "float": case "real":
                return x is string fs ? double.Parse(fs, NumberStyles.Float, inv) : Convert.ToDouble(x, inv);
            case "bit":
                return x switch
                {
                    bool b => b,
                    string s => s.Trim() is "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase),
                    _ => Convert.ToDecimal(x, inv) != 0
                };
            case "datetime": case "datetime2": case "smalldatetime": case "date": case "datetimeoffset":
                if (x is DateTime) return x;
                if (x is string ds)
                {
                    if (ds.Trim().Length == 0) return new DateTime(1900, 1, 1);
                    using var cmd = new NpgsqlCommand("SELECT CAST(" + Sql.Quote(ds) + " AS timestamp)", Pg);
                    return cmd.ExecuteScalar();
                }
                return x;
            case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                return x switch
                {
                    string s => s,
                    bool b => b ? "1" : "0",
                    DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss", inv),
                    IFormattable n => n.ToString(null, inv),
                    _ => x.ToString()
                };
            case "uniqueidentifier":
                return x is string gs ? Guid.Parse(gs) : x;
        }
        return x;
    }

    object Eval(List<Tok> expr, Frame f)
    {
        if (expr.Count == 1)
        {
            var e = expr[0];
            if (e.Kind == K.Str) return e.Text;
            if (e.Kind == K.Num && !e.Text.Contains('e') && !e.Text.Contains('E'))
            {
                if (e.Text.Contains('.')) return decimal.Parse(e.Text, CultureInfo.InvariantCulture);
                long l = long.Parse(e.Text, CultureInfo.InvariantCulture);
                return l is >= int.MinValue and <= int.MaxValue ? (int)l : l;
            }
            if (e.Kind == K.Var && !e.Text.StartsWith("@@")) return GetVar(e.Text, f).Value;
            if (e.Is("NULL")) return null;
        }
        var rs = Query(new List<Tok> { Tok.W("SELECT") }.Concat(expr).ToList(), f);
        return rs.Rows.Count > 0 ? rs.Rows[0][0] : null;
    }

    bool Cond(List<Tok> cond, Frame f)
    {
        var e = new List<Tok> { Tok.W("CASE"), Tok.W("WHEN") };
        e.AddRange(cond);
        e.AddRange(new[] { Tok.W("THEN"), new Tok(K.Num, "1"), Tok.W("ELSE"), new Tok(K.Num, "0"), Tok.W("END") });
        return Convert.ToInt32(Eval(e, f)) == 1;
    }

    ResultSet Query(List<Tok> q, Frame f)
    {
        var tr = NewTranslator();
        string sql = tr.Translate(Subst(q, f));
        LastSql = sql;
        using var cmd = new NpgsqlCommand(sql, Pg) { CommandTimeout = 0 };
        try
        {
            using var r = cmd.ExecuteReader();
            return ResultSet.Read(r);
        }
        catch (PostgresException e) { throw Fail(e); }
    }

    Translator NewTranslator() => new(Cat, ColumnsOf);

    List<string> ColumnsOf(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, Pg);
        try
        {
            using var r = cmd.ExecuteReader();
            return Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToList();
        }
        catch (PostgresException e) { throw Fail(e); }
    }

    public TsqlException Fail(PostgresException e)
    {
        if (InTx) TxFailed = true;
        // Only these SQLSTATE codes get SQL Server error numbers; for example, 23505, a unique
        // violation, becomes 2627. Every other code becomes 50000. The message keeps PostgreSQL's
        // own wording, not SQL Server's.
        int n = e.SqlState switch
        {
            "23505" => 2627, "23503" => 547, "23502" => 515, "42P01" => 208, "42703" => 207, "42883" => 4121,
            "22012" => 8134, "42601" => 102, "22P02" => 245, "22003" => 8115, "22007" => 241, "22008" => 242, _ => 50000
        };
        Console.Error.WriteLine("error: " + e.MessageText + (LastSql != null ? "\n  sql: " + LastSql : ""));
        return new TsqlException(e.MessageText, n);
    }

    // ---- plain statements on PostgreSQL ----

    void RunSql(List<Tok> t, Frame f)
    {
        var toks = Subst(t, f);
        bool capture = f.Capture != null && toks[0].Is("SELECT") && Sql.IndexOfWord(toks, "INTO") < 0;
        if (capture) toks = f.Capture.Concat(toks).ToList();
        var tr = NewTranslator();
        string sql = tr.Translate(toks);
        LastSql = sql;
        if (sql.Length == 0) return;
        string first = toks[0].Kind == K.Word ? toks[0].Text.ToUpperInvariant() : "";
        if (first == "WITH") first = toks.FirstOrDefault(k => k.Is("SELECT") || k.Is("INSERT") || k.Is("UPDATE") || k.Is("DELETE"))?.Text.ToUpperInvariant() ?? "SELECT";
        int curCmd = first switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
        if (first == "SELECT" && Sql.IndexOfWord(toks, "INTO") > 0) curCmd = 0xC3;
        using var cmd = new NpgsqlCommand(sql, Pg) { CommandTimeout = 0 };
        try
        {
            using var r = cmd.ExecuteReader();
            if (r.FieldCount > 0)
            {
                var rs = ResultSet.Read(r);
                Name(rs, tr);
                f.RowCount = rs.Rows.Count;
                if (Out != null)
                {
                    ResultWriter.Write(Out, rs);
                    Done(f, curCmd == 0 ? 0xC1 : curCmd, rs.Rows.Count);
                }
            }
            else
            {
                long n = Math.Max(0, r.RecordsAffected);
                f.RowCount = n;
                if (Out != null && curCmd != 0) Done(f, curCmd, n);
            }
        }
        catch (PostgresException e) { throw Fail(e); }
        if (tr.Declared.Count > 0) Remember(tr.Declared, !tr.DeclaredTemp);
    }

    // Result column names as SQL Server gives them: by the select item at that position, else as declared.
    void Name(ResultSet rs, Translator tr)
    {
        int n = rs.Names.Count;
        var names = new string[n];
        var top = tr.TopNames;
        if (top != null)
        {
            int star = top.IndexOf("*");
            if (star < 0 && top.Count == n) top.CopyTo(names);
            else if (star >= 0)
            {
                for (int i = 0; i < star && i < n; i++) names[i] = top[i] == "*" ? null : top[i];
                int after = top.Count - star - 1;
                for (int j = 0; j < after && n - after + j >= 0; j++) names[n - after + j] = top[star + 1 + j] == "*" ? null : top[star + 1 + j];
            }
        }
        for (int i = 0; i < n; i++) rs.Names[i] = names[i] ?? Spelling(rs.Names[i], tr, top != null);
    }

    string Spelling(string pgName, Translator tr, bool star)
    {
        if (pgName == "?column?") return "";
        if (star && !tr.Aliases.Contains(pgName) && Cat.Names.TryGetValue(pgName, out var s)) return s;
        if (tr.Spell.TryGetValue(pgName, out s)) return s;
        if (Cat.Names.TryGetValue(pgName, out s)) return s;
        return pgName;
    }

    void Done(Frame f, int curCmd, long count)
    {
        int status = TdsWriter.DoneMore | (f.NoCount ? 0 : TdsWriter.DoneCount) | (InTx ? TdsWriter.DoneInXact : 0);
        Out.Done(Rpc || f.Depth > 0 ? TdsWriter.TokDoneInProc : TdsWriter.TokDone, status, curCmd, count);
    }

    void Remember(IEnumerable<(string Name, string Kind)> cols, bool persist)
    {
        var rows = persist ? new List<(string, string, string)>() : null;
        foreach (var (name, kind) in cols) Cat.AddColumn(name, kind, rows);
        if (rows == null || rows.Count == 0) return;
        foreach (var (what, l, v) in rows)
        {
            using var cmd = new NpgsqlCommand("INSERT INTO _tsql_meta (what, lname, value) VALUES (@w, @l, @v) ON CONFLICT (what, lname) DO UPDATE SET value = EXCLUDED.value", Pg);
            cmd.Parameters.AddWithValue("w", what);
            cmd.Parameters.AddWithValue("l", l);
            cmd.Parameters.AddWithValue("v", v);
            cmd.ExecuteNonQuery();
        }
    }

    public void Exec(string sql)
    {
        LastSql = sql;
        using var cmd = new NpgsqlCommand(sql, Pg) { CommandTimeout = 0 };
        try { cmd.ExecuteNonQuery(); }
        catch (PostgresException e) { throw Fail(e); }
    }

    public void SyncIdentity() => Exec(@"DO $$ DECLARE r record; m bigint; BEGIN
  FOR r IN SELECT c.relname, a.attname FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace
    WHERE a.attidentity <> '' AND n.nspname = 'public' LOOP
    EXECUTE format('SELECT max(%I) FROM %I', r.attname, r.relname) INTO m;
    IF m IS NOT NULL THEN PERFORM setval(pg_get_serial_sequence(quote_ident(r.relname), r.attname), m); END IF;
  END LOOP; END $$");

    // ---- transactions ----

    public byte[] TxDescriptor => BitConverter.GetBytes(txId);

    public void Begin()
    {
        // Only one level of transaction is kept. A nested BEGIN TRANSACTION is ignored,
        // @@TRANCOUNT reads only 0 or 1, and the first COMMIT ends the whole transaction. SQL
        // Server counts the nesting and commits only when the count falls back to zero.
        if (InTx) return;
        Exec("BEGIN");
        InTx = true;
        TxFailed = false;
        txId++;
        Out?.EnvChange(8, TxDescriptor, Array.Empty<byte>());
    }

    public void Commit()
    {
        if (!InTx) throw new TsqlException("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
        // PostgreSQL aborts the whole transaction on any error, so a single failed statement marks
        // it failed. COMMIT then rolls everything back and raises 3930. SQL Server, with
        // XACT_ABORT off, would commit the statements that succeeded.
        if (TxFailed)
        {
            Rollback();
            throw new TsqlException("The transaction was rolled back: an earlier statement in it failed, so it cannot be committed.", 3930);
        }
        Exec("COMMIT");
        InTx = false;
        Out?.EnvChange(9, Array.Empty<byte>(), TxDescriptor);
    }

    public void Rollback()
    {
        if (!InTx) throw new TsqlException("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
        Exec("ROLLBACK");
        InTx = false;
        TxFailed = false;
        Out?.EnvChange(10, Array.Empty<byte>(), TxDescriptor);
    }

    // A pooled connection's first request: roll back what is open and drop #temp tables.
    public void Reset(bool keepTx)
    {
        if (InTx && !keepTx) { Exec("ROLLBACK"); InTx = false; TxFailed = false; }
        if (!InTx) Exec("DISCARD TEMP");
    }

    // ---- procedures ----

    public void Exec(List<Tok> t, Frame f)
    {
        Var ret = null;
        int i = 0;
        if (t.Count > 2 && t[0].Kind == K.Var && t[1].IsOp("=")) { ret = GetVar(t[0].Text, f); i = 2; }
        if (i < t.Count && t[i].Kind == K.Group)
        {
            string text = Convert.ToString(Eval(t[i].Kids, f), CultureInfo.InvariantCulture);
            Batch(text, new Frame { Depth = f.Depth, NoCount = f.NoCount, Capture = f.Capture });
            return;
        }
        string name = ObjName(t, ref i);
        var positional = new List<object>();
        var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        var outputs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var outPos = new Dictionary<int, string>();
        var rest = t.GetRange(i, t.Count - i);
        if (rest.Count > 0)
            foreach (var a0 in Sql.SplitCommas(rest))
            {
                var a = a0;
                if (a.Count == 0) continue;
                bool output = a[^1].Is("OUTPUT") || a[^1].Is("OUT");
                if (output) a = a.GetRange(0, a.Count - 1);
                if (a.Count >= 3 && a[0].Kind == K.Var && a[1].IsOp("="))
                {
                    var v = a.GetRange(2, a.Count - 2);
                    named[a[0].Text] = ArgValue(v, f);
                    // A value is copied back for any argument the caller marks OUTPUT, even when
                    // the procedure did not declare that parameter OUTPUT. SQL Server rejects such
                    // a call with error 8162.
                    if (output && v.Count == 1 && v[0].Kind == K.Var) outputs[a[0].Text] = v[0].Text;
                }
                else
                {
                    if (named.Count > 0)
                        throw new TsqlException("Must pass parameter number " + (named.Count + positional.Count + 1) + " and subsequent parameters as '@name = value'. After the form '@name = value' has been used, all subsequent parameters must be passed in the form '@name = value'.", 119);
                    if (output && a.Count == 1 && a[0].Kind == K.Var) outPos[positional.Count] = a[0].Text;
                    positional.Add(ArgValue(a, f));
                }
            }
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            // The statement and the declaration are read only by position. @stmt and @params given
            // by name are not used, and OUTPUT parameters are not copied back to the caller's
            // variables, unlike SQL Server.
            ExecuteSql(positional.Count > 0 ? (string)positional[0] : "", positional.Count > 1 ? (string)positional[1] : null, named, f);
            return;
        }
        var nf = Call(name, positional, named, f);
        foreach (var (p, v) in outputs) if (nf.Vars.TryGetValue(p, out var pv)) GetVar(v, f).Value = pv.Value;
        var proc = GetProc(name);
        foreach (var (idx, v) in outPos) if (idx < proc.Params.Count) GetVar(v, f).Value = nf.Vars[proc.Params[idx].Name].Value;
        if (ret != null) ret.Value = ToVar(nf.Return, ret);
    }

    static readonly object DefaultArg = new();

    object ArgValue(List<Tok> v, Frame f)
    {
        if (v.Count == 1)
        {
            var a = v[0];
            if (a.Is("DEFAULT")) return DefaultArg;
            if (a.Is("NULL")) return null;
            if (a.Kind == K.Name || (a.Kind == K.Word && !a.Text.StartsWith("#"))) return a.Text;
        }
        return Eval(v, f);
    }

    // sp_executesql: the statement with its declared parameters as variables.
    public void ExecuteSql(string stmt, string decl, Dictionary<string, object> values, Frame outer)
    {
        var nf = new Frame { Depth = outer.Depth, NoCount = outer.NoCount, Capture = outer.Capture };
        if (!string.IsNullOrWhiteSpace(decl))
            foreach (var d in Sql.SplitCommas(Sql.Parse(decl)))
            {
                if (d.Count < 2 || d[0].Kind != K.Var) continue;
                var type = d.Skip(1).Where(k => !k.Is("OUTPUT") && !k.Is("OUT") && !k.Is("AS")).ToList();
                var (tn, len) = TypeOf(type);
                values.TryGetValue(d[0].Text, out var val);
                // Declared lengths are not applied here, because Len is -1. A longer value
                // therefore keeps its full length, where SQL Server would cut it to the
                // parameter's nvarchar(n).
                nf.Vars[d[0].Text] = new Var { Type = tn, Len = -1, Value = ToType(val, tn), Typed = false };
            }
        foreach (var (k, val) in values)
            if (!nf.Vars.ContainsKey(k)) nf.Vars[k] = new Var { Type = "sql_variant", Value = val };
        Batch(stmt, nf);
        outer.RowCount = nf.RowCount;
    }

    public Frame Call(string name, List<object> positional, Dictionary<string, object> named, Frame f)
    {
        var proc = GetProc(name);
        var nf = new Frame { Depth = f.Depth + 1, NoCount = f.NoCount, Capture = f.Capture };
        for (int i = 0; i < proc.Params.Count; i++)
        {
            var p = proc.Params[i];
            object val = DefaultArg;
            if (named.TryGetValue(p.Name, out var nv)) val = nv;
            else if (i < positional.Count) val = positional[i];
            if (val == DefaultArg)
            {
                // An OUTPUT parameter with no default may be left out, and it then starts as NULL.
                // SQL Server still requires it and raises error 201.
                if (p.Default == null && !p.Output)
                    throw new TsqlException("Procedure or function '" + proc.Name + "' expects parameter '" + p.Name + "', which was not supplied.", 201);
                val = p.Default == null ? null : Eval(p.Default, nf);
            }
            nf.Vars[p.Name] = new Var { Type = p.Type, Len = p.Len, Typed = true };
            nf.Vars[p.Name].Value = ToVar(val, nf.Vars[p.Name]);
        }
        foreach (var k in named.Keys)
            if (!proc.Params.Any(p => p.Name.Equals(k, StringComparison.OrdinalIgnoreCase)))
                throw new TsqlException("'" + k + "' is not a parameter for procedure '" + proc.Name + "'.", 8145);
        // Any #temp table the body creates stays on the PostgreSQL session after the call returns.
        // SQL Server drops a procedure's #temp tables when the procedure ends.
        Run(proc.Body, nf);
        f.RowCount = nf.RowCount;
        return nf;
    }

    void InsertExec(List<Tok> t, int e, Frame f)
    {
        var nf = new Frame { Vars = f.Vars, Depth = f.Depth, NoCount = f.NoCount, Capture = t.GetRange(0, e) };
        Exec(t.GetRange(e + 1, t.Count - e - 1), nf);
        f.RowCount = nf.RowCount;
    }

    static string ObjName(List<Tok> t, ref int i)
    {
        string name = null;
        while (i < t.Count && (t[i].Kind is K.Word or K.Name))
        {
            name = t[i].Text;
            i++;
            if (i < t.Count && t[i].IsOp(".")) i++;
            else break;
        }
        if (name == null) throw new TsqlException("Incorrect syntax: a name is missing.", 102);
        return name;
    }

    static List<Param> Params(List<Tok> l)
    {
        var ps = new List<Param>();
        if (l.Count == 0) return ps;
        foreach (var d in Sql.SplitCommas(l))
        {
            if (d.Count < 2 || d[0].Kind != K.Var) throw new TsqlException("Incorrect parameter declaration.", 102);
            int i = 1;
            if (d[i].Is("AS")) i++;
            var p = new Param { Name = d[0].Text };
            int eq = d.FindIndex(k => k.IsOp("="));
            int end = eq > 0 ? eq : d.Count;
            var type = d.GetRange(i, end - i).Where(k => !k.Is("OUTPUT") && !k.Is("OUT") && !k.Is("READONLY") && !k.Is("VARYING")).ToList();
            (p.Type, p.Len) = TypeOf(type);
            p.Output = d.Any(k => k.Is("OUTPUT") || k.Is("OUT"));
            if (eq > 0) p.Default = d.GetRange(eq + 1, d.Count - eq - 1).Where(k => !k.Is("OUTPUT") && !k.Is("OUT") && !k.Is("READONLY")).ToList();
            ps.Add(p);
        }
        return ps;
    }

    static Proc ParseProc(List<Tok> t, int i)
    {
        var proc = new Proc { Name = ObjName(t, ref i) };
        if (i < t.Count && t[i].IsOp(";")) i += 2;
        int start = i, asAt = -1;
        if (i < t.Count && t[i].Kind == K.Group)
        {
            proc.Params = Params(t[i].Kids);
            start = i + 1;
        }
        for (int j = start; j < t.Count; j++)
            if (t[j].Is("AS") && (j + 1 >= t.Count || StmtParser.Starts.Contains(t[j + 1].Text) || t[j + 1].Is("WITH"))) { asAt = j; break; }
        if (asAt < 0) throw new TsqlException("CREATE PROCEDURE " + proc.Name + ": AS is missing.", 102);
        if (start == i)
        {
            var pl = t.GetRange(i, asAt - i);
            int w = Sql.IndexOfWord(pl, "WITH");
            if (w >= 0) pl = pl.GetRange(0, w);
            w = Sql.IndexOfWord(pl, "FOR");
            if (w >= 0) pl = pl.GetRange(0, w);
            proc.Params = Params(pl);
        }
        proc.Body = new StmtParser(t.GetRange(asAt + 1, t.Count - asAt - 1)).All();
        return proc;
    }

    void DefineProc(List<Tok> t, int i)
    {
        var proc = ParseProc(t, i);
        string key = proc.Name.ToLowerInvariant();
        using (var cmd = new NpgsqlCommand("INSERT INTO _tsql_procs (name, src) VALUES (@n, @s) ON CONFLICT (name) DO UPDATE SET src = EXCLUDED.src", Pg))
        {
            cmd.Parameters.AddWithValue("n", key);
            cmd.Parameters.AddWithValue("s", Sql.Tsql(t));
            cmd.ExecuteNonQuery();
        }
        // A plain CREATE replaces an existing procedure of the same name, where SQL Server fails
        // with error 2714. The process-wide cache is updated at once and is not undone if the
        // surrounding transaction rolls back.
        Procs[key] = proc;
    }

    void DropProc(List<Tok> t)
    {
        int i = 2;
        if (i + 1 < t.Count && t[i].Is("IF") && t[i + 1].Is("EXISTS")) i += 2;
        string key = ObjName(t, ref i).ToLowerInvariant();
        // Dropping a procedure that does not exist succeeds silently even without IF EXISTS. SQL
        // Server raises error 3701 in that case.
        Procs.TryRemove(key, out _);
        using var cmd = new NpgsqlCommand("DELETE FROM _tsql_procs WHERE name = @n", Pg);
        cmd.Parameters.AddWithValue("n", key);
        cmd.ExecuteNonQuery();
    }

    Proc GetProc(string name)
    {
        string key = name.ToLowerInvariant();
        if (Procs.TryGetValue(key, out var p)) return p;
        using var cmd = new NpgsqlCommand("SELECT src FROM _tsql_procs WHERE name = @n", Pg);
        cmd.Parameters.AddWithValue("n", key);
        var src = cmd.ExecuteScalar() as string;
        if (src == null) throw new TsqlException("Could not find stored procedure '" + name + "'.", 2812);
        var t = Sql.Parse(src);
        int i = 1;
        if (t[i].Is("OR")) i += 2;
        p = ParseProc(t, i + 1);
        Procs[key] = p;
        return p;
    }

    // ---- views and functions become PostgreSQL objects ----

    void DefineView(List<Tok> t, int i, bool replace)
    {
        var name = new List<Tok>();
        while (i < t.Count && !t[i].Is("AS") && !t[i].Is("WITH") && t[i].Kind != K.Group) name.Add(t[i++]);
        List<Tok> cols = i < t.Count && t[i].Kind == K.Group ? t[i++].Kids : null;
        while (i < t.Count && !t[i].Is("AS")) i++;
        var tr = NewTranslator();
        string body = tr.Translate(t.GetRange(i + 1, t.Count - i - 1));
        string vn = Sql.Emit(tr.Rw(name));
        if (replace) Exec("DROP VIEW IF EXISTS " + vn);
        Exec("CREATE VIEW " + vn + (cols != null ? " " + Sql.Emit(new List<Tok> { Tok.G(cols) }) : "") + " AS " + body);
        var spelled = tr.Spell.Values.Concat(cols?.Where(c => c.IsIdent).Select(c => c.Text) ?? Enumerable.Empty<string>());
        Remember(spelled.Select(s => (s, (string)null)), true);
    }

    void DefineFunction(List<Tok> t, int i)
    {
        string name = ObjName(t, ref i);
        if (i >= t.Count || t[i].Kind != K.Group) throw new TsqlException("CREATE FUNCTION " + name + ": parameters are missing.", 102);
        var ps = Params(t[i].Kids);
        i++;
        if (i >= t.Count || !t[i].Is("RETURNS")) throw new TsqlException("CREATE FUNCTION " + name + ": RETURNS is missing.", 102);
        i++;
        if (t[i].Kind == K.Var) throw new TsqlException("The stand-in does not support multi-statement table functions (" + name + "); write it as RETURNS TABLE AS RETURN (SELECT …).");
        var rtype = new List<Tok> { t[i++] };
        if (i < t.Count && t[i].Kind == K.Group) rtype.Add(t[i++]);
        if (i < t.Count && t[i].Is("WITH")) { i++; while (i < t.Count && !t[i].Is("AS") && !t[i].Is("BEGIN") && !t[i].Is("RETURN")) i++; }
        if (i < t.Count && t[i].Is("AS")) i++;
        var body = t.GetRange(i, t.Count - i);
        string fn = Sql.PgName(name);
        string args = string.Join(", ", ps.Select(p => Sql.PgName(p.Name) + " " + PgType(p)
            + (p.Default != null ? " DEFAULT " + Sql.Emit(NewTranslator().Rw(p.Default)) : "")));
        var tr = NewTranslator();
        if (rtype[0].Is("TABLE"))
        {
            if (body.Count > 0 && body[0].Is("RETURN")) body = body.GetRange(1, body.Count - 1);
            if (body.Count == 1 && body[0].Kind == K.Group) body = body[0].Kids;
            string sql = tr.Translate(body);
            var probe = NewTranslator().Translate(ReplaceVars(body, ps));
            Exec("DROP VIEW IF EXISTS pg_temp._tvf_probe");
            Exec("CREATE TEMP VIEW _tvf_probe AS " + probe);
            var cols = new List<string>();
            using (var cmd = new NpgsqlCommand("SELECT attname, format_type(atttypid, atttypmod) FROM pg_attribute WHERE attrelid = 'pg_temp._tvf_probe'::regclass AND attnum > 0 ORDER BY attnum", Pg))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) cols.Add(Sql.PgName(r.GetString(0)) + " " + (r.GetString(1) == "unknown" ? "text" : r.GetString(1)));
            Exec("DROP VIEW pg_temp._tvf_probe");
            Exec("CREATE OR REPLACE FUNCTION " + fn + "(" + args + ") RETURNS TABLE(" + string.Join(", ", cols) + ") LANGUAGE sql STABLE AS $tsql$ " + sql + " $tsql$");
            Remember(tr.Spell.Values.Select(s => (s, (string)null)), true);
            return;
        }
        string rt = Translator.DataType(rtype, true);
        var stmts = new StmtParser(body).All();
        while (stmts.Count == 1 && stmts[0] is BlockStmt b) stmts = b.Body;
        if (stmts.Count == 1 && stmts[0] is SimpleStmt s && s.T[0].Is("RETURN"))
        {
            string e = Sql.Emit(tr.Rw(s.T.GetRange(1, s.T.Count - 1)));
            Exec("CREATE OR REPLACE FUNCTION " + fn + "(" + args + ") RETURNS " + rt + " LANGUAGE sql STABLE AS $tsql$ SELECT CAST((" + e + ") AS " + rt + ") $tsql$");
            return;
        }
        var decls = new List<string>();
        var code = new System.Text.StringBuilder();
        foreach (var st in stmts) PlStmt(st, decls, code);
        Exec("CREATE OR REPLACE FUNCTION " + fn + "(" + args + ") RETURNS " + rt + " LANGUAGE plpgsql STABLE AS $tsql$\n"
            + (decls.Count > 0 ? "DECLARE\n" + string.Join("\n", decls) + "\n" : "") + "BEGIN\n" + code + "END $tsql$");
    }

    static string PgType(Param p) => Translator.DataType(new List<Tok> { Tok.W(p.Type) }, true);

    static List<Tok> ReplaceVars(List<Tok> l, List<Param> ps)
    {
        return l.Select(t =>
        {
            if (t.Kind == K.Group) return Tok.G(ReplaceVars(t.Kids, ps));
            if (t.Kind != K.Var) return t;
            var p = ps.FirstOrDefault(q => q.Name.Equals(t.Text, StringComparison.OrdinalIgnoreCase));
            return p == null ? t : Tok.R("CAST(NULL AS " + PgType(p) + ")");
        }).ToList();
    }

    // The plain T-SQL subset of a scalar function body as PL/pgSQL.
    void PlStmt(Stmt s, List<string> decls, System.Text.StringBuilder code)
    {
        var tr = NewTranslator();
        string E(List<Tok> e) => Sql.Emit(tr.Rw(e));
        switch (s)
        {
            case BlockStmt b:
                foreach (var x in b.Body) PlStmt(x, decls, code);
                return;
            case IfStmt i:
                code.Append("IF (").Append(E(i.Cond)).Append(") THEN\n");
                PlStmt(i.Then, decls, code);
                if (i.Else != null) { code.Append("ELSE\n"); PlStmt(i.Else, decls, code); }
                code.Append("END IF;\n");
                return;
            case WhileStmt w:
                code.Append("WHILE (").Append(E(w.Cond)).Append(") LOOP\n");
                PlStmt(w.Body, decls, code);
                code.Append("END LOOP;\n");
                return;
        }
        var t = ((SimpleStmt)s).T;
        var f = t[0];
        if (f.Is("DECLARE"))
        {
            foreach (var d in Sql.SplitCommas(t.GetRange(1, t.Count - 1)))
            {
                int k = d.Count > 1 && d[1].Is("AS") ? 2 : 1;
                int eq = d.FindIndex(x => x.IsOp("="));
                var type = d.GetRange(k, (eq < 0 ? d.Count : eq) - k);
                decls.Add(Sql.PgName(d[0].Text) + " " + Translator.DataType(type, true) + ";");
                if (eq > 0) code.Append(Sql.PgName(d[0].Text)).Append(" := (").Append(E(d.GetRange(eq + 1, d.Count - eq - 1))).Append(");\n");
            }
        }
        else if (f.Is("SET") && t.Count > 3 && t[1].Kind == K.Var)
            code.Append(Sql.PgName(t[1].Text)).Append(" := (").Append(E(Compound(t[1], t[2].Text, t.GetRange(3, t.Count - 3)))).Append(");\n");
        else if (f.Is("SET")) { }
        else if (f.Is("SELECT") && t.Count > 2 && t[1].Kind == K.Var)
        {
            int end = 1;
            while (end < t.Count && !(t[end].Is("FROM") || t[end].Is("WHERE") || t[end].Is("GROUP") || t[end].Is("ORDER"))) end++;
            var items = Sql.SplitCommas(t.GetRange(1, end - 1));
            var q = new List<Tok> { Tok.W("SELECT") };
            for (int k = 0; k < items.Count; k++)
            {
                if (k > 0) q.Add(new Tok(K.Op, ","));
                q.AddRange(Compound(items[k][0], items[k][1].Text, items[k].GetRange(2, items[k].Count - 2)));
                q.Add(Tok.W("AS"));
                q.Add(Tok.W("_c" + k));
            }
            q.AddRange(t.GetRange(end, t.Count - end));
            code.Append("SELECT ").Append(string.Join(", ", items.Select((_, k) => "_q._c" + k)))
                .Append(" INTO ").Append(string.Join(", ", items.Select(it => Sql.PgName(it[0].Text))))
                .Append(" FROM (").Append(tr.Translate(q)).Append(") _q;\n");
        }
        else if (f.Is("RETURN")) code.Append("RETURN (").Append(E(t.GetRange(1, t.Count - 1))).Append(");\n");
        else if (f.Is("BREAK")) code.Append("EXIT;\n");
        else if (f.Is("CONTINUE")) code.Append("CONTINUE;\n");
        else throw new TsqlException("The stand-in's functions take DECLARE, SET, SELECT @v = …, IF, WHILE and RETURN only: " + Sql.Tsql(t));
    }
}

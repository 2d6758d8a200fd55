// A stand-in for SQL Server: T-SQL tokens, nested by parentheses, and their PostgreSQL spelling.
using System.Text;

namespace SqlServerStandIn;

public enum K { Word, Name, Str, Num, Op, Var, Group, Raw }

// One token. Word: a bare word (keyword or identifier, also #temp); Name: [bracketed] or "quoted";
// Str: a string literal (Text holds the value); Var: @name or @@name; Group: ( Kids ); Raw: PostgreSQL text as is.
public class Tok
{
    public K Kind;
    public string Text;
    public List<Tok> Kids;

    public Tok(K kind, string text, List<Tok> kids = null) { Kind = kind; Text = text; Kids = kids; }

    public bool Is(string word) => Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string op) => Kind == K.Op && Text == op;
    /// <summary>
    /// Here a bare ILIKE or LIMIT counts as reserved, so it is never an identifier, though SQL
    /// Server lets both stand unbracketed.
    /// </summary>
    public bool IsIdent => Kind == K.Name || (Kind == K.Word && !Sql.Reserved.Contains(Text));
    public string Lower => Text.ToLowerInvariant();

    public static Tok W(string w) => new Tok(K.Word, w);
    public static Tok R(string sql) => new Tok(K.Raw, sql);
    public static Tok S(string s) => new Tok(K.Str, s);
    public static Tok G(List<Tok> kids) => new Tok(K.Group, "(", kids);
    public override string ToString() => Sql.Emit(new List<Tok> { this });
}

public class TsqlException : Exception
{
    public int Number;
    public TsqlException(string message, int number = 50000) : base(message) { Number = number; }
}

public static class Sql
{
    // T-SQL words that cannot be identifiers or aliases without brackets.
    public static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase)
    {
        "ADD","ALL","ALTER","AND","ANY","AS","ASC","BEGIN","BETWEEN","BREAK","BY","CASE","CHECK","CLUSTERED","COLLATE","COLUMN",
        "COMMIT","CONSTRAINT","CONTINUE","CREATE","CROSS","CURRENT","DECLARE","DEFAULT","DELETE","DESC","DISTINCT","DROP","ELSE",
        "END","ESCAPE","EXCEPT","EXEC","EXECUTE","EXISTS","FETCH","FOR","FOREIGN","FROM","FULL","FUNCTION","GOTO","GRANT","GROUP",
        "HAVING","IDENTITY","IF","IN","INDEX","INNER","INSERT","INTERSECT","INTO","IS","JOIN","KEY","LEFT","LIKE","NOT","NULL",
        "OF","ON","OPTION","OR","ORDER","OUTER","OVER","PERCENT","PIVOT","PRIMARY","PRINT","PROC","PROCEDURE","RAISERROR",
        "REFERENCES","RETURN","RIGHT","ROLLBACK","SELECT","SET","TABLE","THEN","TO","TOP","TRAN","TRANSACTION","TRUNCATE","UNION",
        "UNIQUE","UPDATE","USE","VALUES","VIEW","WHEN","WHERE","WHILE","WITH","ILIKE","LIMIT","OUTPUT"
    };

    // PostgreSQL reserved words: a name spelled like one must be quoted there.
    static readonly HashSet<string> PgReserved = new(StringComparer.OrdinalIgnoreCase)
    {
        "all","analyse","analyze","and","any","array","as","asc","asymmetric","both","case","cast","check","collate","column",
        "constraint","create","current_catalog","current_date","current_role","current_time","current_timestamp","current_user",
        "default","deferrable","desc","distinct","do","else","end","except","false","fetch","for","foreign","from","grant","group",
        "having","in","initially","intersect","into","lateral","leading","limit","localtime","localtimestamp","not","null","offset",
        "on","only","or","order","placing","primary","references","returning","select","session_user","some","symmetric","table",
        "then","to","trailing","true","union","unique","user","using","variadic","when","where","window","with","authorization",
        "binary","collation","concurrently","cross","current_schema","freeze","full","ilike","inner","is","isnull","join","left",
        "like","natural","notnull","outer","overlaps","right","similar","tablesample","verbose"
    };

    public static List<Tok> Lex(string s)
    {
        var list = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            // An unclosed block comment silently swallows the rest of the text, where SQL Server
            // reports a missing end comment mark.
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int depth = 0;
                while (i < n)
                {
                    if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                    else i++;
                }
                continue;
            }
            // The N prefix is dropped, so N'x' and 'x' give the same token, whereas SQL Server
            // types the first as nvarchar and the second as varchar.
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'')
            {
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= n) throw new TsqlException("Unclosed quotation mark after the character string '" + sb + "'.", 105);
                    if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                list.Add(new Tok(K.Str, sb.ToString()));
                continue;
            }
            // Double quotes always delimit a name here, whatever SET QUOTED_IDENTIFIER says; with
            // it OFF, SQL Server reads them as a string.
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= n) throw new TsqlException("Unclosed quoted name: " + sb, 105);
                    if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                list.Add(new Tok(K.Name, sb.ToString()));
                continue;
            }
            if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                int st = i + 2; i = st;
                while (i < n && Uri.IsHexDigit(s[i])) i++;
                // Hex digits pass through unpadded, so 0x1 becomes an odd-length bytea that
                // PostgreSQL rejects, while SQL Server reads it as 0x01.
                list.Add(Tok.R("'\\x" + s.Substring(st, i - st) + "'::bytea"));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                int st = i;
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2]))))
                {
                    i += 2;
                    while (i < n && char.IsDigit(s[i])) i++;
                }
                list.Add(new Tok(K.Num, s.Substring(st, i - st)));
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
            {
                int st = i;
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '@' || s[i] == '$')) i++;
                string w = s.Substring(st, i - st);
                list.Add(new Tok(c == '@' ? K.Var : K.Word, w));
                continue;
            }
            // A $ amount loses its sign and becomes a plain number, so $1.50 is 1.50 here rather
            // than a money value as in SQL Server.
            if (c == '$' && i + 1 < n && char.IsDigit(s[i + 1]))
            {
                int st = ++i;
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                list.Add(new Tok(K.Num, s.Substring(st, i - st)));
                continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<>" or "!=" or "<=" or ">=" or "!<" or "!>" or "||" or "::" or "+=" or "-=" or "*=" or "/=")
            {
                list.Add(new Tok(K.Op, two == "!<" ? ">=" : two == "!>" ? "<=" : two));
                i += 2;
                continue;
            }
            list.Add(new Tok(K.Op, c.ToString()));
            i++;
        }
        return list;
    }

    // Lexes and nests parentheses into Group tokens.
    public static List<Tok> Parse(string s)
    {
        var stack = new Stack<List<Tok>>();
        var cur = new List<Tok>();
        foreach (var t in Lex(s))
        {
            if (t.IsOp("(")) { stack.Push(cur); cur = new List<Tok>(); }
            else if (t.IsOp(")"))
            {
                if (stack.Count == 0) throw new TsqlException("Incorrect syntax near ')'.", 102);
                var g = Tok.G(cur);
                cur = stack.Pop();
                cur.Add(g);
            }
            else cur.Add(t);
        }
        if (stack.Count > 0) throw new TsqlException("Incorrect syntax: a '(' is not closed.", 102);
        return cur;
    }

    /// <summary>
    /// NUL characters are stripped from the string, which SQL Server would keep.
    /// </summary>
    public static string Quote(string s) => "'" + s.Replace("\0", "").Replace("'", "''") + "'";

    // A name as PostgreSQL must see it: lower-cased, quoted when needed.
    public static string PgName(string name)
    {
        string l = name.ToLowerInvariant();
        bool plain = l.Length > 0 && (l[0] is >= 'a' and <= 'z' || l[0] == '_') && l.All(ch => ch is >= 'a' and <= 'z' or >= '0' and <= '9' or '_');
        return plain && !PgReserved.Contains(l) ? l : "\"" + l.Replace("\"", "\"\"") + "\"";
    }

    public static string Emit(List<Tok> list)
    {
        var sb = new StringBuilder();
        Emit(list, sb);
        return sb.ToString();
    }

    static void Emit(List<Tok> list, StringBuilder sb)
    {
        Tok prev = null;
        foreach (var t in list)
        {
            bool space = prev != null && !prev.IsOp(".") && !t.IsOp(".") && !t.IsOp(",") && !t.IsOp("::") && !prev.IsOp("::");
            if (space) sb.Append(' ');
            switch (t.Kind)
            {
                case K.Word:
                    if (t.Text.StartsWith("#") || t.Text.Any(ch => ch > 127)) sb.Append(PgName(t.Text));
                    else sb.Append(t.Text);
                    break;
                case K.Name: sb.Append(PgName(t.Text)); break;
                case K.Str: sb.Append(Quote(t.Text)); break;
                case K.Var: sb.Append(PgName(t.Text)); break;
                case K.Group: sb.Append('('); Emit(t.Kids, sb); sb.Append(')'); break;
                default: sb.Append(t.Text); break;
            }
            prev = t;
        }
    }

    // Writes tokens back as T-SQL text (kept for procedure bodies and error reports).
    public static string Tsql(List<Tok> list)
    {
        var sb = new StringBuilder();
        foreach (var t in list)
        {
            if (sb.Length > 0) sb.Append(' ');
            switch (t.Kind)
            {
                case K.Name: sb.Append('[').Append(t.Text.Replace("]", "]]")).Append(']'); break;
                case K.Str: sb.Append("N'").Append(t.Text.Replace("'", "''")).Append('\''); break;
                case K.Group: sb.Append('(').Append(Tsql(t.Kids)).Append(')'); break;
                default: sb.Append(t.Text); break;
            }
        }
        return sb.ToString();
    }

    // Splits a list at top-level commas.
    public static List<List<Tok>> SplitCommas(List<Tok> list)
    {
        var res = new List<List<Tok>> { new() };
        foreach (var t in list)
        {
            if (t.IsOp(",")) res.Add(new List<Tok>());
            else res[^1].Add(t);
        }
        return res;
    }

    public static List<Tok> JoinCommas(IEnumerable<List<Tok>> parts)
    {
        var res = new List<Tok>();
        foreach (var p in parts)
        {
            if (res.Count > 0) res.Add(new Tok(K.Op, ","));
            res.AddRange(p);
        }
        return res;
    }

    public static int IndexOfWord(List<Tok> list, string word, int from = 0)
    {
        for (int i = from; i < list.Count; i++) if (list[i].Is(word)) return i;
        return -1;
    }
}

// Stands in for SQL Server: reads T-SQL by tokens and rewrites it as PostgreSQL SQL.
using System.Text;

namespace StandIn;

enum K { Word, Id, Str, Num, Var, Op, Hex }

sealed record T(K K, string S)
{
    public string U => K == K.Word ? S.ToUpperInvariant() : null;
    public bool Is(string op) => K == K.Op && S == op;
}

// A token or a parenthesised group of nodes.
sealed class N
{
    public T T;
    public List<N> G;
    public string U => T?.U;
    public bool Is(string op) => T != null && T.Is(op);
}

// A T-SQL statement: K is SQL, IF, WHILE, BLOCK, TRY, DECLARE, SETVAR, SETOPT, BEGINTRAN, COMMIT, ROLLBACK, SAVE, RETURN or NOOP.
sealed class St
{
    public string K;
    public List<T> A;
    public St B, C;
    public List<St> L;
}

static class Tsql
{
    static HashSet<string> Set(string s) => new(s.Split(' '), StringComparer.OrdinalIgnoreCase);

    public static readonly HashSet<string> Reserved = Set(
        "ADD ALL ALTER AND ANY AS ASC BEGIN BETWEEN BREAK BY CASCADE CASE CHECK CLUSTERED COLLATE COLUMN COMMIT " +
        "CONSTRAINT CONTINUE CREATE CROSS CURRENT CURRENT_TIMESTAMP DECLARE DEFAULT DELETE DESC DISTINCT DROP ELSE END " +
        "ESCAPE EXCEPT EXEC EXECUTE EXISTS FETCH FOR FOREIGN FROM FULL GOTO GROUP HAVING IDENTITY IF IN INDEX INNER INSERT " +
        "INTERSECT INTO IS JOIN KEY LEFT LIKE NOCHECK NONCLUSTERED NOT NULL OF OFF ON OPTION OR ORDER OUTER OVER PERCENT " +
        "PRIMARY PRINT PROC PROCEDURE REFERENCES RETURN RIGHT ROLLBACK SELECT SET SOME TABLE THEN TO TOP TRAN TRANSACTION " +
        "TRUNCATE UNION UNIQUE UPDATE VALUES VIEW WHEN WHERE WHILE WITH");
    public static readonly HashSet<string> Soft = Set(
        "PARTITION ROWS RANGE UNBOUNDED PRECEDING FOLLOWING ROW OFFSET NEXT FIRST ONLY TIES APPLY NO ACTION " +
        "INCLUDE ROWGUIDCOL PERSISTED LATERAL");
    static readonly HashSet<string> Starts = Set(
        "SELECT INSERT UPDATE DELETE IF ELSE WHILE BEGIN END DECLARE SET COMMIT ROLLBACK SAVE RETURN PRINT EXEC EXECUTE " +
        "CREATE ALTER DROP TRUNCATE USE RAISERROR THROW BREAK CONTINUE MERGE GO");

    // ---- tokens ----
    static bool W(char c) => char.IsLetterOrDigit(c) || c is '_' or '#' or '$';

    public static List<T> Lex(string s)
    {
        var r = new List<T>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i], d = i + 1 < n ? s[i + 1] : '\0';
            int st = i;
            if (char.IsWhiteSpace(c)) i++;
            else if (c == '-' && d == '-') while (i < n && s[i] != '\n') i++;
            else if (c == '/' && d == '*')
            {
                int depth = 0;
                while (i < n)
                {
                    if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { i += 2; if (--depth == 0) break; }
                    else i++;
                }
            }
            else if (c == '\'' || (c is 'N' or 'n' && d == '\''))
            {
                if (c != '\'') i++;
                r.Add(new T(K.Str, Quoted(s, ref i, '\'')));
            }
            else if (c == '[') r.Add(new T(K.Id, Quoted(s, ref i, ']')));
            else if (c == '"') r.Add(new T(K.Id, Quoted(s, ref i, '"')));
            else if (c == '@') { i++; while (i < n && (s[i] == '@' || W(s[i]))) i++; r.Add(new T(K.Var, s[st..i])); }
            else if (c == '0' && d is 'x' or 'X') { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; r.Add(new T(K.Hex, s[(st + 2)..i])); }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(d)))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i + 1 < n && s[i] is 'e' or 'E' && (char.IsDigit(s[i + 1]) || s[i + 1] is '+' or '-'))
                    for (i += 2; i < n && char.IsDigit(s[i]); i++) { }
                r.Add(new T(K.Num, s[st..i]));
            }
            else if (W(c)) { while (i < n && W(s[i])) i++; r.Add(new T(K.Word, s[st..i])); }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "+=" or "-=") { i += 2; r.Add(new T(K.Op, two)); }
                else { i++; r.Add(new T(K.Op, c.ToString())); }
            }
        }
        return r;
    }

    static string Quoted(string s, ref int i, char close)
    {
        var b = new StringBuilder();
        for (i++; i < s.Length; b.Append(s[i++]))
            if (s[i] == close)
            {
                if (i + 1 < s.Length && s[i + 1] == close) i++;
                else { i++; break; }
            }
        return b.ToString();
    }

    public static List<N> Tree(List<T> ts)
    {
        int i = 0;
        return Tree(ts, ref i);
    }

    static List<N> Tree(List<T> ts, ref int i)
    {
        var l = new List<N>();
        while (i < ts.Count)
        {
            var t = ts[i++];
            if (t.Is("(")) l.Add(new N { G = Tree(ts, ref i) });
            else if (t.Is(")")) break;
            else l.Add(new N { T = t });
        }
        return l;
    }

    // ---- statements ----
    public static List<St> Parse(List<T> ts)
    {
        int i = 0;
        var l = new List<St>();
        for (St s; (s = Stmt(ts, ref i)) != null;) l.Add(s);
        return l;
    }

    static string WU(List<T> ts, int i) => i < ts.Count ? ts[i].U : null;

    static St Stmt(List<T> ts, ref int i)
    {
        while (i < ts.Count && ts[i].Is(";")) i++;
        if (i >= ts.Count) return null;
        string w = ts[i].U, w2 = WU(ts, i + 1);
        switch (w)
        {
            case "IF":
            case "WHILE":
            {
                i++;
                var s = new St { K = w, A = Until(ts, ref i, true), B = Stmt(ts, ref i) };
                int j = i;
                while (j < ts.Count && ts[j].Is(";")) j++;
                if (w == "IF" && WU(ts, j) == "ELSE") { i = j + 1; s.C = Stmt(ts, ref i); }
                return s;
            }
            case "BEGIN" when w2 is "TRAN" or "TRANSACTION":
                i += 2;
                SkipName(ts, ref i);
                return new St { K = "BEGINTRAN" };
            case "BEGIN" when w2 == "TRY":
            {
                i += 2;
                var s = new St { K = "TRY", B = Block(ts, ref i, "TRY") };
                if (WU(ts, i) == "BEGIN" && WU(ts, i + 1) == "CATCH") { i += 2; s.C = Block(ts, ref i, "CATCH"); }
                return s;
            }
            case "BEGIN":
                i++;
                return Block(ts, ref i, null);
            case "COMMIT":
            case "ROLLBACK":
            case "SAVE":
            {
                i++;
                if (WU(ts, i) is "TRAN" or "TRANSACTION" or "WORK") i++;
                int j = i;
                SkipName(ts, ref i);
                return new St { K = w == "SAVE" ? "SAVE" : w, A = ts.GetRange(j, i - j) };
            }
            case "DECLARE":
                i++;
                return new St { K = "DECLARE", A = Until(ts, ref i, false) };
            case "SET":
                i++;
                return new St { K = i < ts.Count && ts[i].K == K.Var ? "SETVAR" : "SETOPT", A = Until(ts, ref i, false) };
            case "RETURN":
                i++;
                return new St { K = "RETURN" };
            case "PRINT":
            case "USE":
            case "GO":
                i++;
                Until(ts, ref i, false);
                return new St { K = "NOOP" };
            default:
                return new St { K = "SQL", A = Until(ts, ref i, false) };
        }
    }

    static void SkipName(List<T> ts, ref int i)
    {
        if (i < ts.Count && (ts[i].K is K.Id or K.Var || (ts[i].K == K.Word && !Starts.Contains(ts[i].S)))) i++;
    }

    static St Block(List<T> ts, ref int i, string tail)
    {
        var b = new St { K = "BLOCK", L = new List<St>() };
        while (true)
        {
            while (i < ts.Count && ts[i].Is(";")) i++;
            if (i >= ts.Count) throw new Exception("Incorrect syntax: BEGIN without END.");
            if (ts[i].U == "END") { i++; if (tail != null && WU(ts, i) == tail) i++; return b; }
            b.L.Add(Stmt(ts, ref i));
        }
    }

    // Tokens up to where the next statement starts (T-SQL needs no semicolons between statements).
    static List<T> Until(List<T> ts, ref int i, bool cond)
    {
        int start = i, depth = 0, cases = 0;
        string kind = cond ? "COND" : ts[i].U;
        bool values = false, set = false, main = kind != "WITH";
        for (; i < ts.Count; i++)
        {
            var t = ts[i];
            if (t.Is("(")) depth++;
            else if (t.Is(")")) depth--;
            if (depth > 0 || (i == start && !cond)) continue;
            if (t.Is(";")) break;
            string w = t.U, prev = i > start ? ts[i - 1].U : null;
            if (w == null) continue;
            if (w == "CASE") { cases++; continue; }
            if (w == "END" && cases > 0) { cases--; continue; }
            if (w == "ELSE" && cases > 0) continue;
            if (w == "VALUES") values = true;
            if (!Starts.Contains(w)) continue;
            if (cond) break;
            if (!main && w is "SELECT" or "INSERT" or "UPDATE" or "DELETE" && ts[i - 1].Is(")")) { main = true; kind = w; continue; }
            if (w == "SELECT" && (prev is "UNION" or "ALL" or "EXCEPT" or "INTERSECT" or "AS" || (kind == "INSERT" && !values))) continue;
            if (w == "SET" && kind == "UPDATE" && !set) { set = true; continue; }
            if (kind is "CREATE" or "ALTER" && (prev is "ON" or "DELETE" or "UPDATE" || WU(ts, i + 1) is "COLUMN" or "CONSTRAINT")) continue;
            if (kind == "SETOPT") continue;
            break;
        }
        return ts.GetRange(start, i - start);
    }

    // Canonical spelling of identifiers from a catalog's schema script.
    public static void Names(List<T> ts, IDictionary<string, string> names)
    {
        for (int i = 0; i < ts.Count; i++)
        {
            var t = ts[i];
            string prev = i > 0 ? ts[i - 1].U ?? ts[i - 1].S : "";
            if (t.K == K.Id || (t.K == K.Word && !Reserved.Contains(t.S) && !Soft.Contains(t.S)
                && (PgType(t.S, null, false) == null || prev is "(" or ",")
                && !(i + 1 < ts.Count && ts[i + 1].Is("(") && prev is not ("TABLE" or "INTO" or "REFERENCES" or "VIEW" or "."))))
                names.TryAdd(t.S.ToLowerInvariant(), t.S);
        }
    }

    // PostgreSQL type for a T-SQL type name and its arguments; null when the name is no type.
    public static string PgType(string name, string args, bool ddl)
    {
        string a = args?.Replace(" ", ""), coll = ddl ? " COLLATE ci" : "";
        bool max = string.Equals(a, "max", StringComparison.OrdinalIgnoreCase);
        switch (name.ToLowerInvariant())
        {
            case "bit": return "boolean";
            case "tinyint": return "ms_tinyint";
            case "smallint": return "smallint";
            case "int": case "integer": return "integer";
            case "bigint": return "bigint";
            case "real": return "real";
            case "float": return a != null && int.TryParse(a, out var p) && p <= 24 ? "real" : "double precision";
            case "money": return "ms_money";
            case "smallmoney": return "ms_smallmoney";
            case "decimal": case "numeric": case "dec": return "numeric(" + (a ?? "18,0") + ")";
            case "datetime": case "smalldatetime": return "timestamp";
            case "datetime2": return "ms_datetime2";
            case "date": return "date";
            case "time": return "time";
            case "datetimeoffset": return "timestamptz";
            case "uniqueidentifier": return "uuid";
            case "binary": case "varbinary": case "image": case "timestamp": case "rowversion": return "bytea";
            case "char": case "nchar": return max ? "text" + coll : "char(" + (a ?? "1") + ")" + coll;
            case "varchar": case "nvarchar": return max ? "text" + coll : "varchar(" + (a ?? (ddl ? "1" : "30")) + ")" + coll;
            case "sysname": return "varchar(128)" + coll;
            case "text": case "ntext": case "xml": case "sql_variant": return "text" + coll;
            default: return null;
        }
    }

    public static string PgType(List<N> a, bool ddl)
    {
        if (a.Count == 0 || a[0].T == null) throw new Exception("Type expected.");
        string args = a.Count > 1 && a[1].G != null ? string.Join(",", a[1].G.Where(x => !x.Is(",")).Select(x => x.T?.S)) : null;
        return PgType(a[0].T.S, args, ddl) ?? throw new Exception("Type '" + a[0].T.S + "' is not supported.");
    }

    public static List<List<N>> Split(List<N> g)
    {
        var r = new List<List<N>> { new() };
        foreach (var x in g)
            if (x.Is(",")) r.Add(new List<N>());
            else r[^1].Add(x);
        return r;
    }
}

// Rewrites one statement; Vars lists the variables in the order of their $n placeholders.
sealed class Tr
{
    readonly IDictionary<string, string> names;
    readonly Dictionary<string, string> local = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<string> Vars = new();
    bool ddl;

    public Tr(IDictionary<string, string> names) => this.names = names;

    public string Name(string s)
    {
        if (!names.TryGetValue(s.ToLowerInvariant(), out var c) && !local.TryGetValue(s, out c)) local[s] = c = s;
        return "\"" + c.Replace("\"", "\"\"") + "\"";
    }

    public string Var(string v)
    {
        string l = v.ToLowerInvariant();
        switch (l)
        {
            case "@@identity": return "scope_identity()";
            case "@@spid": return "pg_backend_pid()";
            case "@@version": return "'Microsoft SQL Server 2012 (stand-in on PostgreSQL)'";
            case "@@error": return "0";
        }
        int k = Vars.IndexOf(l);
        if (k < 0) { Vars.Add(l); k = Vars.Count - 1; }
        return "$" + (k + 1);
    }

    static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

    // The PostgreSQL text of a statement, or null when it has nothing to do there.
    public string Sql(List<T> ts)
    {
        var a = Tsql.Tree(ts);
        string w = a[0].U, w2 = a.Count > 1 ? a[1].U : null;
        if (w == "INSERT" && w2 != "INTO") a.Insert(1, Kw("INTO"));
        if (w == "DELETE" && w2 != "FROM") a.Insert(1, Kw("FROM"));
        if (w == "TRUNCATE") ddl = true;
        if (w == "CREATE" || w == "ALTER" || w == "DROP")
        {
            Tsql.Names(ts, names);
            int t = a.FindIndex(x => x.U is "TABLE" or "VIEW" or "INDEX" or "PROCEDURE" or "PROC" or "FUNCTION" or "TRIGGER");
            string what = t < 0 ? null : a[t].U;
            if (what is "PROCEDURE" or "PROC" or "FUNCTION" or "TRIGGER") throw new Exception(what + " is not supported by the stand-in.");
            if (w == "ALTER" && what == "VIEW") return "CREATE OR REPLACE " + Seq(a.GetRange(1, a.Count - 1));
            if (w == "CREATE" && w2 == "OR") return "CREATE OR REPLACE " + Seq(a.GetRange(t, a.Count - t));
            ddl = what != "VIEW";
            if (w == "CREATE" && what == "TABLE") return CreateTable(a, t);
            if (w == "CREATE" && what == "INDEX") { a.RemoveAt(t + 1); a.RemoveAll(x => x.U is "CLUSTERED" or "NONCLUSTERED"); }
            if (w == "ALTER" && what == "TABLE") return AlterTable(a, t);
        }
        return Seq(a);
    }

    static N Kw(string s) => new() { T = new T(K.Word, s) };

    string CreateTable(List<N> a, int t)
    {
        int g = a.FindIndex(t, x => x.G != null);
        string name = Seq(a.GetRange(t + 1, g - t - 1));
        var cols = Tsql.Split(a[g].G).Where(c => c.Count > 0).Select(c => Column(c));
        return "CREATE " + (name.StartsWith("\"#") ? "TEMP " : "") + "TABLE " + name + " (" + string.Join(", ", cols) + ")";
    }

    string Column(List<N> c)
    {
        if (c[0].U is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK") return Seq(c);
        if (c.Count > 1 && c[1].U == "AS") throw new Exception("Computed columns are not supported by the stand-in.");
        int n = c.Count > 2 && c[2].G != null ? 3 : 2;
        return Name(c[0].T.S) + " " + Tsql.PgType(c.GetRange(1, n - 1), true) + " " + Seq(c.GetRange(n, c.Count - n));
    }

    string AlterTable(List<N> a, int t)
    {
        int i = t + (t + 2 < a.Count && a[t + 2].Is(".") ? 4 : 2);
        string tbl = Seq(a.GetRange(t + 1, i - t - 1));
        while (i < a.Count && a[i].U == "WITH") i += 2;
        var rest = a.GetRange(i, a.Count - i);
        string u = rest[0].U;
        if (u is "CHECK" or "NOCHECK") return null;
        int f = rest.FindIndex(x => x.U == "FOR"), d = rest.FindIndex(x => x.U == "DEFAULT");
        if (u == "ADD" && d > 0 && f > d)
        {
            return "ALTER TABLE " + tbl + " ALTER COLUMN " + Seq(rest.GetRange(f + 1, 1)) + " SET DEFAULT " + Seq(rest.GetRange(d + 1, f - d - 1));
        }
        if (u == "ADD")
            return "ALTER TABLE " + tbl + " " + string.Join(", ", Tsql.Split(rest.GetRange(1, rest.Count - 1)).Select(c =>
                "ADD " + (c[0].U is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK" ? "" : "COLUMN ") + Column(c)));
        if (u == "ALTER" && rest[1].U == "COLUMN")
        {
            int n = rest.Count > 4 && rest[4].G != null ? 5 : 4;
            string col = Name(rest[2].T.S), s = "ALTER TABLE " + tbl + " ALTER COLUMN " + col + " TYPE " + Tsql.PgType(rest.GetRange(3, n - 3), true);
            if (rest.Count > n && rest[n].U == "NOT") s += ", ALTER COLUMN " + col + " SET NOT NULL";
            else if (rest.Count > n && rest[n].U == "NULL") s += ", ALTER COLUMN " + col + " DROP NOT NULL";
            return s;
        }
        return "ALTER TABLE " + tbl + " " + Seq(rest);
    }

    static string J(List<string> o)
    {
        var b = new StringBuilder();
        foreach (var p in o)
        {
            if (b.Length > 0 && p != "," && p != "." && b[^1] != '.') b.Append(' ');
            b.Append(p);
        }
        return b.ToString();
    }

    // A table hint such as (NOLOCK); PostgreSQL needs none.
    static bool IsHint(List<N> g) => g.Count > 0 && g.All(x => x.Is(",") || x.U is "NOLOCK" or "READUNCOMMITTED" or "UPDLOCK"
        or "ROWLOCK" or "HOLDLOCK" or "PAGLOCK" or "TABLOCK" or "TABLOCKX" or "READPAST" or "XLOCK" or "NOWAIT");

    public string Seq(List<N> a)
    {
        var o = new List<string>();
        string lim = null;
        int sel = -1;
        for (int i = 0; i < a.Count; i++)
        {
            N x = a[i], nx = i + 1 < a.Count ? a[i + 1] : null;
            string u = x.U, prev = i > 0 ? a[i - 1].U : null;
            if (x.G != null)
            {
                if (!IsHint(x.G)) o.Add("(" + Seq(x.G) + ")");
                continue;
            }
            var t = x.T;
            switch (t.K)
            {
                case K.Str: o.Add(Lit(t.S)); continue;
                case K.Num: o.Add(t.S); continue;
                case K.Hex: o.Add("'\\x" + t.S + "'::bytea"); continue;
                case K.Var: o.Add(Var(t.S)); continue;
                case K.Op: o.Add(t.S switch { "!<" => ">=", "!>" => "<=", "^" => "#", _ => t.S }); continue;
            }
            if (nx != null && nx.Is(".") && t.S.Equals("dbo", StringComparison.OrdinalIgnoreCase)) { i++; continue; }
            if (t.K == K.Id) { o.Add(Name(t.S)); continue; }
            if (ddl)
            {
                if (u is "CLUSTERED" or "NONCLUSTERED" or "ROWGUIDCOL" or "ASC" or "DESC") continue;
                if (u == "WITH" && (nx?.G != null || nx?.U is "CHECK" or "NOCHECK")) { i++; continue; }
                if (u == "ON" && nx?.T != null && nx.T.S.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase) && (i + 2 >= a.Count || a[i + 2].U != "KEY")) { i++; continue; }
                if (u is "TEXTIMAGE_ON" or "FILESTREAM_ON" or "COLLATE") { i++; continue; }
                if (u == "NOT" && nx?.U == "FOR") { i += 2; continue; }
                if (u == "ON" && nx?.U is "DELETE" or "UPDATE" && i + 3 < a.Count && a[i + 2].U == "NO") { i += 3; continue; }
                if (u == "IDENTITY")
                {
                    o.Add("GENERATED BY DEFAULT AS IDENTITY");
                    if (nx?.G != null)
                    {
                        var p = Tsql.Split(nx.G);
                        o.Add("(START WITH " + Seq(p[0]) + (p.Count > 1 ? " INCREMENT BY " + Seq(p[1]) : "") + ")");
                        i++;
                    }
                    continue;
                }
            }
            switch (u)
            {
                case "SELECT":
                {
                    o.Add("SELECT");
                    sel = o.Count - 1;
                    int j = i + 1;
                    if (j < a.Count && a[j].U is "DISTINCT" or "ALL") o.Add(a[j++].U);
                    if (j < a.Count && a[j].U == "TOP")
                    {
                        lim = Seq(new List<N> { a[j + 1] });
                        j += 2;
                        if (j < a.Count && a[j].U == "PERCENT") { lim = null; j++; }
                        if (j + 1 < a.Count && a[j].U == "WITH" && a[j + 1].U == "TIES") j += 2;
                    }
                    i = j - 1;
                    continue;
                }
                case "UNION" or "EXCEPT" or "INTERSECT":
                    if (lim != null) { o.Insert(sel, "("); o.Add("LIMIT " + lim + ")"); lim = null; }
                    o.Add(u);
                    continue;
                case "CROSS" or "OUTER" when nx?.U == "APPLY":
                {
                    int j = i + 2;
                    if (a[j].G == null && j + 1 < a.Count && a[j + 1].G != null) j++;
                    j++;
                    if (j < a.Count && a[j].U == "AS") j++;
                    if (j < a.Count && (a[j].T?.K == K.Id || (a[j].T?.K == K.Word && !Tsql.Reserved.Contains(a[j].T.S)))) j++;
                    o.Add((u == "CROSS" ? "CROSS JOIN LATERAL " : "LEFT JOIN LATERAL ") + Seq(a.GetRange(i + 2, j - i - 2)) + (u == "OUTER" ? " ON true" : ""));
                    i = j - 1;
                    continue;
                }
                case "WITH" when nx?.G != null && IsHint(nx.G):
                    i++;
                    continue;
                case "CURRENT_TIMESTAMP":
                    o.Add("getdate()");
                    continue;
            }
            if (u == "COLLATE" && nx?.T != null)
            {
                o.Add(nx.T.S.Contains("_CS") || nx.T.S.Contains("BIN") ? "COLLATE \"C\"" : "COLLATE ci");
                i++;
                continue;
            }
            bool type = Tsql.PgType(t.S, null, false) != null && u is not ("CHAR" or "NCHAR");
            if (nx?.G != null && !IsHint(nx.G) && (u is "LEFT" or "RIGHT" || !Tsql.Reserved.Contains(t.S) && !type
                && prev is not ("INTO" or "TABLE" or "REFERENCES" or "VIEW" or "INSERT" or "WITH" or "UPDATE") && !(ddl && prev == "ON")))
            {
                o.Add(Func(u, t.S, nx.G, a, ref i));
                continue;
            }
            o.Add(Tsql.Reserved.Contains(t.S) || (Tsql.Soft.Contains(t.S) && !names.ContainsKey(t.S.ToLowerInvariant())) ? u : Name(t.S));
        }
        if (lim != null) o.Add("LIMIT " + lim);
        return J(o);
    }

    string Part(List<N> p)
    {
        string s = p[0].T?.S ?? throw new Exception("Date part expected.");
        return Lit(Parts_(s));
    }

    static string Parts_(string s) => s.ToLowerInvariant() switch
    {
        "yy" or "yyyy" => "year", "qq" or "q" => "quarter", "mm" or "m" => "month", "dy" or "y" => "dayofyear",
        "dd" or "d" => "day", "wk" or "ww" => "week", "dw" or "w" => "weekday", "hh" => "hour", "mi" or "n" => "minute",
        "ss" or "s" => "second", "ms" => "millisecond", "mcs" => "microsecond", "ns" => "nanosecond", var x => x,
    };

    string Func(string u, string raw, List<N> g, List<N> a, ref int i)
    {
        i++;
        var p = Tsql.Split(g);
        string A(int k) => Seq(p[k]);
        switch (u)
        {
            case "CAST" or "TRY_CAST":
            {
                int k = g.FindLastIndex(x => x.U == "AS");
                return "CAST(" + Seq(g.GetRange(0, k)) + " AS " + Tsql.PgType(g.GetRange(k + 1, g.Count - k - 1), false) + ")";
            }
            case "CONVERT" or "TRY_CONVERT":
            {
                string ty = Tsql.PgType(p[0], false);
                if (p.Count < 3) return "CAST(" + A(1) + " AS " + ty + ")";
                bool text = ty.StartsWith("varchar") || ty.StartsWith("char") || ty.StartsWith("text");
                return "CAST(" + (text ? "ms_fmt(" : "ms_parse(") + A(1) + ", " + A(2) + ") AS " + ty + ")";
            }
            case "DATEPART" or "DATENAME" or "DATEADD" or "DATEDIFF" or "DATEDIFF_BIG":
                return u.ToLowerInvariant() + "(" + Part(p[0]) + string.Concat(p.Skip(1).Select(x => ", " + Seq(x))) + ")";
            case "COUNT" or "COUNT_BIG":
            {
                string f = "count(" + Seq(g) + ")";
                if (i + 2 < a.Count && a[i + 1].U == "OVER" && a[i + 2].G != null) { f += " OVER (" + Seq(a[i + 2].G) + ")"; i += 2; }
                return u == "COUNT" ? "CAST(" + f + " AS integer)" : f;
            }
            // Typed by precedence as SQL Server does: a bit column with an int value gives int.
            case "COALESCE" when p.Count == 2 && p[1].Count == 1 && p[1][0].T?.K == K.Var:
                return "ms_coalesce(" + A(0) + ", " + A(1) + ")";
            case "IIF":
                return "(CASE WHEN " + A(0) + " THEN " + A(1) + " ELSE " + A(2) + " END)";
        }
        return (Rename_(u) ?? raw.ToLowerInvariant()) + "(" + Seq(g) + ")";
    }

    static string Rename_(string u) => u switch
    {
        "NEWID" => "gen_random_uuid", "LOG" => "ln", "LOG10" => "log", "REPLICATE" => "repeat", "SYSDATETIME" => "getdate",
        "ATN2" => "atan2", "CHAR" or "NCHAR" => "chr", "UNICODE" => "ascii", "RAND" => "random", _ => null,
    };
}

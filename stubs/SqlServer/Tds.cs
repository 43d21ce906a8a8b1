// Stands in for SQL Server: one TDS client connection, its requests run on its own PostgreSQL connection.
using System.Data;
using System.Globalization;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;
using Npgsql.Schema;

namespace StandIn;

// A variable or parameter: its value and PostgreSQL type (Ty binds it, Cast converts what SET assigns to it).
sealed class Var
{
    public object V;
    public string Ty, Cast;
}

// A result column as TDS describes it.
sealed class Col
{
    public string Name;
    public byte Ty, Len, Prec, Scale;
}

sealed class Res
{
    public List<NpgsqlDbColumn> Cols;
    public List<object[]> Rows;
    public int Affected;
}

sealed class Session
{
    static int spids = 50;
    static long trans;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }, None = Array.Empty<byte>();
    static readonly DateTime Y1900 = new(1900, 1, 1);
    readonly TcpClient tcp;
    readonly Stream ns;
    readonly int spid = Interlocked.Increment(ref spids);
    readonly MemoryStream o = new();
    readonly byte[] tranDesc = new byte[8];
    int packet = 4096, tranCount, rowcount;
    long lastDone;
    bool rpc, nocount, acked;
    volatile bool attn;
    volatile NpgsqlBatch running;
    NpgsqlConnection pg;
    Catalog cat;
    Dictionary<string, Var> vars = new();
    string lastSql;

    public Session(TcpClient c)
    {
        tcp = c;
        tcp.NoDelay = true;
        ns = c.GetStream();
    }

    public void Run()
    {
        // A reader thread queues the requests, so that an attention (cancel) can stop the statement running in PostgreSQL.
        var queue = new System.Collections.Concurrent.BlockingCollection<(byte, byte, byte[])>();
        new Thread(() =>
        {
            try
            {
                while (Read(out byte t, out byte st) is { } m)
                {
                    if (t == 6)
                    {
                        attn = true;
                        try { running?.Cancel(); } catch (Exception) { }
                    }
                    queue.Add((t, st, m));
                }
            }
            catch (Exception) { }
            queue.Add((0, 0, null));
        }) { IsBackground = true }.Start();
        try
        {
            foreach (var (type, status, m) in queue.GetConsumingEnumerable())
            {
                if (m == null) break;
                o.SetLength(0);
                lastDone = -1;
                if (type == 6 && acked) { acked = false; continue; }
                if (pg != null && (pg.FullState & ConnectionState.Broken) != 0) { pg.Dispose(); pg = Connect(); tranCount = 0; }
                if ((status & 0x18) != 0 && tranCount > 0 && (status & 0x10) == 0) Rollback();
                if ((status & 0x18) != 0) nocount = false;
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(m); break;
                    case 0x01: Batch(m); break;
                    case 0x03: Rpc(m); break;
                    case 0x0E: Tm(m); break;
                    case 0x06: break;
                    // An unsupported message type throws out of the loop and ends the whole
                    // connection, whereas SQL Server supports more message types, such as bulk
                    // load.
                    default: throw new Exception("TDS message type " + type + " is not supported.");
                }
                if (attn)
                {
                    attn = false;
                    acked = type != 6;
                    o.SetLength(0);
                    Done(0xFD, 0x20, 0, 0);
                }
                Send();
            }
        }
        catch (Exception e) when (e is IOException or SocketException) { }
        catch (Exception e) { Program.Log("session: " + e); }
        finally
        {
            pg?.Dispose();
            tcp.Dispose();
        }
    }

    NpgsqlConnection Connect() => cat.Source.OpenConnection();

    // ---- packets ----
    byte[] Read(out byte type, out byte status)
    {
        var m = new MemoryStream();
        var h = new byte[8];
        type = status = 0;
        for (bool first = true; ; first = false)
        {
            if (!Fill(h)) return null;
            type = h[0];
            if (first) status = h[1];
            var b = new byte[(h[2] << 8 | h[3]) - 8];
            if (!Fill(b)) return null;
            m.Write(b);
            if ((h[1] & 1) != 0) return m.ToArray();
        }
    }

    bool Fill(byte[] b)
    {
        for (int n = 0, r; n < b.Length; n += r)
            if ((r = ns.Read(b, n, b.Length - n)) <= 0) return false;
        return true;
    }

    void Send()
    {
        var d = o.ToArray();
        int max = packet - 8, off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(max, d.Length - off);
            var p = new byte[n + 8];
            p[0] = 4;
            p[1] = (byte)(off + n >= d.Length ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8);
            p[3] = (byte)(n + 8);
            p[4] = (byte)(spid >> 8);
            p[5] = (byte)spid;
            p[6] = id++;
            Array.Copy(d, off, p, 8, n);
            ns.Write(p);
            off += n;
        } while (off < d.Length);
    }

    // ---- token writing ----
    void B(int v) => o.WriteByte((byte)v);
    void U16(int v) { B(v); B(v >> 8); }
    void I32(long v) { U16((int)v); U16((int)(v >> 16)); }
    void I64(long v) { I32(v); I32(v >> 32); }
    void Bytes(byte[] b) => o.Write(b);
    void BStr(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    void Tok(int tok, Action body)
    {
        B(tok);
        long p = o.Position;
        U16(0);
        body();
        long e = o.Position;
        o.Position = p;
        U16((int)(e - p - 2));
        o.Position = e;
    }

    void Env(int type, string nv, string ov) => Tok(0xE3, () => { B(type); BStr(nv); BStr(ov); });
    void EnvB(int type, byte[] nv, byte[] ov) => Tok(0xE3, () => { B(type); B(nv.Length); Bytes(nv); B(ov.Length); Bytes(ov); });

    void Done(int tok, int status, int cmd, long count)
    {
        B(tok);
        lastDone = o.Position;
        U16(status);
        U16(cmd);
        I64(count);
    }

    void Error(int num, string msg, int cls = 16) => Tok(0xAA, () =>
    {
        I32(num);
        B(1);
        B(cls);
        U16(msg.Length);
        Bytes(Encoding.Unicode.GetBytes(msg));
        // The server name is fixed, the procedure name is empty and the line number is always 1,
        // whereas SQL Server reports its own server name and the line in the batch where the error
        // arose.
        BStr("STANDIN");
        BStr("");
        I32(1);
    });

    // ---- login ----
    void PreLogin()
    {
        byte[][] opts = { new byte[] { 11, 0, 8, 52, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int off = opts.Length * 5 + 1;
        for (int k = 0; k < opts.Length; k++)
        {
            B(k);
            B(off >> 8);
            B(off);
            B(0);
            B(opts[k].Length);
            off += opts[k].Length;
        }
        B(0xFF);
        foreach (var x in opts) Bytes(x);
    }

    void Login(byte[] m)
    {
        int At(int i) => m[i] | m[i + 1] << 8;
        // The login record's user name and password are never read, so any credentials are
        // accepted, whereas SQL Server authenticates them.
        int size = BitConverter.ToInt32(m, 8);
        packet = size is >= 512 and <= 32767 ? size : 4096;
        string db = Encoding.Unicode.GetString(m, At(68), At(70) * 2);
        // An empty database name opens master here, whereas SQL Server opens the login's default
        // database.
        if (db == "") db = "master";
        try
        {
            cat = Catalog.Open(db);
            pg = Connect();
        }
        catch (Exception e)
        {
            Program.Log("login to " + db + ": " + e);
            Error(4060, $"Cannot open database \"{db}\" requested by the login. {e.Message}", 11);
            Done(0xFD, 2, 0, 0);
            return;
        }
        Env(1, db, "master");
        // The language is always reported as us_english, whatever the login asks for, whereas SQL
        // Server reports the language the login settles on.
        Env(2, "us_english", "");
        EnvB(7, Collation, None);
        Tok(0xAD, () =>
        {
            B(1);
            Bytes(new byte[] { 0x74, 0, 0, 4 });
            BStr("Microsoft SQL Server");
            Bytes(new byte[] { 11, 0, 8, 52 });
        });
        Env(4, packet.ToString(), "4096");
        Done(0xFD, 0, 0, 0);
    }

    // ---- requests ----
    void Batch(byte[] m)
    {
        int p = BitConverter.ToInt32(m, 0);
        rpc = false;
        vars = new();
        Exec(Encoding.Unicode.GetString(m, p, m.Length - p));
    }

    void Rpc(byte[] m)
    {
        int p = BitConverter.ToInt32(m, 0), len = BitConverter.ToUInt16(m, p);
        string proc;
        p += 2;
        if (len == 0xFFFF) { proc = BitConverter.ToUInt16(m, p) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(m, p); p += 2; }
        else { proc = Encoding.Unicode.GetString(m, p, len * 2); p += len * 2; }
        p += 2;
        var ps = new List<(string, Var)>();
        while (p < m.Length && m[p] is not (0x80 or 0xFF))
        {
            string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
            p += 1 + m[p] * 2 + 1;
            ps.Add((name.ToLowerInvariant(), Param(m, ref p)));
        }
        rpc = true;
        vars = new();
        // Only sp_executesql is run. Every other procedure, including system procedures such as
        // sp_prepare and sp_execute, gets error 2812 here, whereas SQL Server would run it.
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && ps.Count > 0)
        {
            // The second parameter, the declaration list, is skipped rather than parsed. Types
            // therefore come only from the values as sent, and OUTPUT markers are never noticed.
            foreach (var (n, v) in ps.Skip(2)) vars[n] = v;
            Exec((string)ps[0].Item2.V);
        }
        else
        {
            Error(2812, $"Could not find stored procedure '{proc}'.");
            End(true);
        }
    }

    void Tm(byte[] m)
    {
        int p = BitConverter.ToInt32(m, 0), type = BitConverter.ToUInt16(m, p);
        p += 2;
        string Name() => p + 1 <= m.Length && m[p] > 0 ? Encoding.Unicode.GetString(m, p + 1, m[p] * 2) : "";
        try
        {
            switch (type)
            {
                case 5: Begin(m[p]); break;
                case 7:
                    Commit();
                    if (p + 1 + m[p] * 2 < m.Length && (m[p + 1 + m[p] * 2] & 1) != 0) Begin(0);
                    break;
                case 8:
                    if (Name() != "") Pg($"ROLLBACK TO SAVEPOINT \"{Name()}\"");
                    else Rollback();
                    break;
                case 9: Pg($"SAVEPOINT \"{Name()}\""); break;
                default: throw new Exception("Transaction manager request " + type + " is not supported.");
            }
            Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            Error(e is PostgresException ? 50000 : 3902, e.Message);
            Done(0xFD, 2, 0, 0);
        }
    }

    void Begin(int iso)
    {
        if (tranCount++ > 0) return;
        Pg("BEGIN" + (iso is 3 or 5 ? " ISOLATION LEVEL REPEATABLE READ" : iso == 4 ? " ISOLATION LEVEL SERIALIZABLE" : ""));
        BitConverter.TryWriteBytes(tranDesc, Interlocked.Increment(ref trans));
        EnvB(8, tranDesc, None);
    }

    void Commit()
    {
        if (tranCount == 0) throw new Exception("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--tranCount > 0) return;
        Pg("COMMIT");
        EnvB(9, None, tranDesc);
    }

    void Rollback()
    {
        if (tranCount == 0) throw new Exception("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        tranCount = 0;
        Pg("ROLLBACK");
        EnvB(10, None, tranDesc);
    }

    void Pg(string sql)
    {
        lastSql = sql;
        using var c = new NpgsqlCommand(sql, pg);
        c.ExecuteNonQuery();
    }

    // ---- running T-SQL ----
    void Exec(string sql)
    {
        try
        {
            if (Program.Trace) Program.Log("T-SQL: " + sql);
            Run(Tsql.Parse(Tsql.Lex(sql)));
            End(false);
        }
        catch (Exception e) when (e is not IOException)
        {
            var pe = e as PostgresException;
            string msg = pe == null ? e.Message : pe.MessageText + (pe.Detail != null ? " " + pe.Detail : "");
            Program.Log($"error: {msg}\n  T-SQL: {sql}\n  PostgreSQL: {lastSql}" + (pe == null && Program.Trace ? "\n" + e : ""));
            Error(Number(e), msg);
            End(true);
        }
    }

    static int Number(Exception e) => (e as PostgresException)?.SqlState switch
    {
        "23505" => 2627, "23503" or "23514" => 547, "23502" => 515, "22001" => 8152, "42P01" => 208, "42703" => 207,
        "22012" => 8134, "40P01" => 1205, "42601" => 102, _ => e.Message.StartsWith("Must declare") ? 137 : 50000,
    };

    void End(bool err)
    {
        if (rpc)
        {
            // The return status is always 0 and no output parameter values are sent back, whereas
            // SQL Server returns OUTPUT parameters and the procedure's return status to the
            // caller.
            B(0x79);
            I32(0);
            Done(0xFE, err ? 2 : 0, 0, 0);
        }
        else if (err || lastDone < 0) Done(0xFD, err ? 2 : 0, 0, 0);
        else
        {
            var b = o.GetBuffer();
            b[lastDone] &= 0xFE;
        }
    }

    bool Run(List<St> l) => l.All(Run);

    bool Run(St s)
    {
        switch (s.K)
        {
            case "SQL": Sql(s.A); return true;
            case "IF": return Truth(s.A) ? Run(s.B) : s.C == null || Run(s.C);
            case "WHILE":
                while (Truth(s.A))
                    if (!Run(s.B)) return false;
                return true;
            case "BLOCK": return Run(s.L);
            case "TRY":
                try { return Run(s.B); }
                catch (Exception e) when (e is not IOException && s.C != null) { return Run(s.C); }
            case "DECLARE":
                foreach (var it in Tsql.Split(Tsql.Tree(s.A)))
                {
                    int k = it.Count > 1 && it[1].U == "AS" ? 2 : 1, n = k + 1 < it.Count && it[k + 1].G != null ? 2 : 1;
                    if (it[k].U == "TABLE") throw new Exception("Table variables are not supported by the stand-in.");
                    Assign(it[0].T.S, Tsql.PgType(it.GetRange(k, n), false), it.Count > k + n + 1 ? it.GetRange(k + n + 1, it.Count - k - n - 1) : null);
                }
                return true;
            case "SETVAR":
            {
                var v = Get(s.A[0].S);
                var e = Tsql.Tree(s.A.GetRange(2, s.A.Count - 2));
                if (s.A[1].S is "+=" or "-=") e = new List<N> { new() { T = s.A[0] }, new() { T = new T(K.Op, s.A[1].S[..1]) }, new() { G = e } };
                Assign(s.A[0].S, v.Cast, e);
                return true;
            }
            case "SETOPT":
                // Of the SET options, only NOCOUNT takes effect. The others are accepted and
                // ignored, whereas SQL Server applies them to the session.
                if (s.A.Count > 1 && s.A[0].U == "NOCOUNT") nocount = s.A[1].U == "ON";
                return true;
            case "BEGINTRAN": Begin(0); return true;
            case "COMMIT": Commit(); return true;
            case "ROLLBACK":
                if (s.A.Count > 0 && tranCount > 0) Pg($"ROLLBACK TO SAVEPOINT \"{s.A[0].S}\"");
                else Rollback();
                return true;
            case "SAVE": Pg($"SAVEPOINT \"{s.A[0].S}\""); return true;
            // RETURN stops the remaining statements, but any return value given with it is
            // dropped.
            case "RETURN": return false;
            default: return true;
        }
    }

    Var Get(string name) => vars.TryGetValue(name.ToLowerInvariant(), out var v) ? v
        : throw new Exception($"Must declare the scalar variable \"{name}\".");

    bool Truth(List<T> cond)
    {
        var tr = new Tr(cat.Names);
        var r = Query("SELECT CASE WHEN " + tr.Seq(Tsql.Tree(cond)) + " THEN 1 ELSE 0 END", tr.Vars, false);
        return (int)r.Rows[0][0] == 1;
    }

    void Assign(string name, string type, List<N> expr)
    {
        var tr = new Tr(cat.Names);
        var r = Query("SELECT CAST((" + (expr == null ? "NULL" : tr.Seq(expr)) + ") AS " + type + ")", tr.Vars, false);
        vars[name.ToLowerInvariant()] = new Var { V = r.Rows[0][0], Ty = r.Cols[0].DataTypeName, Cast = type };
    }

    void Sql(List<T> ts)
    {
        var assign = SelectAssign(ref ts);
        var tr = new Tr(cat.Names);
        string sql = tr.Sql(ts);
        if (sql == null) return;
        var r = Query(sql, tr.Vars, tranCount > 0);
        int tok = rpc ? 0xFF : 0xFD;
        if (assign != null)
        {
            for (int k = 0; k < assign.Count && r.Rows.Count > 0; k++)
                vars[assign[k]] = new Var { V = r.Rows[^1][k], Ty = r.Cols[k].DataTypeName, Cast = Get(assign[k]).Cast };
            rowcount = r.Rows.Count;
        }
        else if (r.Cols != null)
        {
            Rows(r, tr.Spelling);
            rowcount = r.Rows.Count;
            Done(tok, nocount ? 1 : 0x11, 0xC1, rowcount);
        }
        else
        {
            rowcount = Math.Max(0, r.Affected);
            string kind = ts.FirstOrDefault(t => t.U is "INSERT" or "UPDATE" or "DELETE" or "SELECT" or "CREATE" or "ALTER" or "DROP")?.U;
            int cmd = kind switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
            Done(tok, cmd != 0 && !nocount ? 0x11 : 1, cmd, rowcount);
        }
    }

    // SELECT @a = x, @b = y FROM ... assigns the last row to variables instead of returning it.
    List<string> SelectAssign(ref List<T> ts)
    {
        if (ts[0].U != "SELECT") return null;
        int j = 1;
        if (j < ts.Count && ts[j].U == "DISTINCT") j++;
        if (j < ts.Count && ts[j].U == "TOP") j += ts[j + 1].Is("(") ? ts.FindIndex(j, t => t.Is(")")) - j + 1 : 2;
        if (j + 1 >= ts.Count || ts[j].K != K.Var || !ts[j + 1].Is("=")) return null;
        ts = new List<T>(ts);
        var names = new List<string>();
        for (int i = j, depth = 0; i < ts.Count; i++)
        {
            if (ts[i].Is("(")) depth++;
            else if (ts[i].Is(")")) depth--;
            else if (depth == 0 && ts[i].U == "FROM") break;
            if (depth == 0 && (i == j || ts[i - 1].Is(",")) && ts[i].K == K.Var && i + 1 < ts.Count && ts[i + 1].Is("="))
            {
                Get(ts[i].S);
                names.Add(ts[i].S.ToLowerInvariant());
                ts.RemoveRange(i, 2);
            }
        }
        return names;
    }

    // SQL Server converts a string parameter where a number or date is wanted: when PostgreSQL refuses text there,
    // the statement (which then changed nothing) runs again with its string parameters untyped, for PostgreSQL to infer.
    Res Query(string sql, List<string> names, bool savepoint)
    {
        try { return Query(sql, names, savepoint, false); }
        catch (PostgresException e) when (e.SqlState is "42883" or "42804" && names.Any(n => Param(n).DataTypeName == "text"))
        {
            return Query(sql, names, savepoint, true);
        }
    }

    Res Query(string sql, List<string> names, bool savepoint, bool untyped)
    {
        lastSql = sql;
        if (Program.Trace) Program.Log("PostgreSQL: " + sql + string.Concat(names.Select((n, i) => $"\n  ${i + 1} {n} = {Param(n).Value} ({Param(n).DataTypeName})")));
        using var b = new NpgsqlBatch(pg) { Timeout = 0 };
        if (savepoint) b.BatchCommands.Add(new NpgsqlBatchCommand("SAVEPOINT ms_sp"));
        var c = new NpgsqlBatchCommand(sql);
        foreach (var n in names)
        {
            var p = Param(n);
            if (untyped && p.DataTypeName == "text") p = new NpgsqlParameter { Value = p.Value, NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown };
            c.Parameters.Add(p);
        }
        b.BatchCommands.Add(c);
        if (savepoint) b.BatchCommands.Add(new NpgsqlBatchCommand("RELEASE SAVEPOINT ms_sp"));
        var res = new Res();
        try
        {
            running = b;
            using var r = b.ExecuteReader();
            do
            {
                if (r.FieldCount == 0 || res.Cols != null) continue;
                res.Cols = r.GetColumnSchema().ToList();
                res.Rows = new();
                while (r.Read())
                {
                    var v = new object[r.FieldCount];
                    for (int i = 0; i < v.Length; i++)
                        v[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    res.Rows.Add(v);
                }
            } while (r.NextResult());
        }
        catch (PostgresException) when (savepoint)
        {
            running = null;
            Pg("ROLLBACK TO SAVEPOINT ms_sp; RELEASE SAVEPOINT ms_sp");
            lastSql = sql;
            throw;
        }
        finally { running = null; }
        res.Affected = c.RecordsAffected;
        return res;
    }

    NpgsqlParameter Param(string n)
    {
        var v = n switch
        {
            "@@rowcount" => new Var { V = rowcount, Ty = "integer" },
            "@@trancount" => new Var { V = tranCount, Ty = "integer" },
            "@@fetch_status" => new Var { V = -1, Ty = "integer" },
            _ => Get(n),
        };
        return new NpgsqlParameter { Value = v.V ?? DBNull.Value, DataTypeName = v.Ty };
    }

    // ---- results ----
    void Rows(Res r, Dictionary<string, string> spelling)
    {
        var cols = r.Cols.Select((c, i) => Describe(c, r.Rows, i)).ToArray();
        for (int i = 0; i < cols.Length; i++)
            cols[i].Name = spelling.GetValueOrDefault(cols[i].Name, r.Cols[i].TableOID == 0 ? "" : cols[i].Name);
        B(0x81);
        U16(cols.Length);
        foreach (var c in cols)
        {
            I32(0);
            U16(1);
            B(c.Ty);
            switch (c.Ty)
            {
                case 0x6A: B(17); B(c.Prec); B(c.Scale); break;
                case 0x29 or 0x2A: B(7); break;
                case 0xE7: U16(0xFFFF); Bytes(Collation); break;
                case 0xA5: U16(0xFFFF); break;
                case 0x28: break;
                default: B(c.Len); break;
            }
            BStr(c.Name);
        }
        foreach (var row in r.Rows)
        {
            B(0xD1);
            for (int k = 0; k < cols.Length; k++) Value(cols[k], row[k]);
        }
    }

    Col Describe(NpgsqlDbColumn c, List<object[]> rows, int i)
    {
        string dom = c.TableOID != 0 && c.ColumnAttributeNumber > 0 ? cat.ColType(pg, c.TableOID, c.ColumnAttributeNumber.Value) : null;
        var d = new Col { Name = c.ColumnName, Ty = 0x26 };
        switch (c.TypeOID)
        {
            case 16: d.Ty = 0x68; d.Len = 1; break;
            case 21: d.Len = 2; break;
            case var o when o == cat.TinyOid: d.Len = 1; break;
            case 23 or 26: d.Len = 4; break;
            case 20: d.Len = 8; break;
            case 700: d.Ty = 0x6D; d.Len = 4; break;
            case 701: d.Ty = 0x6D; d.Len = 8; break;
            case 1700 when dom is "ms_money" or "ms_smallmoney": d.Ty = 0x6E; d.Len = 8; break;
            case 1700:
                d.Ty = 0x6A;
                d.Prec = (byte)(c.NumericPrecision ?? 38);
                d.Scale = (byte)(c.NumericScale ?? rows.Select(x => x[i] is decimal m ? m.Scale : 0).DefaultIfEmpty(0).Max());
                break;
            case 1114 or 1184 when dom == "ms_datetime2": d.Ty = 0x2A; break;
            case 1114 or 1184: d.Ty = 0x6F; d.Len = 8; break;
            case 1082: d.Ty = 0x28; break;
            case 1083: d.Ty = 0x29; break;
            case 2950: d.Ty = 0x24; d.Len = 16; break;
            case 17: d.Ty = 0xA5; break;
            default: d.Ty = 0xE7; break;
        }
        return d;
    }

    static DateTime Dt(object v) => v switch
    {
        DateTime d => d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        DateTimeOffset d => d.LocalDateTime,
        _ => Convert.ToDateTime(v, CultureInfo.InvariantCulture),
    };

    void Le(long v, int n)
    {
        for (int k = 0; k < n; k++) B((int)(v >> (8 * k)));
    }

    void Plp(byte[] b)
    {
        I64(b.Length);
        if (b.Length > 0) { I32(b.Length); Bytes(b); }
        I32(0);
    }

    void Value(Col c, object v)
    {
        if (v == null)
        {
            if (c.Ty is 0xE7 or 0xA5) I64(-1);
            else B(0);
            return;
        }
        switch (c.Ty)
        {
            case 0x26: B(c.Len); Le(Convert.ToInt64(v), c.Len); break;
            case 0x68: B(1); B(Convert.ToBoolean(v) ? 1 : 0); break;
            case 0x6D when c.Len == 4: B(4); Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); break;
            case 0x6D: B(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case 0x6E:
            {
                long m = (long)Math.Round(Convert.ToDecimal(v) * 10000);
                B(8);
                I32(m >> 32);
                I32(m);
                break;
            }
            case 0x6A:
            {
                var m = Math.Round(Convert.ToDecimal(v), Math.Min((int)c.Scale, 28));
                var bits = decimal.GetBits(m);
                var mag = (new BigInteger((uint)bits[2]) << 64 | new BigInteger((uint)bits[1]) << 32 | (uint)bits[0]) * BigInteger.Pow(10, c.Scale - m.Scale);
                var buf = new byte[16];
                mag.ToByteArray(true).CopyTo(buf, 0);
                B(17);
                B(m < 0 ? 0 : 1);
                Bytes(buf);
                break;
            }
            case 0x6F:
            {
                var d = Dt(v);
                int days = (d.Date - Y1900).Days;
                long t = (long)Math.Round(d.TimeOfDay.Ticks * 3 / 100000.0);
                if (t >= 25920000) { days++; t = 0; }
                B(8);
                I32(days);
                I32(t);
                break;
            }
            case 0x28: B(3); Le((Dt(v) - DateTime.MinValue).Days, 3); break;
            case 0x29: B(5); Le(v is TimeOnly to ? to.Ticks : ((TimeSpan)v).Ticks, 5); break;
            case 0x2A:
            {
                var d = Dt(v);
                B(8);
                Le(d.TimeOfDay.Ticks, 5);
                Le((d.Date - DateTime.MinValue).Days, 3);
                break;
            }
            case 0x24: B(16); Bytes(((Guid)v).ToByteArray()); break;
            case 0xA5: Plp((byte[])v); break;
            default: Plp(Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture))); break;
        }
    }

    // ---- RPC parameters ----
    static Var Param(byte[] m, ref int p)
    {
        byte t = m[p++];
        int fixedLen = t switch { 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3B or 0x3A or 0x7A => 4, 0x7F or 0x3E or 0x3C or 0x3D => 8, _ => -1 };
        if (fixedLen > 0)
        {
            byte nt = t switch { 0x30 or 0x34 or 0x38 or 0x7F => 0x26, 0x32 => 0x68, 0x3B or 0x3E => 0x6D, 0x3C or 0x7A => 0x6E, _ => 0x6F };
            var r = Fixed(nt, fixedLen, m, p, 0);
            p += fixedLen;
            return r;
        }
        switch (t)
        {
            case 0x26 or 0x68 or 0x6D or 0x6E or 0x6F or 0x24:
            {
                int max = m[p++], len = m[p++];
                var r = len == 0 ? Fixed(t, max, null, 0, 0) : Fixed(t, len, m, p, 0);
                p += len;
                return r;
            }
            case 0x6A or 0x6C:
            {
                byte scale = m[p + 2];
                p += 3;
                int len = m[p++];
                var r = len == 0 ? new Var { Ty = "numeric" } : Fixed(0x6A, len, m, p, scale);
                p += len;
                return r;
            }
            case 0x28 or 0x29 or 0x2A or 0x2B:
            {
                byte scale = t == 0x28 ? (byte)0 : m[p++];
                int len = m[p++];
                var r = Fixed(t, len, len == 0 ? null : m, p, scale);
                p += len;
                return r;
            }
            case 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD:
            {
                int max = BitConverter.ToUInt16(m, p);
                p += 2;
                bool chars = t is not (0xA5 or 0xAD);
                if (chars) p += 5;
                byte[] data;
                if (max == 0xFFFF) data = ReadPlp(m, ref p);
                else
                {
                    int len = BitConverter.ToUInt16(m, p);
                    p += 2;
                    data = len == 0xFFFF ? null : m[p..(p + len)];
                    if (data != null) p += len;
                }
                return Bin(t, data);
            }
            case 0x63 or 0x23 or 0x22:
            {
                p += 4 + (t == 0x22 ? 0 : 5);
                int len = BitConverter.ToInt32(m, p);
                p += 4;
                var data = len < 0 ? null : m[p..(p + len)];
                if (data != null) p += len;
                return Bin(t, data);
            }
            case 0xF1:
                if (m[p++] != 0) throw new Exception("Typed XML parameters are not supported.");
                return Bin(0xE7, ReadPlp(m, ref p));
            default: throw new Exception($"Parameter type 0x{t:X2} is not supported by the stand-in.");
        }
    }

    static byte[] ReadPlp(byte[] m, ref int p)
    {
        long total = BitConverter.ToInt64(m, p);
        p += 8;
        if (total == -1) return null;
        var s = new MemoryStream();
        for (int n; (n = BitConverter.ToInt32(m, p)) != 0; p += n) { p += 4; s.Write(m, p, n); }
        p += 4;
        return s.ToArray();
    }

    static Var Bin(byte t, byte[] d) => t is 0xA5 or 0xAD or 0x22
        ? new Var { V = d, Ty = "bytea" }
        : new Var { V = d == null ? null : (t is 0xE7 or 0xEF or 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(d), Ty = "text" };

    static long Uint(byte[] m, int p, int n)
    {
        long v = 0;
        for (int k = n - 1; k >= 0; k--) v = v << 8 | m[p + k];
        return v;
    }

    // A fixed-size value of nullable type t and length len (m null: a null of that type).
    static Var Fixed(byte t, int len, byte[] m, int p, byte scale)
    {
        switch (t)
        {
            case 0x26:
                string ty = len switch { 1 => "tinyint", 2 => "smallint", 4 => "integer", _ => "bigint" };
                return new Var { Ty = ty, V = m == null ? null : len switch { 1 => (short)m[p], 2 => BitConverter.ToInt16(m, p), 4 => BitConverter.ToInt32(m, p), _ => (object)BitConverter.ToInt64(m, p) } };
            case 0x68: return new Var { Ty = "boolean", V = m == null ? null : m[p] != 0 };
            case 0x6D: return new Var { Ty = len == 4 ? "real" : "double precision", V = m == null ? null : len == 4 ? BitConverter.ToSingle(m, p) : BitConverter.ToDouble(m, p) };
            case 0x6E:
                return new Var { Ty = "numeric", V = m == null ? null : (len == 4 ? BitConverter.ToInt32(m, p) : (long)BitConverter.ToInt32(m, p) << 32 | BitConverter.ToUInt32(m, p + 4)) / 10000m };
            case 0x6F:
                return new Var { Ty = "timestamp without time zone", V = m == null ? null : len == 4
                    ? Y1900.AddDays(BitConverter.ToUInt16(m, p)).AddMinutes(BitConverter.ToUInt16(m, p + 2))
                    : Y1900.AddDays(BitConverter.ToInt32(m, p)).AddTicks((long)Math.Round(BitConverter.ToUInt32(m, p + 4) * 10000.0 / 3) * 10) };
            case 0x24: return new Var { Ty = "uuid", V = m == null ? null : new Guid(m.AsSpan(p, 16)) };
            case 0x6A:
            {
                var mag = new BigInteger(m.AsSpan(p + 1, len - 1), true);
                var d = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
                return new Var { Ty = "numeric", V = m[p] == 0 ? -d : d };
            }
            case 0x28: return new Var { Ty = "date", V = m == null ? null : DateTime.MinValue.AddDays(Uint(m, p, 3)) };
            case 0x29: return new Var { Ty = "time without time zone", V = m == null ? null : new TimeSpan(Uint(m, p, len) * (long)Math.Pow(10, 7 - scale)) };
            case 0x2A:
                return new Var { Ty = "timestamp without time zone", V = m == null ? null
                    : DateTime.MinValue.AddDays(Uint(m, p + len - 3, 3)).AddTicks(Uint(m, p, len - 3) * (long)Math.Pow(10, 7 - scale)) };
            default:
                return new Var { Ty = "timestamp with time zone", V = m == null ? null
                    : DateTime.SpecifyKind(DateTime.MinValue.AddDays(Uint(m, p + len - 5, 3)).AddTicks(Uint(m, p, len - 5) * (long)Math.Pow(10, 7 - scale)), DateTimeKind.Utc) };
        }
    }
}

// Stands in for SQL Server: listens for TDS on 127.0.0.1 and runs each catalog's SQL in a PostgreSQL database.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using Npgsql.Internal;
using Npgsql.Internal.Postgres;

namespace StandIn;

static class Program
{
    public static string Prefix, SchemaDir, Host, User;
    public static bool Trace;

    static int Main(string[] args)
    {
        int port = int.Parse(Environment.GetEnvironmentVariable("SQLSTANDIN_PORT") ?? "1433");
        SchemaDir = Environment.GetEnvironmentVariable("SQLSTANDIN_SCHEMA_DIR")
            ?? Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src/MelvinixDataLib"));
        Prefix = Environment.GetEnvironmentVariable("SQLSTANDIN_DB_PREFIX") ?? "";
        Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";
        Host = Environment.GetEnvironmentVariable("PGHOST") ?? "/var/run/postgresql";
        User = Environment.GetEnvironmentVariable("PGUSER") ?? Environment.UserName;
        for (int i = 0; i < args.Length; i += 2)
        {
            string v = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException(args[i] + " needs a value");
            switch (args[i])
            {
                case "--port": port = int.Parse(v); break;
                case "--schema-dir": SchemaDir = v; break;
                case "--db-prefix": Prefix = v; break;
                default: Console.Error.WriteLine("usage: [--port N] [--schema-dir DIR] [--db-prefix P]"); return 2;
            }
        }
        // Binds to the loopback address only, so only clients on this machine can connect, whereas
        // SQL Server can listen on every interface.
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Log($"SQL Server stand-in on 127.0.0.1:{port}, schemas from {SchemaDir}, database prefix '{Prefix}'");
        while (true)
        {
            var c = l.AcceptTcpClient();
            new Thread(() => new Session(c).Run()) { IsBackground = true }.Start();
        }
    }

    public static void Log(string s)
    {
        lock (Console.Out) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + s);
    }
}

// One Initial Catalog: a PostgreSQL database built from <schema-dir>/<catalog>.sql.
sealed class Catalog
{
    static readonly ConcurrentDictionary<string, Catalog> all = new(StringComparer.OrdinalIgnoreCase);
    public readonly string Name, Db, ConnStr;
    public NpgsqlDataSource Source;
    public readonly ConcurrentDictionary<string, string> Names = new();
    public uint TinyOid;
    readonly ConcurrentDictionary<(uint, int), string> cols = new();
    string stamp;

    Catalog(string name)
    {
        Name = name;
        Db = (Program.Prefix + name).ToLowerInvariant();
        ConnStr = $"Host={Program.Host};Username={Program.User};Database={Db};Timezone={TimeZoneInfo.Local.Id};Include Error Detail=true;Command Timeout=0";
        Source = NewSource();
    }

    NpgsqlDataSource NewSource()
    {
        var b = new NpgsqlDataSourceBuilder(ConnStr);
        b.AddTypeInfoResolverFactory(new TinyResolver());
        return b.Build();
    }

    public static Catalog Open(string name)
    {
        var c = all.GetOrAdd(name, n => new Catalog(n));
        lock (c) c.Check();
        return c;
    }

    string SchemaFile() => Directory.Exists(Program.SchemaDir)
        ? Directory.GetFiles(Program.SchemaDir, "*.sql").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(Name, StringComparison.OrdinalIgnoreCase))
        : null;

    // Builds the database when it is missing or its schema file changed (the file's translation hash is the database comment).
    void Check()
    {
        // An Initial Catalog with no matching schema file still opens, as an empty database,
        // whereas SQL Server rejects a login to a database that does not exist.
        string file = SchemaFile();
        var fi = file == null ? null : new FileInfo(file);
        string st = fi == null ? "-" : fi.LastWriteTimeUtc.Ticks + ":" + fi.Length;
        if (st == stamp) return;
        string text = fi == null ? "" : File.ReadAllText(file);
        var names = new Dictionary<string, string>();
        Tsql.Names(Tsql.Lex(text), names);
        var sqls = new List<string>();
        foreach (var batch in Regex.Split(text, @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            foreach (var s in Tsql.Parse(Tsql.Lex(batch)).Where(s => s.K == "SQL"))
            {
                try
                {
                    var q = new Tr(names).Sql(s.A);
                    if (q != null) sqls.Add(q);
                }
                catch (Exception e) { Program.Log($"{Name}.sql: {e.Message}: {string.Join(" ", s.A.Select(t => t.S))}"); }
            }
        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Prelude + string.Join("\n;\n", sqls))));
        using (var a = new NpgsqlConnection($"Host={Program.Host};Username={Program.User};Database=postgres;Pooling=false"))
        {
            a.Open();
            using var q = new NpgsqlCommand("SELECT coalesce(shobj_description(oid, 'pg_database'), '') FROM pg_database WHERE datname = $1", a);
            q.Parameters.Add(new NpgsqlParameter { Value = Db });
            var cur = q.ExecuteScalar() as string;
            if (cur != hash)
            {
                Program.Log($"creating database {Db} from {file ?? "(no schema file)"}");
                string qd = "\"" + Db.Replace("\"", "\"\"") + "\"";
                // A changed schema file drops the database with all its rows and builds it again
                // from the script; SQL Server never rebuilds a database from a script by itself.
                if (cur != null) Exec(a, $"DROP DATABASE {qd} WITH (FORCE)");
                Exec(a, $"CREATE DATABASE {qd} TEMPLATE template0 ENCODING 'UTF8'");
                Exec(a, $"ALTER DATABASE {qd} SET search_path = public, pg_catalog");
                using (var d = new NpgsqlConnection(ConnStr + ";Pooling=false"))
                {
                    d.Open();
                    // The functions created here differ from SQL Server's in these ways.
                    // scope_identity returns lastval, the latest value drawn from any sequence in
                    // the session, triggers included. charindex gives 0 rather than NULL for a
                    // NULL argument. isnumeric accepts only plain decimal numbers, so '$' gives 0
                    // where SQL Server gives 1. datalength counts two bytes per character whatever
                    // the text type. ms_fmt ignores the style for a float. Its default layout,
                    // used for style 0 and for every style it does not list, pads day and hour
                    // with zeros where SQL Server pads them with spaces.
                    Exec(d, "SET search_path = public, pg_catalog;\n" + Prelude);
                    // Views may name tables or views defined after them: retry what failed until nothing more succeeds.
                    for (var todo = sqls; todo.Count > 0;)
                    {
                        var failed = new List<string>();
                        var errors = new List<string>();
                        foreach (var s in todo)
                            try { Exec(d, s); }
                            catch (PostgresException e) { failed.Add(s); errors.Add(e.MessageText + ": " + s); }
                        // Statements that failed to translate, or that still fail at this point,
                        // are only logged, so the tables or views they define are missing, unlike
                        // in SQL Server. The hash comment still marks the database as built, so it
                        // is not rebuilt until the file changes.
                        if (failed.Count == todo.Count) { errors.ForEach(e => Program.Log($"{Name}.sql: {e}")); break; }
                        todo = failed;
                    }
                }
                Exec(a, $"COMMENT ON DATABASE {qd} IS '{hash}'");
                NpgsqlConnection.ClearAllPools();
                // The old pool's connections and type oids belong to the dropped database.
                if (cur != null) { Source.Dispose(); Source = NewSource(); }
                cols.Clear();
            }
        }
        Names.Clear();
        foreach (var kv in names) Names[kv.Key] = kv.Value;
        using (var d = new NpgsqlConnection(ConnStr))
        {
            d.Open();
            using (var t = new NpgsqlCommand("SELECT 'tinyint'::regtype::oid", d)) TinyOid = (uint)t.ExecuteScalar();
            using var q = new NpgsqlCommand("SELECT relname FROM pg_class WHERE relnamespace = 'public'::regnamespace AND relkind IN ('r', 'v') " +
                "UNION SELECT attname FROM pg_attribute JOIN pg_class c ON c.oid = attrelid WHERE relnamespace = 'public'::regnamespace AND relkind IN ('r', 'v') AND attnum > 0", d);
            using var r = q.ExecuteReader();
            while (r.Read()) Names[r.GetString(0).ToLowerInvariant()] = r.GetString(0);
        }
        stamp = st;
    }

    static void Exec(NpgsqlConnection c, string sql)
    {
        using var cmd = new NpgsqlCommand(sql, c);
        cmd.ExecuteNonQuery();
    }

    // The declared type (a domain such as ms_money, or a base type) of a table or view column.
    public string ColType(NpgsqlConnection c, uint table, int att)
    {
        if (cols.TryGetValue((table, att), out var t)) return t;
        using (var q = new NpgsqlCommand("SELECT a.attnum, t.typname FROM pg_attribute a JOIN pg_type t ON t.oid = a.atttypid WHERE a.attrelid = $1 AND a.attnum > 0", c))
        {
            q.Parameters.Add(new NpgsqlParameter { Value = table, NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Oid });
            using var r = q.ExecuteReader();
            while (r.Read()) cols[(table, r.GetInt16(0))] = r.GetString(1);
        }
        return cols.GetValueOrDefault((table, att));
    }

    // Lets Npgsql read and write the tinyint type below (int2's binary format).
    sealed class TinyResolver : PgTypeInfoResolverFactory, IPgTypeInfoResolver
    {
        public override IPgTypeInfoResolver CreateResolver() => this;
        public override IPgTypeInfoResolver CreateArrayResolver() => null;
        public PgTypeInfo GetTypeInfo(Type type, DataTypeName? name, PgSerializerOptions options) =>
            name?.UnqualifiedName == "tinyint" && (type == null || type == typeof(short) || type == typeof(object))
                ? new PgTypeInfo(options, type == typeof(object) ? new Int2<object>() : new Int2<short>(), new PgTypeId(name.Value)) : null;
    }

    sealed class Int2<T> : PgBufferedConverter<T>
    {
        public override bool CanConvert(DataFormat format, out BufferRequirements r)
        {
            r = BufferRequirements.CreateFixedSize(2);
            return format == DataFormat.Binary;
        }
        protected override T ReadCore(PgReader reader) => (T)(object)reader.ReadInt16();
        /// <summary>
        /// Any value that fits a short is written, for example -1 or 300, while SQL Server's
        /// tinyint holds only 0 to 255. The tinyint type that the prelude creates is int2 inside
        /// and checks no narrower range either.
        /// </summary>
        protected override void WriteCore(PgWriter writer, T value) => writer.WriteInt16(Convert.ToInt16(value));
    }

    // Types, operators and functions that give PostgreSQL SQL Server's behaviour (search_path puts public before pg_catalog).
    // tinyint is a base type of its own (int2's internals) so that computed values keep it; domains such as ms_money don't survive computation.
    const string Prelude = """
        CREATE COLLATION ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false);
        CREATE TYPE tinyint;
        CREATE FUNCTION tinyint_in(cstring) RETURNS tinyint LANGUAGE internal IMMUTABLE STRICT AS 'int2in';
        CREATE FUNCTION tinyint_out(tinyint) RETURNS cstring LANGUAGE internal IMMUTABLE STRICT AS 'int2out';
        CREATE FUNCTION tinyint_recv(internal) RETURNS tinyint LANGUAGE internal IMMUTABLE STRICT AS 'int2recv';
        CREATE FUNCTION tinyint_send(tinyint) RETURNS bytea LANGUAGE internal IMMUTABLE STRICT AS 'int2send';
        CREATE TYPE tinyint (INPUT = tinyint_in, OUTPUT = tinyint_out, RECEIVE = tinyint_recv, SEND = tinyint_send, LIKE = smallint, CATEGORY = 'N');
        CREATE CAST (tinyint AS smallint) WITHOUT FUNCTION AS IMPLICIT;
        CREATE CAST (smallint AS tinyint) WITHOUT FUNCTION AS ASSIGNMENT;
        CREATE FUNCTION tinyint(integer) RETURNS tinyint LANGUAGE internal IMMUTABLE STRICT AS 'i4toi2';
        CREATE CAST (integer AS tinyint) WITH FUNCTION tinyint(integer) AS ASSIGNMENT;
        CREATE FUNCTION ms_int(tinyint) RETURNS integer LANGUAGE internal IMMUTABLE STRICT AS 'i2toi4';
        CREATE CAST (tinyint AS integer) WITH FUNCTION ms_int(tinyint) AS ASSIGNMENT;
        CREATE FUNCTION ms_tinymax(tinyint, tinyint) RETURNS tinyint LANGUAGE internal IMMUTABLE STRICT AS 'int2larger';
        CREATE FUNCTION ms_tinymin(tinyint, tinyint) RETURNS tinyint LANGUAGE internal IMMUTABLE STRICT AS 'int2smaller';
        CREATE AGGREGATE max(tinyint) (SFUNC = ms_tinymax, STYPE = tinyint);
        DO $$ DECLARE t text; BEGIN FOREACH t IN ARRAY ARRAY['bigint', 'numeric', 'double precision', 'real'] LOOP
          EXECUTE format('CREATE FUNCTION %I(tinyint) RETURNS %s LANGUAGE sql IMMUTABLE STRICT AS %L', 'ms_' || t, t, 'SELECT $1::smallint::' || t);
          EXECUTE format('CREATE CAST (tinyint AS %s) WITH FUNCTION %I(tinyint) AS ASSIGNMENT', t, 'ms_' || t);
        END LOOP; END $$;
        CREATE AGGREGATE min(tinyint) (SFUNC = ms_tinymin, STYPE = tinyint);
        CREATE DOMAIN ms_money AS numeric(19,4);
        CREATE DOMAIN ms_smallmoney AS numeric(10,4);
        CREATE DOMAIN ms_datetime2 AS timestamp;
        UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
        -- CONVERT(int, 2.7) is 2 in SQL Server: casts from float and decimal to integers truncate.
        DO $$ DECLARE s text; t text[]; f text; BEGIN
          FOREACH s IN ARRAY ARRAY['double precision', 'real', 'numeric'] LOOP
            FOREACH t SLICE 1 IN ARRAY ARRAY[['smallint', 'int2'], ['integer', 'int4'], ['bigint', 'int8'], ['tinyint', 'int2']] LOOP
              f := format('ms_trunc_%s_%s', left(s, 4), t[1]);
              EXECUTE format('CREATE FUNCTION %I(%s) RETURNS %s LANGUAGE sql IMMUTABLE STRICT AS %L', f, s, t[1], format('SELECT pg_catalog.%s(trunc($1))::%s', t[2], t[1]));
              IF t[1] = 'tinyint' THEN EXECUTE format('CREATE CAST (%s AS tinyint) WITH FUNCTION %I(%s) AS ASSIGNMENT', s, f, s);
              ELSE UPDATE pg_cast SET castfunc = format('%I(%s)', f, s)::regprocedure WHERE castsource = s::regtype AND casttarget = t[1]::regtype;
              END IF;
            END LOOP;
          END LOOP;
        END $$;
        CREATE FUNCTION ms_bi(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
        CREATE FUNCTION ms_ib(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) = $2';
        CREATE FUNCTION ms_nbi(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
        CREATE FUNCTION ms_nib(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) <> $2';
        CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = ms_bi, COMMUTATOR = =, NEGATOR = <>);
        CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = ms_ib, COMMUTATOR = =, NEGATOR = <>);
        CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = ms_nbi, COMMUTATOR = <>, NEGATOR = =);
        CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = ms_nib, COMMUTATOR = <>, NEGATOR = =);
        CREATE FUNCTION ms_cat(text, text) RETURNS text LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1 || $2';
        CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = ms_cat);
        CREATE FUNCTION ms_tsadd(timestamp, double precision) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT $1 + $2 * interval '1 day'$$;
        CREATE FUNCTION ms_tssub(timestamp, double precision) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT $1 - $2 * interval '1 day'$$;
        CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = double precision, FUNCTION = ms_tsadd);
        CREATE OPERATOR - (LEFTARG = timestamp, RIGHTARG = double precision, FUNCTION = ms_tssub);
        CREATE FUNCTION ms_like(text, text) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT AS $$SELECT ($1 COLLATE "und-x-icu") ILIKE ($2 COLLATE "und-x-icu")$$;
        CREATE FUNCTION ms_nlike(text, text) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT AS $$SELECT ($1 COLLATE "und-x-icu") NOT ILIKE ($2 COLLATE "und-x-icu")$$;
        CREATE FUNCTION ms_like(bpchar, text) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT AS $$SELECT ms_like($1::text, $2)$$;
        CREATE FUNCTION ms_nlike(bpchar, text) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT AS $$SELECT ms_nlike($1::text, $2)$$;
        CREATE OPERATOR ~~ (LEFTARG = text, RIGHTARG = text, FUNCTION = ms_like, NEGATOR = !~~);
        CREATE OPERATOR !~~ (LEFTARG = text, RIGHTARG = text, FUNCTION = ms_nlike, NEGATOR = ~~);
        CREATE OPERATOR ~~ (LEFTARG = bpchar, RIGHTARG = text, FUNCTION = ms_like, NEGATOR = !~~);
        CREATE OPERATOR !~~ (LEFTARG = bpchar, RIGHTARG = text, FUNCTION = ms_nlike, NEGATOR = ~~);
        CREATE FUNCTION ms_dt(timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS
          $$SELECT date_trunc('second', $1) + round(round(extract(microseconds FROM $1) % 1000000 * 3 / 10000) * 10000 / 3) * interval '1 microsecond'$$;
        CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql VOLATILE AS 'SELECT ms_dt(clock_timestamp()::timestamp)';
        CREATE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql VOLATILE AS $$SELECT ms_dt(clock_timestamp() AT TIME ZONE 'UTC')$$;
        CREATE FUNCTION scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS
          'BEGIN RETURN lastval(); EXCEPTION WHEN OTHERS THEN RETURN NULL; END';
        CREATE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$SELECT length(rtrim($1, ' '))$$;
        CREATE FUNCTION datalength(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT 2 * length($1)';
        CREATE FUNCTION datalength(bytea) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length($1)';
        CREATE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
        CREATE FUNCTION ms_coalesce(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
        CREATE FUNCTION ms_coalesce(boolean, integer) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1::integer, $2)';
        CREATE FUNCTION ms_coalesce(tinyint, integer) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1::integer, $2)';
        CREATE FUNCTION ms_coalesce(integer, tinyint) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2::integer)';
        CREATE FUNCTION ms_coalesce(integer, boolean) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2::integer)';
        CREATE FUNCTION isnull(tinyint, integer) RETURNS tinyint LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2::tinyint)';
        CREATE FUNCTION isnull(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2 <> 0)';
        CREATE FUNCTION charindex(text, text, integer = 1) RETURNS integer LANGUAGE sql IMMUTABLE AS
          $$SELECT coalesce(nullif(strpos(lower(substr($2, greatest($3, 1))) COLLATE "C", lower($1) COLLATE "C"), 0) + greatest($3, 1) - 1, 0)$$;
        CREATE FUNCTION replace(text, text, text) RETURNS text LANGUAGE sql IMMUTABLE STRICT AS
          $$SELECT CASE WHEN $2 = '' THEN $1 ELSE regexp_replace($1 COLLATE "und-x-icu", regexp_replace($2 COLLATE "und-x-icu", '([^[:alnum:]_ ])', '\\\1', 'g'),
            pg_catalog.replace($3 COLLATE "und-x-icu", '\', '\\'), 'gi') END$$;
        CREATE FUNCTION space(integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$SELECT repeat(' ', $1)$$;
        CREATE FUNCTION square(double precision) RETURNS double precision LANGUAGE sql IMMUTABLE AS 'SELECT $1 * $1';
        CREATE FUNCTION stuff(text, integer, integer, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT overlay($1 placing $4 from $2 for $3)';
        CREATE FUNCTION isnumeric(text) RETURNS integer LANGUAGE sql IMMUTABLE AS
          $$SELECT CASE WHEN $1 COLLATE "C" ~ '^\s*[-+]?([0-9]+\.?[0-9]*|\.[0-9]+)([eE][-+]?[0-9]+)?\s*$' THEN 1 ELSE 0 END$$;
        CREATE FUNCTION round(double precision, integer) RETURNS double precision LANGUAGE sql IMMUTABLE AS 'SELECT round($1::numeric, $2)::double precision';
        CREATE FUNCTION round(double precision, integer, integer) RETURNS double precision LANGUAGE sql IMMUTABLE AS 'SELECT round($1::numeric, $2, $3)::double precision';
        CREATE FUNCTION round(numeric, integer, integer) RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $3 = 0 THEN round($1, $2) ELSE trunc($1, $2) END';
        CREATE FUNCTION year(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$SELECT date_part('year', $1)::integer$$;
        CREATE FUNCTION month(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$SELECT date_part('month', $1)::integer$$;
        CREATE FUNCTION day(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$SELECT date_part('day', $1)::integer$$;
        CREATE FUNCTION eomonth(timestamp) RETURNS date LANGUAGE sql IMMUTABLE AS $$SELECT (date_trunc('month', $1) + interval '1 month - 1 day')::date$$;
        CREATE FUNCTION datepart(text, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$SELECT CASE $1
          WHEN 'weekday' THEN date_part('dow', $2)::integer + 1
          WHEN 'dayofyear' THEN date_part('doy', $2)::integer
          WHEN 'week' THEN (date_part('doy', $2)::integer + date_part('dow', date_trunc('year', $2))::integer - 1) / 7 + 1
          WHEN 'second' THEN floor(date_part('second', $2))::integer
          WHEN 'millisecond' THEN floor(date_part('milliseconds', $2))::integer % 1000
          WHEN 'microsecond' THEN date_part('microseconds', $2)::integer % 1000000
          WHEN 'nanosecond' THEN date_part('microseconds', $2)::integer % 1000000 * 1000
          ELSE date_part($1, $2)::integer END$$;
        CREATE FUNCTION datename(text, timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS $$SELECT CASE $1
          WHEN 'month' THEN to_char($2, 'FMMonth') WHEN 'weekday' THEN to_char($2, 'FMDay') ELSE datepart($1, $2)::text END$$;
        CREATE FUNCTION ms_interval(text, double precision) RETURNS interval LANGUAGE sql IMMUTABLE AS $$SELECT CASE $1
          WHEN 'year' THEN make_interval(years => trunc($2)::integer) WHEN 'quarter' THEN make_interval(months => 3 * trunc($2)::integer)
          WHEN 'month' THEN make_interval(months => trunc($2)::integer) WHEN 'week' THEN make_interval(weeks => trunc($2)::integer)
          WHEN 'hour' THEN make_interval(hours => trunc($2)::integer) WHEN 'minute' THEN make_interval(mins => trunc($2)::integer)
          WHEN 'second' THEN make_interval(secs => trunc($2)) WHEN 'millisecond' THEN make_interval(secs => trunc($2) / 1000)
          WHEN 'microsecond' THEN make_interval(secs => trunc($2) / 1000000) ELSE make_interval(days => trunc($2)::integer) END$$;
        CREATE FUNCTION dateadd(text, double precision, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $3 + ms_interval($1, $2)';
        CREATE FUNCTION dateadd(text, double precision, date) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT ($3 + ms_interval($1, $2))::date';
        CREATE FUNCTION datediff(text, timestamp, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$SELECT (CASE $1
          WHEN 'year' THEN date_part('year', $3) - date_part('year', $2)
          WHEN 'quarter' THEN (date_part('year', $3) - date_part('year', $2)) * 4 + date_part('quarter', $3) - date_part('quarter', $2)
          WHEN 'month' THEN (date_part('year', $3) - date_part('year', $2)) * 12 + date_part('month', $3) - date_part('month', $2)
          WHEN 'week' THEN (($3::date - date_part('dow', $3)::integer) - ($2::date - date_part('dow', $2)::integer)) / 7
          WHEN 'hour' THEN extract(epoch FROM date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600
          WHEN 'minute' THEN extract(epoch FROM date_trunc('minute', $3) - date_trunc('minute', $2)) / 60
          WHEN 'second' THEN extract(epoch FROM date_trunc('second', $3) - date_trunc('second', $2))
          WHEN 'millisecond' THEN extract(epoch FROM date_trunc('milliseconds', $3) - date_trunc('milliseconds', $2)) * 1000
          ELSE $3::date - $2::date END)::integer$$;
        CREATE FUNCTION ms_fmt(timestamp, integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$SELECT to_char($1, pg_catalog.replace(CASE $2 % 100
          WHEN 1 THEN 'MM/DD/yy' WHEN 2 THEN 'yy.MM.DD' WHEN 3 THEN 'DD/MM/yy' WHEN 4 THEN 'DD.MM.yy' WHEN 5 THEN 'DD-MM-yy'
          WHEN 6 THEN 'DD Mon yy' WHEN 7 THEN 'Mon DD, yy' WHEN 8 THEN 'HH24:MI:SS' WHEN 10 THEN 'MM-DD-yy' WHEN 11 THEN 'yy/MM/DD'
          WHEN 12 THEN 'yyMMDD' WHEN 20 THEN 'YYYY-MM-DD HH24:MI:SS' WHEN 21 THEN 'YYYY-MM-DD HH24:MI:SS.MS'
          WHEN 23 THEN 'YYYY-MM-DD' WHEN 26 THEN 'YYYY-MM-DD"T"HH24:MI:SS.MS' ELSE 'Mon DD YYYY HH12:MIAM' END,
          'yy', CASE WHEN $2 >= 100 THEN 'YYYY' ELSE 'YY' END))$$;
        CREATE FUNCTION ms_fmt(double precision, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
        CREATE FUNCTION ms_fmt(text, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1';
        CREATE FUNCTION ms_parse(text, integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT CASE $2 % 100
          WHEN 1 THEN to_timestamp($1, 'MM/DD/YYYY') WHEN 3 THEN to_timestamp($1, 'DD/MM/YYYY') WHEN 4 THEN to_timestamp($1, 'DD.MM.YYYY')
          WHEN 5 THEN to_timestamp($1, 'DD-MM-YYYY') WHEN 12 THEN to_timestamp($1, 'YYYYMMDD') ELSE $1::timestamptz END::timestamp$$;
        CREATE FUNCTION ms_parse(timestamp, integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1';
        CREATE AGGREGATE sum(integer) (SFUNC = int4pl, STYPE = integer);
        CREATE AGGREGATE sum(bigint) (SFUNC = int8pl, STYPE = bigint);
        CREATE FUNCTION ms_sum2(integer, smallint) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $2 IS NULL THEN $1 ELSE coalesce($1, 0) + $2 END';
        CREATE AGGREGATE sum(smallint) (SFUNC = ms_sum2, STYPE = integer);
        CREATE FUNCTION ms_sumr(double precision, real) RETURNS double precision LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $2 IS NULL THEN $1 ELSE coalesce($1, 0) + $2 END';
        CREATE AGGREGATE sum(real) (SFUNC = ms_sumr, STYPE = double precision);
        CREATE FUNCTION ms_avgi(bigint[]) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1[1] = 0 THEN NULL ELSE ($1[2] / $1[1])::integer END';
        CREATE AGGREGATE avg(integer) (SFUNC = int4_avg_accum, STYPE = bigint[], FINALFUNC = ms_avgi, INITCOND = '{0,0}');
        CREATE AGGREGATE avg(smallint) (SFUNC = int2_avg_accum, STYPE = bigint[], FINALFUNC = ms_avgi, INITCOND = '{0,0}');
        """;
}

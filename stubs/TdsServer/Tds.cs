// Stand-in for SQL Server (test/dev only): the TDS 7.4 protocol — packets, login, SQL batches, RPC sp_executesql, transactions, result tokens.
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace TdsServer;

/// <summary>
/// Imitates a SQL Server endpoint over TDS for one configured user and database. Each TdsSession
/// reads whole messages from its socket and answers pre-login and login. It runs SQL batches,
/// sp_executesql RPC calls and transaction requests against a Db under the shared Db.Lock. Replies
/// are built with TdsWriter and split into packets of the negotiated size. TdsReader decodes RPC
/// parameter values, and result columns are typed from their declared types or from the returned
/// values.
/// </summary>
sealed record Config(int Port, string User, string Password, string Database);

/// <summary>One client connection: reads TDS messages, answers them, until the client goes away.</summary>
sealed class TdsSession(TcpClient client, Config cfg, int spid)
{
    // packet types
    const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, TransMgr = 0x0E, PreLogin = 0x12;
    // DONE status bits
    const ushort DoneMore = 0x1, DoneError = 0x2, DoneInXact = 0x4, DoneCount = 0x10, DoneAttn = 0x20;
    static readonly byte[] CollationBytes = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
    static readonly Encoding Utf16 = Encoding.Unicode;

    readonly NetworkStream net = client.GetStream();
    int packetSize = 4096;
    byte packetId;
    Db db;
    byte[] txDescriptor = new byte[8];
    long txCounter;

    public void Run()
    {
        try
        {
            while (ReadMessage() is var (type, status, payload) && payload != null)
            {
                // Only an open transaction is rolled back on a reset, unlike SQL Server, which
                // also clears the rest of the session state such as temporary tables and SET
                // options.
                if ((status & 0x08) != 0 && db != null && db.InTransaction)   // RESETCONNECTION from the client's pool
                    lock (Db.Lock) db.Exec("ROLLBACK");
                switch (type)
                {
                    case PreLogin: SendPreLogin(); break;
                    case Login7: if (!DoLogin(payload)) return; break;
                    case SqlBatch: lock (Db.Lock) DoBatch(payload); break;
                    case Rpc: lock (Db.Lock) DoRpc(payload); break;
                    case TransMgr: lock (Db.Lock) DoTransaction(payload); break;
                    // Requests here run to completion before the next message is read, so an
                    // attention only gets a DONE with the attention bit, whereas SQL Server
                    // cancels the request still running.
                    case Attention: Send(w => w.Done(0xFD, DoneAttn, 0, 0)); break;
                    default: Send(w => { w.Error(50000, $"Unsupported TDS packet type 0x{type:X2}."); w.Done(0xFD, DoneError, 0, 0); }); break;
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine($"session {spid}: {e}"); }
        finally
        {
            if (db != null) lock (Db.Lock) db.Dispose();   // rolls back an open transaction
            client.Close();
        }
    }

    // ---------------------------------------------------------------- packets

    (byte, byte, byte[]) ReadMessage()
    {
        var body = new MemoryStream();
        byte type = 0, status = 0, first = 1;
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header)) return (0, 0, null);
            int len = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var chunk = new byte[Math.Max(0, len - 8)];
            if (!ReadExactly(chunk)) return (0, 0, null);
            if (first == 1) { type = header[0]; status = header[1]; first = 0; }
            body.Write(chunk);
            if ((header[1] & 0x01) != 0) return (type, status, body.ToArray());
        }
    }

    bool ReadExactly(byte[] buf)
    {
        int got = 0;
        while (got < buf.Length)
        {
            int n = net.Read(buf, got, buf.Length - got);
            if (n == 0) return false;
            got += n;
        }
        return true;
    }

    void Send(Action<TdsWriter> build, byte type = Reply)
    {
        var w = new TdsWriter();
        try { build(w); }
        catch (Exception e) when (e is not (IOException or SocketException))
        {   // a bug here should cost the request, not the connection
            Console.Error.WriteLine($"session {spid}: {e}");
            w = new TdsWriter();
            w.Error(50000, "TdsServer internal error: " + e.Message);
            w.Done(0xFD, DoneError, 0, 0);
        }
        byte[] data = w.ToArray();
        int max = packetSize - 8, off = 0;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var pkt = new byte[n + 8];
            pkt[0] = type;
            pkt[1] = (byte)(off + n >= data.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(4), (ushort)spid);
            pkt[6] = ++packetId;
            Array.Copy(data, off, pkt, 8, n);
            net.Write(pkt);
            off += n;
        } while (off < data.Length);
    }

    // ---------------------------------------------------------------- login

    void SendPreLogin() => Send(w =>
    {
        // options: VERSION, ENCRYPTION (NOT_SUP: no TLS at all), INSTOPT, THREADID, MARS; then their data
        var opts = new (byte Token, byte[] Data)[]
        {
            (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (0x01, new byte[] { 0x02 }), (0x02, new byte[] { 0 }),
            (0x03, Array.Empty<byte>()), (0x04, new byte[] { 0 }),
        };
        int offset = opts.Length * 5 + 1;
        foreach (var (token, data) in opts) { w.Byte(token); w.UShortBE(offset); w.UShortBE(data.Length); offset += data.Length; }
        w.Byte(0xFF);
        foreach (var (_, data) in opts) w.Bytes(data);
    });

    bool DoLogin(byte[] p)
    {
        uint tdsVersion = BinaryPrimitives.ReadUInt32LittleEndian(p.AsSpan(4));
        int asked = (int)BinaryPrimitives.ReadUInt32LittleEndian(p.AsSpan(8));
        packetSize = asked == 0 ? 4096 : Math.Clamp(asked, 512, 32767);
        string Field(int at) => Utf16.GetString(p, BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(at)), BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(at + 2)) * 2);
        string user = Field(40);
        int pwOff = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(44)), pwLen = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(46)) * 2;
        var pw = new byte[pwLen];
        for (int i = 0; i < pwLen; i++) { int b = p[pwOff + i] ^ 0xA5; pw[i] = (byte)(((b & 0x0F) << 4) | (b >> 4)); }   // undo XOR 0xA5 + nibble swap
        string password = Utf16.GetString(pw);
        string database = Field(68);
        if (database == "") database = cfg.Database;

        if (!user.Equals(cfg.User, StringComparison.OrdinalIgnoreCase) || password != cfg.Password)
        {
            Send(w => { w.Error(18456, $"Login failed for user '{user}'.", 14); w.Done(0xFD, DoneError, 0, 0); });
            return false;
        }
        // Only the configured database name is accepted; any other gives error 4060, even where
        // SQL Server would open another database the login may use.
        if (!database.Equals(cfg.Database, StringComparison.OrdinalIgnoreCase))
        {
            Send(w =>
            {
                w.Error(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", 11);
                w.Error(18456, $"Login failed for user '{user}'.", 14);
                w.Done(0xFD, DoneError, 0, 0);
            });
            return false;
        }
        lock (Db.Lock) db = new Db(Db.MainFile);
        uint ack = tdsVersion is 0x72090002 or 0x730A0003 or 0x730B0003 or 0x74000004 ? tdsVersion : 0x74000004;
        Send(w =>
        {
            w.EnvChange(1, cfg.Database, "master");
            w.Info(5701, $"Changed database context to '{cfg.Database}'.");
            w.EnvChangeBytes(7, CollationBytes, []);
            w.EnvChange(2, "us_english", "");
            w.Info(5703, "Changed language setting to us_english.");
            // LOGINACK: interface, TDS version (big-endian), program name, program version
            var name = Utf16.GetBytes("Microsoft SQL Server");
            w.Byte(0xAD); w.UShort(1 + 4 + 1 + name.Length + 4);
            // The program version in LOGINACK is a fixed value, not the build of a running server
            // as SQL Server sends.
            w.Byte(1); w.UIntBE(ack); w.Byte((byte)(name.Length / 2)); w.Bytes(name); w.Bytes([15, 0, 0x07, 0xD0]);
            w.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            w.Done(0xFD, 0, 0, 0);
        });
        return true;
    }

    // ---------------------------------------------------------------- requests

    static int SkipAllHeaders(byte[] p) => p.Length >= 4 ? (int)BinaryPrimitives.ReadUInt32LittleEndian(p) : 0;

    void DoBatch(byte[] p)
    {
        int start = SkipAllHeaders(p);
        string sql = Utf16.GetString(p, start, p.Length - start);
        Send(w => Execute(w, sql, null, inProc: false));
    }

    /// <summary>Runs T-SQL and writes its result sets and DONE tokens; an error becomes ERROR + DONE(error).</summary>
    void Execute(TdsWriter w, string tsql, IReadOnlyDictionary<string, object> prms, bool inProc)
    {
        byte doneToken = (byte)(inProc ? 0xFF : 0xFD);
        ushort tx = db.InTransaction ? DoneInXact : (ushort)0;
        List<StmtResult> results;
        TSqlException error;
        try { results = db.Run(db.Translate(tsql), prms, out error); }
        catch (TSqlException e) { results = new(); error = e; }
        for (int i = 0; i < results.Count; i++)
        {
            var r = results[i];
            if (r.IsQuery) WriteResultSet(w, r);
            bool last = i == results.Count - 1 && error == null && !inProc;
            w.Done(doneToken, (ushort)((last ? 0 : DoneMore) | (r.Count >= 0 ? DoneCount : 0) | tx), r.CurCmd, Math.Max(0, r.Count));
        }
        if (error != null)
        {
            w.Error(error.Number, error.Message);
            w.Done(doneToken, (ushort)(DoneError | (inProc ? DoneMore : 0) | tx), 0, 0);
        }
        else if (results.Count == 0 && !inProc) w.Done(doneToken, tx, 0, 0);
    }

    void DoRpc(byte[] p)
    {
        var r = new TdsReader(p, SkipAllHeaders(p));
        Send(w =>
        {
            while (r.Pos < p.Length)
            {
                string proc;
                var args = new List<(string Name, object Value)>();
                try
                {
                    int nameLen = r.UShort();
                    // A procedure given by ID maps to sp_executesql only for ID 10; any other ID
                    // becomes "#proc" and fails below, whereas SQL Server also serves other
                    // special procedure IDs.
                    proc = nameLen == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "#proc") : r.Chars(nameLen);
                    r.UShort();   // option flags
                    while (r.Pos < p.Length && p[r.Pos] is not (0x80 or 0xFF or 0xFE))
                    {
                        string name = r.Chars(r.Byte());
                        r.Byte();   // status flags (output parameter etc.)
                        // Output parameters are read as plain inputs and never returned, unlike
                        // SQL Server, which sends a RETURNVALUE token for each one.
                        args.Add((name, r.TypedValue()));
                    }
                }
                catch (Exception e) when (e is TSqlException or ArgumentException or IndexOutOfRangeException)
                {   // cannot find the next request of the batch after this: answer and drop the rest
                    w.Error(e is TSqlException t ? t.Number : 8009, e.Message);
                    w.Done(0xFE, DoneError, 0, 0);
                    return;
                }
                // Any procedure other than sp_executesql gets error 2812, including system
                // procedures that SQL Server would run.
                if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && !proc.Equals("sys.sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    w.Error(2812, $"Could not find stored procedure '{proc}'.");
                    w.Done(0xFE, DoneError, 0, 0);
                }
                else
                {
                    string stmt = args.Count > 0 ? args[0].Value as string ?? "" : "";
                    var prms = BindParameters(args.Count > 1 ? args[1].Value as string : null, args.Skip(2).ToList());
                    Execute(w, stmt, prms, inProc: true);
                    w.Byte(0x79); w.Int(0);                                           // RETURNSTATUS 0
                    w.Done(0xFE, db.InTransaction ? DoneInXact : (ushort)0, 0, 0);   // DONEPROC
                }
                if (r.Pos < p.Length) r.Byte();   // batch separator
            }
        });
    }

    /// <summary>Matches the RPC values to "@name type, …" from sp_executesql and converts them to the declared type.</summary>
    static Dictionary<string, object> BindParameters(string decl, List<(string Name, object Value)> args)
    {
        var types = new List<(string Name, string Type)>();
        foreach (Match m in Regex.Matches(decl ?? "", @"(@[\p{L}\p{N}_@#$]+)\s+([A-Za-z0-9_]+(?:\s*\([^)]*\))?)"))
            types.Add((m.Groups[1].Value, m.Groups[2].Value.ToLowerInvariant()));
        var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < args.Count; i++)
        {
            string name = args[i].Name != "" ? args[i].Name : i < types.Count ? types[i].Name : "@p" + i;
            string type = types.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Type ?? "";
            result[name] = Coerce(args[i].Value, type);
        }
        foreach (var (name, _) in types) result.TryAdd(name, null);
        return result;
    }

    static object Coerce(object v, string type)
    {
        if (v is not string s) return v;
        if (Regex.IsMatch(type, @"^(int|bigint|smallint|tinyint|bit|decimal|numeric|money|smallmoney|float|real)\b"))
            return Funcs.ToNumber(s) ?? v;
        if (Regex.IsMatch(type, @"^(datetime|smalldatetime|date|datetime2)\b") && Funcs.ParseDate(s) is DateTime d)
            return d;
        return v;
    }

    void DoTransaction(byte[] p)
    {
        var r = new TdsReader(p, SkipAllHeaders(p));
        int request = r.UShort();
        Send(w =>
        {
            try
            {
                switch (request)
                {
                    case 5:   // TM_BEGIN_XACT (isolation level ignored: SQLite serialises anyway)
                        r.Byte();
                        Begin(w);
                        break;
                    case 7:   // TM_COMMIT_XACT
                    case 8:   // TM_ROLLBACK_XACT
                        string name = r.Pos < p.Length ? r.Chars(r.Byte()) : "";
                        bool again = r.Pos < p.Length && r.Byte() == 1;
                        if (request == 8 && name != "") { db.Exec($"ROLLBACK TO \"{name}\""); break; }
                        db.Exec(request == 7 ? "COMMIT" : "ROLLBACK");
                        w.EnvChangeBytes((byte)(request == 7 ? 9 : 10), [], txDescriptor);
                        if (again) Begin(w);
                        break;
                    case 9:   // TM_SAVE_XACT
                        db.Exec($"SAVEPOINT \"{r.Chars(r.Byte())}\"");
                        break;
                    default:
                        throw new TSqlException(50000, $"Unsupported transaction manager request {request}.");
                }
                w.Done(0xFD, 0, 0, 0);
            }
            catch (TSqlException e)
            {
                w.Error(e.Number, e.Message);
                w.Done(0xFD, DoneError, 0, 0);
            }
        });
    }

    void Begin(TdsWriter w)
    {
        db.Exec("BEGIN");
        txDescriptor = BitConverter.GetBytes(((long)spid << 32) | (uint)++txCounter);
        w.EnvChangeBytes(8, txDescriptor, []);
    }

    // ---------------------------------------------------------------- result sets

    /// <summary>Wire type of a result column.</summary>
    sealed record ColType(char Kind, int Length = 0, byte Precision = 0, byte Scale = 0, int Pad = 0);
    // Kind: i int (Length 4/8), b bit, m money, d decimal, f float, t datetime, a date, s nvarchar (Length chars, -1 = max; Pad: char(n) pads)

    void WriteResultSet(TdsWriter w, StmtResult r)
    {
        int n = r.Names.Length;
        var types = new ColType[n];
        for (int c = 0; c < n; c++) types[c] = ColumnType(r.DeclTypes[c], r.Rows.Select(row => row[c]).ToList());
        w.Byte(0x81); w.UShort(n);   // COLMETADATA
        for (int c = 0; c < n; c++)
        {
            var t = types[c];
            // Every column is flagged nullable, whereas SQL Server clears that flag for columns
            // declared NOT NULL.
            w.Int(0); w.UShort(0x0009);   // user type; flags: nullable, updatable unknown
            switch (t.Kind)
            {
                case 'i': w.Byte(0x26); w.Byte((byte)t.Length); break;
                case 'b': w.Byte(0x68); w.Byte(1); break;
                case 'm': w.Byte(0x6E); w.Byte(8); break;
                case 'd': w.Byte(0x6A); w.Byte(DecimalBytes(t.Precision)); w.Byte(t.Precision); w.Byte(t.Scale); break;
                case 'f': w.Byte(0x6D); w.Byte(8); break;
                case 't': w.Byte(0x6F); w.Byte(8); break;
                case 'a': w.Byte(0x28); break;
                // Text columns are always sent as nvarchar, even when declared char or varchar,
                // which SQL Server sends with their own single-byte types.
                default: w.Byte(0xE7); w.UShort(t.Length < 0 ? 0xFFFF : t.Length * 2); w.Bytes(CollationBytes); break;
            }
            w.BVarChar(ColumnName(r.Names[c]));
        }
        foreach (var row in r.Rows)
        {
            w.Byte(0xD1);   // ROW
            for (int c = 0; c < n; c++) WriteValue(w, types[c], row[c]);
        }
    }

    /// <summary>SQL Server names an unaliased expression column ""; SQLite names it by its text.</summary>
    static string ColumnName(string name) => Regex.IsMatch(name ?? "", @"^[\p{L}_#@][\p{L}\p{N}_#@$]*$") ? name : "";

    /// <summary>
    /// The declared type when the column comes straight from a table column (and every value fits it);
    /// otherwise one type inferred from all the values: integers → int/bigint, any real → decimal, dates
    /// written as 'yyyy-MM-dd[ HH:mm:ss]' → datetime, numeric text mixed with numbers → number (as SQL
    /// Server's type precedence does for CASE … THEN '191' ELSE intColumn), any other text → nvarchar.
    /// </summary>
    static ColType ColumnType(string decl, List<object> values)
    {
        var (name, a, b) = TSql.ParseDeclType(decl);
        var vals = values.Where(v => v != null).ToList();
        ColType declared = name switch
        {
            "int" or "integer" or "smallint" or "tinyint" => new('i', vals.All(v => ToLong(v) is long l && l >= int.MinValue && l <= int.MaxValue) ? 4 : 8),
            "bigint" => new('i', 8),
            "bit" => new('b'),
            "money" or "smallmoney" => new('m'),
            "decimal" or "numeric" => new('d', 0, (byte)Math.Clamp(a ?? 18, 1, 38), (byte)Math.Clamp(b ?? 0, 0, 38)),
            "float" or "real" or "double" => new('f'),
            "datetime" or "smalldatetime" or "datetime2" => new('t'),
            "date" => new('a'),
            "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" =>
                new('s', a is null or -1 || name.EndsWith("text") ? -1 : Math.Max(a.Value, vals.Select(v => Funcs.ToText(v).Length).DefaultIfEmpty(0).Max()),
                    Pad: name is "char" or "nchar" ? a ?? 1 : 0),   // SQL Server pads char(n) values with blanks
            _ => null,
        };
        if (declared != null && vals.All(v => Fits(declared, v)))
            return declared.Kind == 's' && declared.Length > 4000 ? declared with { Length = -1 } : declared;

        if (vals.Count == 0) return new('s', 4000);
        var texts = vals.OfType<string>().ToList();
        if (texts.Count == vals.Count && texts.All(s => Regex.IsMatch(s, @"^\d{4}-\d{2}-\d{2}( \d{2}:\d{2}:\d{2}(\.\d+)?)?$") && Funcs.ParseDate(s) != null))
            return new('t');
        if (texts.Count == vals.Count || vals.Any(v => v is byte[]) || texts.Any(s => Funcs.ToNumber(s) == null))
        {
            int max = vals.Select(v => Funcs.ToText(v).Length).Max();
            return new('s', max > 4000 ? -1 : 4000);
        }
        var numbers = vals.Select(v => v is string s ? Funcs.ToNumber(s) : v).ToList();
        if (numbers.All(v => v is long))
            return new('i', numbers.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? 4 : 8);
        int scale = numbers.Select(v => ToDecimal(v) is decimal d ? Scale(d) : 0).Max();
        return new('d', 0, 38, (byte)Math.Clamp(scale, 4, 10));
    }

    static bool Fits(ColType t, object v) => t.Kind switch
    {
        'i' => ToLong(v) != null,
        'b' => ToLong(v) is 0 or 1 || (v is string s && bool.TryParse(s, out _)),
        'm' or 'd' or 'f' => ToDecimal(v) != null || (t.Kind == 'f' && v is double),
        't' or 'a' => v is string s && Funcs.ParseDate(s) != null,
        _ => v is not byte[],
    };

    static long? ToLong(object v) => v switch
    {
        long l => l,
        double d when d == Math.Floor(d) && Math.Abs(d) < 9e18 => (long)d,
        string s when Funcs.ToNumber(s) is object n => ToLong(n),
        _ => null,
    };

    static decimal? ToDecimal(object v) => v switch
    {
        long l => l,
        double d when !double.IsNaN(d) && !double.IsInfinity(d) && Math.Abs(d) < 7.9e27 => (decimal)d,   // rounds to 15 significant digits, as SQL Server shows money sums
        string s when Funcs.ToNumber(s) is object n => ToDecimal(n),
        _ => null,
    };

    static int Scale(decimal d) => (d / 1.0000000000000000000000000000m).Scale;   // scale without trailing zeros

    static byte DecimalBytes(byte precision) => (byte)(precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17);

    static void WriteValue(TdsWriter w, ColType t, object v)
    {
        if (v == null)
        {
            if (t.Kind == 's' && t.Length < 0) w.ULong(ulong.MaxValue);
            else if (t.Kind == 's') w.UShort(0xFFFF);
            else w.Byte(0);
            return;
        }
        switch (t.Kind)
        {
            case 'i':
                w.Byte((byte)t.Length);
                if (t.Length == 4) w.Int((int)ToLong(v)!.Value); else w.Long(ToLong(v)!.Value);
                break;
            case 'b':
                w.Byte(1); w.Byte((byte)(v is string s && bool.TryParse(s, out bool bb) ? (bb ? 1 : 0) : ToLong(v) != 0 ? 1 : 0));
                break;
            case 'm':
                long money = (long)Math.Round(ToDecimal(v)!.Value * 10000m);
                w.Byte(8); w.Int((int)(money >> 32)); w.Int((int)(uint)money);
                break;
            case 'd':
            {
                decimal r = Math.Round(ToDecimal(v)!.Value, t.Scale);
                int[] bits = decimal.GetBits(r);   // 96-bit mantissa and its scale
                var mantissa = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                var unscaled = mantissa * BigInteger.Pow(10, t.Scale - ((bits[3] >> 16) & 0xFF));
                int len = DecimalBytes(t.Precision);
                var mag = unscaled.ToByteArray(isUnsigned: true);
                w.Byte((byte)len); w.Byte((byte)(r < 0 ? 0 : 1));
                w.Bytes(mag.Take(len - 1).ToArray()); w.Bytes(new byte[Math.Max(0, len - 1 - mag.Length)]);
                break;
            }
            case 'f':
                w.Byte(8); w.Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(ToDecimal(v) ?? (object)(double)v, CultureInfo.InvariantCulture)));
                break;
            case 't':
            {
                var d = Funcs.ParseDate((string)v)!.Value;
                var days = (d.Date - new DateTime(1900, 1, 1)).Days;
                long ticks = (long)Math.Round(d.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                w.Byte(8); w.Int(days); w.Int((int)ticks);
                break;
            }
            case 'a':
            {
                int days = (Funcs.ParseDate((string)v)!.Value.Date - DateTime.MinValue).Days;
                w.Byte(3); w.Byte((byte)days); w.Byte((byte)(days >> 8)); w.Byte((byte)(days >> 16));
                break;
            }
            default:
            {
                var bytes = Utf16.GetBytes(Funcs.ToText(v).PadRight(t.Pad));
                if (t.Length < 0) { w.ULong((ulong)bytes.Length); if (bytes.Length > 0) { w.Int(bytes.Length); w.Bytes(bytes); } w.Int(0); }
                else { w.UShort(bytes.Length); w.Bytes(bytes); }
                break;
            }
        }
    }
}

/// <summary>Little-endian token writer.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new();
    public byte[] ToArray() => ms.ToArray();
    public void Byte(byte b) => ms.WriteByte(b);
    public void Bytes(byte[] b) => ms.Write(b);
    public void UShort(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); ms.Write(s); }
    public void UShortBE(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16BigEndian(s, (ushort)v); ms.Write(s); }
    public void UIntBE(uint v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteUInt32BigEndian(s, v); ms.Write(s); }
    public void Int(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); ms.Write(s); }
    public void Long(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); ms.Write(s); }
    public void ULong(ulong v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(s, v); ms.Write(s); }
    public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void USVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void Done(byte token, ushort status, byte curCmd, long count)
    {
        Byte(token); UShort(status); UShort(curCmd); Long(count);
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        Byte(0xE3); UShort(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
        Byte(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3); UShort(1 + 1 + newValue.Length + 1 + oldValue.Length);
        Byte(type); Byte((byte)newValue.Length); Bytes(newValue); Byte((byte)oldValue.Length); Bytes(oldValue);
    }

    public void Error(int number, string message, byte severity = 16) => Message(0xAA, number, message, severity);
    public void Info(int number, string message) => Message(0xAB, number, message, 0);

    void Message(byte token, int number, string message, byte severity)
    {
        // Every message carries this fixed server name in place of the instance name SQL Server
        // reports.
        const string server = "TDSSTUB";
        Byte(token); UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        // The procedure name is always empty and the line number always 1, where SQL Server
        // reports the procedure and batch line the message came from.
        Int(number); Byte(1); Byte(severity); USVarChar(message); BVarChar(server); BVarChar(""); Int(1);
    }
}

/// <summary>Reads RPC parameters: TYPE_INFO plus value, for the types SqlClient sends.</summary>
sealed class TdsReader(byte[] p, int pos)
{
    public int Pos = pos;
    public byte Byte() => p[Pos++];
    public int UShort() { int v = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(Pos)); Pos += 2; return v; }
    int Int() { int v = BinaryPrimitives.ReadInt32LittleEndian(p.AsSpan(Pos)); Pos += 4; return v; }
    long Long() { long v = BinaryPrimitives.ReadInt64LittleEndian(p.AsSpan(Pos)); Pos += 8; return v; }
    byte[] Take(int n) { var b = p.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Chars(int n) => Encoding.Unicode.GetString(Take(n * 2));

    public object TypedValue()
    {
        byte type = Byte();
        switch (type)
        {
            case 0x1F: return null;                                            // NULLTYPE
            case 0x30: return (long)Byte();                                    // INT1
            case 0x32: return Byte() != 0;                                     // BIT
            case 0x34: return (long)(short)UShort();                           // INT2
            case 0x38: return (long)Int();                                     // INT4
            case 0x7F: return Long();                                          // INT8
            case 0x3B: return (double)BitConverter.Int32BitsToSingle(Int());   // FLT4
            case 0x3E: return BitConverter.Int64BitsToDouble(Long());          // FLT8
            case 0x3C: return Money(8);                                        // MONEY
            case 0x7A: return Money(4);                                        // MONEY4
            case 0x3D: return DateTimeValue(8);                                // DATETIME
            case 0x3A: return DateTimeValue(4);                                // DATETIM4
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:   // INTN BITN FLTN MONEYN DATETIMN GUID
            {
                Byte();   // max length
                int len = Byte();
                if (len == 0) return null;
                return type switch
                {
                    0x26 => len switch { 1 => (long)Byte(), 2 => (long)(short)UShort(), 4 => (long)Int(), _ => Long() },
                    0x68 => Byte() != 0,
                    0x6D => len == 4 ? BitConverter.Int32BitsToSingle(Int()) : BitConverter.Int64BitsToDouble(Long()),
                    0x6E => Money(len),
                    0x6F => DateTimeValue(len),
                    _ => new Guid(Take(16)).ToString().ToUpperInvariant(),
                };
            }
            case 0x6A: case 0x6C:   // DECIMALN NUMERICN
            {
                Byte(); Byte(); int scale = Byte();
                int len = Byte();
                if (len == 0) return null;
                bool positive = Byte() == 1;
                var mag = new BigInteger(Take(len - 1), isUnsigned: true);
                decimal d = mag <= (BigInteger)decimal.MaxValue ? (decimal)mag / (decimal)Math.Pow(10, scale) : (decimal)((double)mag / Math.Pow(10, scale));
                return positive ? d : -d;
            }
            case 0x28:   // DATEN
            {
                if (Byte() == 0) return null;
                var b = Take(3);
                return DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16);
            }
            case 0x29: case 0x2A: case 0x2B:   // TIMEN DATETIME2N DATETIMEOFFSETN
            {
                int scale = Byte();
                int len = Byte();
                if (len == 0) return null;
                int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                var tb = Take(timeLen);
                long units = 0;
                for (int i = timeLen - 1; i >= 0; i--) units = units << 8 | tb[i];
                var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                if (type == 0x29) return DateTime.MinValue.Add(time);
                var db = Take(3);
                var dt = DateTime.MinValue.AddDays(db[0] | db[1] << 8 | db[2] << 16).Add(time);
                if (type == 0x2B) { short offset = (short)UShort(); dt = dt.AddMinutes(offset); }
                return dt;
            }
            case 0x63: case 0x23: case 0x22:   // NTEXT TEXT IMAGE (SqlClient sends a statement over 4000 characters as NTEXT)
            {
                Int();   // max length
                if (type != 0x22) Take(5);   // collation
                int len = Int();
                if (len == -1) return null;
                var data = Take(len);
                return type == 0x63 ? Encoding.Unicode.GetString(data) : type == 0x23 ? Encoding.Latin1.GetString(data) : data;
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:   // NVARCHAR NCHAR VARCHAR CHAR VARBINARY BINARY
            {
                int max = UShort();
                bool text = type is not (0xA5 or 0xAD);
                if (text) Take(5);   // collation
                byte[] data;
                if (max == 0xFFFF)   // PLP (max)
                {
                    ulong total = (ulong)Long();
                    if (total == ulong.MaxValue) return null;
                    var ms = new MemoryStream();
                    for (int chunk = Int(); chunk != 0; chunk = Int()) ms.Write(Take(chunk));
                    data = ms.ToArray();
                }
                else
                {
                    int len = UShort();
                    if (len == 0xFFFF) return null;
                    data = Take(len);
                }
                if (!text) return data;
                return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            default:
                throw new TSqlException(50000, $"Unsupported RPC parameter type 0x{type:X2}.");
        }
    }

    decimal Money(int len)
    {
        long v = len == 4 ? Int() : ((long)Int() << 32) | (uint)Int();
        return v / 10000m;
    }

    DateTime DateTimeValue(int len)
    {
        if (len == 4) { int days = UShort(), minutes = UShort(); return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes); }
        int d = Int();
        uint ticks = (uint)Int();
        return new DateTime(1900, 1, 1).AddDays(d).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
    }
}

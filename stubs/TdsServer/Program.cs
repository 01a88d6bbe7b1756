// Stand-in for SQL Server (test/dev only): a TDS 7.4 server that runs the program's T-SQL on SQLite.
using System.Net;
using System.Net.Sockets;
using TdsServer;

// Usage: TdsServer --port 14330 --user sa --password 'S3nha!' --database ERP --file erp.db --schema db/schema.sql
//        [--seed stubs/seed.sql] [--linked SRV..DBNAME=other.db --linked-schema stubs/humanus-schema.sql]
var opt = new Dictionary<string, List<string>>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (!args[i].StartsWith("--")) { Console.Error.WriteLine($"unexpected argument: {args[i]}"); return 2; }
    (opt.TryGetValue(args[i], out var l) ? l : opt[args[i]] = new()).Add(args[i + 1]);
}
string Get(string name, string dflt = null) =>
    opt.TryGetValue(name, out var v) ? v[^1] : dflt ?? throw new ArgumentException($"missing {name}");

try
{
    var cfg = new Config(int.Parse(Get("--port", "14330")), Get("--user", "sa"), Get("--password"), Get("--database", "ERP"));
    Db.MainFile = Path.GetFullPath(Get("--file"));
    var linked = opt.GetValueOrDefault("--linked") ?? new();
    var linkedSchemas = opt.GetValueOrDefault("--linked-schema") ?? new();
    for (int i = 0; i < linked.Count; i++)
    {
        int eq = linked[i].IndexOf('=');
        if (eq < 0 || !linked[i][..eq].Contains("..")) throw new ArgumentException($"--linked wants SRV..DBNAME=/path/file.db, got {linked[i]}");
        string schema = "linked" + i, file = Path.GetFullPath(linked[i][(eq + 1)..]);
        TSql.Linked[linked[i][..eq].ToLowerInvariant()] = schema;
        Db.Attached.Add((schema, file));
        if (!File.Exists(file))
            Create(file, linkedSchemas.Count > 0 ? linkedSchemas[Math.Min(i, linkedSchemas.Count - 1)] : null, null, attach: false);
    }
    if (!File.Exists(Db.MainFile))
        Create(Db.MainFile, Get("--schema"), opt.ContainsKey("--seed") ? Get("--seed") : null, attach: true);

    // Binds only to the loopback address, so unlike SQL Server, which can listen on any configured
    // interface, it accepts connections from this machine alone.
    var listener = new TcpListener(IPAddress.Loopback, cfg.Port);
    listener.Start();
    Console.WriteLine($"listening on 127.0.0.1:{cfg.Port}");
    Console.Out.Flush();
    int spid = 50;
    while (true)
    {
        var client = listener.AcceptTcpClient();
        client.NoDelay = true;
        var session = new TdsSession(client, cfg, Interlocked.Increment(ref spid));
        new Thread(session.Run) { IsBackground = true }.Start();
    }
}
catch (Exception e) when (e is ArgumentException or FormatException or IOException or SocketException or TSqlException)
{
    Console.Error.WriteLine("TdsServer: " + e.Message);
    return 1;
}

// Creates a database file from a T-SQL schema and optional seed; a failed start leaves no half-made file.
static void Create(string file, string schemaFile, string seedFile, bool attach)
{
    try
    {
        using var db = new Db(file, attach);
        db.Exec("BEGIN");
        if (schemaFile != null)
            foreach (var stmt in TSql.TranslateSchema(File.ReadAllText(schemaFile)))
                db.Exec(stmt);
        if (seedFile != null)
        {
            db.Run(db.Translate(File.ReadAllText(seedFile)), null, out var error);
            if (error != null) throw new TSqlException(error.Number, $"{seedFile}: {error.Message}");
        }
        db.Exec("COMMIT");
    }
    catch
    {
        File.Delete(file);
        throw;
    }
}

// A stand-in for SQL Server: loads T-SQL files into PostgreSQL, then answers SqlClient over TDS on a loopback port.
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Npgsql;
using SqlServerStandIn;

int port = 0;
string pg = null;
var loads = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--port": port = int.Parse(args[++i]); break;
        case "--pg": pg = args[++i]; break;
        case "--load": loads.Add(args[++i]); break;
        default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
    }
}
// The port has no default such as SQL Server's 1433, so both --port and --pg must be given.
if (port == 0 || pg == null)
{
    Console.Error.WriteLine("usage: SqlServer --port <tdsPort> --pg \"<Npgsql connection string>\" [--load <file.sql>]...");
    return 2;
}

var cat = new Catalog();
using (var conn = new NpgsqlConnection(pg))
{
    conn.Open();
    using (var s = typeof(Engine).Assembly.GetManifestResourceStream("prelude.sql"))
    using (var prelude = new NpgsqlCommand(new StreamReader(s).ReadToEnd(), conn))
        prelude.ExecuteNonQuery();
    conn.ReloadTypes();
    using (var meta = new NpgsqlCommand("SELECT what, lname, value FROM _tsql_meta", conn))
    using (var r = meta.ExecuteReader())
        while (r.Read())
        {
            if (r.GetString(0) == "name") cat.Names[r.GetString(1)] = r.GetString(2);
            else cat.Kinds[r.GetString(1)] = r.GetString(2);
        }
}
NpgsqlConnection.ClearAllPools();

if (loads.Count > 0)
{
    using var conn = new NpgsqlConnection(pg);
    conn.Open();
    var eng = new Engine(conn, cat);
    foreach (var file in loads)
    {
        string text = File.ReadAllText(file);
        foreach (var batch in Regex.Split(text, @"^[ \t]*GO[ \t]*(?:--[^\n]*)?\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            if (batch.Trim().Length == 0) continue;
            try { eng.Batch(batch, new Frame()); }
            catch (TsqlException e)
            {
                Console.Error.WriteLine(file + ": " + e.Message);
                Console.Error.WriteLine("statement: " + (eng.LastStatement != null ? Sql.Tsql(eng.LastStatement) : batch.Trim()));
                if (eng.LastSql != null) Console.Error.WriteLine("as PostgreSQL: " + eng.LastSql);
                return 1;
            }
        }
        eng.SyncIdentity();
    }
}

// Only the loopback address is listened on, unlike SQL Server, which can take connections from
// other hosts.
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("ready");
Console.Out.Flush();
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    var session = new Session(client, pg, cat);
    new Thread(session.Run) { IsBackground = true }.Start();
}

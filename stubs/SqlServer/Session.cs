// A stand-in for SQL Server: one client connection — login, SQL batches, RPCs, transaction requests — on one PostgreSQL session.
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

public class Session
{
    readonly TcpClient client;
    readonly string pgConn;
    readonly Catalog cat;
    TdsStream io;
    Engine eng;

    public Session(TcpClient c, string pg, Catalog catalog) { client = c; pgConn = pg; cat = catalog; }

    public void Run()
    {
        try
        {
            using (client)
            {
                io = new TdsStream(client.GetStream());
                while (io.Read(out byte type, out byte status, out byte[] payload))
                {
                    var w = new TdsWriter();
                    Handle(type, status, payload, w);
                    io.Write(0x04, w.ToArray());
                    if (type == 0x10) io.PacketSize = newPacketSize;
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine("session: " + e); }
        finally { eng?.Pg.Dispose(); }
    }

    int newPacketSize = 4096;

    void Handle(byte type, byte status, byte[] payload, TdsWriter w)
    {
        switch (type)
        {
            case 0x12: PreLogin(w); return;
            case 0x10: Login(payload, w); return;
            // An attention is answered at once with a DONE carrying the attention flag; nothing is
            // cancelled, since each request has already finished before the next packet is read.
            case 0x06: w.Done(TdsWriter.TokDone, TdsWriter.DoneAttn, 0, 0); return;
        }
        eng.Out = w;
        bool rpc = type == 0x03;
        eng.Rpc = rpc;
        try
        {
            if ((status & 0x18) != 0) eng.Reset((status & 0x10) != 0);
            var r = new TdsReader(payload);
            r.SkipAllHeaders();
            switch (type)
            {
                case 0x01:
                    eng.Batch(Encoding.Unicode.GetString(payload, r.Pos, payload.Length - r.Pos), new Frame());
                    w.FinishBatch();
                    break;
                case 0x03:
                    int ret = Rpc(r);
                    w.ReturnStatus(ret);
                    w.Done(TdsWriter.TokDoneProc, 0, 0, 0);
                    break;
                case 0x0E:
                    Transaction(r);
                    w.Done(TdsWriter.TokDone, 0, 0, 0);
                    break;
                default:
                    throw new TsqlException("The stand-in does not take TDS messages of type " + type + ".");
            }
        }
        catch (Exception e) when (e is TsqlException or NpgsqlException or InvalidOperationException or FormatException or OverflowException or InvalidCastException)
        {
            int number = e is TsqlException te ? te.Number : 50000;
            if (e is not TsqlException) Console.Error.WriteLine("error: " + e.Message + (eng.LastSql != null ? "\n  sql: " + eng.LastSql : ""));
            if (e is NpgsqlException && eng.InTx) eng.TxFailed = true;
            w.Error(number, e.Message);
            w.Done(rpc ? TdsWriter.TokDoneProc : TdsWriter.TokDone, TdsWriter.DoneError, 0, 0);
        }
    }

    void PreLogin(TdsWriter w)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator
        byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        int offset = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++)
        {
            w.U8(i);
            w.U8(offset >> 8); w.U8(offset & 0xFF);
            w.U8(0); w.U8(data[i].Length);
            offset += data[i].Length;
        }
        w.U8(0xFF);
        foreach (var d in data) w.Bytes(d);
    }

    /// <summary>
    /// Every login is accepted: only the requested packet size at offset 8 is read, and user name,
    /// password and database are ignored.
    /// </summary>
    void Login(byte[] payload, TdsWriter w)
    {
        var r = new TdsReader(payload, 8);
        int requested = r.I32();
        var pg = new NpgsqlConnection(pgConn);
        pg.Open();
        eng = new Engine(pg, cat);
        w.EnvChange(7, TdsType.Collation, Array.Empty<byte>());
        if (requested >= 512 && requested <= 32767 && requested != 4096)
        {
            newPacketSize = requested;
            w.EnvChangeText(4, requested.ToString(), "4096");
        }
        w.LoginAck();
        w.Done(TdsWriter.TokDone, 0, 0, 0);
    }

    int Rpc(TdsReader r)
    {
        int nameLen = r.U16();
        string name = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.UStr(nameLen);
        r.U16();
        var names = new List<string>();
        var values = new List<object>();
        while (r.More)
        {
            string pn = r.BVarChar();
            r.U8();
            values.Add(r.Value(out _));
            names.Add(pn);
        }
        var frame = new Frame();
        string proc = name.Split('.').Last().Trim('[', ']');
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var vals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 2; i < values.Count; i++) vals[names[i]] = values[i];
            eng.ExecuteSql((string)values[0], values.Count > 1 ? (string)values[1] : null, vals, frame);
            return 0;
        }
        // RPCs by procedure ID other than sp_executesql are refused.
        if (name == "?") throw new TsqlException("The stand-in takes RPCs of sp_executesql and of stored procedures by name only.");
        var positional = new List<object>();
        var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < values.Count; i++)
        {
            if (string.IsNullOrEmpty(names[i])) positional.Add(values[i]);
            else named[names[i]] = values[i];
        }
        return eng.Call(proc, positional, named, frame).Return;
    }

    void Transaction(TdsReader r)
    {
        int kind = r.U16();
        switch (kind)
        {
            case 5: eng.Begin(); break;
            case 7:
                eng.Commit();
                if (r.More) { r.BVarChar(); if (r.More && (r.U8() & 1) != 0) eng.Begin(); }
                break;
            case 8:
                eng.Rollback();
                // A rollback that names a savepoint still rolls back the whole transaction, and a
                // save request (kind 9) creates no savepoint.
                if (r.More) { r.BVarChar(); if (r.More && (r.U8() & 1) != 0) eng.Begin(); }
                break;
            case 9: break;
            default: throw new TsqlException("The stand-in does not take distributed transactions.");
        }
    }
}

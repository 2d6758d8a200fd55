// A stand-in for SQL Server: TDS 7.4 packets, tokens and values, as SqlClient reads and writes them.
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

public static class TdsType
{
    public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DecimalN = 0x6A, NumericN = 0x6C, MoneyN = 0x6E, DateTimN = 0x6F,
        DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B, Guid = 0x24, NVarChar = 0xE7, NChar = 0xEF,
        BigVarChar = 0xA7, BigChar = 0xAF, BigVarBinary = 0xA5, BigBinary = 0xAD, NText = 0x63, Text = 0x23, Image = 0x22,
        Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, Int8 = 0x7F, Flt4 = 0x3B, Flt8 = 0x3E, DateTime = 0x3D,
        DateTim4 = 0x3A, Money = 0x3C, Money4 = 0x7A;

    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
}

// Reads and writes whole TDS messages over a stream, split into packets of the negotiated size.
public class TdsStream
{
    readonly Stream s;
    public int PacketSize = 4096;
    public TdsStream(Stream stream) { s = stream; }

    // Returns false at end of stream. Status of the first packet tells of a connection reset.
    public bool Read(out byte type, out byte status, out byte[] payload)
    {
        var ms = new MemoryStream();
        var head = new byte[8];
        type = 0; status = 0; payload = null;
        bool first = true;
        while (true)
        {
            if (!ReadFull(head, 8)) return false;
            if (first) { type = head[0]; status = head[1]; first = false; }
            int len = BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2));
            var body = new byte[len - 8];
            if (!ReadFull(body, body.Length)) return false;
            ms.Write(body);
            if ((head[1] & 0x01) != 0) break;
        }
        payload = ms.ToArray();
        return true;
    }

    bool ReadFull(byte[] buf, int n)
    {
        int got = 0;
        while (got < n)
        {
            int r = s.Read(buf, got, n - got);
            if (r <= 0) return false;
            got += r;
        }
        return true;
    }

    public void Write(byte type, byte[] data)
    {
        int max = PacketSize - 8, pos = 0;
        byte id = 1;
        var pkt = new byte[PacketSize];
        do
        {
            int n = Math.Min(max, data.Length - pos);
            pkt[0] = type;
            pkt[1] = (byte)(pos + n >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
            // Bytes 4 and 5 are the header's SPID, set to 51 in every packet of every connection
            // here, where SQL Server writes the id of the session.
            pkt[4] = 0; pkt[5] = 51; pkt[6] = id++; pkt[7] = 0;
            Buffer.BlockCopy(data, pos, pkt, 8, n);
            s.Write(pkt, 0, n + 8);
            pos += n;
        } while (pos < data.Length);
        s.Flush();
    }
}

// Builds a response: tokens appended to a buffer.
public class TdsWriter
{
    public MemoryStream Buf = new();
    long lastDone = -1;

    public void U8(int v) => Buf.WriteByte((byte)v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); Buf.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); Buf.Write(b); }
    public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); Buf.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); Buf.Write(b); }
    public void Bytes(byte[] b) => Buf.Write(b);
    public void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte kind, byte[] newValue, byte[] oldValue)
    {
        U8(0xE3);
        U16(1 + 1 + newValue.Length + 1 + oldValue.Length);
        U8(kind);
        U8(newValue.Length); Bytes(newValue);
        U8(oldValue.Length); Bytes(oldValue);
    }

    public void EnvChangeText(byte kind, string newValue, string oldValue)
    {
        var nv = Encoding.Unicode.GetBytes(newValue);
        var ov = Encoding.Unicode.GetBytes(oldValue);
        U8(0xE3);
        U16(1 + 1 + nv.Length + 1 + ov.Length);
        U8(kind);
        U8(newValue.Length); Bytes(nv);
        U8(oldValue.Length); Bytes(ov);
    }

    public void LoginAck()
    {
        var name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        U8(0xAD);
        // The acknowledgment carries the same version bytes whatever the client's login asked for,
        // where SQL Server answers with the TDS version it agreed on with that client and its own
        // build.
        U16(1 + 4 + 1 + name.Length + 4);
        U8(1);
        Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        U8(name.Length / 2); Bytes(name);
        Bytes(new byte[] { 16, 0, 0x10, 0x00 });
    }

    public const int DoneMore = 0x01, DoneError = 0x02, DoneInXact = 0x04, DoneCount = 0x10, DoneAttn = 0x20;
    public const byte TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF;

    public void Done(byte token, int status, int curCmd, long count)
    {
        lastDone = Buf.Position;
        U8(token); U16(status); U16(curCmd); I64(count);
    }

    // Clears the MORE bit of the last DONE if nothing follows it, else appends a final DONE.
    public void FinishBatch()
    {
        if (lastDone >= 0 && lastDone + 13 == Buf.Length)
        {
            var b = Buf.GetBuffer();
            b[lastDone + 1] &= unchecked((byte)~DoneMore);
        }
        else Done(TokDone, 0, 0, 0);
    }

    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    public void Error(int number, string message, int cls = 16)
    {
        var msg = Encoding.Unicode.GetBytes(message);
        var server = Encoding.Unicode.GetBytes("standin");
        U8(0xAA);
        // The server name is always "standin", the procedure name empty and the state and line
        // always 1, where SQL Server sends its own name and the real state, procedure and line of
        // the error.
        U16(4 + 1 + 1 + 2 + msg.Length + 1 + server.Length + 1 + 4);
        I32(number); U8(1); U8(cls);
        U16(message.Length); Bytes(msg);
        U8(server.Length / 2); Bytes(server);
        U8(0);
        I32(1);
    }

    public byte[] ToArray() => Buf.ToArray();
}

// Reads the payload of a client message.
public class TdsReader
{
    readonly byte[] b;
    public int Pos;
    public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
    public bool More => Pos < b.Length;
    public byte U8() => b[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(Pos)); Pos += 4; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(Pos)); Pos += 4; return v; }
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(Pos)); Pos += 8; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(b.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var r = b.AsSpan(Pos, n).ToArray(); Pos += n; return r; }
    public string UStr(int chars) { var s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => UStr(U8());
    public string UsVarChar() => UStr(U16());

    public void SkipAllHeaders()
    {
        int total = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(Pos));
        Pos += total;
    }

    byte[] Plp()
    {
        ulong total = U64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true)
        {
            uint chunk = U32();
            if (chunk == 0) break;
            ms.Write(b, Pos, (int)chunk);
            Pos += (int)chunk;
        }
        return ms.ToArray();
    }

    // Reads TYPE_INFO and the value of one RPC parameter; returns the .NET value (null for NULL).
    public object Value(out string sqlType)
    {
        byte t = U8();
        switch (t)
        {
            case TdsType.IntN:
            {
                int max = U8(); int len = U8();
                sqlType = max switch { 1 => "tinyint", 2 => "smallint", 8 => "bigint", _ => "int" };
                return len switch { 0 => null, 1 => (object)(int)U8(), 2 => (int)(short)U16(), 4 => I32(), _ => I64() };
            }
            case TdsType.Int1: sqlType = "tinyint"; return (int)U8();
            case TdsType.Int2: sqlType = "smallint"; return (int)(short)U16();
            case TdsType.Int4: sqlType = "int"; return I32();
            case TdsType.Int8: sqlType = "bigint"; return I64();
            case TdsType.Bit: sqlType = "bit"; return U8() != 0;
            case TdsType.BitN: { U8(); int len = U8(); sqlType = "bit"; return len == 0 ? null : U8() != 0; }
            case TdsType.Flt4: sqlType = "real"; return (double)BitConverter.Int32BitsToSingle(I32());
            case TdsType.Flt8: sqlType = "float"; return BitConverter.Int64BitsToDouble(I64());
            case TdsType.FltN:
            {
                U8(); int len = U8(); sqlType = "float";
                return len switch { 0 => null, 4 => (object)(double)BitConverter.Int32BitsToSingle(I32()), _ => BitConverter.Int64BitsToDouble(I64()) };
            }
            case TdsType.DecimalN:
            case TdsType.NumericN:
            {
                U8(); int prec = U8(); int scale = U8(); int len = U8();
                sqlType = "decimal(" + prec + "," + scale + ")";
                if (len == 0) return null;
                bool pos = U8() == 1;
                var mag = new BigInteger(Bytes(len - 1), isUnsigned: true, isBigEndian: false);
                return ToDecimal(pos ? mag : -mag, scale);
            }
            case TdsType.Money: sqlType = "money"; return Money8();
            case TdsType.Money4: sqlType = "smallmoney"; return I32() / 10000m;
            case TdsType.MoneyN:
            {
                U8(); int len = U8(); sqlType = "money";
                return len switch { 0 => null, 4 => (object)(I32() / 10000m), _ => Money8() };
            }
            case TdsType.DateTime: sqlType = "datetime"; return DateTime8();
            case TdsType.DateTim4: sqlType = "datetime"; return DateTime4();
            case TdsType.DateTimN:
            {
                U8(); int len = U8(); sqlType = "datetime";
                return len switch { 0 => null, 4 => (object)DateTime4(), _ => DateTime8() };
            }
            case TdsType.DateN:
            {
                int len = U8(); sqlType = "date";
                return len == 0 ? null : new DateTime(1, 1, 1).AddDays(U24());
            }
            case TdsType.TimeN:
            {
                int scale = U8(); int len = U8(); sqlType = "time";
                return len == 0 ? null : TimeSpan.FromTicks(Ticks(len, scale));
            }
            case TdsType.DateTime2N:
            case TdsType.DateTimeOffsetN:
            {
                int scale = U8(); int len = U8(); sqlType = "datetime";
                if (len == 0) return null;
                int tlen = len - 3 - (t == TdsType.DateTimeOffsetN ? 2 : 0);
                long ticks = Ticks(tlen, scale);
                var d = new DateTime(1, 1, 1).AddDays(U24()).AddTicks(ticks);
                // The wire time of datetimeoffset is UTC, so adding the offset gives local time
                // and then drops the offset, unlike SQL Server, which keeps it.
                if (t == TdsType.DateTimeOffsetN) d = d.AddMinutes((short)U16());
                return d;
            }
            case TdsType.Guid:
            {
                U8(); int len = U8(); sqlType = "uniqueidentifier";
                return len == 0 ? null : new Guid(Bytes(16));
            }
            case TdsType.NVarChar:
            case TdsType.NChar:
            case TdsType.BigVarChar:
            case TdsType.BigChar:
            {
                // The five collation bytes are skipped and char and varchar data is always read as
                // Latin-1, where SQL Server decodes it by the code page of the sent collation.
                int max = U16(); Bytes(5);
                bool wide = t == TdsType.NVarChar || t == TdsType.NChar;
                sqlType = "nvarchar";
                byte[] data;
                if (max == 0xFFFF) data = Plp();
                else { int len = U16(); data = len == 0xFFFF ? null : Bytes(len); }
                return data == null ? null : (wide ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data));
            }
            case TdsType.BigVarBinary:
            case TdsType.BigBinary:
            {
                int max = U16(); sqlType = "varbinary";
                if (max == 0xFFFF) return Plp();
                int len = U16();
                return len == 0xFFFF ? null : Bytes(len);
            }
            case TdsType.NText:
            case TdsType.Text:
            case TdsType.Image:
            {
                I32();
                if (t != TdsType.Image) Bytes(5);
                sqlType = t == TdsType.Image ? "varbinary" : "nvarchar";
                int len = I32();
                if (len == -1) return null;
                var data = Bytes(len);
                return t == TdsType.Image ? data : t == TdsType.NText ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            default:
                // Types with no case here, such as xml or table-valued parameters, raise this
                // error, while SQL Server accepts them as RPC parameters.
                throw new TsqlException("The stand-in does not read parameters of TDS type 0x" + t.ToString("X2") + ".");
        }
    }

    int U24() { int v = b[Pos] | b[Pos + 1] << 8 | b[Pos + 2] << 16; Pos += 3; return v; }

    long Ticks(int len, int scale)
    {
        long v = 0;
        for (int i = 0; i < len; i++) v |= (long)b[Pos + i] << (8 * i);
        Pos += len;
        for (int i = scale; i < 7; i++) v *= 10;
        return v;
    }

    decimal Money8() { long hi = I32(); long lo = U32(); return ((hi << 32) | lo) / 10000m; }
    DateTime DateTime8() { int days = I32(); uint t300 = U32(); return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(t300 * (10_000_000 / 300.0))); }
    DateTime DateTime4() { int days = U16(); int mins = U16(); return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins); }

    public static decimal ToDecimal(BigInteger v, int scale)
    {
        bool neg = v.Sign < 0;
        v = BigInteger.Abs(v);
        var max = (BigInteger.One << 96) - 1;
        // Digits beyond what System.Decimal holds are cut off by integer division, not rounded,
        // where SQL Server keeps up to 38 digits exactly.
        while ((v > max || scale > 28) && scale > 0) { v /= 10; scale--; }
        var bytes = new byte[12];
        v.ToByteArray(isUnsigned: true).AsSpan(0, Math.Min(12, v.GetByteCount(true))).CopyTo(bytes);
        return new decimal(BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 8), neg, (byte)scale);
    }
}

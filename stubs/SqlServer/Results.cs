// A stand-in for SQL Server: turns a PostgreSQL result into COLMETADATA and ROW tokens with SQL Server's types.
using System.Globalization;
using System.Numerics;
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

public class ResultSet
{
    public List<string> Names = new();
    public List<string> PgTypes = new();
    public List<object[]> Rows = new();

    public static ResultSet Read(NpgsqlDataReader r)
    {
        var rs = new ResultSet();
        for (int i = 0; i < r.FieldCount; i++)
        {
            rs.Names.Add(r.GetName(i));
            string t = r.GetDataTypeName(i).ToLowerInvariant();
            if (t.StartsWith("public.")) t = t.Substring(7);
            rs.PgTypes.Add(t);
        }
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            for (int i = 0; i < row.Length; i++)
            {
                if (r.IsDBNull(i)) { row[i] = null; continue; }
                object v;
                try { v = r.GetValue(i); }
                catch (InvalidCastException) { v = r.GetFieldValue<string>(i); }
                row[i] = v switch
                {
                    DateOnly d => d.ToDateTime(TimeOnly.MinValue),
                    DateTime dt when dt.Kind == DateTimeKind.Utc => dt.ToLocalTime(),
                    DateTimeOffset o => o.LocalDateTime,
                    _ => v
                };
            }
            rs.Rows.Add(row);
        }
        return rs;
    }
}

public static class ResultWriter
{
    class Col { public byte Type; public int Len; public int Prec, Scale; public bool Max, Dt2; }

    static readonly DateTime Min1753 = new(1753, 1, 1);

    public static void Write(TdsWriter w, ResultSet rs)
    {
        int n = rs.Names.Count;
        var cols = new Col[n];
        for (int i = 0; i < n; i++) cols[i] = Plan(rs, i);
        w.U8(0x81);
        w.U16(n);
        for (int i = 0; i < n; i++)
        {
            var c = cols[i];
            w.U32(0);
            // Every column is flagged nullable, whatever its PostgreSQL definition says.
            w.U16(0x0001);
            w.U8(c.Type);
            switch (c.Type)
            {
                case TdsType.IntN: case TdsType.FltN: case TdsType.BitN: case TdsType.Guid: case TdsType.DateTimN:
                    w.U8(c.Len); break;
                case TdsType.DecimalN:
                    w.U8(c.Len); w.U8(c.Prec); w.U8(c.Scale); break;
                case TdsType.DateTime2N:
                    // The scale is always sent as 7, where SQL Server sends the column's declared
                    // scale.
                    w.U8(7); break;
                case TdsType.NVarChar:
                    w.U16(c.Max ? 0xFFFF : 8000); w.Bytes(TdsType.Collation); break;
                case TdsType.BigVarBinary:
                    w.U16(c.Max ? 0xFFFF : 8000); break;
            }
            string name = rs.Names[i];
            if (name.Length > 128) name = name.Substring(0, 128);
            w.BVarChar(name);
        }
        foreach (var row in rs.Rows)
        {
            w.U8(0xD1);
            for (int i = 0; i < n; i++) Value(w, cols[i], row[i]);
        }
    }

    static Col Plan(ResultSet rs, int i)
    {
        string t = rs.PgTypes[i];
        var vals = rs.Rows.Select(r => r[i]).Where(v => v != null);
        switch (t)
        {
            case "integer": return new Col { Type = TdsType.IntN, Len = 4 };
            case "smallint": return new Col { Type = TdsType.IntN, Len = 2 };
            // A bigint column is announced as a 4-byte int when every value fits, so its type can
            // differ from one result to the next, unlike SQL Server, which always reports bigint.
            case "bigint": return new Col { Type = TdsType.IntN, Len = vals.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? 4 : 8 };
            case "double precision": return new Col { Type = TdsType.FltN, Len = 8 };
            case "real": return new Col { Type = TdsType.FltN, Len = 4 };
            case "boolean": return new Col { Type = TdsType.BitN, Len = 1 };
            case "uuid": return new Col { Type = TdsType.Guid, Len = 16 };
            case "bytea": return new Col { Type = TdsType.BigVarBinary, Max = vals.Any(v => ((byte[])v).Length > 8000) };
        }
        if (t.StartsWith("numeric"))
        {
            int p, s;
            var m = System.Text.RegularExpressions.Regex.Match(t, @"numeric\((\d+),(\d+)\)");
            if (m.Success) { p = int.Parse(m.Groups[1].Value); s = int.Parse(m.Groups[2].Value); }
            else
            {
                int maxScale = 0, maxInt = 1;
                foreach (decimal d in vals.OfType<decimal>())
                {
                    maxScale = Math.Max(maxScale, d.Scale);
                    maxInt = Math.Max(maxInt, Math.Truncate(Math.Abs(d)).ToString(CultureInfo.InvariantCulture).Length);
                }
                // Without a declared precision, precision 38 is sent and the scale comes from the
                // values, e.g. 1.25 and 100.5 give scale 2.
                s = Math.Min(maxScale, Math.Max(0, 28 - maxInt));
                p = 38;
            }
            if (p > 38) p = 38;
            if (s > p) s = p;
            return new Col { Type = TdsType.DecimalN, Prec = p, Scale = s, Len = 1 + (p <= 9 ? 4 : p <= 19 ? 8 : p <= 28 ? 12 : 16) };
        }
        if (t.StartsWith("timestamp") || t == "date")
        {
            bool dt2 = vals.Any(v => v is DateTime d && d < Min1753);
            // A date or timestamp column goes out as datetime, or as datetime2 when a value is
            // before 1753, never as SQL Server's date type.
            return dt2 ? new Col { Type = TdsType.DateTime2N, Dt2 = true } : new Col { Type = TdsType.DateTimN, Len = 8 };
        }
        // Every other type, including time and text, is sent as nvarchar, so a time value arrives
        // as text such as 01:02:03.
        return new Col { Type = TdsType.NVarChar, Max = vals.Any(v => Text(v).Length > 4000) };
    }

    static string Text(object v) => v switch
    {
        string s => s,
        TimeSpan ts => ts.ToString(ts.Days != 0 ? "d\\.hh\\:mm\\:ss" : "hh\\:mm\\:ss", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString()
    };

    static void Value(TdsWriter w, Col c, object v)
    {
        switch (c.Type)
        {
            case TdsType.IntN:
                if (v == null) { w.U8(0); break; }
                long l = Convert.ToInt64(v);
                w.U8(c.Len);
                if (c.Len == 2) w.U16((ushort)(short)l); else if (c.Len == 4) w.I32((int)l); else w.I64(l);
                break;
            case TdsType.FltN:
                if (v == null) { w.U8(0); break; }
                w.U8(c.Len);
                if (c.Len == 4) w.I32(BitConverter.SingleToInt32Bits(Convert.ToSingle(v))); else w.I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v)));
                break;
            case TdsType.BitN:
                if (v == null) { w.U8(0); break; }
                w.U8(1); w.U8((bool)v ? 1 : 0);
                break;
            case TdsType.Guid:
                if (v == null) { w.U8(0); break; }
                w.U8(16); w.Bytes(((Guid)v).ToByteArray());
                break;
            case TdsType.DecimalN:
                if (v == null) { w.U8(0); break; }
                Decimal(w, c, Convert.ToDecimal(v));
                break;
            case TdsType.DateTimN:
            {
                if (v == null) { w.U8(0); break; }
                var d = (DateTime)v;
                int days = (d.Date - new DateTime(1900, 1, 1)).Days;
                long t300 = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / 10_000_000);
                if (t300 >= 25_920_000) { days++; t300 = 0; }
                w.U8(8); w.I32(days); w.U32((uint)t300);
                break;
            }
            case TdsType.DateTime2N:
            {
                if (v == null) { w.U8(0); break; }
                var d = (DateTime)v;
                long ticks = d.TimeOfDay.Ticks;
                int days = (d.Date - DateTime.MinValue).Days;
                w.U8(8);
                for (int k = 0; k < 5; k++) w.U8((int)(ticks >> (8 * k)) & 0xFF);
                for (int k = 0; k < 3; k++) w.U8((days >> (8 * k)) & 0xFF);
                break;
            }
            case TdsType.BigVarBinary:
                Bytes(w, c.Max, (byte[])v);
                break;
            default:
                Bytes(w, c.Max, v == null ? null : Encoding.Unicode.GetBytes(Text(v)));
                break;
        }
    }

    static void Bytes(TdsWriter w, bool max, byte[] data)
    {
        if (!max)
        {
            if (data == null) w.U16(0xFFFF); else { w.U16(data.Length); w.Bytes(data); }
            return;
        }
        if (data == null) { w.I64(-1); return; }
        w.I64(data.Length);
        for (int pos = 0; pos < data.Length; pos += 8000)
        {
            int n = Math.Min(8000, data.Length - pos);
            w.U32((uint)n);
            w.Buf.Write(data, pos, n);
        }
        w.U32(0);
    }

    static void Decimal(TdsWriter w, Col c, decimal d)
    {
        d = Math.Round(d, c.Scale, MidpointRounding.AwayFromZero);
        int[] bits = decimal.GetBits(d);
        int vs = (bits[3] >> 16) & 0xFF;
        var mag = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
        if (vs < c.Scale) mag *= BigInteger.Pow(10, c.Scale - vs);
        else if (vs > c.Scale) mag /= BigInteger.Pow(10, vs - c.Scale);
        int len = c.Len - 1;
        var bytes = new byte[len];
        var mb = mag.ToByteArray(isUnsigned: true);
        Array.Copy(mb, bytes, Math.Min(mb.Length, len));
        w.U8(c.Len);
        w.U8(d < 0 ? 0 : 1);
        w.Bytes(bytes);
    }
}

// Part of the SQL Server stand-in (not the real thing): TDS packets, tokens and the encoding of values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStub
{
    // An error sent back to the client as an ERROR token.
    internal sealed class TdsError : Exception
    {
        public int Number;
        public byte Class;

        public TdsError(int number, string message, byte cls = 16) : base(message)
        {
            Number = number;
            Class = cls;
        }
    }

    // The payload of one client message, read front to back.
    internal sealed class TdsReader
    {
        public readonly byte[] Buf;
        public int Pos;

        public TdsReader(byte[] buf, int pos = 0)
        {
            Buf = buf;
            Pos = pos;
        }

        public bool End { get { return Pos >= Buf.Length; } }
        public byte Byte() { return Buf[Pos++]; }
        public int UShort() { int v = BitConverter.ToUInt16(Buf, Pos); Pos += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(Buf, Pos); Pos += 4; return v; }
        public long Long() { long v = BitConverter.ToInt64(Buf, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { byte[] b = new byte[n]; Buffer.BlockCopy(Buf, Pos, b, 0, n); Pos += n; return b; }
        public string Ucs2(int chars) { string s = Encoding.Unicode.GetString(Buf, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() { return Ucs2(Byte()); }

        // Skips ALL_HEADERS at the start of a batch, RPC or transaction request.
        public void SkipAllHeaders() { int len = BitConverter.ToInt32(Buf, Pos); Pos += len; }

        // Reads one RPC parameter value after its TYPE_INFO; returns the .NET value (DBNull for NULL).
        public object TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x30: return (long)Byte();                                  // tinyint
                case 0x34: return (long)BitConverter.ToInt16(Bytes(2), 0);        // smallint
                case 0x38: return (long)Int();                                   // int
                case 0x7F: return Long();                                        // bigint
                case 0x32: return Byte() != 0;                                   // bit
                case 0x3B: return (double)BitConverter.ToSingle(Bytes(4), 0);     // real
                case 0x3E: return BitConverter.ToDouble(Bytes(8), 0);            // float
                case 0x3C: return Money(8);                                      // money
                case 0x7A: return Money(4);                                      // smallmoney
                case 0x3D: return DateTimeValue(8);                              // datetime
                case 0x3A: return DateTimeValue(4);                              // smalldatetime
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    {
                        Byte();
                        int len = Byte();
                        if (len == 0) return DBNull.Value;
                        switch (type)
                        {
                            case 0x26: return len == 1 ? Byte() : len == 2 ? BitConverter.ToInt16(Bytes(2), 0) : len == 4 ? (long)Int() : Long();
                            case 0x68: return Byte() != 0;
                            case 0x6D: return len == 4 ? BitConverter.ToSingle(Bytes(4), 0) : BitConverter.ToDouble(Bytes(8), 0);
                            case 0x6E: return Money(len);
                            case 0x6F: return DateTimeValue(len);
                            default: return new Guid(Bytes(16)).ToString();
                        }
                    }
                case 0x6A: case 0x6C:                                            // decimal, numeric
                    {
                        Byte(); Byte();
                        byte scale = Byte();
                        int len = Byte();
                        if (len == 0) return DBNull.Value;
                        bool positive = Byte() == 1;
                        byte[] m = new byte[16];
                        Buffer.BlockCopy(Buf, Pos, m, 0, len - 1);
                        Pos += len - 1;
                        return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), !positive, scale);
                    }
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD: // (n)(var)char, (var)binary
                    {
                        int max = UShort();
                        bool chars = type != 0xA5 && type != 0xAD;
                        // The five collation bytes of each character parameter are skipped, and
                        // non-Unicode text is always decoded as code page 1252 in Decode; real SQL
                        // Server decodes by the collation the client sends.
                        if (chars) Pos += 5;
                        byte[] b;
                        if (max == 0xFFFF) b = Plp();
                        else { int len = UShort(); b = len == 0xFFFF ? null : Bytes(len); }
                        return Decode(type, b);
                    }
                case 0x23: case 0x63: case 0x22:                                 // text, ntext, image
                    {
                        Int();
                        if (type != 0x22) Pos += 5;
                        int len = Int();
                        return Decode(type, len == -1 ? null : Bytes(len));
                    }
                default:
                    // Any other parameter type, such as date, time, datetime2, datetimeoffset or
                    // xml, is rejected with this error, whereas real SQL Server accepts those
                    // types as RPC parameters.
                    throw new TdsError(8009, string.Format("The incoming RPC request has a parameter of a type this server does not handle (0x{0:X2}).", type));
            }
        }

        private byte[] Plp()
        {
            long total = Long();
            if (total == -1) return null;
            MemoryStream ms = new MemoryStream();
            for (int n = Int(); n != 0; n = Int()) { ms.Write(Buf, Pos, n); Pos += n; }
            return ms.ToArray();
        }

        private static object Decode(byte type, byte[] b)
        {
            if (b == null) return DBNull.Value;
            if (type == 0xA5 || type == 0xAD || type == 0x22) return b;
            if (type == 0xE7 || type == 0xEF || type == 0x63) return Encoding.Unicode.GetString(b);
            return Tds.Ansi.GetString(b);
        }

        private decimal Money(int len)
        {
            if (len == 4) return Int() / 10000m;
            long hi = (uint)Int(), lo = (uint)Int();
            return ((hi << 32) | lo) / 10000m;
        }

        private DateTime DateTimeValue(int len)
        {
            if (len == 4) { int d = UShort(), m = UShort(); return Tds.Epoch.AddDays(d).AddMinutes(m); }
            int days = Int();
            long ticks = (uint)Int();
            return Tds.Epoch.AddDays(days).AddTicks((long)Math.Round(ticks * TimeSpan.TicksPerSecond / 300.0 / TimeSpan.TicksPerMillisecond) * TimeSpan.TicksPerMillisecond);
        }
    }

    // Builds the tokens of a reply.
    internal sealed class TdsWriter
    {
        public MemoryStream Ms = new MemoryStream();

        public void Byte(int v) { Ms.WriteByte((byte)v); }
        public void UShort(int v) { Ms.WriteByte((byte)v); Ms.WriteByte((byte)(v >> 8)); }
        public void Int(int v) { UShort(v & 0xFFFF); UShort((v >> 16) & 0xFFFF); }
        public void Long(long v) { Int((int)v); Int((int)(v >> 32)); }
        public void Bytes(byte[] b) { Ms.Write(b, 0, b.Length); }
        public void Ucs2(string s) { Bytes(Encoding.Unicode.GetBytes(s)); }
        public void BVarChar(string s) { Byte(s.Length); Ucs2(s); }
        public void UsVarChar(string s) { UShort(s.Length); Ucs2(s); }

        public void Done(int token, int status, int curCmd, long count)
        {
            Byte(token);
            UShort(status);
            UShort(curCmd);
            Long(count);
        }

        public void Error(int token, int number, byte cls, string msg, string proc)
        {
            TdsWriter t = new TdsWriter();
            t.Int(number);
            t.Byte(1);
            t.Byte(cls);
            t.UsVarChar(msg);
            t.BVarChar(Tds.ServerName);
            t.BVarChar(proc ?? "");
            t.Int(1);
            Byte(token);
            UShort((int)t.Ms.Length);
            Bytes(t.Ms.ToArray());
        }

        // ENVCHANGE with string values (database, packet size).
        public void EnvChange(int type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort(3 + 2 * (newValue.Length + oldValue.Length));
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        // ENVCHANGE with binary values (collation, transaction begin/commit/rollback).
        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(3 + newValue.Length + oldValue.Length);
            Byte(type);
            Byte(newValue.Length);
            Bytes(newValue);
            Byte(oldValue.Length);
            Bytes(oldValue);
        }
    }

    // The type of one result column and how its values are written.
    internal sealed class ColType
    {
        public string Kind;     // int, bit, decimal, money, float, datetime, varchar, nvarchar, text, ntext, varbinary, image
        public int Size;        // bytes for int/money/float/datetime
        public byte Prec = 38, Scale;

        public void WriteInfo(TdsWriter w)
        {
            switch (Kind)
            {
                case "int": w.Byte(0x26); w.Byte(Size); break;
                case "bit": w.Byte(0x68); w.Byte(1); break;
                // Precision is always the default 38, since FromDeclared sets only Scale, and the
                // length is always 17; real SQL Server reports the declared precision and a length
                // that fits it.
                case "decimal": w.Byte(0x6A); w.Byte(17); w.Byte(Prec); w.Byte(Scale); break;
                case "money": w.Byte(0x6E); w.Byte(Size); break;
                case "float": w.Byte(0x6D); w.Byte(Size); break;
                case "datetime": w.Byte(0x6F); w.Byte(Size); break;
                // Every varchar, nvarchar and varbinary column reports a maximum of 8000 bytes,
                // whatever length was declared; real SQL Server reports the declared length.
                case "varchar": w.Byte(0xA7); w.UShort(8000); w.Bytes(Tds.Collation); break;
                case "nvarchar": w.Byte(0xE7); w.UShort(8000); w.Bytes(Tds.Collation); break;
                case "varbinary": w.Byte(0xA5); w.UShort(8000); break;
                default:
                    w.Byte(Kind == "text" ? 0x23 : Kind == "ntext" ? 0x63 : 0x22);
                    w.Int(Kind == "ntext" ? 0x7FFFFFFE : 0x7FFFFFFF);
                    if (Kind != "image") w.Bytes(Tds.Collation);
                    w.Byte(1);
                    w.UsVarChar("t");
                    break;
            }
        }

        // Writes one value, already converted by Tds.Convert to the .NET type of this kind (or DBNull).
        public void WriteValue(TdsWriter w, object v)
        {
            bool isNull = v == null || v is DBNull;
            switch (Kind)
            {
                case "int":
                    if (isNull) { w.Byte(0); break; }
                    long l = (long)v;
                    w.Byte(Size);
                    if (Size == 1) w.Byte((int)l); else if (Size == 2) w.UShort((int)l); else if (Size == 4) w.Int((int)l); else w.Long(l);
                    break;
                case "bit":
                    if (isNull) w.Byte(0); else { w.Byte(1); w.Byte((bool)v ? 1 : 0); }
                    break;
                case "decimal":
                    if (isNull) { w.Byte(0); break; }
                    decimal d = (decimal)v;
                    int[] bits = decimal.GetBits(decimal.Truncate(Math.Round(Math.Abs(d) * Tds.Pow10(Scale))));
                    w.Byte(17);
                    w.Byte(d < 0 ? 0 : 1);
                    w.Int(bits[0]); w.Int(bits[1]); w.Int(bits[2]); w.Int(0);
                    break;
                case "money":
                    if (isNull) { w.Byte(0); break; }
                    long m = (long)Math.Round((decimal)v * 10000m);
                    w.Byte(Size);
                    if (Size == 4) w.Int((int)m); else { w.Int((int)(m >> 32)); w.Int((int)m); }
                    break;
                case "float":
                    if (isNull) { w.Byte(0); break; }
                    w.Byte(Size);
                    w.Bytes(Size == 4 ? BitConverter.GetBytes((float)(double)v) : BitConverter.GetBytes((double)v));
                    break;
                case "datetime":
                    if (isNull) { w.Byte(0); break; }
                    DateTime t = (DateTime)v;
                    w.Byte(Size);
                    if (Size == 4)
                    {
                        w.UShort((t.Date - Tds.Epoch).Days);
                        w.UShort((int)Math.Round(t.TimeOfDay.TotalMinutes));
                        break;
                    }
                    long ticks = (long)Math.Round(t.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    w.Int((t.Date - Tds.Epoch).Days);
                    w.Int((int)ticks);
                    break;
                case "varchar": case "nvarchar": case "varbinary":
                    if (isNull) { w.UShort(0xFFFF); break; }
                    byte[] b = Bytes(v);
                    w.UShort(b.Length);
                    w.Bytes(b);
                    break;
                default:
                    if (isNull) { w.Byte(0); break; }
                    byte[] lb = Bytes(v);
                    w.Byte(16);
                    w.Bytes(new byte[16 + 8]);
                    w.Int(lb.Length);
                    w.Bytes(lb);
                    break;
            }
        }

        public byte[] Bytes(object v)
        {
            if (v is byte[]) return (byte[])v;
            return Kind == "varchar" || Kind == "text" ? Tds.Ansi.GetBytes((string)v) : Encoding.Unicode.GetBytes((string)v);
        }

        // The column type for a declared T-SQL type name (as kept in the SQLite declaration), or null when it says nothing.
        public static ColType FromDeclared(string decl)
        {
            if (string.IsNullOrEmpty(decl)) return null;
            string d = decl.Trim().ToLowerInvariant();
            int paren = d.IndexOf('(');
            string name = (paren >= 0 ? d.Substring(0, paren) : d).Trim();
            string[] args = paren >= 0 ? d.Substring(paren + 1).TrimEnd(')', ' ').Split(',') : new string[0];
            switch (name)
            {
                case "tinyint": return new ColType { Kind = "int", Size = 1 };
                case "smallint": return new ColType { Kind = "int", Size = 2 };
                case "int": case "integer": return new ColType { Kind = "int", Size = 4 };
                case "bigint": return new ColType { Kind = "int", Size = 8 };
                case "bit": return new ColType { Kind = "bit" };
                case "decimal": case "numeric":
                    int s;
                    return new ColType { Kind = "decimal", Scale = (byte)(args.Length > 1 && int.TryParse(args[1].Trim(), out s) ? s : 0) };
                case "money": return new ColType { Kind = "money", Size = 8 };
                case "smallmoney": return new ColType { Kind = "money", Size = 4 };
                case "float": case "double": case "real":
                    return new ColType { Kind = "float", Size = name == "real" ? 4 : 8 };
                // Columns declared as date or datetime2 are sent to the client as 8-byte datetime,
                // with its year-1753 floor from Convert; real SQL Server sends them as their own
                // types, with datetime2 reaching back to year 1.
                case "datetime": case "date": case "datetime2":
                    return new ColType { Kind = "datetime", Size = 8 };
                case "smalldatetime": return new ColType { Kind = "datetime", Size = 4 };
                case "char": case "varchar": return new ColType { Kind = "varchar" };
                case "nchar": case "nvarchar": return new ColType { Kind = "nvarchar" };
                case "text": return new ColType { Kind = "text" };
                case "ntext": return new ColType { Kind = "ntext" };
                case "image": return new ColType { Kind = "image" };
                case "binary": case "varbinary": return new ColType { Kind = "varbinary" };
                default: return null;
            }
        }

        // The column type for an expression with no declared type, from its values: integer -> int when every value fits, else bigint;
        // real -> float; text -> nvarchar; blob -> varbinary; nothing but NULL -> nvarchar.
        public static ColType FromValues(List<object[]> rows, int i)
        {
            bool text = false, blob = false, real = false, big = false;
            foreach (object[] r in rows)
            {
                object v = r[i];
                if (v is string) text = true;
                else if (v is byte[]) blob = true;
                else if (v is double) real = true;
                else if (v is long && ((long)v > int.MaxValue || (long)v < int.MinValue)) big = true;
            }
            bool any = false;
            foreach (object[] r in rows) if (!(r[i] is DBNull)) any = true;
            if (text || !any) return new ColType { Kind = "nvarchar" };
            if (blob) return new ColType { Kind = "varbinary" };
            if (real) return new ColType { Kind = "float", Size = 8 };
            return new ColType { Kind = "int", Size = big ? 8 : 4 };
        }

        // Converts every value of column i to this kind's .NET type, widening where values do not fit.
        public void Fit(List<object[]> rows, int i)
        {
            for (int n = 0; n < rows.Count; n++) rows[n][i] = Tds.Convert(rows[n][i], Kind);
            foreach (object[] r in rows)
            {
                object v = r[i];
                if (Kind == "int" && v is long)
                {
                    long l = (long)v;
                    if (Size == 1 && (l < 0 || l > 255)) Size = 2;
                    if (Size == 2 && (l < short.MinValue || l > short.MaxValue)) Size = 4;
                    if (Size == 4 && (l < int.MinValue || l > int.MaxValue)) Size = 8;
                }
                else if (Kind == "money" && v is decimal && Size == 4 && Math.Abs((decimal)v) > 214748m) Size = 8;
                else if ((Kind == "varchar" || Kind == "nvarchar" || Kind == "varbinary") && v != null && !(v is DBNull) && Bytes(v).Length > 8000)
                    Kind = Kind == "varchar" ? "text" : Kind == "nvarchar" ? "ntext" : "image";
            }
        }
    }

    internal static class Tds
    {
        public static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        public static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        // SQL_Latin1_General_CP1_CI_AS: LCID 1033, ignore case/kana/width, sort id 52 (code page 1252).
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        /// <summary>
        /// The server name in every ERROR token is this fixed string, not the name of a running
        /// instance.
        /// </summary>
        public const string ServerName = "SQLSTUB";

        public static decimal Pow10(int n) { decimal p = 1; while (n-- > 0) p *= 10; return p; }

        // Reads one message (its packets up to end-of-message); returns null at end of stream.
        public static byte[] ReadMessage(Stream s, out int type, out int status)
        {
            type = status = 0;
            MemoryStream ms = new MemoryStream();
            byte[] h = new byte[8];
            bool first = true;
            for (; ; )
            {
                if (!Fill(s, h, 8)) return null;
                if (first) { type = h[0]; status = h[1]; first = false; }
                int len = (h[2] << 8) | h[3];
                byte[] body = new byte[len - 8];
                if (!Fill(s, body, body.Length)) return null;
                ms.Write(body, 0, body.Length);
                if ((h[1] & 1) != 0) return ms.ToArray();
            }
        }

        private static bool Fill(Stream s, byte[] b, int n)
        {
            int got = 0;
            while (got < n)
            {
                int r = s.Read(b, got, n - got);
                if (r <= 0) return false;
                got += r;
            }
            return true;
        }

        // Sends a reply (packet type 4), split into packets of the negotiated size.
        public static void Send(Stream s, int type, byte[] payload, int packetSize, int spid)
        {
            int room = packetSize - 8, pos = 0, id = 1;
            do
            {
                int n = Math.Min(room, payload.Length - pos);
                byte[] p = new byte[n + 8];
                p[0] = (byte)type;
                p[1] = (byte)(pos + n >= payload.Length ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8);
                p[3] = (byte)(n + 8);
                p[4] = (byte)(spid >> 8);
                p[5] = (byte)spid;
                p[6] = (byte)id++;
                Buffer.BlockCopy(payload, pos, p, 8, n);
                s.Write(p, 0, p.Length);
                pos += n;
            } while (pos < payload.Length);
            s.Flush();
        }

        // Converts a SQLite value (long, double, string, byte[], DBNull) or a parameter value to the .NET type of a result kind;
        // a value that does not convert becomes DBNull.
        public static object Convert(object v, string kind)
        {
            // A value that cannot be converted becomes NULL in the result instead of raising the
            // conversion error that real SQL Server raises.
            if (v == null || v is DBNull) return DBNull.Value;
            CultureInfo inv = CultureInfo.InvariantCulture;
            try
            {
                switch (kind)
                {
                    case "int":
                        if (v is string) { decimal p; return decimal.TryParse((string)v, NumberStyles.Float, inv, out p) ? (object)(long)p : DBNull.Value; }
                        return v is byte[] ? DBNull.Value : (object)System.Convert.ToInt64(v is double ? Math.Truncate((double)v) : v, inv);
                    case "bit":
                        // Any string other than "1" or "true" (in any case) becomes false, so "0",
                        // "false" and unparseable text all give false; real SQL Server raises an
                        // error for unparseable text.
                        if (v is string) { string s = ((string)v).Trim(); return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase); }
                        return v is byte[] ? DBNull.Value : (object)(System.Convert.ToDouble(v, inv) != 0);
                    case "decimal": case "money":
                        if (v is string) { decimal p; return decimal.TryParse((string)v, NumberStyles.Float, inv, out p) ? (object)p : DBNull.Value; }
                        return v is byte[] ? DBNull.Value : (object)System.Convert.ToDecimal(v, inv);
                    case "float":
                        if (v is string) { double p; return double.TryParse((string)v, NumberStyles.Float, inv, out p) ? (object)p : DBNull.Value; }
                        return v is byte[] ? DBNull.Value : (object)System.Convert.ToDouble(v, inv);
                    case "datetime":
                        DateTime t;
                        if (v is DateTime) return v;
                        if (v is string && DateTime.TryParse((string)v, inv, DateTimeStyles.None, out t) && t.Year >= 1753) return t;
                        return DBNull.Value;
                    case "varbinary": case "image":
                        return v is byte[] ? v : Encoding.UTF8.GetBytes(System.Convert.ToString(v, inv));
                    default:
                        if (v is byte[]) return Encoding.UTF8.GetString((byte[])v);
                        if (v is double) return ((double)v).ToString("R", inv);
                        return System.Convert.ToString(v, inv);
                }
            }
            catch (OverflowException)
            {
                return DBNull.Value;
            }
        }

        // The SQLite binding of a parameter value: DateTime as text yyyy-MM-dd HH:mm:ss.fff, decimal as double, bool as 0/1.
        public static object ToSqlite(object v)
        {
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (v is decimal) return (double)(decimal)v;
            if (v is bool) return (bool)v ? 1L : 0L;
            if (v is byte) return (long)(byte)v;
            if (v is short) return (long)(short)v;
            if (v is float) return (double)(float)v;
            return v ?? DBNull.Value;
        }
    }
}

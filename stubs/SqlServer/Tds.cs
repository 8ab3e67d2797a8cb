// Stand-in for Microsoft SQL Server, which cannot run on this machine (see Session.cs).
// This file holds the TDS byte-level pieces: a token writer, a request reader and the data types
// (TYPE_INFO and values) that Mono's System.Data.SqlClient sends and reads.
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Builds a response token stream (little-endian, strings in UCS-2).</summary>
    sealed class TokenWriter
    {
        readonly MemoryStream m = new MemoryStream();
        public void U8(int v) { m.WriteByte((byte)v); }
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void U32(long v) { U16((int)v); U16((int)(v >> 16)); }
        public void U64(ulong v) { U32((long)(v & 0xffffffff)); U32((long)(v >> 32)); }
        public void Raw(byte[] b) { m.Write(b, 0, b.Length); }
        public void BStr(string s) { U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
        public void UsStr(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
        public long Length { get { return m.Length; } }
        public void Cut(long at) { m.SetLength(at); }
        public byte[] ToArray() { return m.ToArray(); }

        /// <summary>A token with a 2-byte length before its body.</summary>
        public void Token(byte token, Action<TokenWriter> body)
        {
            var b = new TokenWriter();
            body(b);
            U8(token); U16((int)b.Length); Raw(b.ToArray());
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        public void Done(byte token, int status, int curCmd, long count)
        {
            U8(token); U16(status); U16(curCmd); U64((ulong)Math.Max(count, 0));
        }
    }

    /// <summary>Reads a client message.</summary>
    sealed class RequestReader
    {
        public readonly byte[] B;
        public int P;
        public RequestReader(byte[] b, int p) { B = b; P = p; }
        public bool End { get { return P >= B.Length; } }
        public byte U8() { return B[P++]; }
        public int U16() { P += 2; return B[P - 2] | B[P - 1] << 8; }
        public int I32() { P += 4; return BitConverter.ToInt32(B, P - 4); }
        public ulong U64() { P += 8; return BitConverter.ToUInt64(B, P - 8); }
        public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(B, P, r, 0, n); P += n; return r; }
        public string Str(int chars) { return Encoding.Unicode.GetString(Bytes(chars * 2)); }
    }

    /// <summary>A TDS data type (TYPE_INFO) with the value encodings the client uses.</summary>
    sealed class TType
    {
        public byte Tds, Prec, Scale;
        public int Len;
        public TType(byte tds, int len) { Tds = tds; Len = len; }

        /// <summary>Latin1_General CI_AS (sort id 52, code page 1252): Mono's client knows no UTF-8 collation.</summary>
        public static readonly byte[] Coll = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        public static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public static TType NVarMax { get { return new TType(0xE7, 0xFFFF); } }

        bool UShort { get { return Tds == 0xA5 || Tds == 0xA7 || Tds == 0xAD || Tds == 0xAF || Tds == 0xE7 || Tds == 0xEF; } }
        bool Long { get { return Tds == 0x22 || Tds == 0x23 || Tds == 0x63; } }
        bool Chars { get { return Tds == 0xA7 || Tds == 0xAF || Tds == 0xE7 || Tds == 0xEF || Tds == 0x23 || Tds == 0x63; } }
        bool Wide { get { return Tds == 0xE7 || Tds == 0xEF || Tds == 0x63; } }
        bool Dec { get { return Tds == 0x6A || Tds == 0x6C; } }
        bool Plp { get { return UShort && Len == 0xFFFF; } }
        // INTN, BITN, FLTN, MONEYN, DATETIMN, GUID, DECIMALN, NUMERICN: a 1-byte length
        bool ByteLen { get { return Tds == 0x26 || Tds == 0x68 || Tds == 0x6D || Tds == 0x6E || Tds == 0x6F || Tds == 0x24 || Dec; } }

        public static TType Read(RequestReader r)
        {
            var t = new TType(r.U8(), 0);
            // Only the long, two-byte and one-byte length forms below are parsed. Any other type,
            // such as SQL Server's DATE, TIME or DATETIME2, ends in the NotSupportedException,
            // whereas SQL Server accepts those types.
            if (t.Long) t.Len = r.I32();
            else if (t.UShort) t.Len = r.U16();
            else if (t.ByteLen) { t.Len = r.U8(); if (t.Dec) { t.Prec = r.U8(); t.Scale = r.U8(); } }
            else throw new NotSupportedException("TDS type 0x" + t.Tds.ToString("X2") + " is not supported by the stand-in");
            // The five collation bytes that a character parameter carries are skipped. ReadValue
            // then decodes the text with code page 1252 or UCS-2, whatever collation the client
            // sent, whereas SQL Server reads such text by the parameter's own collation.
            if (t.Chars) r.Bytes(5);
            return t;
        }

        public void WriteInfo(TokenWriter w)
        {
            w.U8(Tds);
            if (Long) w.U32(Len);
            else if (UShort) w.U16(Len);
            else { w.U8(Len); if (Dec) { w.U8(Prec); w.U8(Scale); } }
            // Every character column is described with the one fixed collation in Coll, whereas
            // SQL Server sends each column's own collation.
            if (Chars) w.Raw(Coll);
        }

        /// <summary>The type of a result column whose values have the CLR type t (as SQLite gives them).</summary>
        public static TType For(Type t, byte scale)
        {
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: return new TType(0x68, 1);
                case TypeCode.Byte: return new TType(0x26, 1);
                case TypeCode.Int16: return new TType(0x26, 2);
                case TypeCode.Int32: return new TType(0x26, 4);
                case TypeCode.Int64: return new TType(0x26, 8);
                case TypeCode.Single: case TypeCode.Double: return new TType(0x6D, 8);
                case TypeCode.Decimal: return new TType(0x6A, 17) { Prec = 38, Scale = scale };
                case TypeCode.DateTime: return new TType(0x6F, 8);
            }
            if (t == typeof(Guid)) return new TType(0x24, 16);
            return t == typeof(byte[]) ? new TType(0xA5, 0xFFFF) : NVarMax;
        }

        public object ReadValue(RequestReader r)
        {
            byte[] b;
            if (Plp)
            {
                if (r.U64() == ulong.MaxValue) return DBNull.Value;
                var ms = new MemoryStream();
                for (int n; (n = r.I32()) != 0; ) ms.Write(r.Bytes(n), 0, n);
                b = ms.ToArray();
            }
            else if (UShort) { int n = r.U16(); b = n == 0xFFFF ? null : r.Bytes(n); }
            else if (Long) { int n = r.I32(); b = n == -1 ? null : r.Bytes(n); }
            else { int n = r.U8(); b = n == 0 ? null : r.Bytes(n); }
            if (b == null) return DBNull.Value;
            switch (Tds)
            {
                case 0x26:
                    if (b.Length == 1) return b[0];
                    if (b.Length == 2) return BitConverter.ToInt16(b, 0);
                    if (b.Length == 4) return BitConverter.ToInt32(b, 0);
                    return BitConverter.ToInt64(b, 0);
                case 0x68: return b[0] != 0;
                case 0x6D: return b.Length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case 0x6E: return (b.Length == 4 ? BitConverter.ToInt32(b, 0) : (long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) / 10000m;
                case 0x6F:
                    return b.Length == 4 ? Epoch.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : Epoch.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                case 0x24: return new Guid(b);
                case 0x6A: case 0x6C:
                    var d = new int[4];
                    Buffer.BlockCopy(b, 1, d, 0, b.Length - 1);
                    return new SqlDecimal(Prec, Scale, b[0] == 1, d).Value;
            }
            return Chars ? (object)(Wide ? Encoding.Unicode : Ansi).GetString(b) : b;
        }

        public void WriteValue(TokenWriter w, object v)
        {
            if (v == null || v is DBNull)
            {
                if (Plp) w.U64(ulong.MaxValue); else if (UShort) w.U16(0xFFFF); else if (Long) w.U32(-1); else w.U8(0);
                return;
            }
            byte[] b;
            switch (Tds)
            {
                case 0x26: b = BitConverter.GetBytes(Convert.ToInt64(v, Inv)); Array.Resize(ref b, Len); break;
                case 0x68: b = new[] { (byte)(Convert.ToBoolean(v, Inv) ? 1 : 0) }; break;
                case 0x6D: b = Len == 4 ? BitConverter.GetBytes(Convert.ToSingle(v, Inv)) : BitConverter.GetBytes(Convert.ToDouble(v, Inv)); break;
                case 0x6E:
                    long m = (long)(Convert.ToDecimal(v, Inv) * 10000);
                    b = Len == 4 ? BitConverter.GetBytes((int)m) : Cat(BitConverter.GetBytes((int)(m >> 32)), BitConverter.GetBytes((int)m));
                    break;
                case 0x6F:
                    var t = Convert.ToDateTime(v, Inv);
                    b = Len == 4 ? Cat(BitConverter.GetBytes((ushort)(t - Epoch).Days), BitConverter.GetBytes((ushort)t.TimeOfDay.TotalMinutes))
                        : Cat(BitConverter.GetBytes((t.Date - Epoch).Days), BitConverter.GetBytes((uint)Math.Round(t.TimeOfDay.Ticks * 3e-5)));
                    break;
                case 0x24: b = (v is Guid ? (Guid)v : v is byte[] ? new Guid((byte[])v) : Guid.Parse(v.ToString())).ToByteArray(); break;
                case 0x6A: case 0x6C:
                    var d = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v, Inv)), Prec, Scale);
                    b = new byte[17];
                    b[0] = (byte)(d.IsPositive ? 1 : 0);
                    Buffer.BlockCopy(d.Data, 0, b, 1, 16);
                    break;
                default: b = v as byte[] ?? (Wide ? Encoding.Unicode : Ansi).GetBytes(Text(v)); break;
            }
            if (Plp)
            {
                w.U64((ulong)b.Length);
                if (b.Length > 0) { w.U32(b.Length); w.Raw(b); }
                w.U32(0);
                return;
            }
            if (UShort && b.Length > Len) Array.Resize(ref b, Len);
            if (UShort) w.U16(b.Length); else if (Long) w.U32(b.Length); else w.U8(b.Length);
            w.Raw(b);
        }

        static byte[] Cat(byte[] a, byte[] b)
        {
            var r = new byte[a.Length + b.Length];
            a.CopyTo(r, 0); b.CopyTo(r, a.Length);
            return r;
        }

        /// <summary>A value as text, the way SQL Server converts it to a string (and to XML).</summary>
        public static string Text(object v)
        {
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv);
            if (v is byte[]) return Convert.ToBase64String((byte[])v);
            if (v is double) return ((double)v).ToString("R", Inv);
            return Convert.ToString(v, Inv);
        }
    }
}

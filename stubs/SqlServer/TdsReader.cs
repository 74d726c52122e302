// Stand-in for SQL Server (see README): reads the parameters of a TDS RPC request into
// Contract Parameters (the types that Mono's SqlClient sends for this project's values).
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    public class TdsReader
    {
        private readonly byte[] m;
        public int Pos;

        public TdsReader(byte[] message) { m = message; }

        public byte U8() { return m[Pos++]; }
        public int U16() { Pos += 2; return BitConverter.ToUInt16(m, Pos - 2); }
        private int I32() { Pos += 4; return BitConverter.ToInt32(m, Pos - 4); }
        private byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(m, Pos, b, 0, n); Pos += n; return b; }
        public string Chars(int n) { Pos += 2 * n; return Encoding.Unicode.GetString(m, Pos - 2 * n, 2 * n); }

        public Parameter Param()
        {
            var p = new Parameter { Name = Chars(U8()) };
            p.IsOutput = (U8() & 1) != 0;
            byte type = U8();
            switch (type)
            {
                case 0x26: // INTN
                    int size = U8();
                    p.Type = size == 1 ? SqlType.TinyInt : size == 2 ? SqlType.SmallInt : size == 4 ? SqlType.Int : SqlType.BigInt;
                    int n = U8();
                    p.Value = n == 0 ? null : n == 1 ? U8() : n == 2 ? (short)U16() : n == 4 ? I32() : (object)BitConverter.ToInt64(Bytes(8), 0);
                    break;
                case 0x68: // BITN
                    p.Type = SqlType.Bit;
                    U8();
                    p.Value = U8() == 0 ? null : (object)(U8() != 0);
                    break;
                case 0x6D: // FLTN
                    p.Type = SqlType.Float;
                    U8();
                    n = U8();
                    p.Value = n == 0 ? null : n == 4 ? (double)BitConverter.ToSingle(Bytes(4), 0) : (object)BitConverter.ToDouble(Bytes(8), 0);
                    break;
                case 0x6F: // DATETIMN
                    p.Type = SqlType.DateTime;
                    U8();
                    n = U8();
                    if (n == 8) p.Value = new DateTime(1900, 1, 1).AddDays(I32()).AddMilliseconds(Math.Round((uint)I32() / 0.3));
                    else if (n == 4) p.Value = new DateTime(1900, 1, 1).AddDays(U16()).AddMinutes(U16());
                    break;
                case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                    U8(); U8();
                    byte scale = U8();
                    n = U8();
                    // Decimal and numeric values are held as a long when the scale is zero and as
                    // a double otherwise, whereas SQL Server keeps them as exact decimals.
                    p.Type = scale == 0 ? SqlType.BigInt : SqlType.Float;
                    if (n == 0) break;
                    bool positive = U8() == 1;
                    var digits = new byte[16];
                    Array.Copy(Bytes(n - 1), digits, n - 1);
                    var value = new decimal(BitConverter.ToInt32(digits, 0), BitConverter.ToInt32(digits, 4), BitConverter.ToInt32(digits, 8), !positive, scale);
                    p.Value = scale == 0 ? (object)(long)value : (double)value;
                    break;
                case 0x24: // uniqueidentifier
                    p.Type = SqlType.NVarChar;
                    U8();
                    p.Value = U8() == 0 ? null : new Guid(Bytes(16)).ToString();
                    break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, VARCHAR, CHAR
                    p.Type = SqlType.NVarChar;
                    bool max = U16() == 0xFFFF;
                    Pos += 5; // collation
                    // Single-byte text is decoded as Latin-1 whatever collation the client sent,
                    // whereas SQL Server uses the code page of that collation.
                    p.Value = Text(max ? Plp() : Var(U16(), 0xFFFF), type >= 0xE7);
                    break;
                case 0x63: case 0x23: // NTEXT, TEXT
                    p.Type = SqlType.NVarChar;
                    Pos += 4 + 5; // max length, collation
                    p.Value = Text(Var(I32(), -1), type == 0x63);
                    break;
                default:
                    throw new SqlError("Parameter " + p.Name + ": TDS type 0x" + type.ToString("X2") + " is not supported");
            }
            return p;
        }

        private byte[] Var(int length, int nullLength) { return length == nullLength ? null : Bytes(length); }

        private static string Text(byte[] b, bool unicode)
        {
            return b == null ? null : unicode ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
        }

        /// <summary>A (max) value in partial-length chunks.</summary>
        private byte[] Plp()
        {
            if (BitConverter.ToUInt64(Bytes(8), 0) == ulong.MaxValue) return null;
            var b = new MemoryStream();
            for (int n; (n = I32()) != 0; ) b.Write(Bytes(n), 0, n);
            return b.ToArray();
        }
    }
}

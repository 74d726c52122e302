// Stand-in for SQL Server (see README): writes the TDS 7.4 reply tokens (PRELOGIN reply,
// LOGINACK, ENVCHANGE, COLMETADATA, ROW, DONE*, RETURNSTATUS, RETURNVALUE, ERROR).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    public class TdsWriter
    {
        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private readonly MemoryStream ms = new MemoryStream();
        private readonly BinaryWriter w;
        public int PacketSize = 4096;

        public TdsWriter() { w = new BinaryWriter(ms); }

        public byte[] ToArray() { return ms.ToArray(); }
        public long Length { get { return ms.Length; } }
        public void Clear(long length = 0) { ms.SetLength(length); }

        private void B(params byte[] b) { w.Write(b); }
        private void Str(string s) { w.Write(Encoding.Unicode.GetBytes(s ?? "")); }
        private void BStr(string s) { w.Write((byte)(s ?? "").Length); Str(s); }

        /// <summary>Version 11.0, encryption not supported, no instance, no MARS.</summary>
        public void PreLoginReply()
        {
            B(0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF);
            B(11, 0, 0, 0, 0, 0, 2, 0, 0);
        }

        public void LoginAck()
        {
            const string program = "Microsoft SQL Server";
            B(0xAD);
            w.Write((ushort)(10 + 2 * program.Length));
            B(1, 0x74, 0, 0, 4); // T-SQL, TDS 7.4
            BStr(program);
            B(11, 0, 0, 0);
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            B(0xE3);
            w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            B(type);
            BStr(newValue);
            BStr(oldValue);
        }

        public void EnvCollation()
        {
            B(0xE3, 8, 0, 7, 5);
            B(Collation);
            B(0);
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            B(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        public void ReturnStatus(int status)
        {
            B(0x79);
            w.Write(status);
        }

        public void Error(Exception e)
        {
            int number = e is SqlError s ? s.Number : 50000;
            string message = e.Message.Length > 4000 ? e.Message.Substring(0, 4000) : e.Message;
            Console.Error.WriteLine(e is SqlError ? "error " + number + ": " + message : e.ToString());
            B(0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * "localhost".Length + 1 + 4));
            w.Write(number);
            B(1, 16); // state, class: an error the client throws as SqlException
            w.Write((ushort)message.Length);
            Str(message);
            BStr("localhost");
            BStr("");
            w.Write(1);
        }

        /// <summary>Each statement's result set or row count, with DONE_MORE | DONE_COUNT.</summary>
        public void Results(List<StatementResult> results, byte doneToken)
        {
            foreach (StatementResult r in results ?? new List<StatementResult>())
            {
                if (r.Columns != null && r.Columns.Count > 0)
                {
                    var rows = r.Rows ?? new List<object[]>();
                    bool[] plp = r.Columns.Select((c, i) => c.Type == SqlType.NVarChar && rows.Any(row => IsLong(row[i]))).ToArray();
                    B(0x81);
                    w.Write((ushort)r.Columns.Count);
                    for (int i = 0; i < r.Columns.Count; i++)
                    {
                        w.Write(0u);          // user type
                        // Every column is flagged nullable and described in a nullable type form,
                        // whereas SQL Server reports each column's own nullability and type.
                        w.Write((ushort)1);   // nullable
                        TypeInfo(r.Columns[i].Type, plp[i]);
                        BStr(r.Columns[i].Name);
                    }
                    foreach (object[] row in rows)
                    {
                        B(0xD1);
                        for (int i = 0; i < r.Columns.Count; i++) Value(r.Columns[i].Type, row[i], plp[i]);
                    }
                    Done(doneToken, 0x11, 0xC1, rows.Count);
                }
                else if (r.RowCount >= 0) Done(doneToken, 0x11, 0xC3, r.RowCount);
            }
        }

        public void ReturnValue(int ordinal, Parameter p)
        {
            bool plp = p.Type == SqlType.NVarChar && IsLong(p.Value);
            B(0xAC);
            w.Write((ushort)ordinal);
            BStr(p.Name);
            B(1);                 // output parameter
            w.Write(0u);          // user type
            w.Write((ushort)1);   // nullable
            TypeInfo(p.Type, plp);
            Value(p.Type, p.Value, plp);
        }

        private static bool IsLong(object v) { return v is string s && s.Length > 4000; }

        private static int Size(SqlType t)
        {
            return t == SqlType.Bit || t == SqlType.TinyInt ? 1 : t == SqlType.SmallInt ? 2 : t == SqlType.Int ? 4 : 8;
        }

        /// <summary>The nullable forms: BITN, INTN, FLTN, DATETIMN, NVARCHAR(4000) or NVARCHAR(MAX).</summary>
        private void TypeInfo(SqlType t, bool plp)
        {
            if (t == SqlType.NVarChar)
            {
                B(0xE7);
                // Text columns are described as NVARCHAR(4000), or as NVARCHAR(MAX) when some
                // value is longer than 4000 characters, rather than with the column's declared
                // type and length as SQL Server does.
                w.Write((ushort)(plp ? 0xFFFF : 8000));
                B(Collation);
                return;
            }
            B(t == SqlType.Bit ? (byte)0x68 : t == SqlType.Float ? (byte)0x6D : t == SqlType.DateTime ? (byte)0x6F : (byte)0x26, (byte)Size(t));
        }

        private void Value(SqlType t, object v, bool plp)
        {
            if (v == null || v is DBNull)
            {
                if (t != SqlType.NVarChar) B(0);
                else if (plp) w.Write(ulong.MaxValue);
                else w.Write((ushort)0xFFFF);
                return;
            }
            if (t == SqlType.NVarChar)
            {
                byte[] text = Encoding.Unicode.GetBytes(v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(v, Invariant));
                if (!plp) w.Write((ushort)text.Length);
                else
                {
                    w.Write((ulong)text.Length);
                    if (text.Length > 0) w.Write(text.Length);
                }
                w.Write(text);
                if (plp) w.Write(0);
                return;
            }
            B((byte)Size(t));
            switch (t)
            {
                case SqlType.Bit: B(Convert.ToBoolean(v, Invariant) ? (byte)1 : (byte)0); break;
                case SqlType.TinyInt: B(Convert.ToByte(v, Invariant)); break;
                case SqlType.SmallInt: w.Write(Convert.ToInt16(v, Invariant)); break;
                case SqlType.Int: w.Write(Convert.ToInt32(v, Invariant)); break;
                case SqlType.BigInt: w.Write(Convert.ToInt64(v, Invariant)); break;
                case SqlType.Float: w.Write(Convert.ToDouble(v, Invariant)); break;
                default:
                    DateTime date = v is DateTime x ? x : DateTime.Parse(Convert.ToString(v, Invariant), Invariant);
                    int days = (date.Date - new DateTime(1900, 1, 1)).Days;
                    long ticks = (long)Math.Round(date.TimeOfDay.Ticks * 3 / 100000.0); // 1/300 s
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    w.Write(days);
                    w.Write((int)ticks);
                    break;
            }
        }
    }
}

// Stand-in for SQL Server (see README): one client connection speaking TDS 7.4 the way Mono's
// System.Data.SqlClient does (PRELOGIN without TLS, LOGIN7, SQL batches, RPC calls, attention);
// the requests go to an engine session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public class TdsConnection
    {
        private const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly Engine engine;
        private readonly int spid;
        private ISession session;
        private int packetSize = 4096;
        private byte packetId;

        public TdsConnection(TcpClient client, Engine engine, int spid)
        {
            this.client = client;
            this.engine = engine;
            this.spid = spid;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte[] message = ReadMessage(out byte type, out byte status);
                    if (message == null) return;
                    if ((status & 0x18) != 0 && session != null) NewSession(); // reset connection (pooled reuse)
                    var w = new TdsWriter();
                    switch (type)
                    {
                        case 0x12: w.PreLoginReply(); break;
                        case 0x10: Login(message, w); break;
                        case 0x01: Batch(message, w); break;
                        case 0x03: Rpc(message, w); break;
                        case 0x06: w.Done(DoneToken, 0x20, 0, 0); break; // attention: the work is already done
                        default: w.Error(new SqlError("TDS message type " + type + " is not supported")); w.Done(DoneToken, 2, 0, 0); break;
                    }
                    Send(w.ToArray());
                    if (type == 0x10) packetSize = w.PacketSize;
                }
            }
            catch (IOException) { } // the client has gone
            catch (Exception e) { Console.Error.WriteLine("connection " + spid + " closed: " + e); }
            finally
            {
                (session as IDisposable)?.Dispose();
                client.Dispose();
            }
        }

        private void NewSession()
        {
            (session as IDisposable)?.Dispose();
            session = engine.OpenSession();
        }

        /// <summary>One message, put together from its packets up to the one with the EOM bit.
        /// An attention packet ends whatever came before it. Null when the client has gone.</summary>
        private byte[] ReadMessage(out byte type, out byte status)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            type = status = 0;
            bool first = true;
            do
            {
                if (!ReadFull(header)) return null;
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFull(data)) return null;
                if (header[0] == 0x06) { type = 0x06; return data; }
                if (first) { type = header[0]; status = header[1]; first = false; }
                body.Write(data, 0, data.Length);
            } while ((header[1] & 1) == 0);
            return body.ToArray();
        }

        private bool ReadFull(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            return true;
        }

        /// <summary>Sends a reply as tabular-result packets of the negotiated size.</summary>
        private void Send(byte[] data)
        {
            int chunk = packetSize - 8, offset = 0;
            var output = new MemoryStream();
            do
            {
                int n = Math.Min(chunk, data.Length - offset);
                bool last = offset + n == data.Length;
                output.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8),
                    (byte)(spid >> 8), (byte)spid, ++packetId, 0 }, 0, 8);
                output.Write(data, offset, n);
                offset += n;
            } while (offset < data.Length);
            output.WriteTo(stream);
        }

        /// <summary>LOGIN7: any login is accepted; the database name and packet size are taken.</summary>
        private void Login(byte[] m, TdsWriter w)
        {
            int size = BitConverter.ToInt32(m, 8);
            w.PacketSize = size == 0 ? 4096 : Math.Clamp(size, 512, 32767);
            string database = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), 2 * BitConverter.ToUInt16(m, 70));
            NewSession();
            // Any database name is reported back as the current database without a check, whereas
            // SQL Server fails the login when that database does not exist.
            w.EnvChange(1, database.Length == 0 ? "master" : database, "master");
            w.EnvCollation();
            w.LoginAck();
            w.EnvChange(4, w.PacketSize.ToString(), "4096");
            w.Done(DoneToken, 0, 0, 0);
        }

        private void Batch(byte[] m, TdsWriter w)
        {
            int headers = BitConverter.ToInt32(m, 0);
            string sql = Encoding.Unicode.GetString(m, headers, m.Length - headers);
            try
            {
                w.Results(session.ExecuteBatch(sql, new List<Parameter>()), DoneToken);
                w.Done(DoneToken, 0, 0, 0);
            }
            catch (Exception e)
            {
                // On a failure the client gets only the error and none of the results of
                // statements that ran before it, whereas SQL Server sends those results ahead of
                // the error.
                w.Clear();
                w.Error(e);
                w.Done(DoneToken, 2, 0, 0);
            }
        }

        /// <summary>One or more RPC calls: a stored procedure by name or sp_executesql.</summary>
        private void Rpc(byte[] m, TdsWriter w)
        {
            var r = new TdsReader(m) { Pos = BitConverter.ToInt32(m, 0) };
            while (r.Pos < m.Length)
            {
                int nameLength = r.U16();
                // Of the well-known procedure ids only 10 is given a name (sp_executesql); every
                // other id, such as those of sp_prepare or sp_execute, which SQL Server runs, goes
                // on under a placeholder name.
                string name = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "(procedure id)") : r.Chars(nameLength);
                r.U16(); // option flags
                var parameters = new List<Parameter>();
                Exception failure = null;
                try
                {
                    while (r.Pos < m.Length && m[r.Pos] != 0xFF && m[r.Pos] != 0x80) parameters.Add(r.Param());
                }
                catch (Exception e) { failure = e; r.Pos = m.Length; }
                if (r.Pos < m.Length) r.Pos++; // batch separator
                long mark = w.Length;
                try
                {
                    if (failure != null) throw failure;
                    Call(name.Split('.').Last().Trim('[', ']'), parameters, w);
                }
                catch (Exception e)
                {
                    w.Clear(mark);
                    w.Error(e);
                    w.Done(DoneProcToken, 2, 0, 0);
                }
            }
        }

        private void Call(string name, List<Parameter> parameters, TdsWriter w)
        {
            int returnStatus = 0;
            List<StatementResult> results;
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var args = parameters.Skip(2).ToList();
                var declared = Regex.Matches(parameters.Count > 1 ? parameters[1].Value as string ?? "" : "", @"@\w+");
                for (int i = 0; i < args.Count && i < declared.Count; i++)
                    if (string.IsNullOrEmpty(args[i].Name)) args[i].Name = declared[i].Value;
                results = session.ExecuteBatch(parameters[0].Value as string ?? "", args);
            }
            else if (name.Equals("sp_reset_connection", StringComparison.OrdinalIgnoreCase))
            {
                NewSession();
                results = new List<StatementResult>();
            }
            else results = session.ExecuteProcedure(name, parameters, out returnStatus);
            w.Results(results, DoneInProcToken);
            w.ReturnStatus(returnStatus);
            for (int i = 0; i < parameters.Count; i++)
                if (parameters[i].IsOutput) w.ReturnValue(i, parameters[i]);
            w.Done(DoneProcToken, 0, 0, 0);
        }
    }
}

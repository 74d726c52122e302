// Stand-in for SQL Server (see README): the program start. It opens the engine on the SQLite
// file and serves TDS connections on 127.0.0.1, one thread per connection.
//   dotnet run --project stubs/SqlServer [-- --port 1433 --db pelvoria.db --schema Database/PELVORIA.sql --load FILE]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 1433;
            string db = "pelvoria.db", schema = null;
            var loads = new System.Collections.Generic.List<string>();
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--port" && value != null) port = int.Parse(value);
                else if (args[i] == "--db" && value != null) db = value;
                else if (args[i] == "--schema" && value != null) schema = value;
                else if (args[i] == "--load" && value != null) loads.Add(value);
                else { Console.Error.WriteLine("usage: SqlServer [--port N] [--db PATH] [--schema PATH] [--load FILE]..."); return 2; }
            }
            schema ??= FindSchema(Directory.GetCurrentDirectory()) ?? FindSchema(AppContext.BaseDirectory);
            if (schema == null || !File.Exists(schema))
            {
                Console.Error.WriteLine("Database/PELVORIA.sql not found; give --schema PATH");
                return 1;
            }
            db = Path.GetFullPath(db);
            var engine = new Engine(db, Path.GetFullPath(schema));
            foreach (string file in loads) engine.RunFile(file);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + " (data " + db + ")");
            // Session ids handed to connections count up from 51 and are never reused, whereas SQL
            // Server reuses the ids of closed sessions.
            int spid = 50;
            while (true)
            {
                var connection = new TdsConnection(listener.AcceptTcpClient(), engine, Interlocked.Increment(ref spid));
                new Thread(connection.Run) { IsBackground = true }.Start();
            }
        }

        /// <summary>Database/PELVORIA.sql in the folder or the nearest one above it.</summary>
        private static string FindSchema(string folder)
        {
            for (var dir = new DirectoryInfo(folder); dir != null; dir = dir.Parent)
            {
                string file = Path.Combine(dir.FullName, "Database", "PELVORIA.sql");
                if (File.Exists(file)) return file;
            }
            return null;
        }
    }
}

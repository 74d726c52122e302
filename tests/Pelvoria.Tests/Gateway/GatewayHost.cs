// Test helper: runs the PELVORIA gateway (PelvoriaGateway.Instance.Start/Stop, the classes the
// program runs, with the BACnet and profile stand-ins) in an AppDomain of its own, so each test
// has fresh singletons, its own settings file (gateway.xml beside gateway.config in a temp folder)
// and log4net into memory. It plays the BACnet client over the stand-in's UDP text protocol and
// reads and writes rows through the SQL Server stand-in (PELVORIA_CONNECTION or App.config).
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using PelvoriaBACnetServerClasses;

namespace Pelvoria.Tests.Gateway
{
    public sealed class GatewayHost : IDisposable
    {
        /// <summary>The UDP port of the latest host: a free one, so test runs side by side don't meet.</summary>
        public static int Port { get; private set; }
        public static readonly string Connection = Environment.GetEnvironmentVariable("PELVORIA_CONNECTION") ?? ConfigurationManager.ConnectionStrings["PELVORIA"].ConnectionString;
        public readonly string Settings;
        private readonly string folder;
        private readonly AppDomain domain;
        private readonly Remote remote;

        /// <summary>settings: entry, value pairs of the "PELVORIA Gateway" section, after the defaults.</summary>
        public GatewayHost(params string[] settings)
        {
            folder = Path.Combine(Path.GetTempPath(), "pelvoria-gateway-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) Port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            string config = Path.Combine(folder, "gateway.config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"BACnet UDP Port\" value=\"" + Port + "\" /></appSettings></configuration>");
            string[] all = new[] { "Database Connection String", Connection, "Database Poll Interval", "200" }.Concat(settings).ToArray();
            Settings = Path.Combine(folder, "gateway.xml");
            File.WriteAllText(Settings, "<profile><section name=\"PELVORIA Gateway\">" + string.Concat(Enumerable.Range(0, all.Length / 2)
                .Select(i => "<entry name=\"" + all[2 * i] + "\">" + System.Security.SecurityElement.Escape(all[2 * i + 1]) + "</entry>")) + "</section></profile>");
            domain = AppDomain.CreateDomain(folder, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            remote = (Remote)domain.CreateInstanceAndUnwrap(typeof(Remote).Assembly.FullName, typeof(Remote).FullName);
        }

        public void Start() { remote.Start(); }
        public int Stop() { return remote.Stop(); }
        public string[] Log() { return remote.Log(); }
        public string ObjectsFile { get { return remote.ObjectsFile(); } }

        /// <summary>Starts and waits until the driver answers for this device.</summary>
        public void StartAndWait(int device)
        {
            Start();
            Wait(() => !Regex.IsMatch(Bac("read " + device + " device " + device + " object-name"), "^(error|$)"), "device " + device + " served");
        }

        public void Dispose()
        {
            remote.Stop();
            AppDomain.Unload(domain);
            Directory.Delete(folder, true);
        }

        /// <summary>Sends one text line to the BACnet stand-in and returns its answer ("" when none).</summary>
        public static string Bac(string line)
        {
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                udp.Client.ReceiveTimeout = 3000;
                byte[] data = Encoding.UTF8.GetBytes(line);
                udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, Port));
                IPEndPoint from = null;
                try { return Encoding.UTF8.GetString(udp.Receive(ref from)).Trim(); }
                catch (SocketException) { return ""; }
            }
        }

        public static void Wait(Func<bool> done, string what, int ms = 15000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !done(); Thread.Sleep(100))
                if (DateTime.Now > end) throw new TimeoutException("waited for " + what);
        }

        /// <summary>Runs SQL with @p0, @p1, ... and returns the first value of the first row (or null).</summary>
        public static object Sql(string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(Connection))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                connection.Open();
                object value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        public static void Node(int id, int? bacnetId, bool deadband)
        {
            Sql("INSERT INTO PELVORIA_Nodes (ID, NetworkID, NodeName, Model, Location, Rev, BACnetObjectID, DefectiveNodeFlag, IsDeadband) VALUES (@p0, 1, @p1, 'WT-100', 'Test wing', '2.1', @p2, 0, @p3)",
                id, "Node" + id, bacnetId, deadband);
        }

        /// <summary>A reading of the node, minutesAgo old (both time and status given).</summary>
        public static void Reading(int node, int setTemp, double ambient, int? span, double pressure, double battery, bool overrideFlag, string flags, int occState, int statusId, int minutesAgo)
        {
            Sql("INSERT INTO PELVORIA_FwdChannelData (NetworkID, OrginatorID, SetTemp, AmbientTemp, DeadbandSpan, Pressure, BatteryStatus, OverrideFlag, ManualSetpointFlag, BACnetStatusFlag, OccState, ProcessStatusID, StatusID, CreatedTime) "
                + "VALUES (1, @p0, @p1, @p2, @p3, @p4, @p5, @p6, 0, @p7, @p8, 2410, @p9, @p10)",
                node, setTemp, ambient, span, pressure, battery, overrideFlag, flags, occState, statusId, DateTime.Now.AddMinutes(-minutesAgo));
        }

        /// <summary>Removes the rows of test nodes 9100-9199 and what hangs off them.</summary>
        public static void Clean()
        {
            Sql("DELETE FROM PELVORIA_FwdChannelData WHERE OrginatorID BETWEEN 9100 AND 9199");
            Sql("DELETE FROM PELVORIA_NodeCurrentSetPoint WHERE NodeID BETWEEN 9100 AND 9199");
            Sql("DELETE FROM PELVORIA_Nodes WHERE ID BETWEEN 9100 AND 9199");
            Sql("UPDATE PELVORIA_sysConfig SET ConfigValue = '0' WHERE ConfigName = 'BACnetRestartFlag'");
        }
    }

    /// <summary>The gateway's side of GatewayHost, inside the gateway's AppDomain.</summary>
    public class Remote : MarshalByRefObject
    {
        private readonly MemoryAppender memory = new MemoryAppender();

        public Remote() { BasicConfigurator.Configure(memory); }
        public void Start() { PelvoriaGateway.Instance.Start(); }
        public int Stop() { return PelvoriaGateway.Instance.Stop(); }
        public string[] Log() { return memory.GetEvents().Select(e => e.Level + " " + e.LoggerName + " " + e.RenderedMessage).ToArray(); }
        public string ObjectsFile() { return Path.GetDirectoryName(typeof(PelvoriaGateway).Assembly.Location) + "\\bacnet_objects.dat"; }
    }
}

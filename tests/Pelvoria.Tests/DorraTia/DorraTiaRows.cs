// Test helper: the rows DorraTia's tests need, written through SqlClient with parameters on the
// connection PELVORIA of App.config: one hub, one hybrid group of a deadband node (two hops, two
// routes), a plain node (one hop, reading without setpoint, unoccupied) and a node without routing.
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Pelvoria.Tests.DorraTia
{
    /// <summary>
    /// Each helper opens and disposes its own connection from the PELVORIA connection string, so
    /// calls share no state beyond the database rows.
    /// </summary>
    internal static class DorraTiaRows
    {
        /// <summary>
        /// Keys that Reset writes with: the hub is every node's NetworkID, and the group holds all
        /// three nodes.
        /// </summary>
        public const int Hub = 7, Group = 1, DeadbandNode = 4097, PlainNode = 4098, UnroutedNode = 4099;
        private static readonly string Connection = ConfigurationManager.ConnectionStrings["PELVORIA"].ConnectionString;

        /// <summary>Empties the tables the tests use and writes the hub, the group and its nodes.</summary>
        public static void Reset()
        {
            // Clears these tables first, so only the rows written below remain in them.
            foreach (string table in new[] { "BwdChannelData", "FwdChannelData", "FwdChannelDataHistory", "FwdChannelRawData",
                "NodeCurrentSetPoint", "NodeGroupDetails", "NodeGroupSetPoint", "Nodes", "Hub", "TimeSync", "ProfileQueue" })
                Execute("DELETE FROM PELVORIA_" + table);
            // Only the sysConfig entries whose names end in Version are removed; other
            // configuration rows stay.
            Execute("DELETE FROM PELVORIA_sysConfig WHERE ConfigName LIKE '%Version'");
            Execute("INSERT INTO PELVORIA_Hub (ID, HubName) VALUES (@p0, 'Test hub')", Hub);
            Execute("INSERT INTO PELVORIA_NodeGroupSetPoint (NodeGroupID, NodeGroupName, IsToDEnabled) VALUES (@p0, 'Hybrid', 1)", Group);
            // Deadband node: hop count 2 with two comma-separated routing entries, setpoint 70 and
            // OccState 1. Plain node: one entry, no setpoint and OccState 0.
            Node(DeadbandNode, true, 2, "00650066,00670068", 70, 1);
            Node(PlainNode, false, 1, "0065", null, 0);
            // A null routing makes Node skip the FwdChannelData insert, so this node has no
            // reading at all.
            Node(UnroutedNode, false, 0, null, null, null);
        }

        /// <summary>
        /// setTemp and occState are objects so that a null can pass through and be stored as SQL
        /// NULL. Every reading is written with ProcessStatusID 2410.
        /// </summary>
        private static void Node(int id, bool deadband, int hops, string routing, object setTemp, object occState)
        {
            Execute("INSERT INTO PELVORIA_Nodes (ID, NetworkID, NodeName, IsDeadband) VALUES (@p0, @p1, @p2, @p3)", id, Hub, "Node " + id, deadband);
            Execute("INSERT INTO PELVORIA_NodeGroupDetails (NodeGroupID, NodeID) VALUES (@p0, @p1)", Group, id);
            if (routing != null)
                Execute("INSERT INTO PELVORIA_FwdChannelData (NetworkID, OrginatorID, HopCount, RoutingInfo, SetTemp, OccState, ProcessStatusID) "
                    + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 2410)", Hub, id, hops, routing, setTemp, occState);
        }

        public static int Execute(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(Connection))
            using (var command = Command(sql, connection, values))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static DataTable Query(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(Connection))
            using (var command = Command(sql, connection, values))
            {
                var table = new DataTable();
                // Fill opens and closes the connection itself, which is why Query has no Open
                // call.
                new SqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        /// <summary>The queued commands, oldest first.</summary>
        public static DataRowCollection Queued()
        {
            // Sorted ascending on BCDMasterKey; an empty table yields an empty collection.
            return Query("SELECT * FROM PELVORIA_BwdChannelData ORDER BY BCDMasterKey").Rows;
        }

        private static SqlCommand Command(string sql, SqlConnection connection, object[] values)
        {
            var command = new SqlCommand(sql, connection);
            // A C# null is sent as DBNull.Value so the column receives SQL NULL; AddWithValue
            // infers each parameter's type from its value.
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? System.DBNull.Value);
            return command;
        }
    }
}

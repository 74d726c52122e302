// DorraTia example: does the BCD service's part and no more. It queues commands through
// BCDCommandBuilder, reads the hub queue through DBComponent, marks the first command sent and
// acknowledges it, printing each result. Usage: mono DorraTiaExample.exe [nodeID] [nodeGroupID]
using System;
using System.Data;
using System.Linq;
using DorraTia;

namespace DorraTiaExample
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            int nodeID = args.Length > 0 ? int.Parse(args[0]) : 102;
            int groupID = args.Length > 1 ? int.Parse(args[1]) : 3;
            var builder = new BCDCommandBuilder { CreatedBy = "DorraTia example" };

            Show("ChangeSetPoint node " + nodeID + " to 74", builder.ChangeSetPoint(nodeID, 0, 74, 0), builder);
            Show("ChangeSetPoint group " + groupID + " to 70, span 4", builder.ChangeSetPoint(0, groupID, 70, 4), builder);
            Show("ChangeKeypadLock node " + nodeID + " on", builder.ChangeKeypadLock(nodeID, 0, true), builder);
            Show("ChangeOffsetTemp node " + nodeID + " -5", builder.ChangeOffsetTemp(nodeID, 0, -5), builder);
            // The time sync carries the time BCD-coded, as the hub reads it: 14:37:05 is 0x05, 0x37, 0x14 | 0x80.
            BwdChannelData timeSync = builder.GetNodeInfo(nodeID);
            DateTime now = DateTime.Now;
            short[] time = new[] { "ss", "mm", "HH", "dd", "MM" }.Select(f => Convert.ToInt16(now.ToString(f), 16)).ToArray();
            timeSync.Param1 = time[0]; timeSync.Param2 = time[1]; timeSync.Param3 = (short)(time[2] | 0x80);
            timeSync.Param4 = time[3]; timeSync.Param5 = time[4]; timeSync.Param6 = short.Parse(now.ToString("yy"));
            Show("UpdateTimeSync node " + nodeID, builder.UpdateTimeSync(timeSync, false), builder);

            var db = new DBComponent();
            DataTable queue = db.GetBwdChannelData().Tables[0];
            Console.WriteLine("Hub queue: " + queue.Rows.Count + " command(s)");
            foreach (DataRow row in queue.Rows)
                Console.WriteLine("  key {0} node {1} command {2} params {3} {4} {5} priority {6} route {7}", row["BCDMasterKey"], row["NodeID"],
                    row["Command"], row["Param1"], row["Param2"], row["Param3"], row["Priority"], row["RoutingInfo"]);
            if (queue.Rows.Count == 0) return;
            int key = Convert.ToInt32(queue.Rows[0]["BCDMasterKey"]);
            Console.WriteLine("UpdateBwdChannelData (sent) key " + key + ": " + db.UpdateBwdChannelData(key));
            Console.WriteLine("UpdateBCDACKStatus (ACK from hub): " + db.UpdateBCDACKStatus(1, 1, 0));
        }

        private static void Show(string what, bool result, BCDCommandBuilder builder)
        {
            Console.WriteLine(what + ": " + result + (result ? ", BCD ID " + builder.BCDId : ", " + builder.ErrorMessage));
        }
    }
}

// BCDCommandBuilder as the BCD service calls it (setpoints, limits, keypad lock, offset, occupancy,
// time sync, routing lookup), reading back the commands it queues in PELVORIA_BwdChannelData.
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using DorraTia;
using Xunit;
using static Pelvoria.Tests.DorraTia.DorraTiaRows;

namespace Pelvoria.Tests.DorraTia
{
    public class BCDCommandBuilderTests
    {
        /// <summary>
        /// CreatedBy is set to "test" so that SetPointForNodeQueuesPreparedValuesWithItsRoute can
        /// check it comes back in the queued row's CreatedBy column.
        /// </summary>
        private readonly BCDCommandBuilder builder = new BCDCommandBuilder { CreatedBy = "test" };

        /// <summary>
        /// xUnit builds a new instance of the class for every test, so Reset runs before each one.
        /// With a single shared database, every test starts from the same seeded rows.
        /// </summary>
        public BCDCommandBuilderTests() { Reset(); }

        /// <summary>
        /// Turns the named columns of a row into ints in the given order, so a whole queued command
        /// can be compared with one int array.
        /// </summary>
        private static int[] Values(DataRow row, params string[] columns)
        {
            return columns.Select(c => Convert.ToInt32(row[c])).ToArray();
        }

        /// <summary>
        /// Single throws if the node has no queued row or more than one. Tests that queue twice for
        /// the same node therefore call Reset in between.
        /// </summary>
        private static DataRow For(int node)
        {
            return Queued().Cast<DataRow>().Single(r => Convert.ToInt32(r["NodeID"]) == node);
        }

        [Fact]
        public void SetPointForNodeQueuesPreparedValuesWithItsRoute()
        {
            Assert.True(builder.ChangeSetPoint(PlainNode, 0, 74, 3));
            DataRow row = Queued().Cast<DataRow>().Single();
            // HopCntAndMsgType packs the hop count above bit 5 plus message type 10: (1 << 5) + 10
            // = 42 for one hop. Param2 is 96 + 3 = 99, so a single-node call adds the given span.
            // Priority comes out as 1 and StatusID as 1000, the queued state.
            Assert.Equal(new[] { PlainNode, Hub, (1 << 5) + 10, 1, 74, 99, 0, 1, 1000 },
                Values(row, "NodeID", "NetworkID", "HopCntAndMsgType", "Command", "Param1", "Param2", "Param3", "Priority", "StatusID"));
            Assert.Equal("0065", row["RoutingInfo"]);
            Assert.Equal("test", row["CreatedBy"]);
            Assert.Equal(Convert.ToInt32(row["BCDMasterKey"]), builder.BCDId);
        }

        [Fact]
        public void SetPointForGroupSendsSpanToDeadbandMembersOnlyAndSkipsNodeWithoutRouting()
        {
            // Group members differ. DeadbandNode gets 96 + 4, while PlainNode keeps 96 despite the
            // span of 4. The unrouted member is skipped, but the call still returns true and
            // leaves its message in ErrorMessage.
            Assert.True(builder.ChangeSetPoint(0, Group, 70, 4));
            Assert.Equal(2, Queued().Count);
            Assert.Equal(new[] { 70, 96 + 4 }, Values(For(DeadbandNode), "Param1", "Param2"));
            Assert.Equal(new[] { 70, 96 }, Values(For(PlainNode), "Param1", "Param2"));
            Assert.Equal("No Routing Information for Node 1003", builder.ErrorMessage);
        }

        [Fact]
        public void DeltaSetPointAddsToStoredSetTempOr72()
        {
            // In delta mode the value is an offset from the stored SetTemp: DeadbandNode 70 + 3 =
            // 73. PlainNode has no stored value and falls back to 72, giving 75.
            builder.DeltaSetpointFlag = true;
            Assert.True(builder.ChangeSetPoint(0, Group, 3, 0));
            Assert.Equal(70 + 3, Values(For(DeadbandNode), "Param1")[0]);
            Assert.Equal(72 + 3, Values(For(PlainNode), "Param1")[0]);
        }

        [Fact]
        public void SetPointIsClampedTo55To85()
        {
            // 90 is clamped down to 85 and 50 up to 55. Both calls still succeed.
            Assert.True(builder.ChangeSetPoint(PlainNode, 0, 90, 0));
            Assert.True(builder.ChangeSetPoint(PlainNode, 0, 50, 0));
            Assert.Equal(new[] { 85, 55 }, Queued().Cast<DataRow>().Select(r => Convert.ToInt32(r["Param1"])));
        }

        [Fact]
        public void NodeWithoutRoutingIsNotQueuedAndLogged()
        {
            var log = new log4net.Appender.MemoryAppender();
            // The MemoryAppender is attached to the log4net repository of the assembly holding
            // LogUtility, so the builder's log line can be read back.
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(CYSYS.CommonComponent.LogUtility).Assembly), log);
            Assert.False(builder.ChangeSetPoint(UnroutedNode, 0, 70, 0));
            Assert.Equal("No Routing Information for Node 1003", builder.ErrorMessage);
            Assert.Contains(log.GetEvents(), e => e.RenderedMessage == "BCD Service : No Routing Information for Node 1003");
            Assert.Empty(Queued());
        }

        [Fact]
        public void SetPointLimitsForNodeAndHybridValuesForDeadbandGroupMembers()
        {
            Assert.True(builder.ChangeSetPointLimit(PlainNode, 0, 60, 80));
            Assert.Equal(new[] { 9, 60, 80 }, Values(For(PlainNode), "Command", "Param1", "Param2"));
            Reset();
            // The six-argument overload sends its last two values to deadband members and the
            // limits to plain members.
            Assert.True(new BCDCommandBuilder().ChangeSetPointLimit(0, Group, 62, 78, 2, 3));
            Assert.Equal(new[] { 9, 2, 3 }, Values(For(DeadbandNode), "Command", "Param1", "Param2"));
            Assert.Equal(new[] { 9, 62, 78 }, Values(For(PlainNode), "Command", "Param1", "Param2"));
            Reset();
            // The four-argument overload sends the same limits to deadband and plain members
            // alike.
            Assert.True(builder.ChangeSetPointLimit(0, Group, 60, 80));
            Assert.Equal(new[] { 60, 80 }, Values(For(DeadbandNode), "Param1", "Param2"));
            Assert.Equal(new[] { 60, 80 }, Values(For(PlainNode), "Param1", "Param2"));
        }

        [Fact]
        public void KeypadLockQueuesCommand8()
        {
            Assert.True(builder.ChangeKeypadLock(PlainNode, 0, true));
            Assert.Equal(new[] { 8, 1 }, Values(For(PlainNode), "Command", "Param1"));
        }

        [Fact]
        public void NegativeOffsetIsSentWithSignBit()
        {
            Assert.True(builder.ChangeOffsetTemp(PlainNode, 0, -5));
            // A negative offset is sent as sign bit 0x80 plus the magnitude: -5 becomes 0x85
            // (133).
            Assert.Equal(new[] { 10, 0x85 }, Values(For(PlainNode), "Command", "Param1"));
        }

        [Fact]
        public void OccStateForNodeQueuesOccupancySetPoint()
        {
            Assert.True(builder.ChangeOccState(PlainNode, 0));
            Assert.Equal(new[] { 1, 72, 63, 64 }, Values(For(PlainNode), "Command", "Param1", "Param2", "Param3"));
        }

        [Fact]
        public void OccStateForGroupSkipsMembersWithOccState0()
        {
            Assert.True(builder.ChangeOccState(0, Group));
            // Only DeadbandNode gets a row. PlainNode, with occupancy state 0, is skipped.
            Assert.Equal(DeadbandNode, Convert.ToInt32(Queued().Cast<DataRow>().Single()["NodeID"]));
        }

        [Fact]
        public void TimeSyncIsQueuedAtPriority5AndNoted()
        {
            var db = new DBComponent();
            // The first check returns true. After UpdateTimeSync the same check returns false,
            // showing the sync was recorded.
            Assert.True(db.CheckAndUpdateTimeSyncConfig(0));
            Assert.True(builder.UpdateTimeSync(builder.GetNodeInfo(DeadbandNode), false));
            // HopCntAndMsgType is 10 here, which means zero hop bits. GetNodeInfo reports two hops
            // for this node.
            Assert.Equal(new[] { 6, 5, 10 }, Values(For(DeadbandNode), "Command", "Priority", "HopCntAndMsgType"));
            Assert.False(db.CheckAndUpdateTimeSyncConfig(0));
            // CreateTimeSyncPacket is private, so it is reached by reflection. Its row is the
            // second in the queue, and Param7 carries today's day of week.
            typeof(BCDCommandBuilder).GetMethod("CreateTimeSyncPacket", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(builder, null);
            Assert.Equal(new[] { 6, (int)DateTime.Now.DayOfWeek }, Values(Queued()[1], "Command", "Param7"));
        }

        [Fact]
        public void TimeSyncThatTheDatabaseRefusesReportsFalse()
        {
            // A unique index on NodeID makes any second command for the same node fail to insert.
            // The finally block drops it again so later tests on the shared database are not
            // affected.
            Execute("CREATE UNIQUE INDEX IX_TestOneCommandPerNode ON PELVORIA_BwdChannelData (NodeID)");
            try
            {
                Assert.True(builder.ChangeKeypadLock(DeadbandNode, 0, true));
                // The keypad row already holds the node, so the time-sync insert is refused.
                // UpdateTimeSync reports false with a message, and only the first row stays.
                Assert.False(builder.UpdateTimeSync(builder.GetNodeInfo(DeadbandNode), false));
                Assert.NotEqual("", builder.ErrorMessage);
                Assert.Equal(1, Queued().Count);
            }
            finally { Execute("DROP INDEX IX_TestOneCommandPerNode ON PELVORIA_BwdChannelData"); }
        }

        [Fact]
        public void NodeInfoShiftsHopCountAndTakesFirstRoute()
        {
            BwdChannelData data = builder.GetNodeInfo(DeadbandNode);
            // The hop count of 2 is packed as (2 << 5) + 10 = 74. Message type is 10 and length
            // 16.
            Assert.Equal(new[] { DeadbandNode, Hub, 2, (2 << 5) + 10, 10, 16 },
                new[] { data.NodeID, data.NetworkID, data.HopCount, data.HopCntAndMsgType, data.MsgType, data.MsgLength });
            Assert.Equal("00650066", data.RoutingInfo);
        }
    }
}

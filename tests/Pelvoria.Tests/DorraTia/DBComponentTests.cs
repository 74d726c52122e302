// DBComponent (and BCDCommandBuilder where the service goes through it): pending commands, the hub
// queue, forward data, setpoint requests, ToD and profiles, resends and lookups, reading back the
// rows the calls queue or change.
using System;
using System.Data;
using System.Linq;
using DorraTia;
using Xunit;
using static Pelvoria.Tests.DorraTia.DorraTiaRows;

namespace Pelvoria.Tests.DorraTia
{
    public class DBComponentTests
    {
        /// <summary>
        /// One builder and one DBComponent serve each test. xUnit makes a new instance per test.
        /// </summary>
        private readonly BCDCommandBuilder builder = new BCDCommandBuilder();
        private readonly DBComponent db = new DBComponent();

        public DBComponentTests() { Reset(); }

        /// <summary>
        /// Returns the first cell of the first row. It throws if the query finds no rows.
        /// </summary>
        private static object Scalar(string sql, params object[] values)
        {
            return Query(sql, values).Rows[0][0];
        }

        [Fact]
        public void PendingCommandsVersionsAndNetworkID()
        {
            Assert.True(builder.ChangeKeypadLock(PlainNode, 0, true));
            // IsBCDExist with a command code checks for a pending command of that code: 8 (keypad
            // lock) is found, while 1 is not. The single-argument overload returns 1 here, with
            // one command pending.
            Assert.True(builder.IsBCDExist(PlainNode, 8));
            Assert.False(builder.IsBCDExist(PlainNode, 1));
            Assert.Equal(1, builder.IsBCDExist(PlainNode));
            // The version pairs are read from PELVORIA_sysConfig rows under these four names.
            Execute("INSERT INTO PELVORIA_sysConfig (ConfigName, ConfigValue) VALUES ('NodeVersion', '3'), ('RepeaterVersion', '2'), "
                + "('NodeToDVersion', '5'), ('RepeaterToDVersion', '4')");
            Assert.True(builder.GetNodeAndRepeaterVersion(out int node, out int repeater));
            Assert.Equal(new[] { 3, 2 }, new[] { node, repeater });
            Assert.True(builder.GetNodeAndRepeaterToDVersion(out node, out repeater));
            Assert.Equal(new[] { 5, 4 }, new[] { node, repeater });
            Assert.Equal(Hub, builder.GetNetworkID());
        }

        [Fact]
        public void HubQueueIsReadMarkedSentAcknowledgedAndDeleted()
        {
            Assert.True(builder.ChangeKeypadLock(PlainNode, 0, true));
            builder.Priority = 4;
            Assert.True(builder.ChangeOffsetTemp(PlainNode, 0, 2));
            // The priority-4 offset command (10) comes back ahead of the keypad command (8). The
            // keypad command was queued earlier at the builder's default priority, which the first
            // builder test shows as 1.
            DataTable queue = db.GetBwdChannelData().Tables[0];
            Assert.Equal(new[] { 10, 8 }, queue.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Command"])));
            int key = Convert.ToInt32(queue.Rows[0]["BCDMasterKey"]);
            // Marking a row sent moves its StatusID from 1000 to 1010.
            Assert.True(db.UpdateBwdChannelData(key));
            Assert.Equal(1010, Scalar("SELECT StatusID FROM PELVORIA_BwdChannelData WHERE BCDMasterKey = @p0", key));
            // After this call the row has StatusID 1020 and NoOfAttempts 2. Acknowledged rows drop
            // out of the hub queue, leaving one row.
            Assert.True(db.UpdateBCDACKStatus(1, 2, 0));
            Assert.Equal(new object[] { 1020, 2 }, Query("SELECT StatusID, NoOfAttempts FROM PELVORIA_BwdChannelData WHERE BCDMasterKey = @p0", key).Rows[0].ItemArray);
            Assert.Equal(1, db.GetBwdChannelData().Tables[0].Rows.Count);
            // Only the remaining unacknowledged row becomes 1030. The acknowledged row stays at
            // 1020.
            Assert.True(db.UpdateBCDStatusToDeleted());
            Assert.Equal(new object[] { 1020, 1030 }, Query("SELECT StatusID FROM PELVORIA_BwdChannelData ORDER BY StatusID").Rows.Cast<DataRow>().Select(r => r[0]));
            // A key with no row makes the update report false.
            Assert.False(db.UpdateBwdChannelData(key + 100));
        }

        [Fact]
        public void RawForwardDataIsStoredWithGivenOrCurrentTime()
        {
            var time = new DateTime(2020, 1, 2, 3, 4, 5);
            // Without a time the row gets the current time, checked within one minute. With a
            // time, that exact value is stored.
            Assert.True(db.InsertFwdChannelRawdata("AA01"));
            Assert.True(db.InsertFwdChannelRawdata("AA02", time));
            DataRowCollection rows = Query("SELECT RawData, CreatedTime FROM PELVORIA_FwdChannelRawData ORDER BY ID").Rows;
            Assert.Equal("AA01", rows[0][0]);
            Assert.True(DateTime.Now - (DateTime)rows[0][1] < TimeSpan.FromMinutes(1));
            Assert.Equal(new object[] { "AA02", time }, rows[1].ItemArray);
        }

        [Fact]
        public void SetPointRequestFromBACnetBecomesCurrent()
        {
            // The first row is the node's current setpoint, at status 1210. The second is a
            // pending request from 'PELVORIA BACnet'. Only the request is returned by
            // GetNodeCurrentSetpoint.
            Execute("INSERT INTO PELVORIA_NodeCurrentSetPoint (NodeID, NetworkID, SetPointTemperature, StatusID) VALUES (@p0, @p1, 70, 1210)", PlainNode, Hub);
            Execute("INSERT INTO PELVORIA_NodeCurrentSetpoint (NodeID, NetworkID, SetpointTemperature, CreatedBy, OccState) VALUES (@p0, @p1, 74, 'PELVORIA BACnet', 1)", PlainNode, Hub);
            DataTable requests = db.GetNodeCurrentSetpoint();
            Assert.Equal(74, Convert.ToInt32(requests.Rows.Cast<DataRow>().Single()["SetPointTemperature"]));
            // Applying the request leaves a single row for the node: 74 at status 1210, read back
            // as a short. No request is pending afterwards.
            Assert.True(db.UpdateNodeCurrentSetPointStatus(Convert.ToInt32(requests.Rows[0]["ID"]), true));
            Assert.Equal(new object[] { (short)74, 1210 }, Query("SELECT SetPointTemperature, StatusID FROM PELVORIA_NodeCurrentSetPoint").Rows.Cast<DataRow>().Single().ItemArray);
            Assert.Empty(db.GetNodeCurrentSetpoint().Rows);
        }

        [Fact]
        public void TimeOfDayQueuesProfileOncePerDay()
        {
            // The first run queues one profile for Group.
            Assert.True(db.ExecuteToD());
            DataTable profiles = db.GetProfileQueueData().Tables[0];
            Assert.Equal(Group, Convert.ToInt32(profiles.Rows.Cast<DataRow>().Single()["NodeGroupID"]));
            Assert.True(db.UpdateProfileQueueStatus(Convert.ToInt32(profiles.Rows[0]["ProfileID"]), true));
            Assert.True(db.UpdateGroupToDStatus(Group));
            // Once the profile and the group are marked processed, a second run the same day
            // queues nothing and BGToDProcessedDate is filled.
            Assert.True(db.ExecuteToD());
            Assert.Empty(db.GetProfileQueueData().Tables[0].Rows);
            Assert.NotEqual(DBNull.Value, Scalar("SELECT BGToDProcessedDate FROM PELVORIA_NodeGroupSetPoint WHERE NodeGroupID = @p0", Group));
        }

        [Fact]
        public void UnacknowledgedAndUnmetCommandsAreResentAndTheirNodesMarkedDefective()
        {
            // DeadbandNode's setpoint is sent and acknowledged. PlainNode's keypad command is sent
            // but not acknowledged.
            Assert.True(builder.ChangeSetPoint(DeadbandNode, 0, 74, 0));
            Assert.True(db.UpdateBwdChannelData(builder.BCDId));
            Assert.True(db.UpdateBCDACKStatus(1, 1, 0));
            Assert.True(builder.ChangeKeypadLock(PlainNode, 0, true));
            Assert.True(db.UpdateBwdChannelData(builder.BCDId));
            // PlainNode's row is backdated ten minutes on creation, send and change.
            // DeadbandNode's is backdated only on change, so both fall past the 5-minute limit
            // used below.
            Execute("UPDATE PELVORIA_BwdChannelData SET CreatedDate = DATEADD(minute, -10, GETDATE()), SentDate = DATEADD(minute, -10, GETDATE()), "
                + "ModifiedDate = DATEADD(minute, -10, GETDATE()) WHERE NodeID = @p0", PlainNode);
            Execute("UPDATE PELVORIA_BwdChannelData SET ModifiedDate = DATEADD(minute, -10, GETDATE()) WHERE NodeID = @p0", DeadbandNode);
            // Only PlainNode, with the unacknowledged command, is flagged defective. The
            // descending ID order lists it first.
            Assert.True(db.FindAndUpdateDefectiveNode(5));
            Assert.Equal(new object[] { true, false }, Query("SELECT DefectiveNodeFlag FROM PELVORIA_Nodes WHERE ID IN (@p0, @p1) ORDER BY ID DESC", PlainNode, DeadbandNode).Rows.Cast<DataRow>().Select(r => r[0]));
            // Both rows go to 1015: the unacknowledged one and, per the test name, the
            // acknowledged setpoint that was not met.
            Assert.True(db.FindAndResendBCD(5, 1));
            Assert.Equal(new object[] { 1015, 1015 }, Queued().Cast<DataRow>().Select(r => r["StatusID"]));
        }

        [Fact]
        public void OlderReadingsMoveToHistory()
        {
            // A processed reading an hour old is inserted next to the rows Reset seeds.
            Execute("INSERT INTO PELVORIA_FwdChannelData (NetworkID, OrginatorID, SetTemp, ProcessStatusID, CreatedTime) VALUES (@p0, @p1, 68, 2400, DATEADD(hour, -1, GETDATE()))", Hub, DeadbandNode);
            // Only the old reading moves to history. The two other rows stay in the live table.
            Assert.True(db.MoveTransDataToHistory(100));
            Assert.Equal(68, Convert.ToInt32(Scalar("SELECT SetTemp FROM PELVORIA_FwdChannelDataHistory")));
            Assert.Equal(2, Query("SELECT ID FROM PELVORIA_FwdChannelData").Rows.Count);
        }

        [Fact]
        public void AmbientOffsetListHoldsNodesWithoutOffsetCommand()
        {
            // AmbOffset is a smallint, so it reads back as (short)-2. The node is listed while no
            // offset command is pending for it.
            Execute("UPDATE PELVORIA_Nodes SET AmbOffset = -2 WHERE ID = @p0", PlainNode);
            Assert.Equal(new object[] { PlainNode, Hub, (short)-2 }, db.GetNodesForAmbOffsetCmd().Tables[0].Rows.Cast<DataRow>().Single().ItemArray);
            // Once an offset command is queued, the node leaves the list.
            Assert.True(builder.ChangeOffsetTemp(PlainNode, 0, -2));
            Assert.Empty(db.GetNodesForAmbOffsetCmd().Tables[0].Rows);
        }

        [Fact]
        public void NodeAndGroupLookups()
        {
            DataRow node = db.GetNodeDetails(DeadbandNode).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "Node 4097", true }, new[] { node["NodeName"], node["IsDeadband"] });
            // The group lookup's row order is not asserted, so the IDs are sorted before
            // comparing. The all-groups lookup also returns the unrouted node, in the asserted
            // order.
            Assert.Equal(new[] { DeadbandNode, PlainNode }, db.GetNodeDetailsAndOccState(Group).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["NodeID"])).OrderBy(n => n));
            Assert.Equal(new[] { DeadbandNode, PlainNode, UnroutedNode }, db.GetNodeGroupDetails().Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["NodeID"])));
        }
    }
}

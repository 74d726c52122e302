// The gateway's poll of new readings, and the Adura lighting devices and their polling.
using System;
using System.Linq;
using Xunit;
using static Pelvoria.Tests.Gateway.GatewayHost;

namespace Pelvoria.Tests.Gateway
{
    public class PollTests : IDisposable
    {
        public PollTests() { Clean(); }
        public void Dispose()
        {
            Clean();
            Sql("IF EXISTS (SELECT * FROM sys.tables WHERE Name = N'Adura_Lighting') DROP TABLE Adura_Lighting");
        }

        [Fact]
        public void Poll_WritesTheFlaggedValuesAndMarksTheRow()
        {
            Node(9101, 9101, false);
            Reading(9101, 72, 73.5, null, 10, 90, false, "11111", 1, 2530, 60);
            using (GatewayHost gateway = new GatewayHost())
            {
                gateway.StartAndWait(9101);
                // Bits 0 (temperature) and 3 (battery) only.
                Reading(9101, 80, 75.5, null, 99, 50, true, "10010", 1, 2520, 0);
                Wait(() => Sql("SELECT COUNT(*) FROM PELVORIA_FwdChannelData WHERE OrginatorID = 9101 AND StatusID = 2520").Equals(0), "the row to become 2530");

                Assert.Equal("75.5", Bac("read 9101 ai 1 present-value"));
                Assert.Equal("50", Bac("read 9101 ai 3 present-value"));
                Assert.Equal("10", Bac("read 9101 ai 2 present-value"));
                Assert.Equal("72", Bac("read 9101 ao 1 present-value"));
                Assert.Equal("0", Bac("read 9101 bi 1 present-value"));

                // A reading that does not parse fails its poll, but leaves the connection usable:
                // the restart flag is still seen.
                Reading(9101, 80, 75.5, null, 99, 50, true, "10010", 1, 2520, 0);
                Sql("UPDATE PELVORIA_FwdChannelData SET AmbientTemp = NULL WHERE OrginatorID = 9101 AND StatusID = 2520");
                Wait(() => gateway.Log().Any(l => l.Contains("Failed to get database updates")), "the failed poll");
                Sql("UPDATE PELVORIA_sysConfig SET ConfigValue = '1' WHERE ConfigName = 'BACnetRestartFlag'");
                Wait(() => "0".Equals(Sql("SELECT ConfigValue FROM PELVORIA_sysConfig WHERE ConfigName = 'BACnetRestartFlag'")), "the restart flag to be read");
            }
        }

        [Fact]
        public void Lighting_DevicesLoadAndOnlyTheirRowsArePolled()
        {
            Sql("CREATE TABLE Adura_Lighting (ID int NOT NULL PRIMARY KEY, SensorName nvarchar(50) NOT NULL, KW float NULL, mAmps float NULL, RelayState float NULL, Status int NOT NULL, BACnetStatus int NOT NULL)");
            Sql("INSERT INTO Adura_Lighting (ID, SensorName, KW, mAmps, RelayState, Status, BACnetStatus) VALUES (1, 'Hall.LC1R', 0.5, 120, 1, 1, 2530)");
            // No node is published yet (no BACnetObjectID): the lighting devices load all the same.
            Assert.Null(Sql("SELECT MAX(BACnetObjectID) FROM PELVORIA_Nodes"));
            using (GatewayHost gateway = new GatewayHost())
            {
                gateway.StartAndWait(2200001);
                Assert.Equal("Hall.LC1R", Bac("read 2200001 device 2200001 object-name"));
            }
            Node(9101, 9101, false);
            Reading(9101, 72, 73.5, null, 10, 90, false, "11111", 1, 2530, 60);
            using (GatewayHost gateway = new GatewayHost())
            {
                // Node IDs below 2180000: lighting row ID n is device 2200000 + n.
                gateway.StartAndWait(2200001);
                Assert.Equal("Adura Light Controller single relay on/off module", Bac("read 2200001 device 2200001 description"));
                Assert.Equal("0.5", Bac("read 2200001 ai 1 present-value"));

                // A lighting row that is no device yet, whose ID equals a thermostat's BACnetObjectID
                // polled in the same pass, must not be taken for a lighting device.
                Sql("INSERT INTO Adura_Lighting (ID, SensorName, KW, mAmps, RelayState, Status, BACnetStatus) VALUES (9101, 'Stair.LC1D', 9.9, 999, 1, 1, 2520)");
                Sql("UPDATE Adura_Lighting SET KW = 0.8, BACnetStatus = 2520 WHERE ID = 1");
                Reading(9101, 72, 74.5, null, 10, 90, false, "10000", 1, 2520, 0);
                Wait(() => Sql("SELECT COUNT(*) FROM Adura_Lighting WHERE ID = 1 AND BACnetStatus = 2530").Equals(1)
                    && Sql("SELECT COUNT(*) FROM PELVORIA_FwdChannelData WHERE StatusID = 2520 AND OrginatorID = 9101").Equals(0), "both rows polled");
                System.Threading.Thread.Sleep(600);

                Assert.Equal("0.8", Bac("read 2200001 ai 1 present-value"));
                Assert.Equal("74.5", Bac("read 9101 ai 1 present-value"));
                Assert.Equal(2520, Sql("SELECT BACnetStatus FROM Adura_Lighting WHERE ID = 9101"));
            }
        }
    }
}

// BACnet writes of setpoints and of occupancy, turned into PELVORIA_NodeCurrentSetpoint rows.
using System;
using Xunit;
using static Pelvoria.Tests.Gateway.GatewayHost;

namespace Pelvoria.Tests.Gateway
{
    public class WriteTests : IDisposable
    {
        private const string Requests = "SELECT COUNT(*) FROM PELVORIA_NodeCurrentSetPoint WHERE CreatedBy = 'PELVORIA BACnet' AND NodeID = @p0";

        public WriteTests() { Clean(); }
        public void Dispose() { Clean(); }

        [Fact]
        public void Write_SetpointOfPlainNode_InsertsRequest()
        {
            Node(9101, 9101, false);
            Reading(9101, 72, 73.5, null, 10, 90, false, "11111", 1, 2530, 60);
            using (GatewayHost gateway = new GatewayHost())
            {
                gateway.StartAndWait(9101);
                Assert.Equal("ok", Bac("write 9101 ao 2 present-value 8 66.5"));
                // Without a priority the write is applied but no request is made.
                Assert.Equal("ok", Bac("write 9101 ao 1 present-value 0 75"));

                Assert.Equal(1, Sql(Requests, 9101));
                Assert.Equal(1, Sql("SELECT COUNT(*) FROM PELVORIA_NodeCurrentSetPoint WHERE NodeID = 9101 AND NetworkID = 1 AND SetPointTemperature = 66.5 AND OccState = 2 AND StatusID = 1200"));
            }
        }

        [Fact]
        public void Write_DeadbandLimits_PairIntoMidpointAndSpanOnce()
        {
            Node(9102, 9102, true);
            Reading(9102, 72, 70, 4, 11, 85, false, "11111", 1, 2530, 60);
            using (GatewayHost gateway = new GatewayHost())
            {
                gateway.StartAndWait(9102);
                // Cooling 76 with the heating limit rebuilt from the reading (72 +- 4/2 -> 70): 73 and 6.
                Assert.Equal("ok", Bac("write 9102 ao 3 present-value 8 76"));
                // Heating 70 pairs with the waiting 76: the same pending request, not inserted again.
                Assert.Equal("ok", Bac("write 9102 ao 4 present-value 8 70"));
                // Heating 80 then cooling 78 below it: nothing.
                Assert.Equal("ok", Bac("write 9102 ao 4 present-value 8 80"));
                Assert.Equal("ok", Bac("write 9102 ao 3 present-value 8 78"));

                Assert.Equal(1, Sql(Requests, 9102));
                Assert.Equal(1, Sql("SELECT COUNT(*) FROM PELVORIA_NodeCurrentSetPoint WHERE NodeID = 9102 AND SetPointTemperature = 73 AND DeadbandSpan = 6 AND OccState = 1"));

                // Unoccupied heating 60 does not pair with the occupied cooling 78 still waiting, but
                // with the upper limit rebuilt from the stored request (73 +- 6/2 -> 76): 68 and 16.
                Assert.Equal("ok", Bac("write 9102 ao 6 present-value 8 60"));
                Assert.Equal(1, Sql("SELECT COUNT(*) FROM PELVORIA_NodeCurrentSetPoint WHERE NodeID = 9102 AND SetPointTemperature = 68 AND DeadbandSpan = 16 AND OccState = 2"));
            }
        }

        [Fact]
        public void Write_Occupancy_InsertsChangeUnlessCurrent()
        {
            Node(9101, 9101, false);
            Reading(9101, 72, 73.5, null, 10, 90, false, "11111", 1, 2530, 60);
            Node(9103, 9103, false);
            Sql("INSERT INTO PELVORIA_NodeCurrentSetPoint (NodeID, NetworkID, SetPointTemperature, DeadbandSpan, OccState, StatusID, CreatedBy) VALUES (9101, 1, 72, 0, 1, 1210, 'web')");
            using (GatewayHost gateway = new GatewayHost())
            {
                gateway.StartAndWait(9101);
                Assert.Equal("ok", Bac("write 9101 bo 1 present-value 8 1"));
                Assert.Equal(0, Sql(Requests, 9101));

                Assert.Equal("ok", Bac("write 9101 bo 1 present-value 8 inactive"));
                Assert.Equal(1, Sql(Requests, 9101));
                Assert.Equal(1, Sql("SELECT COUNT(*) FROM PELVORIA_NodeCurrentSetPoint WHERE NodeID = 9101 AND SetPointTemperature = 72 AND OccState = 2 AND StatusID = 1200"));

                // A node with no current request yet: the change goes in without a setpoint.
                Assert.Equal("ok", Bac("write 9103 bo 1 present-value 8 inactive"));
                Assert.Equal(1, Sql("SELECT COUNT(*) FROM PELVORIA_NodeCurrentSetPoint WHERE NodeID = 9103 AND SetPointTemperature IS NULL AND OccState = 2 AND StatusID = 1200"));
            }
        }
    }
}

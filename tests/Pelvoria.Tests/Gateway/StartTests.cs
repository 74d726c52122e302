// Start of the gateway: settings, network numbers, registration lines, devices from
// PELVORIA_Nodes and their first values from each node's newest reading.
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static Pelvoria.Tests.Gateway.GatewayHost;

namespace Pelvoria.Tests.Gateway
{
    /// <summary>
    /// The constructor and Dispose both call Clean, so every test runs between two calls to it and
    /// sees only the nodes and readings it inserts itself.
    /// </summary>
    public class StartTests : IDisposable
    {
        public StartTests() { Clean(); }
        public void Dispose() { Clean(); }

        [Fact]
        public void Start_PublishesEachNodeWithItsNewestReading()
        {
            // Four nodes cover the start cases: a plain node, a deadband node, one with a null
            // object ID and one with a negative one; the log lines asserted below expect the last
            // two to be refused.
            Node(9101, 9101, false);
            Node(9102, 9102, true);
            Node(9103, null, false);
            Node(9104, -5, false);
            // Node 9101 gets two readings, and the published values below (72, 73.5, 10, 90, 1)
            // are the arguments of the second call, not of this one.
            Reading(9101, 70, 71, null, 9, 80, false, "11111", 1, 2530, 120);
            Reading(9101, 72, 73.5, null, 10, 90, true, "11111", 1, 2530, 60);
            Reading(9102, 72, 70, 4, 11, 85, false, "11111", 2, 2530, 60);
            using (GatewayHost gateway = new GatewayHost())
            {
                gateway.StartAndWait(9101);

                // Plain node 9101 has no AO3, so reading it must answer unknown-object.
                Assert.Equal(new[] { "72", "73.5", "10", "90", "1", "1", "error unknown-object" },
                    new[] { "ao 1", "ai 1", "ai 2", "ai 3", "bi 1", "bo 1", "ao 3" }.Select(o => Bac("read 9101 " + o + " present-value")));
                // Deadband, unoccupied: cool above / heat below from SetTemp 72 and span 4 go to AO5/AO6.
                Assert.Equal(new[] { "74", "70", "0", "error unknown-object" },
                    new[] { "ao 5", "ao 6", "bo 1", "ao 1" }.Select(o => Bac("read 9102 " + o + " present-value")));
                // Object names follow Node<id>_<point>; only the deadband node carries AO3/AO4,
                // named CoolAbove and HeatBelow.
                Assert.Equal(new[] { "Node9102_Current_Temp", "Node9102_Branch_Pressure", "Node9102_Battery_Level", "Node9102_Occ_Override", "Node9102_Occ_State", "Node9102_Alarms", "Node9102_Setpoint_CoolAbove", "Node9102_Setpoint_HeatBelow" },
                    new[] { "ai 1", "ai 2", "ai 3", "bi 1", "bo 1", "nc 1", "ao 3", "ao 4" }.Select(o => Bac("read 9102 " + o + " object-name")));
                Assert.Equal("WT-100_DB", Bac("read 9102 device 9102 model-name"));

                string log = string.Join("\n", gateway.Log());
                Assert.Contains("Node ID 9103 has an empty BAcnetObjectID", log);
                Assert.Contains("Node ID 9104 has a BAcnetObjectID which is out of range", log);
                Assert.Contains("PELVORIA BACnet Server Unregisterred version", log);
                Assert.Contains("will run in evaluation mode for 30 minutes", log);

                // After start, the settings file is read back to check that the gateway wrote its
                // defaults: VirtualNetworkNumber 10, Database Poll Interval 200, and a section for
                // the CoolAbove object.
                XElement gatewaySection = XDocument.Load(gateway.Settings).Root.Elements("section").First(s => (string)s.Attribute("name") == "PELVORIA Gateway");
                Assert.Equal("10", gatewaySection.Elements("entry").First(e => (string)e.Attribute("name") == "VirtualNetworkNumber").Value);
                Assert.Equal("200", gatewaySection.Elements("entry").First(e => (string)e.Attribute("name") == "Database Poll Interval").Value);
                Assert.Contains(XDocument.Load(gateway.Settings).Root.Elements("section"), s => (string)s.Attribute("name") == "Setpoint_CoolAbove Object");
            }
        }

        [Fact]
        public void Start_StaysIdleOnOutOfRangeNetworkNumber()
        {
            Node(9101, 9101, false);
            // A LocalNetworkNumber of 70000 is one past the 0..65535 range (65535 + 1 = 65536 is
            // already out), so the gateway must refuse to start.
            using (GatewayHost gateway = new GatewayHost("LocalNetworkNumber", "70000"))
            {
                // Start is used instead of StartAndWait because no device ever comes up; the test
                // waits on the log line instead.
                gateway.Start();
                Wait(() => gateway.Log().Any(l => l.Contains("Invalid local Network number (70000), it must be in the range 0 to 65535")), "the IDLE log line");
                // An empty reply means no device 9101 answered.
                Assert.Equal("", Bac("read 9101 device 9101 object-name"));
                // The missing registration line shows that the gateway stopped before that step.
                Assert.DoesNotContain(gateway.Log(), l => l.Contains("Unregisterred"));
            }
        }
    }
}

// The gateway's restart flag, removal of devices whose node is gone, save of the objects file, and
// the stack's log messages in log4net.
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Pelvoria.Tests.Gateway.GatewayHost;

namespace Pelvoria.Tests.Gateway
{
    public class LifecycleTests : IDisposable
    {
        /// <summary>
        /// Clean runs before and after each test. It removes the 9100-9199 rows and resets
        /// BACnetRestartFlag to '0', so a failed test leaves nothing behind in the shared database.
        /// </summary>
        public LifecycleTests() { Clean(); }
        public void Dispose() { Clean(); }

        [Fact]
        public void RestartFlag_RestartsTheDriverAndIsCleared()
        {
            Node(9101, 9101, false);
            using (GatewayHost gateway = new GatewayHost())
            {
                gateway.StartAndWait(9101);
                Node(9105, 9105, false);
                Sql("UPDATE PELVORIA_sysConfig SET ConfigValue = '1' WHERE ConfigName = 'BACnetRestartFlag'");

                Wait(() => Bac("read 9105 device 9105 object-name") == "Node9105", "the new node's device after the restart");
                // After the restart the gateway writes the flag back to '0'.
                Assert.Equal("0", Sql("SELECT ConfigValue FROM PELVORIA_sysConfig WHERE ConfigName = 'BACnetRestartFlag'"));
            }
        }

        [Fact]
        public void NextStart_RemovesTheDeviceOfAGoneNode()
        {
            Node(9101, 9101, false);
            Node(9106, 9106, false);
            using (GatewayHost gateway = new GatewayHost())
            {
                gateway.StartAndWait(9106);
                // Stop returns 0 here. The node is then deleted while the gateway is down, so the
                // next start finds a device with no node.
                Assert.Equal(0, gateway.Stop());
                Sql("DELETE FROM PELVORIA_Nodes WHERE ID = 9106");
                gateway.Start();

                Wait(() => gateway.Log().Any(l => l.Contains("Virtual device 9106 : does not exist in database, it will be removed")), "the removal");
                Wait(() => Bac("read 9101 device 9101 object-name") == "Node9101", "the restarted driver");
                // The removed device is answered as an unknown object.
                Assert.Equal("error unknown-object", Bac("read 9106 device 9106 object-name"));
            }
        }

        [Fact]
        public void ObjectsFile_IsWrittenAfterChangesAndAtStop()
        {
            Node(9101, 9101, false);
            using (GatewayHost gateway = new GatewayHost())
            {
                gateway.StartAndWait(9101);
                // The first save of the objects file is expected within 10 seconds of start.
                Wait(() => File.Exists(gateway.ObjectsFile), "the first save", 10000);

                Assert.Equal("ok", Bac("write 9101 ai 1 description 0 Saved-at-stop"));
                Assert.Equal(0, gateway.Stop());
                Assert.Contains("Saved-at-stop", File.ReadAllText(gateway.ObjectsFile));
            }
        }

        [Fact]
        public void StackLogMessages_ReachLog4netAtTheirLevel()
        {
            Node(9101, 9101, false);
            using (GatewayHost gateway = new GatewayHost())
            {
                gateway.StartAndWait(9101);
                // An unknown command is answered with a usage error.
                Assert.StartsWith("error usage", Bac("hello gateway"));

                // The rejection reaches log4net as WARN, from the LogMessage logger nested in
                // BACnetDriverEventHandler, and ends with the request text.
                Wait(() => gateway.Log().Any(l => l.StartsWith("WARN PelvoriaBACnetServerClasses.BACnetDriverEventHandler+LogMessage Rejected request") && l.EndsWith(": hello gateway")), "the warning");
                Assert.Contains(gateway.Log(), l => l.StartsWith("INFO PelvoriaBACnetServerClasses.BACnetDriverEventHandler+LogMessage BACnet driver started"));
            }
        }
    }
}

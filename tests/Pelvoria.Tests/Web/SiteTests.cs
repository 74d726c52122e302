// Session start, sign-in, error page and network report of the PELVORIA site, driven over HTTP as a
// browser would (the site and the SQL Server stand-in must be running; see README).
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

namespace Pelvoria.Tests.Web
{
    public class SiteTests : IDisposable
    {
        const string Key = "Software\\Cypress_PELVORIA";
        const string Report = "RptNetworkDetails1$";

        public SiteTests()
        {
            if ((int)Browser.Sql("SELECT COUNT(*) FROM PELVORIA_Hub") == 0)
                Browser.Sql("INSERT INTO PELVORIA_Hub (ID, HubName) VALUES (1, @p0)", "Hub 1");
            Browser.Sql("DELETE FROM PELVORIA_FwdChannelData WHERE OrginatorID = 9601");
            Browser.Sql("DELETE FROM PELVORIA_NodeGroupDetails WHERE NodeGroupID = 96");
            Browser.Sql("DELETE FROM PELVORIA_NodeGroupSetPoint WHERE NodeGroupID = 96");
            Browser.Sql("DELETE FROM PELVORIA_Nodes WHERE ID = 9601");
            Browser.Sql("INSERT INTO PELVORIA_Nodes (ID, NetworkID, NodeName, Model, IsDeadband) VALUES (9601, 1, @p0, @p1, 0)", "Web node", "WT-100");
            Browser.Sql("INSERT INTO PELVORIA_NodeGroupSetPoint (NodeGroupID, NodeGroupName, SetPointLowLimit, SetPointHighLimit) VALUES (96, @p0, 60, 80)", "Web group");
            Browser.Sql("INSERT INTO PELVORIA_NodeGroupDetails (NodeGroupID, NodeID) VALUES (96, 9601)");
            // An older reading, then the newest one, which is the one the report shows.
            Browser.Sql("INSERT INTO PELVORIA_FwdChannelData (NetworkID, OrginatorID, SetTemp, AmbientTemp, BatteryStatus, ProcessStatusID, CreatedTime) VALUES (1, 9601, 70, 66.2, 3, 2400, DATEADD(mi, -30, GETDATE()))");
            Browser.Sql("INSERT INTO PELVORIA_FwdChannelData (NetworkID, OrginatorID, SetTemp, AmbientTemp, BatteryStatus, ProcessStatusID) VALUES (1, 9601, 68, 77.9, 3, 2410)");
        }

        public void Dispose()
        {
            // Leave the site as a fresh install has it: the key, and no unit value (°F).
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key)) key.DeleteValue("TemperatureUnit_F", false);
        }

        static string Selected(Browser b)
        {
            return Regex.Match(b.Html, "<option selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        [Fact]
        public void NewSessionReportShowsFahrenheitAndTheGrids()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            var b = new Browser();
            b.Get("NetworkDetails.aspx");
            Assert.Equal("°F", Selected(b));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Key)) Assert.NotNull(key);   // Session_Start created it
            Assert.Contains("<td>" + Browser.Sql("SELECT TOP 1 HubName FROM PELVORIA_Hub") + "</td>", b.Html);
            Assert.Contains("<td>9601</td><td>Web node</td><td>WT-100</td>", b.Html);
            Assert.Contains("<td>Web node</td><td>77.9</td><td>68</td>", b.Html);
            Assert.DoesNotContain("<td>Web node</td><td>66.2</td>", b.Html);

            b.Post(Report + "btnViewChart", "View Chart");
            Assert.Matches("CrystalReportViewer1\" class=\"crystal-report\">.*<th>Web node</th><td>ZoneTemp</td>.*77.9", b.Html);
        }

        [Fact]
        public void UpdateToCelsiusIsKeptInRegistryAndSession()
        {
            var b = new Browser();
            b.Get("NetworkDetails.aspx");
            b.Post(Report + "TempDisplay_DropDownList", "°C", Report + "Update_Button", "Update");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Key)) Assert.Equal("0", key.GetValue("TemperatureUnit_F"));
            Assert.Equal("°C", Selected(b));
            Assert.Contains("<td>Web node</td><td>25.5</td><td>20</td>", b.Html);

            var next = new Browser();   // a new session takes the unit from the registry
            next.Get("NetworkDetails.aspx");
            Assert.Equal("°C", Selected(next));
        }

        [Fact]
        public void UnhandledErrorLandsOnTheErrorPage()
        {
            var b = new Browser();
            b.Get("NetworkDetails.aspx");
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);   // Update then finds no key to write
            b.Post(Report + "Update_Button", "Update");
            Assert.EndsWith("/PELVORIA_InternalError.aspx", b.Url.AbsolutePath);
            Assert.Contains("An internal error occurred", b.Html);
        }

        [Fact]
        public void SignInSetsTheLevelThePagesSee()
        {
            foreach (string level in new[] { "2", "9" })
            {
                var b = new Browser();
                b.Get("SignIn.aspx");
                b.Post("txtUserID", "7", "txtUserName", "web", "ddlSecurityLevel", level, "btnSignIn", "Sign In");
                b.Get("GroupInfo.aspx");
                b.Click("Web group");
                // Only an administrator may update a whole group.
                Assert.Equal(level == "2", Browser.Attr(b.Tag("ctl00_ContentPlaceHolder1_ChangeSetPoint1_btnUpdate"), "disabled") != null);
                // ...while anyone may update a node, also right after looking at a group.
                b.Click("Web node");
                Assert.Null(Browser.Attr(b.Tag("ctl00_ContentPlaceHolder1_ChangeSetPoint1_btnUpdate"), "disabled"));
            }
        }
    }
}

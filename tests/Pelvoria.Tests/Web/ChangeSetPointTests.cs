// The change-setpoint control on GroupInfo.aspx, played as a browser plays it (pick a
// tree node, type, click), checked by the commands queued in PELVORIA_BwdChannelData.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Pelvoria.Tests.Web
{
    /// <summary>
    /// Every test gets fresh groups 971-973 and nodes 9701-9705 from the constructor, and Dispose
    /// deletes them, together with any commands the test queued.
    /// </summary>
    public class ChangeSetPointTests : IDisposable
    {
        /// <summary>
        /// The control's posted field names use this $-separated prefix, while Label and Box use
        /// the _-separated client ID of the same control.
        /// </summary>
        private const string C = "ctl00$ContentPlaceHolder1$ChangeSetPoint1$";
        private readonly Browser b = new Browser();
        /// <summary>
        /// True only when PELVORIA_Hub was empty and the constructor inserted hub 97, so Dispose
        /// never deletes a hub it did not add.
        /// </summary>
        private readonly bool hubAdded;

        /// <summary>Group 971 of plain nodes 9701/9702 (limits 60-80 °F), group 972 of deadband node
        /// 9703, hybrid group 973 of deadband node 9704 and plain node 9705; each node with a routed reading.</summary>
        public ChangeSetPointTests()
        {
            // The first existing hub's ID serves as the nodes' NetworkID; only with no hub at all
            // is hub 97 inserted and 97 used.
            object hub = Browser.Sql("SELECT TOP 1 ID FROM PELVORIA_Hub");
            if (hubAdded = hub == null)
                Browser.Sql("INSERT INTO PELVORIA_Hub (ID, HubName) VALUES (97, 'CSP hub')");
            int net = Convert.ToInt32(hub ?? 97);
            // Each entry is group ID, name and low limit; the high limit is always 80, so the
            // deadband group's limits are 62-80 as the confirm prompt below shows.
            foreach (var g in new object[][] { new object[] { 971, "CSP Plain", 60 }, new object[] { 972, "CSP Deadband", 62 }, new object[] { 973, "CSP Hybrid", 60 } })
                Browser.Sql("INSERT INTO PELVORIA_NodeGroupSetPoint (NodeGroupID, NodeGroupName, SetPointLowLimit, SetPointHighLimit) VALUES (@p0, @p1, @p2, 80)", g);
            // Node fields: ID, name, IsDeadband, group, SetTemp, AmbientTemp, DeadbandSpan (null
            // for plain nodes).
            foreach (var n in new object[][] { new object[] { 9701, "CSP Plain A", false, 971, 72, 71.5, null }, new object[] { 9702, "CSP Plain B", false, 971, 70, 70.0, null },
                new object[] { 9703, "CSP DB node", true, 972, 72, 73.0, 4 }, new object[] { 9704, "CSP Hybrid DB", true, 973, 71, 70.0, 6 }, new object[] { 9705, "CSP Hybrid plain", false, 973, 74, 74.0, null } })
            {
                Browser.Sql("INSERT INTO PELVORIA_Nodes (ID, NetworkID, NodeName, IsDeadband) VALUES (@p0, @p1, @p2, @p3)", n[0], net, n[1], n[2]);
                Browser.Sql("INSERT INTO PELVORIA_NodeGroupDetails (NodeGroupID, NodeID) VALUES (@p0, @p1)", n[3], n[0]);
                // ProcessStatusID 2410 gives each node the routed reading the summary names; one
                // hybrid test switches 9704 to 2400 to take that route away.
                Browser.Sql("INSERT INTO PELVORIA_FwdChannelData (NetworkID, OrginatorID, HopCount, RoutingInfo, SetTemp, AmbientTemp, DeadbandSpan, ProcessStatusID) "
                    + "VALUES (@p0, @p1, 0, '', @p2, @p3, @p4, 2410)", net, n[0], n[4], n[5], n[6]);
            }
        }

        public void Dispose()
        {
            Browser.Sql("DELETE FROM PELVORIA_BwdChannelData WHERE NodeID BETWEEN 9701 AND 9705");
            Browser.Sql("DELETE FROM PELVORIA_FwdChannelData WHERE OrginatorID BETWEEN 9701 AND 9705");
            Browser.Sql("DELETE FROM PELVORIA_NodeGroupDetails WHERE NodeGroupID BETWEEN 971 AND 973");
            Browser.Sql("DELETE FROM PELVORIA_NodeGroupSetPoint WHERE NodeGroupID BETWEEN 971 AND 973");
            Browser.Sql("DELETE FROM PELVORIA_Nodes WHERE ID BETWEEN 9701 AND 9705");
            if (hubAdded)
                Browser.Sql("DELETE FROM PELVORIA_Hub WHERE ID = 97");
        }

        /// <summary>Signs in at the level given and picks the tree node of that name on GroupInfo.</summary>
        private void Open(string level, string name)
        {
            // The user ID becomes "csp" plus the level, and the queued rows' CreatedBy is expected
            // to be that ID, e.g. csp9.
            b.Get("SignIn.aspx");
            b.Post("txtUserID", "csp" + level, "txtUserName", "CSP", "ddlSecurityLevel", level, "btnSignIn", "Sign In");
            b.Get("GroupInfo.aspx");
            Pick(name);
        }

        private void Pick(string name)
        {
            // Matches the raw Html, where the postback quotes are still encoded as &#39;, unlike
            // Browser.Click, which decodes first.
            Match m = Regex.Match(b.Html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;([^&]+)&#39;\\)\">" + Regex.Escape(name) + "</a>");
            b.Post("__EVENTTARGET", m.Groups[1].Value, "__EVENTARGUMENT", m.Groups[2].Value);
        }

        /// <summary>Clicks a button of the control, with the boxes typed as name, value pairs.</summary>
        private void Click(string button, params string[] typed)
        {
            // The button's name is posted with a dummy value because Fields drops submit inputs,
            // and the server raises a button's click only when its name arrives in the form.
            var fields = new List<string> { C + button, "x" };
            for (int i = 0; i < typed.Length; i += 2) { fields.Add(C + typed[i]); fields.Add(typed[i + 1]); }
            b.Post(fields.ToArray());
        }

        private string Label(string id)
        {
            // Returns the inner text of the control's element with that ID, or "" when the page
            // has none.
            return WebUtility.HtmlDecode(Regex.Match(b.Html, "id=\"ctl00_ContentPlaceHolder1_ChangeSetPoint1_" + id + "\"[^>]*>([^<]*)<").Groups[1].Value);
        }

        private string Box(string id)
        {
            // Tag returns "" when no element has that ID, and Attr then gives null.
            return Browser.Attr(b.Tag("ctl00_ContentPlaceHolder1_ChangeSetPoint1_" + id), "value");
        }

        /// <summary>The queued setpoint commands of a node as "Param1/Param2/CreatedBy" lines.</summary>
        private static string Queued(int node)
        {
            // Only Command 1 rows with StatusID 1000 count, in BCDMasterKey order; with no rows
            // the result is "", which lets tests compare the output of two calls joined together
            // against "".
            var rows = new List<string>();
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["PELVORIA"].ConnectionString))
            using (var command = new SqlCommand("SELECT Param1, Param2, CreatedBy FROM PELVORIA_BwdChannelData WHERE NodeID = @p0 AND Command = 1 AND StatusID = 1000 ORDER BY BCDMasterKey", connection))
            {
                command.Parameters.AddWithValue("@p0", node);
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read()) rows.Add(reader[0] + "/" + reader[1] + "/" + reader[2]);
            }
            return string.Join(" ", rows);
        }

        [Fact]
        public void NodeViewShowsItsReadingAndUpdateQueuesTheSetpoint()
        {
            // Level 9 and the plain node's reading: SetTemp 72 and AmbientTemp 71.5 show as typed,
            // and 75 is queued as Param1 with Param2 96, the value every plain node gets below.
            Open("9", "CSP Plain A");
            Assert.Equal("72", Label("lblSetPoint"));
            Assert.Equal("71.5", Label("lblZoneTemp"));
            Click("btnUpdate", "txtSetPointTemp", "75");
            Assert.Contains("alert('Update Queued.')", b.Html);
            Assert.Equal("75/96/csp9", Queued(9701));
        }

        /// <summary>Runs the steps with °C chosen on the network report (registry and session), then back to °F.</summary>
        private void InCelsius(Action steps)
        {
            // Celsius is set through the network report form and set back in finally, so a failing
            // step still leaves the later tests in °F.
            b.Get("NetworkDetails.aspx");
            b.Post("RptNetworkDetails1$TempDisplay_DropDownList", "°C", "RptNetworkDetails1$Update_Button", "Update");
            try { steps(); }
            finally
            {
                b.Get("NetworkDetails.aspx");
                b.Post("RptNetworkDetails1$TempDisplay_DropDownList", "°F", "RptNetworkDetails1$Update_Button", "Update");
            }
        }

        [Fact]
        public void DeltaInCelsiusIsConvertedAndAddedToTheNodesSetpoint()
        {
            InCelsius(() =>
            {
                // 72°F shows as 22 and 71.5°F as 21.94, since (71.5 - 32) * 5 / 9 = 21.944.
                Open("9", "CSP Plain A");
                Assert.Equal("22", Label("lblSetPoint"));
                Assert.Equal("21.94", Label("lblZoneTemp"));
                // Choosing the delta option is posted on its own first, as its radio button does
                // by postback, before the value is typed.
                b.Post("__EVENTTARGET", C + "rbtnDeltaOption", C + "SetPointOption", "rbtnDeltaOption");
                // A delta of 2 °C is 3.6 °F; 72 + 3.6 = 75.6, queued as 76.
                Click("btnUpdate", "txtSetPointTemp", "2");
                Assert.Equal("76/96/csp9", Queued(9701));
                // A node without a reading shows N/A, as in °F.
                Browser.Sql("DELETE FROM PELVORIA_FwdChannelData WHERE OrginatorID = 9702");
                Open("9", "CSP Plain B");
                Assert.Equal("N/A", Label("lblSetPoint"));
            });
        }

        [Fact]
        public void GroupUpdateQueuesEveryMember()
        {
            // Picking the group's tree node opens the group view, and one update queues a command
            // for each member.
            Open("9", "CSP Plain");
            Assert.Equal("Group Name", Label("lblGroupName"));
            Click("btnUpdate", "txtSetPointTemp", "70");
            Assert.Equal("70/96/csp9", Queued(9701));
            Assert.Equal("70/96/csp9", Queued(9702));
        }

        [Fact]
        public void DeadbandNodeCoolAboveAndHeatBelowBecomeMidpointAndSpan()
        {
            // From SetTemp 72 and span 4 the limits shown are 72 + 2 = 74 and 72 - 2 = 70.
            Open("9", "CSP DB node");
            Assert.Equal("74", Label("CurrentCoolAbove_Label"));
            Assert.Equal("70", Label("CurrentHeatBelow_Label"));
            // Cool 78 and heat 70 become midpoint 74 and span 8; the expected Param2 values fit 96
            // + span, here 104.
            Click("Button1", "DB_ONLY_COOL_ABOVE_TextBox", "78", "DB_ONLY_HEAT_BELOW_TextBox", "70");
            Assert.Equal("74/104/csp9", Queued(9703));
        }

        [Fact]
        public void HybridGroupGetsTheSetpointOnPlainNodesAndTheBandOnDeadbandNodes()
        {
            Open("9", "CSP Hybrid");
            // Plain 9705 gets the setpoint 71 with Param2 96; deadband 9704 gets midpoint 73 of
            // 76/70 with span 6, so Param2 is 102.
            Click("Button7", "PELVORIA_DB_GROUP_SetPointTemp_TextBox", "71", "PELVORIA_DB_GROUP_Cool_Above_TextBox", "76", "PELVORIA_DB_GROUP_Heat_Below_TextBox", "70");
            Assert.Equal("71/96/csp9", Queued(9705));
            Assert.Equal("73/102/csp9", Queued(9704));
            // Without a route the deadband node's update fails; the plain node's success after it
            // does not hide that.
            Browser.Sql("UPDATE PELVORIA_FwdChannelData SET ProcessStatusID = 2400 WHERE OrginatorID = 9704");
            Click("Button7", "PELVORIA_DB_GROUP_SetPointTemp_TextBox", "71", "PELVORIA_DB_GROUP_Cool_Above_TextBox", "76", "PELVORIA_DB_GROUP_Heat_Below_TextBox", "70");
            Assert.Equal("Failed to Update.Invalid Setpoint Value.", Label("objPELVORIA_DisplayMessage_lblMessage"));
        }

        [Fact]
        public void HybridGroupInCelsiusIsCheckedAndQueuedInFahrenheit()
        {
            InCelsius(() =>
            {
                Open("9", "CSP Hybrid");
                // 22 °C is 71.6 °F, queued as 72; 23/21 °C are 73.4/69.8 °F, whose midpoint 71.6
                // is queued as 72, and Param2 100 means a span of 4.
                Click("Button7", "PELVORIA_DB_GROUP_SetPointTemp_TextBox", "22", "PELVORIA_DB_GROUP_Cool_Above_TextBox", "23", "PELVORIA_DB_GROUP_Heat_Below_TextBox", "21");
                Assert.Equal("72/96/csp9", Queued(9705));
                Assert.Equal("72/100/csp9", Queued(9704));
            });
        }

        [Theory]
        [InlineData("CSP Plain A", "btnUpdate", "txtSetPointTemp=90", "Failed to update. Setpoint temperature must be between 55°F and 85°F.")]
        [InlineData("CSP DB node", "Button1", "DB_ONLY_COOL_ABOVE_TextBox=90&DB_ONLY_HEAT_BELOW_TextBox=70", "Failed to update. Heat Below and Cool Above must be between 55°F and 85°F.")]
        public void ValueOutsideTheFixedLimitsIsRefused(string node, string button, string typed, string message)
        {
            Open("9", node);
            // The typed string is split on '=' and '&' into the name, value pairs that Click
            // expects; 90 lies above the fixed 85 limit.
            Click(button, typed.Split('=', '&'));
            Assert.Equal(message, Label("objPELVORIA_DisplayMessage_lblMessage"));
            // Neither node may have a queued command after the refusal.
            Assert.Equal("", Queued(9701) + Queued(9703));
        }

        [Fact]
        public void OutsideTheGroupLimitsAnOperatorIsRefusedWithTheNearestValuesAndAnAdminConfirms()
        {
            // Level 2 stands for an operator and is refused outright outside the group limits
            // 60-80.
            Open("2", "CSP Plain A");
            Click("btnUpdate", "txtSetPointTemp", "82");
            Assert.Equal("Failed to update.Setpoint 82°F is outside the group setpoint limits (60°F - 80°F).", Label("objPELVORIA_DisplayMessage_lblMessage"));
            Open("2", "CSP DB node");
            // For the deadband node, 84/60 is refused and the boxes come back clamped to the group
            // limits 80/62.
            Click("Button1", "DB_ONLY_COOL_ABOVE_TextBox", "84", "DB_ONLY_HEAT_BELOW_TextBox", "60");
            Assert.Equal("80/62", Box("DB_ONLY_COOL_ABOVE_TextBox") + "/" + Box("DB_ONLY_HEAT_BELOW_TextBox"));
            Open("9", "CSP Plain A");
            // At level 9, a delta of 10 on the reading's 72 gives 82, which brings a confirm
            // script instead of a queued command.
            b.Post("__EVENTTARGET", C + "rbtnDeltaOption", C + "SetPointOption", "rbtnDeltaOption");
            Click("btnUpdate", "txtSetPointTemp", "10");
            Assert.Contains("if (confirm('Setpoint 82°F is outside the group setpoint limits (60°F - 80°F).')) document.getElementById('ctl00_ContentPlaceHolder1_ChangeSetPoint1_Confirm_Button').click();", b.Html);
            Assert.Equal("", Queued(9701));
            // Clicking the confirm button queues the 82 that was refused above.
            Click("Confirm_Button");
            Assert.Equal("82/96/csp9", Queued(9701));
        }

        [Fact]
        public void AdminConfirmOnADeadbandGroupQueuesTheBandTyped()
        {
            Open("9", "CSP Deadband");
            // 82/70 lies above the group's 80 high limit; once confirmed it is queued as midpoint
            // 76 with span 12, so Param2 is 108.
            Click("Button1", "DB_ONLY_COOL_ABOVE_TextBox", "82", "DB_ONLY_HEAT_BELOW_TextBox", "70");
            Assert.Contains("if (confirm('Heat Below and Cool Above must be within the group setpoint limits (62°F - 80°F).'))", b.Html);
            Click("Confirm_Button");
            Assert.Equal("76/108/csp9", Queued(9703));
        }

        [Fact]
        public void PendingCommandsBringTheConfirmPromptOnUpdate()
        {
            // One pending command for 9703 of the same kind (Command 1, StatusID 1000) must show
            // up in Button1's onclick confirm when the node is opened.
            Browser.Sql("INSERT INTO PELVORIA_BwdChannelData (NetworkID, HopCntAndMsgType, NodeID, Command, StatusID) VALUES (1, 10, 9703, 1, 1000)");
            Open("9", "CSP DB node");
            Assert.StartsWith("javascript:return confirm('1 command(s) for this node are still pending, a command of this kind among them. Do you want to queue this one as well?')",
                Browser.Attr(b.Tag("ctl00_ContentPlaceHolder1_ChangeSetPoint1_Button1"), "onclick"));
        }

        [Fact]
        public void CancelDropsTheTypedValueAndTheMessage()
        {
            Open("9", "CSP Plain A");
            // 90 is refused first, so a message is present for Cancel to remove.
            Click("btnUpdate", "txtSetPointTemp", "90");
            Assert.NotEqual("", Label("objPELVORIA_DisplayMessage_lblMessage"));
            // Even with 91 typed, Cancel puts the reading's 72 back into the box, hides the
            // message panel and queues nothing.
            Click("btnCancel", "txtSetPointTemp", "91");
            Assert.Equal("72", Box("txtSetPointTemp"));
            Assert.DoesNotContain("panelMessageDisplay", b.Html);
            Assert.Equal("", Queued(9701));
        }
    }
}

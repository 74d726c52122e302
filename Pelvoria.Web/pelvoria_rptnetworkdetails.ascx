<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="pelvoria_rptnetworkdetails.ascx.cs" Inherits="PELVORIA_RptNetworkDetails" %>
<%@ Register Assembly="CrystalDecisions.Web" Namespace="CrystalDecisions.Web" TagPrefix="CR" %>
<table style="font-family: Verdana; font-size: 8pt">
    <tr>
        <td>
            <asp:Label ID="Label1" runat="server" Text="Temperature Display"></asp:Label>
            <asp:DropDownList ID="TempDisplay_DropDownList" runat="server">
                <asp:ListItem Value="°F">°F</asp:ListItem>
                <asp:ListItem Value="°C">°C</asp:ListItem>
            </asp:DropDownList>
            <asp:Button ID="Update_Button" runat="server" Text="Update" OnClick="Update_Button_Click" />
            <asp:Button ID="btnViewChart" runat="server" Text="View Chart" OnClick="btnViewChart_Click" />
        </td>
    </tr>
    <tr>
        <td>
            <b>Hub</b>
            <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:PELVORIA %>"
                SelectCommand="SELECT ID, HubName FROM PELVORIA_Hub"></asp:SqlDataSource>
            <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" EmptyDataText="No hub."></asp:GridView>
        </td>
    </tr>
    <tr>
        <td>
            <b>Nodes</b>
            <asp:SqlDataSource ID="SqlDataSource2" runat="server" ConnectionString="<%$ ConnectionStrings:PELVORIA %>"
                SelectCommand="SELECT ID, NodeName, Model, Location, Rev, NetworkID, ISNULL(IsDeadband, 0) AS IsDeadband FROM PELVORIA_Nodes ORDER BY ID"></asp:SqlDataSource>
            <asp:GridView ID="GridView2" runat="server" DataSourceID="SqlDataSource2" EmptyDataText="No nodes."></asp:GridView>
        </td>
    </tr>
    <tr>
        <td>
            <b>Newest reading of each node</b>
            <asp:SqlDataSource ID="SqlDataSource3" runat="server" ConnectionString="<%$ ConnectionStrings:PELVORIA %>"
                SelectCommand="SELECT a.NodeName, CASE WHEN @TempUnitF = '0' THEN ROUND((b.AmbientTemp - 32) / 1.8, 1) ELSE b.AmbientTemp END AS ZoneTemp, CASE WHEN @TempUnitF = '0' THEN ROUND((b.SetTemp - 32) / 1.8, 1) ELSE b.SetTemp END AS SetTemp, b.BatteryStatus, b.CreatedTime FROM PELVORIA_Nodes a JOIN PELVORIA_FwdChannelData b ON a.ID = b.OrginatorID JOIN (SELECT OrginatorID, MAX(CreatedTime) CreatedTime FROM PELVORIA_FwdChannelData GROUP BY OrginatorID) c ON b.OrginatorID = c.OrginatorID AND b.CreatedTime = c.CreatedTime ORDER BY a.ID">
                <SelectParameters>
                    <asp:SessionParameter Name="TempUnitF" SessionField="TempUnitF" Type="String" />
                </SelectParameters>
            </asp:SqlDataSource>
            <asp:GridView ID="GridView3" runat="server" DataSourceID="SqlDataSource3" EmptyDataText="No readings."></asp:GridView>
        </td>
    </tr>
    <tr>
        <td>
            <CR:CrystalReportViewer ID="CrystalReportViewer1" runat="server" ReportSourceID="CrystalReportSource1" />
            <CR:CrystalReportSource ID="CrystalReportSource1" runat="server">
                <Report FileName="NetworkDetailsChart.rpt">
                    <DataSources>
                        <CR:DataSourceRef DataSourceID="SqlDataSource3" TableName="Zone temperature and setpoint of each node" />
                    </DataSources>
                </Report>
            </CR:CrystalReportSource>
        </td>
    </tr>
</table>

<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="changesetpoint.ascx.cs" Inherits="GroupInfo_ChangeSetPoint" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="cc1" %>
<%@ Register Src="pelvoria_displaymessage.ascx" TagName="DisplayMessage" TagPrefix="uc1" %>
<div style="font-family: Verdana; font-size: 8pt">
    <uc1:DisplayMessage ID="objPELVORIA_DisplayMessage" runat="server" />
    <asp:Panel ID="PELVORIA_ONLY_Panel" runat="server" Visible="false">
        <table>
            <tr><td><asp:Label ID="lblGroupName" runat="server" Text="Node Name" /></td><td><asp:Label ID="lblGroupValue" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblSetPointTemp0" runat="server" Text="Current Setpoint (°F)" /></td><td><asp:Label ID="lblSetPoint" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblSetPointTemp1" runat="server" Text="Current Zone Temp. (°F)" /></td><td><asp:Label ID="lblZoneTemp" runat="server" /></td></tr>
            <tr><td colspan="2">
                <asp:RadioButton ID="rbtnSpecificOption" runat="server" GroupName="SetPointOption" Text="Specific Setpoint" Checked="true" />
                <asp:RadioButton ID="rbtnDeltaOption" runat="server" GroupName="SetPointOption" Text="Change Setpoint By" AutoPostBack="true" OnCheckedChanged="rbtnDeltaOption_CheckedChanged" />
            </td></tr>
            <tr><td><asp:Label ID="lblSetPointTemp" runat="server" Text="Setpoint Temperature (°F)" /></td><td><asp:TextBox ID="txtSetPointTemp" runat="server" Width="50px" /></td></tr>
            <tr><td colspan="2">
                <asp:Button ID="btnUpdate" runat="server" EnableViewState="false" Text="Update" OnClick="btnUpdate_Click" />
                <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
            </td></tr>
        </table>
    </asp:Panel>
    <asp:Panel ID="DB_ONLY_Panel" runat="server" Visible="false">
        <table>
            <tr><td><asp:Label ID="DB_ONLY_Name_Label" runat="server" Text="Node Name" /></td><td><asp:Label ID="DB_Group_Value_Label" runat="server" /></td></tr>
            <tr><td><asp:Label ID="DB_ONLY_CurrentCoolAbove0_Label" runat="server" Text="Current Cool Above (°F)" /></td><td><asp:Label ID="CurrentCoolAbove_Label" runat="server" /></td></tr>
            <tr><td><asp:Label ID="DB_ONLY_CurrentHeatBelow0_Label" runat="server" Text="Current Heat Below (°F)" /></td><td><asp:Label ID="CurrentHeatBelow_Label" runat="server" /></td></tr>
            <tr><td><asp:Label ID="DB_ONLY_CurrentZoneTemp0_Label" runat="server" Text="Current Zone Temp. (°F)" /></td><td><asp:Label ID="CurrentZone_Label" runat="server" /></td></tr>
            <tr><td><asp:Label ID="DB_ONLY_CoolAbove_Label" runat="server" Text="Cool Above (°F)" /></td>
                <td><asp:TextBox ID="DB_ONLY_COOL_ABOVE_TextBox" runat="server" Width="50px" />
                    <asp:Image ID="imgUp1_Image" runat="server" ImageUrl="~/images/up.gif" AlternateText="Up" Width="15px" Height="10px" />
                    <asp:Image ID="imgDn1_Image" runat="server" ImageUrl="~/images/down.gif" AlternateText="Down" Width="15px" Height="10px" /></td></tr>
            <tr><td><asp:Label ID="DB_ONLY_HeatBelow_Label" runat="server" Text="Heat Below (°F)" /></td>
                <td><asp:TextBox ID="DB_ONLY_HEAT_BELOW_TextBox" runat="server" Width="50px" />
                    <asp:Image ID="imgUp2_Image" runat="server" ImageUrl="~/images/up.gif" AlternateText="Up" Width="15px" Height="10px" />
                    <asp:Image ID="imgDn2_Image" runat="server" ImageUrl="~/images/down.gif" AlternateText="Down" Width="15px" Height="10px" /></td></tr>
            <tr><td colspan="2"><asp:Button ID="Button1" runat="server" EnableViewState="false" Text="Update" OnClick="btnUpdate_DB_ONLY_Click" /></td></tr>
        </table>
        <cc1:NumericUpDownExtender ID="DB_ONLY_UPDN1_NumericUpDownExtender" runat="server" TargetControlID="DB_ONLY_COOL_ABOVE_TextBox"
            TargetButtonUpID="imgUp1_Image" TargetButtonDownID="imgDn1_Image" Minimum="0" Maximum="99" Step="1" />
        <cc1:NumericUpDownExtender ID="DB_ONLY_UPDN2_NumericUpDownExtender" runat="server" TargetControlID="DB_ONLY_HEAT_BELOW_TextBox"
            TargetButtonUpID="imgUp2_Image" TargetButtonDownID="imgDn2_Image" Minimum="0" Maximum="99" Step="1" />
    </asp:Panel>
    <asp:Panel ID="DB_PELVORIA_Group_Panel" runat="server" Visible="false">
        <table>
            <tr><td>Group Name (nodes without deadband)</td><td><asp:Label ID="DB_PELVORIA_Group1_Value_Label" runat="server" /></td></tr>
            <tr><td colspan="2">
                <asp:RadioButton ID="rbtnSpecificOption_DB_PELVORIA" runat="server" GroupName="SetPointOption_DB_PELVORIA" Text="Specific Setpoint" Checked="true" AutoPostBack="true" OnCheckedChanged="rbtnSpecificOption_DB_PELVORIA_CheckedChanged" />
                <asp:RadioButton ID="rbtnDeltaOption_DB_PELVORIA" runat="server" GroupName="SetPointOption_DB_PELVORIA" Text="Change Setpoint By" AutoPostBack="true" OnCheckedChanged="rbtnSpecificOption_DB_PELVORIA_CheckedChanged" />
            </td></tr>
            <tr><td><asp:Label ID="PELVORIA_DB_SetPointTemp_Label" runat="server" Text="Setpoint Temperature (°F)" /></td><td><asp:TextBox ID="PELVORIA_DB_GROUP_SetPointTemp_TextBox" runat="server" Width="50px" /></td></tr>
            <tr><td>Group Name (deadband nodes)</td><td><asp:Label ID="DB_PELVORIA_Group2_Value_Label" runat="server" /></td></tr>
            <tr><td><asp:Label ID="PELVORIA_DB_GROUP_CoolAbove_Label" runat="server" Text="Cool Above (°F)" /></td><td><asp:TextBox ID="PELVORIA_DB_GROUP_Cool_Above_TextBox" runat="server" Width="50px" /></td></tr>
            <tr><td><asp:Label ID="PELVORIA_DB_GROUP_HeatBelow_Label" runat="server" Text="Heat Below (°F)" /></td><td><asp:TextBox ID="PELVORIA_DB_GROUP_Heat_Below_TextBox" runat="server" Width="50px" /></td></tr>
            <tr><td colspan="2"><asp:Button ID="Button7" runat="server" EnableViewState="false" Text="Update" OnClick="btnUpdate_DB_PELVORIA_Click" /></td></tr>
        </table>
    </asp:Panel>
    <asp:Button ID="Confirm_Button" runat="server" Text="Confirm" OnClick="btnConfirm_Click" style="display: none" />
</div>

<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" CodeBehind="GroupInfo.aspx.cs" Inherits="GroupInfo" Title="PELVORIA - Change Setpoint" %>
<%@ Register Src="changesetpoint.ascx" TagName="ChangeSetPoint" TagPrefix="uc1" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:HiddenField ID="hdnGroupName" runat="server" />
    <asp:HiddenField ID="hdnGroupType" runat="server" />
    <asp:HiddenField ID="hdnNodeDetail" runat="server" />
    <asp:HiddenField ID="hdnGroupValue" runat="server" />
    <asp:HiddenField ID="hdnTreeViewChange" runat="server" />
    <table>
        <tr>
            <td valign="top">
                <asp:Panel ID="panelTreeview" runat="server" Visible="false">
                    <asp:Label ID="lblGroupStructure" runat="server" Text="Group Structure" Font-Bold="true" Visible="false" />
                    <asp:TreeView ID="TreeView1" runat="server" Visible="false" NodeStyle-Font-Names="Verdana" NodeStyle-Font-Size="8pt" NodeStyle-ForeColor="Black" OnSelectedNodeChanged="TreeView1_SelectedNodeChanged" />
                </asp:Panel>
            </td>
            <td valign="top">
                <uc1:ChangeSetPoint ID="ChangeSetPoint1" runat="server" />
            </td>
        </tr>
    </table>
</asp:Content>

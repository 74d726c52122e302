<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="pelvoria_displaymessage.ascx.cs" Inherits="PELVORIA_DisplayMessage" %>
<asp:Panel ID="panelMessageDisplay" runat="server" Visible="false">
    <asp:Label ID="lblMessage" runat="server" Font-Names="Verdana" Font-Size="8pt"></asp:Label>
</asp:Panel>

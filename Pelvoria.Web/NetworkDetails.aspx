<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Register Src="pelvoria_rptnetworkdetails.ascx" TagName="RptNetworkDetails" TagPrefix="uc1" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>PELVORIA - Network Details</title>
</head>
<body>
    <form id="form1" runat="server">
        <uc1:RptNetworkDetails ID="RptNetworkDetails1" runat="server" />
    </form>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PELVORIA_InternalError.aspx.cs" Inherits="PELVORIA_InternalError" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>PELVORIA - Internal Error</title>
</head>
<body>
    <form id="form1" runat="server">
        <h2>Internal Error</h2>
        <p>An internal error occurred while processing your request. Please try again later or contact the system administrator.</p>
        <p><a href="./">Return to PELVORIA</a></p>
    </form>
</body>
</html>

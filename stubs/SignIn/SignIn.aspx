<%-- Stand-in for the PELVORIA sign-in, which this repository does not hold: it sets the session's
     UserID, UserName and SecurityLevel ("9" admin, "2" operator) from what is typed, with no
     password check. Pelvoria.Web/site.sh copies it into the site root. --%>
<%@ Page Language="C#" %>
<script runat="server">
    protected void btnSignIn_Click(object sender, EventArgs e)
    {
        Session["UserID"] = txtUserID.Text;
        Session["UserName"] = txtUserName.Text;
        Session["SecurityLevel"] = ddlSecurityLevel.SelectedValue;
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        lblSignedIn.Text = Session["UserID"].ToString() == "" ? "Not signed in."
            : "Signed in as " + Session["UserName"] + " (user " + Session["UserID"] + ", security level " + Session["SecurityLevel"] + ").";
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>PELVORIA - Sign In</title>
</head>
<body style="font-family: Verdana; font-size: 8pt">
    <form id="form1" runat="server">
        <h3>PELVORIA Sign In (stand-in)</h3>
        User ID <asp:TextBox ID="txtUserID" runat="server" /><br />
        User Name <asp:TextBox ID="txtUserName" runat="server" /><br />
        Security Level <asp:DropDownList ID="ddlSecurityLevel" runat="server">
            <asp:ListItem Value="9">9 - Administrator</asp:ListItem>
            <asp:ListItem Value="2">2 - Operator</asp:ListItem>
        </asp:DropDownList><br />
        <asp:Button ID="btnSignIn" runat="server" Text="Sign In" OnClick="btnSignIn_Click" />
        <p><asp:Label ID="lblSignedIn" runat="server" /></p>
        <p><a href="GroupInfo.aspx">Change setpoint</a> | <a href="NetworkDetails.aspx">Network details</a></p>
    </form>
</body>
</html>

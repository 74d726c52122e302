/*
 * Shows a text message on the hosting page, either inline in a label and panel (red for errors,
 * black otherwise) or as a message box built by PELVORIA_Common. Callers set Message, and
 * ConfirmButtonID for the confirm box, before calling a display method, since each one reads those
 * stored fields when it is called.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class PELVORIA_DisplayMessage : System.Web.UI.UserControl
{
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }


    string strMessage;
    string strConfirmButtonID;
    PELVORIA_Common objCommon;

    public string Message
    {
        get { return strMessage; }
        set { strMessage = value; }
    }

    public string ConfirmButtonID
    {
        get { return strConfirmButtonID; }
        set { strConfirmButtonID = value; }
    }


    public PELVORIA_DisplayMessage()
    {
        // Starting both strings as "" means a display call made before they are set shows empty
        // text rather than null.
        strMessage = "";
        strConfirmButtonID = "";
        objCommon = new PELVORIA_Common() ;
    }

    public void DisplayError()
    {
        lblMessage.Text = strMessage;
        lblMessage.ForeColor = System.Drawing.Color.Red;
        panelMessageDisplay.Visible = true;
    }

     public void DisplayMessage()
    {
        lblMessage.Text = strMessage;
        lblMessage.ForeColor = System.Drawing.Color.Black;
        panelMessageDisplay.Visible = true;
    }

    public void DisplayMessageBox()
    {
        objCommon.DisplayMessageBox(Page, strMessage);
    }

    /// <summary>
    /// Only hides the panel, so the label keeps its last text and color until the next display
    /// call.
    /// </summary>
    public void HideError()
    {
        panelMessageDisplay.Visible = false;
    }


    public void DisplayConfirmMessageBox()
    {
        objCommon.DisplayConfirmMessageBox(Page, strMessage, strConfirmButtonID);
    }
}

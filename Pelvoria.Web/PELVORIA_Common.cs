using System.Web;
using System.Web.UI;

/// <summary>
/// Site helpers shared by the PELVORIA controls (the class the code-behind files name).
/// </summary>
public class PELVORIA_Common
{
    /// <summary>
    /// Shows the message in a browser alert when the page has loaded.
    /// </summary>
    public void DisplayMessageBox(Page objPage, string strMessage)
    {
        objPage.ClientScript.RegisterStartupScript(typeof(PELVORIA_Common), "PELVORIA_MessageBox",
            "alert('" + HttpUtility.JavaScriptStringEncode(strMessage) + "');", true);
    }

    /// <summary>
    /// Asks the message in a browser confirm box; OK clicks the button whose client id is given.
    /// </summary>
    public void DisplayConfirmMessageBox(Page objPage, string strMessage, string strConfirmButtonID)
    {
        objPage.ClientScript.RegisterStartupScript(typeof(PELVORIA_Common), "PELVORIA_ConfirmMessageBox",
            "if (confirm('" + HttpUtility.JavaScriptStringEncode(strMessage) + "')) document.getElementById('"
            + HttpUtility.JavaScriptStringEncode(strConfirmButtonID) + "').click();", true);
    }

    /// <summary>
    /// Command code of a setpoint change in the back-channel queue (DorraTia's constSetTemp).
    /// </summary>
    public readonly int constintCmdSetPoint = 1;

    /// <summary>
    /// Number of commands still pending in the back-channel queue for the node.
    /// </summary>
    public int IsBCDExist(int intNodeID)
    {
        return new DorraTia.BCDCommandBuilder().IsBCDExist(intNodeID);
    }

    /// <summary>
    /// The question asked before queuing another command for a node that has pending ones.
    /// </summary>
    public string BCDAlertMessage(int intNodeID, int intBCDCount, int intCommand)
    {
        bool blnSameCommand = new DorraTia.BCDCommandBuilder().IsBCDExist(intNodeID, intCommand);
        return intBCDCount + " command(s) for this node are still pending" + (blnSameCommand ? ", a command of this kind among them" : "")
            + ". Do you want to queue this one as well?";
    }
}

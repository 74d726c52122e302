public partial class PELVORIA_DisplayMessage
{
    protected global::System.Web.UI.WebControls.Panel panelMessageDisplay;

    protected global::System.Web.UI.WebControls.Label lblMessage;
}

using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class PELVORIA_InternalError : System.Web.UI.Page
{
    /// <summary>
    /// Empty handler: the error page runs no code of its own when loading.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {

    }
}

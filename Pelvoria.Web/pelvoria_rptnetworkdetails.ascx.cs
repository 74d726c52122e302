using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class PELVORIA_RptNetworkDetails : System.Web.UI.UserControl
{

    #region *** Properties ***

    /// <summary>
    /// Direct access to the collection of Profile properties.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        // Casts the context profile to the default profile type, so the cast only succeeds while
        // the site uses that profile class.
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

    /// <summary>
    /// Direct access to the collection of Application level properties.
    /// </summary>
    protected ASP.global_asax ApplicationInstance
    {
        // Casts to the site's global application class, so members defined there can be reached
        // without a cast at each use.
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    #endregion

    #region *** Page Events ***

    /// <summary>
    /// Executed when the output stream is generated
    /// </summary>
    protected void Page_PreRender(object sender, EventArgs e)
    {

        // Compares the session value as text, so only the exact string "1" selects Fahrenheit; any
        // other stored value falls back to Celsius. This runs on every render, so the list always
        // shows the session setting rather than what the user last picked.
        if (Session["TempUnitF"].ToString() == "1") TempDisplay_DropDownList.SelectedValue = "°F";
        else TempDisplay_DropDownList.SelectedValue = "°C";
    }

    /// <summary>
    /// Executed after this object is disposed.
    /// </summary>
    protected void Page_UnLoad(object sender, EventArgs e)
    {

    }

    #endregion

    #region *** Control Events ***

    protected void btnViewChart_Click(object sender, EventArgs e)
    {

       
    }

    protected void Update_Button_Click(object sender, EventArgs e)
    {

        //////////////////////////////////////////////
        // Modified for TempUnit (Celsius/Fahrenheit)

        Microsoft.Win32.RegistryKey zRegistry_Key;
        string zTemperatureUnit_F = "1";

        // Get the key for the Registry
        zRegistry_Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Cypress_PELVORIA", true);

        // Anything other than the exact "°C" entry is treated as Fahrenheit, so the unit defaults
        // to "1".
        if (TempDisplay_DropDownList.SelectedValue == "°C")
        {
            zTemperatureUnit_F = "0";
        }

        // Change Value in the Registry directly first
        zRegistry_Key.SetValue("TemperatureUnit_F", zTemperatureUnit_F);

        //Close the Registry Key
        zRegistry_Key.Close();

        // Change the session variable too - so that the Reports know to pick up the new value
        Session["TempUnitF"] = zTemperatureUnit_F;

    }
    #endregion

    #region *** Methods ***

    private void populateGridView()
    {
        //Load the dataviewer for the selected table
      
            SqlDataSource1.DataBind();
            // Each grid is bound to its data source by ID before binding, and the three pairs are
            // handled the same way, in order.
            GridView1.DataSourceID = SqlDataSource1.ID;
            GridView1.DataBind();

            SqlDataSource2.DataBind();
            GridView2.DataSourceID = SqlDataSource2.ID;
            GridView2.DataBind();

            SqlDataSource3.DataBind();
            GridView3.DataSourceID = SqlDataSource3.ID;
            GridView3.DataBind();
        
    }

    #endregion

}

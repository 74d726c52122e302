public partial class PELVORIA_RptNetworkDetails
{
    protected global::System.Web.UI.WebControls.Button btnViewChart;

    protected global::System.Web.UI.WebControls.Label Label1;

    protected global::System.Web.UI.WebControls.DropDownList TempDisplay_DropDownList;

    protected global::System.Web.UI.WebControls.Button Update_Button;

    protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource1;

    protected global::System.Web.UI.WebControls.GridView GridView1;

    protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource2;

    protected global::System.Web.UI.WebControls.GridView GridView2;

    protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource3;

    protected global::System.Web.UI.WebControls.GridView GridView3;

    protected global::CrystalDecisions.Web.CrystalReportViewer CrystalReportViewer1;

    protected global::CrystalDecisions.Web.CrystalReportSource CrystalReportSource1;
}

public partial class GroupInfo
{
    protected global::System.Web.UI.WebControls.HiddenField hdnGroupName;

    protected global::System.Web.UI.WebControls.HiddenField hdnGroupType;

    protected global::System.Web.UI.WebControls.HiddenField hdnNodeDetail;

    protected global::System.Web.UI.WebControls.HiddenField hdnGroupValue;

    protected global::System.Web.UI.WebControls.HiddenField hdnTreeViewChange;

    protected global::System.Web.UI.WebControls.Panel panelTreeview;

    protected global::System.Web.UI.WebControls.Label lblGroupStructure;

    protected global::System.Web.UI.WebControls.TreeView TreeView1;

    protected global::GroupInfo_ChangeSetPoint ChangeSetPoint1;
}

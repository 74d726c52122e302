using System;
using System.Data;
using System.Web.UI.WebControls;
using Microsoft.Practices.EnterpriseLibrary.Data;

/// <summary>
/// Host of the change-setpoint control: the tree of groups with their nodes, and the hidden fields the
/// control reads (name, GROUP or NODE, DB/HYBRID/PELVORIA, id, and whether the pick is new).
/// </summary>
public partial class GroupInfo : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (IsPostBack)
            return;
        TreeNode objRoot = new TreeNode("Groups", "ROOT");
        objRoot.SelectAction = TreeNodeSelectAction.Expand;
        TreeView1.Nodes.Add(objRoot);
        Database db = DatabaseFactory.CreateDatabase();
        DataSet dsGroups = db.ExecuteDataSet(db.GetSqlStringCommand(
            "SELECT g.NodeGroupID, g.NodeGroupName, n.ID, n.NodeName, n.IsDeadband FROM PELVORIA_NodeGroupSetPoint g "
            + "LEFT JOIN PELVORIA_NodeGroupDetails d ON d.NodeGroupID = g.NodeGroupID LEFT JOIN PELVORIA_Nodes n ON n.ID = d.NodeID "
            + "ORDER BY g.NodeGroupID, n.ID"));
        TreeNode objGroup = null;
        int intDeadband = 0, intNodes = 0;
        foreach (DataRow objRow in dsGroups.Tables[0].Rows)
        {
            if (objGroup == null || objGroup.Value.Split(':')[1] != objRow["NodeGroupID"].ToString())
            {
                SetGroupDetail(objGroup, intDeadband, intNodes);
                objGroup = new TreeNode(objRow["NodeGroupName"].ToString(), "GROUP:" + objRow["NodeGroupID"]);
                objRoot.ChildNodes.Add(objGroup);
                intDeadband = intNodes = 0;
            }
            if (objRow["ID"] == DBNull.Value)
                continue;
            bool blnDeadband = objRow["IsDeadband"] != DBNull.Value && Convert.ToBoolean(objRow["IsDeadband"]);
            objGroup.ChildNodes.Add(new TreeNode(objRow["NodeName"].ToString(), "NODE:" + objRow["ID"] + ":" + (blnDeadband ? "DB" : "PELVORIA")));
            intNodes++;
            if (blnDeadband)
                intDeadband++;
        }
        SetGroupDetail(objGroup, intDeadband, intNodes);
        ChangeSetPoint1.makeTreeViewVisible();
    }

    /// <summary>A group is DB when all its nodes are deadband, PELVORIA when none is, HYBRID when mixed.</summary>
    private static void SetGroupDetail(TreeNode objGroup, int intDeadband, int intNodes)
    {
        if (objGroup != null)
            objGroup.Value += intDeadband == 0 ? ":PELVORIA" : intDeadband == intNodes ? ":DB" : ":HYBRID";
    }

    protected void TreeView1_SelectedNodeChanged(object sender, EventArgs e)
    {
        // The root (which Mono also reports when makeTreeViewVisible selects it) names no group or node.
        string[] strParts = TreeView1.SelectedNode.Value.Split(':');
        if (strParts.Length < 3)
            return;
        hdnGroupName.Value = TreeView1.SelectedNode.Text;
        hdnGroupType.Value = strParts[0];
        hdnGroupValue.Value = strParts[1];
        hdnNodeDetail.Value = strParts[2];
        hdnTreeViewChange.Value = "YES";
    }
}

using System;
using System.Data;
using System.Web;
using DorraTia;
using Microsoft.Practices.EnterpriseLibrary.Data;

/// <summary>
/// Site rules for changing setpoints: the node's newest reading, the fixed limits of the command
/// builder (55-85 °F, a deadband span of at most 31 °F), the group setpoint limits kept in
/// PELVORIA_NodeGroupSetPoint (°F), and the queuing through DorraTia's BCDCommandBuilder.
/// </summary>
public class PELVORIA_BusinessLayer
{
    private bool blnDeltaSetpointFlag = false;

    /// <summary>When true the setpoint value is a change to each node's current setpoint.</summary>
    public bool DeltaSetpointFlag
    {
        get { return blnDeltaSetpointFlag; }
        set { blnDeltaSetpointFlag = value; }
    }

    private static bool IsCelsius
    {
        get { return HttpContext.Current.Session["TempUnitF"].ToString() == "0"; }
    }

    private static string Unit
    {
        get { return IsCelsius ? "°C" : "°F"; }
    }

    private static DataTable Query(string strSQL, string strName, int intValue)
    {
        Database db = DatabaseFactory.CreateDatabase();
        System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(strSQL);
        db.AddInParameter(dbCommand, strName, DbType.Int32, intValue);
        return db.ExecuteDataSet(dbCommand).Tables[0];
    }

    /// <summary>
    /// Setpoint, zone temperature and deadband span (°F) of the node's newest reading; "N/A" when
    /// the node has no reading, an empty span when the reading carries none. The id alone names the
    /// node, so strNodeName is not needed.
    /// </summary>
    public void GetNodeCurrentTemp(int intNodeID, string strNodeName, out string strSetPoint, out string strCurrentTemp, out string strSetPointDeltaValue)
    {
        DataTable dtReading = Query("SELECT TOP 1 SetTemp, AmbientTemp, DeadbandSpan FROM PELVORIA_FwdChannelData "
            + "WHERE OrginatorID=@p_NodeID ORDER BY CreatedTime DESC", "@p_NodeID", intNodeID);
        strSetPoint = strCurrentTemp = strSetPointDeltaValue = "N/A";
        if (dtReading.Rows.Count == 0)
            return;
        DataRow objRow = dtReading.Rows[0];
        if (objRow["SetTemp"] != DBNull.Value)
            strSetPoint = Convert.ToInt32(objRow["SetTemp"]).ToString();
        if (objRow["AmbientTemp"] != DBNull.Value)
            strCurrentTemp = Convert.ToDouble(objRow["AmbientTemp"]).ToString();
        strSetPointDeltaValue = objRow["DeadbandSpan"] == DBNull.Value ? "" : Convert.ToInt32(objRow["DeadbandSpan"]).ToString();
    }

    /// <summary>A whole number; an absolute setpoint within 55-85 °F, a change within -30..30 °F.</summary>
    public bool ValidatePELVORIAToFixLimits(string strSetPointTemp, out string strErrorDescription, bool blnDelta)
    {
        int intValue;
        strErrorDescription = "";
        if (!int.TryParse(strSetPointTemp, out intValue))
            strErrorDescription = "Setpoint temperature must be a whole number.";
        else if (blnDelta && (intValue < -30 || intValue > 30))
            strErrorDescription = "Setpoint change must be between -30°F and 30°F.";
        else if (!blnDelta && (intValue < 55 || intValue > 85))
            strErrorDescription = "Setpoint temperature must be between 55°F and 85°F.";
        return strErrorDescription == "";
    }

    /// <summary>
    /// Low and high setpoint limit (°F) of the group, or (intGroupID -1) of the node's group.
    /// False when no limits are kept.
    /// </summary>
    private static bool GetGroupLimits(int intGroupID, int intNodeID, out int intLow, out int intHigh)
    {
        DataTable dtLimits = intGroupID == -1
            ? Query("SELECT TOP 1 s.SetPointLowLimit, s.SetPointHighLimit FROM PELVORIA_NodeGroupSetPoint s JOIN PELVORIA_NodeGroupDetails d "
                + "ON d.NodeGroupID = s.NodeGroupID WHERE d.NodeID=@p_ID ORDER BY s.NodeGroupID", "@p_ID", intNodeID)
            : Query("SELECT SetPointLowLimit, SetPointHighLimit FROM PELVORIA_NodeGroupSetPoint WHERE NodeGroupID=@p_ID", "@p_ID", intGroupID);
        intLow = intHigh = 0;
        if (dtLimits.Rows.Count == 0 || dtLimits.Rows[0][0] == DBNull.Value || dtLimits.Rows[0][1] == DBNull.Value)
            return false;
        intLow = Convert.ToInt32(dtLimits.Rows[0][0]);
        intHigh = Convert.ToInt32(dtLimits.Rows[0][1]);
        return true;
    }

    /// <summary>
    /// The resulting setpoint (°F; the current one plus the change when DeltaSetpointFlag is set)
    /// against the setpoint limits of the group, or of the node's group.
    /// </summary>
    public bool ValidateSetTemp(string strSetPointTemp, int intID, string strGroupType, string strSetPoint, out string strErrorDescription)
    {
        int intLow, intHigh, intCurrent;
        strErrorDescription = "";
        if (!GetGroupLimits(strGroupType == "GROUP" ? intID : -1, intID, out intLow, out intHigh))
            return true;
        int intValue = int.Parse(strSetPointTemp);
        if (blnDeltaSetpointFlag)
        {
            if (!int.TryParse(strSetPoint, out intCurrent))
                return true;
            intValue += intCurrent;
        }
        if (intValue >= intLow && intValue <= intHigh)
            return true;
        strErrorDescription = "Setpoint " + intValue + "°F is outside the group setpoint limits (" + intLow + "°F - " + intHigh + "°F).";
        return false;
    }

    /// <summary>
    /// Cool above and heat below in the session's unit: within 55-85 °F and at most 31 °F apart
    /// (the five bits of the span in Param2).
    /// </summary>
    public bool ValidateDBToFixLimits(int intHeatBelow, int intCoolAbove, out string strErrorDescription)
    {
        int intSpan = intCoolAbove - intHeatBelow;
        if (IsCelsius)
        {
            intHeatBelow = (int)Math.Round(intHeatBelow * 1.8) + 32;
            intCoolAbove = (int)Math.Round(intCoolAbove * 1.8) + 32;
            intSpan = (int)Math.Round(intSpan * 1.8);
        }
        strErrorDescription = "";
        if (intHeatBelow < 55 || intCoolAbove > 85)
            strErrorDescription = "Heat Below and Cool Above must be between 55°F and 85°F.";
        else if (intSpan > 31)
            strErrorDescription = "Cool Above may be at most 31°F above Heat Below.";
        return strErrorDescription == "";
    }

    /// <summary>The group's limits in the session's unit: low rounded up, high rounded down.</summary>
    private static bool GetSessionLimits(int intGroupID, int intNodeID, out int intLow, out int intHigh)
    {
        bool blnFound = GetGroupLimits(intGroupID, intNodeID, out intLow, out intHigh);
        if (IsCelsius)
        {
            intLow = (int)Math.Ceiling((intLow - 32) / 1.8);
            intHigh = (int)Math.Floor((intHigh - 32) / 1.8);
        }
        return blnFound;
    }

    /// <summary>Cool above and heat below (session's unit) within the group's setpoint limits.</summary>
    public bool ValidateDBSetPointLimits(int intGroupID, int intCoolAbove, int intHeatBelow, out string strErrorDescription)
    {
        int intHeatBelowValue, intCoolAboveValue;
        return ValidateDBSetpointToLimits(intGroupID, 0, intHeatBelow, intCoolAbove, out intHeatBelowValue, out intCoolAboveValue, out strErrorDescription);
    }

    /// <summary>
    /// Cool above and heat below (session's unit) against the limits of the group, or (intGroupID
    /// -1) of the node's group. When outside, gives back the nearest values inside the limits.
    /// </summary>
    public bool ValidateDBSetpointToLimits(int intGroupID, int intNodeID, int intHeatBelow, int intCoolAbove, out int intHeatBelowValue, out int intCoolAboveValue, out string strErrorDescription)
    {
        int intLow, intHigh;
        intHeatBelowValue = intHeatBelow;
        intCoolAboveValue = intCoolAbove;
        strErrorDescription = "";
        if (!GetSessionLimits(intGroupID, intNodeID, out intLow, out intHigh) || (intHeatBelow >= intLow && intCoolAbove <= intHigh))
            return true;
        intHeatBelowValue = Math.Min(Math.Max(intHeatBelow, intLow), intHigh);
        intCoolAboveValue = Math.Max(Math.Min(intCoolAbove, intHigh), intLow);
        strErrorDescription = "Heat Below and Cool Above must be within the group setpoint limits (" + intLow + Unit + " - " + intHigh + Unit + ").";
        return false;
    }

    /// <summary>
    /// Queues the setpoint (°F, or the change when DeltaSetpointFlag is set) with the deadband span
    /// for a node, or for every node of a group (strGroupType "GROUP").
    /// </summary>
    public bool UpdateSetPoint(int intID, string strGroupType, string strSetPointTemp, string strUserID, int intDBSpan)
    {
        BCDCommandBuilder objBCDCommandBuilder = new BCDCommandBuilder();
        objBCDCommandBuilder.CreatedBy = strUserID;
        objBCDCommandBuilder.DeltaSetpointFlag = blnDeltaSetpointFlag;
        if (strGroupType == "GROUP")
            return objBCDCommandBuilder.ChangeSetPoint(0, intID, int.Parse(strSetPointTemp), intDBSpan);
        return objBCDCommandBuilder.ChangeSetPoint(intID, 0, int.Parse(strSetPointTemp), intDBSpan);
    }
}

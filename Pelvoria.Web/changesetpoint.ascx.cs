/*
 * Shows the current setpoint and zone temperature of the node or group picked on the parent page,
 * and lets the user send a new setpoint or a cool-above/heat-below pair. Page_PreRender reads the
 * parent's hidden fields, picks a panel through UpdateUI and fills the labels, converting °F
 * readings to °C when Session["TempUnitF"] is "0". Each update button validates its inputs through
 * the business layer and then calls UpdateChangeSetPoint, which rereads the same text boxes,
 * converts them back to °F and queues the change. Security level 9 gets a confirm box instead of
 * an error, and a non-empty ConfirmButtonID stops Page_PreRender from clearing the values entered.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using AjaxControlToolkit;
using DorraTia;


  public partial class GroupInfo_ChangeSetPoint : System.Web.UI.UserControl
  {
    /// <summary>
    /// Created with each control instance, so there is one per request. A DeltaSetpointFlag set on
    /// it by a click handler is still set when UpdateChangeSetPoint calls UpdateSetPoint later in
    /// the same request.
    /// </summary>
    private PELVORIA_BusinessLayer objBusinessLayer = new PELVORIA_BusinessLayer();
    private PELVORIA_Common objCommon = new PELVORIA_Common();


    protected void Page_Load(object sender, EventArgs e)
    {


    }

    /// <summary>
    /// Runs after the click handlers, so it sees the ConfirmButtonID and text box values they left.
    /// It works only on postback, and reads the parent's hidden fields only when the form posted
    /// values. A missing session key or hidden field throws inside the try and is shown as the
    /// node-information failure.
    /// </summary>
    protected void Page_PreRender(object sender, EventArgs e)
    {
        try
        {       
            if (IsPostBack)
            {
                // Stays 0 for a group selection or when no form values were posted, and 0 is then
                // what IsBCDExist receives below.
                int intGroupValue = 0;
                if (Request.Form.Count > 0)
                {
                    // lblGroupValue shows the tree selection's display name, whatever its type.
                    HiddenField objHiddenField = (HiddenField)Parent.FindControl("hdnGroupName");

                    lblGroupValue.Text = objHiddenField.Value;

                    objHiddenField = (HiddenField)Parent.FindControl("hdnGroupType");

                    string strGroupType = objHiddenField.Value;

                    // A group selection chooses the panel by GroupType; any other value is treated
                    // as a single node and chooses it by NodeType.
                    if (strGroupType == "GROUP")
                    {
                        objHiddenField = (HiddenField)Parent.FindControl("hdnNodeDetail");

                        string strNodeType = objHiddenField.Value;

                        //Selected option is Sub Group
                        if (strNodeType == "DB")
                        {
                            UpdateUI("", "DB_GROUP");
                        }
                        else if (strNodeType == "HYBRID")
                        {
                            UpdateUI("", "PELVORIA_DB_GROUP");
                        }
                        else
                        {
                            // Any node detail other than DB or HYBRID, empty included, falls to
                            // the PELVORIA group panel.
                            UpdateUI("", "PELVORIA_GROUP");
                        }

                        lblGroupName.Text = "Group Name";
                        // An empty ConfirmButtonID means no click handler in this request set a
                        // confirm target or "OK", so the readings of the previous selection are
                        // wiped; otherwise the values on screen are kept.
                        if (objPELVORIA_DisplayMessage.ConfirmButtonID == "")
                        {
                            lblSetPoint.Text = "";
                            lblZoneTemp.Text = "";
                            txtSetPointTemp.Text = "";
                            CurrentCoolAbove_Label.Text = "";
                            CurrentHeatBelow_Label.Text = "";
                            CurrentZone_Label.Text = "";
                            DB_ONLY_COOL_ABOVE_TextBox.Text = "";
                            DB_ONLY_HEAT_BELOW_TextBox.Text = "";
                        }

                        // Group changes cannot be stepped with the up/down buttons; the node
                        // branch turns both extenders back on.
                        DB_ONLY_UPDN1_NumericUpDownExtender.Enabled = false;
                        DB_ONLY_UPDN2_NumericUpDownExtender.Enabled = false;
                        DB_ONLY_Name_Label.Text = "Group Name";


                    }
                    else
                    {

                        DB_ONLY_Name_Label.Text = "Node Name";
                        DB_ONLY_UPDN1_NumericUpDownExtender.Enabled = true;
                        DB_ONLY_UPDN2_NumericUpDownExtender.Enabled = true;

                        objHiddenField = (HiddenField)Parent.FindControl("hdnNodeDetail");
                        string strNodeType = objHiddenField.Value;

                        if (strNodeType == "DB")
                        {
                            // Any node detail but DB, including HYBRID or empty, shows the
                            // PELVORIA panel.
                            UpdateUI("DB", "");
                        }
                        else
                        {
                            UpdateUI("PELVORIA", "");
                        }

                        // Throws FormatException when hdnGroupValue is empty or not a whole
                        // number, which lands in the catch.
                        intGroupValue = int.Parse(((HiddenField)Parent.FindControl("hdnGroupValue")).Value);
                        // Readings are refreshed from the node only when no confirm or success is
                        // pending, so a suggested or entered value left by a click handler is not
                        // overwritten.
                        if (objPELVORIA_DisplayMessage.ConfirmButtonID == "")
                        {
                            lblGroupName.Text = "Node Name";
                            // GetNodeCurrentTemp returns the three values as strings that the code
                            // below treats as °F; the delta may be empty or "N/A", and both cases
                            // are checked before parsing.
                            string strSetPoint = "";
                            string strCurrentTemp = "";
                            string strSetPointDeltaValue = "";
                            //Get Setpoint,Current zone temperature from BCD and save value in text box for updation
                            objBusinessLayer.GetNodeCurrentTemp(intGroupValue, "", out strSetPoint, out strCurrentTemp, out strSetPointDeltaValue);
                            // A node without a reading has no value to convert: N/A is shown as it is.
                            if (Session["TempUnitF"].ToString() == "0" && strSetPointDeltaValue != "N/A")
                            {
                                // Celsius display. Example: a setpoint of 72 gives (72 − 32) / 1.8
                                // = 22.22, rounded to 22; a zone reading of 71.6 gives 22 to two
                                // decimals. The setpoint is parsed as int, so a setpoint string
                                // with a decimal point throws.
                                float fltCurrentTemp = float.Parse(strCurrentTemp);
                                lblSetPoint.Text = Math.Round((int.Parse(strSetPoint) - 32) / 1.8).ToString();
                                lblZoneTemp.Text = Math.Round((fltCurrentTemp - 32.0) / 1.8, 2).ToString();
                                txtSetPointTemp.Text = lblSetPoint.Text;

                                //Find Current Cool And Heat Above-below Values and save in it text box
                                if (strSetPointDeltaValue != "")
                                {
                                    // The delta is a difference, so it is scaled by 1.8 with no 32
                                    // offset: a 4 °F span becomes 2.22, rounded to 2.
                                    int intSetPointDeltaValue = (int)Math.Round(float.Parse(strSetPointDeltaValue) / 1.8);
                                    float fltCurrentSetPoint = float.Parse(lblSetPoint.Text);

                                    // Splits the span around the setpoint and gives the odd degree
                                    // to the cool side. A setpoint of 22 with delta 2 gives
                                    // truncate(47 / 2) = 23 for cool above and 23 − 2 = 21 for
                                    // heat below; delta 3 gives 24 and 21.
                                    CurrentCoolAbove_Label.Text = Math.Truncate((2 * fltCurrentSetPoint + intSetPointDeltaValue + 1) / 2).ToString();
                                    CurrentHeatBelow_Label.Text = (Math.Truncate((2 * fltCurrentSetPoint + intSetPointDeltaValue + 1) / 2) - intSetPointDeltaValue).ToString();

                                    CurrentZone_Label.Text = Math.Round((fltCurrentTemp - 32.0) / 1.8, 2).ToString();
                                    // The editable boxes start at the current cool/heat values, so
                                    // a DB update sent from them changes only what the user edits.
                                    DB_ONLY_COOL_ABOVE_TextBox.Text = CurrentCoolAbove_Label.Text;
                                    DB_ONLY_HEAT_BELOW_TextBox.Text = CurrentHeatBelow_Label.Text;


                                }

                            }
                            else
                            {
                                // Fahrenheit sessions, and °C sessions whose delta is "N/A", show
                                // the raw strings unconverted.
                                lblSetPoint.Text = strSetPoint;
                                lblZoneTemp.Text = strCurrentTemp;
                                //Check if delta flag is oN then clear the textbox
                                if (rbtnDeltaOption.Checked == false)
                                    txtSetPointTemp.Text = strSetPoint;
                                else
                                    txtSetPointTemp.Text = "0";

                                //Find Current Cool And Heat Above-below Values and save in it textbox
                                if (strSetPointDeltaValue != "" && strSetPointDeltaValue != "N/A")
                                {
                                    // The same split as the Celsius branch, but in °F: setpoint 72
                                    // with delta 4 gives truncate(74.5) = 74 for cool above and
                                    // truncate(70.5) = 70 for heat below.
                                    float DeltaSetPointValue = float.Parse(strSetPointDeltaValue);
                                    float fltCurrentSetPoint = float.Parse(strSetPoint);

                                    CurrentCoolAbove_Label.Text = Math.Truncate((2 * fltCurrentSetPoint + DeltaSetPointValue + 1) / 2).ToString();
                                    CurrentHeatBelow_Label.Text = Math.Truncate((2 * fltCurrentSetPoint + DeltaSetPointValue + 1) / 2 - DeltaSetPointValue).ToString();
                                    CurrentZone_Label.Text = strCurrentTemp;
                                    DB_ONLY_COOL_ABOVE_TextBox.Text = CurrentCoolAbove_Label.Text;
                                    DB_ONLY_HEAT_BELOW_TextBox.Text = CurrentHeatBelow_Label.Text;

                                }
                            }

                        }

                    }

                    // A "YES" here marks a new tree selection, so a message left from the previous
                    // selection is hidden. The field is then reset, so only the first render after
                    // the change does this.
                    objHiddenField = (HiddenField)Parent.FindControl("hdnTreeViewChange");
                    if (objHiddenField.Value == "YES")
                    {
                        objPELVORIA_DisplayMessage.Message = "";
                        objPELVORIA_DisplayMessage.Visible = false;
                    }

                    objHiddenField.Value = "";
                    // Only a °C session rewrites the captions; in °F they keep the text they
                    // already had.
                    if (Session["TempUnitF"].ToString() == "0")
                    {
                        lblSetPointTemp0.Text = "Current Setpoint (°C)";
                        lblSetPointTemp1.Text = "Current Zone Temp. (°C)";
                        lblSetPointTemp.Text = "Setpoint Temperature (°C)";
                        DB_ONLY_CurrentCoolAbove0_Label.Text = "Current Cool Above (°C)";
                        DB_ONLY_CurrentHeatBelow0_Label.Text = "Current Heat Below (°C)";
                        DB_ONLY_CurrentZoneTemp0_Label.Text = "Current Zone Temp. (°C)";


                        DB_ONLY_CoolAbove_Label.Text = "Cool Above (°C)";
                        DB_ONLY_HeatBelow_Label.Text = "Heat Below(°C)";

                        PELVORIA_DB_SetPointTemp_Label.Text = "Setpoint Temperature (°C)";
                        PELVORIA_DB_GROUP_CoolAbove_Label.Text = "Cool Above (°C)";
                        PELVORIA_DB_GROUP_HeatBelow_Label.Text = "Heat Below (°C)";

                    }
                }

                // intGroupValue is still 0 here for a group selection or for a postback without
                // form values.
                PELVORIA_Common objPELVORIACommon = new PELVORIA_Common();
                int intBCDExist = objPELVORIACommon.IsBCDExist(intGroupValue);
                // A non-zero result puts a browser confirm on both update buttons. Choosing Cancel
                // makes the onclick return false, which stops the postback, so no handler runs.
                if (intBCDExist != 0)
                {
                    btnUpdate.Attributes.Add("onclick", "javascript:return confirm('" + objPELVORIACommon.BCDAlertMessage(intGroupValue, intBCDExist, objPELVORIACommon.constintCmdSetPoint) + "')");
                    Button1.Attributes.Add("onclick", "javascript:return confirm('" + objPELVORIACommon.BCDAlertMessage(intGroupValue, intBCDExist, objPELVORIACommon.constintCmdSetPoint) + "')");
                }
                else
                {
                    // Clear removes every attribute, including an onclick added on an earlier
                    // render.
                    btnUpdate.Attributes.Clear();
                    Button1.Attributes.Clear();
                }
            }
        }
        catch (Exception ex)
        {
            // The exception text is shown only when the session flag is "1"; otherwise the user
            // gets the generic message.
            if (Session["ExceptionDisplayFlag"].ToString() == "1")
                objPELVORIA_DisplayMessage.Message = "Failed to get node information." + "System Error. " + ex.Message;
            else
                objPELVORIA_DisplayMessage.Message = "Failed to get node information." + "System Error. ";
            objPELVORIA_DisplayMessage.DisplayError();
            objPELVORIA_DisplayMessage.Visible = true;
        }
    }


    /// <summary>
    ///This function make the tree visible
    /// </summary>
    public void makeTreeViewVisible()
    {
        //Check if tree view control exist ,if yes the make it visible
        TreeView objTreeView = (TreeView)Parent.FindControl("TreeView1");
        Label objLabel = (Label)Parent.FindControl("lblGroupStructure");
        Panel objPanel = (Panel)Parent.FindControl("panelTreeview");

        // Each control is looked up on the parent and shown only if found. A tree that is found
        // must hold at least one node, because Nodes[0] throws ArgumentOutOfRangeException on an
        // empty tree. Selecting the first node and resetting the node style gives the tree its
        // default look.
        if (objTreeView != null)
        {
            objTreeView.Visible = true;
            objTreeView.Nodes[0].Select();
            objTreeView.NodeStyle.Font.Name = "Verdana";
            objTreeView.NodeStyle.Font.Size = FontUnit.Point(8);
            objTreeView.NodeStyle.ForeColor = Color.Black;
            objTreeView.NodeStyle.Font.Underline = false;
        }

        if (objLabel != null)
        {
            objLabel.Visible = true;
        }

        if (objPanel != null)
        {
            objPanel.Visible = true;
        }

    }

    /// <summary>
    /// This funcation validates and updates the setpoint/Occupancy mode of nodes/groups
    /// </summary>
    protected void btnUpdate_Click(object sender, EventArgs e)
    {
        // Flow for PELVORIA nodes and groups: the typed value is converted to °F and checked
        // against fixed limits, then passed to ValidateSetTemp with the id, type and current
        // setpoint. Only after both checks pass does UpdateChangeSetPoint read the text box again
        // and queue the change.
        try
        {


            //Get selected tree node value and node details(db/pelvoria)
            HiddenField objHiddenField = (HiddenField)Parent.FindControl("hdnGroupType");
            string strGroupType = objHiddenField.Value;
            // Filled by whichever validation call ran last, and used as the message text when a
            // check fails.
            string strErrorDescription = "";
            //Get selected tree node id and node details(db/pelvoria)

            objHiddenField = (HiddenField)Parent.FindControl("hdnGroupValue");
            // int.Parse throws on an empty or non-numeric hdnGroupValue; the catch then shows the
            // system-error message.
            int intGroupValue = int.Parse(objHiddenField.Value);

            bool blnStatus = false;

            string strSetPointTemp = txtSetPointTemp.Text;
            string strSetPoint = lblSetPoint.Text;


            // A °C absolute setpoint becomes °F by ×1.8 then +32: 22 gives round(39.6) = 40, plus
            // 32 is 72. A °C delta is a difference, so it is only scaled: 2 gives round(3.6) = 4.
            // Fahrenheit sessions send the text as typed.
            if (Session["TempUnitF"].ToString() == "0" && rbtnDeltaOption.Checked == false)
            {
                strSetPointTemp = (((int)Math.Round(int.Parse(txtSetPointTemp.Text) * 1.8)) + 32).ToString();
                // Only a node's setpoint label holds a number to convert. Groups have it cleared
                // by Page_PreRender and UpdateUI, and int.Parse would throw on the empty text.
                if (strGroupType != "GROUP")
                    strSetPoint = (((int)Math.Round(int.Parse(lblSetPoint.Text) * 1.8)) + 32).ToString();

            }
            else
                if (Session["TempUnitF"].ToString() == "0" && rbtnDeltaOption.Checked == true)
                {
                    strSetPointTemp = ((int)Math.Round(int.Parse(txtSetPointTemp.Text) * 1.8)).ToString();
                    if (strGroupType != "GROUP")
                        strSetPoint = (((int)Math.Round(int.Parse(lblSetPoint.Text) * 1.8)) + 32).ToString();
                }




            // The limit check runs on the °F value, or on the °F delta when the delta option is
            // on, so it must come after the conversion above.
            if (objBusinessLayer.ValidatePELVORIAToFixLimits(strSetPointTemp, out strErrorDescription, rbtnDeltaOption.Checked) == false)
            {
                objPELVORIA_DisplayMessage.Message = "Failed to update. " + strErrorDescription;
                objPELVORIA_DisplayMessage.DisplayError();
                objPELVORIA_DisplayMessage.Visible = true;
                return;
            }


            // Set on the shared business-layer object, so the later UpdateSetPoint call runs with
            // the flag on; nothing in this handler sets it back to false.
            if (rbtnDeltaOption.Checked == true)
                objBusinessLayer.DeltaSetpointFlag = true;



            // On success the update is handed to UpdateChangeSetPoint. It rereads txtSetPointTemp
            // instead of using strSetPointTemp, so the box must still hold the value checked here.
            if (objBusinessLayer.ValidateSetTemp(strSetPointTemp, intGroupValue, strGroupType, strSetPoint, out strErrorDescription) == true)
            {
                //Update Setpoint or op mode of node/group
                UpdateChangeSetPoint();


            }
            else
            {



                // Security level 9 may override. The validation text goes into a confirm box aimed
                // at a hard-coded client ID, which depends on this control's place in the page's
                // naming containers. btnConfirm_Click runs UpdateChangeSetPoint with no checks,
                // and the non-empty ConfirmButtonID stops Page_PreRender from clearing the typed
                // values.
                if (Session["SecurityLevel"].ToString() == "9")
                {

                    objPELVORIA_DisplayMessage.Message = strErrorDescription;
                    objPELVORIA_DisplayMessage.ConfirmButtonID = "ctl00_ContentPlaceHolder1_ChangeSetPoint1_Confirm_Button";
                    objPELVORIA_DisplayMessage.DisplayConfirmMessageBox();
                    objPELVORIA_DisplayMessage.Visible = false;


                    return;
                }
                else
                {

                    if (blnStatus == true && strErrorDescription == "")
                    {
                        objPELVORIA_DisplayMessage.Message = "Update Queued.";
                        objPELVORIA_DisplayMessage.DisplayMessageBox();
                        objPELVORIA_DisplayMessage.Visible = false;
                        objPELVORIA_DisplayMessage.ConfirmButtonID = "OK";
                    }
                    else
                    {
                        objPELVORIA_DisplayMessage.Message = "Failed to update." + strErrorDescription;
                        objPELVORIA_DisplayMessage.DisplayError();
                        objPELVORIA_DisplayMessage.Visible = true;

                    }

                }





            }



        }
        catch (Exception ex)
        {
            if (Session["ExceptionDisplayFlag"].ToString() == "1")
                objPELVORIA_DisplayMessage.Message = "Failed to update. System error. " + ex.Message;
            else
                objPELVORIA_DisplayMessage.Message = "Failed to update. System error.";
            objPELVORIA_DisplayMessage.DisplayError();
            objPELVORIA_DisplayMessage.Visible = true;
        }

    }

     /// <summary>
     /// Handles cool-above/heat-below entries for DB groups and DB nodes. Cool must not be below
     /// heat, both values must pass the fixed limits, and ValidateDBSetpointToLimits decides
     /// whether UpdateChangeSetPoint runs. The setpoint and delta computed here are not passed on:
     /// UpdateChangeSetPoint recomputes them from the same two text boxes.
     /// </summary>
     protected void btnUpdate_DB_ONLY_Click(object sender, EventArgs e)
    {
        try
        {


            //Get selected tree node value and node details(db/pelvoria)
            HiddenField objHiddenField = (HiddenField)Parent.FindControl("hdnGroupType");

            string strGroupType = objHiddenField.Value;
            string strErrorDescription = "";
            //Get selected tree node id and node details(db/pelvoria)
            objHiddenField = (HiddenField)Parent.FindControl("hdnGroupValue");
            int intGroupValue = int.Parse(objHiddenField.Value);



            bool blnStatus = false;

            string strSetPointTemp = txtSetPointTemp.Text;
            string strSetPoint = lblSetPoint.Text;



            string CoolAboveTemp = "";
            string HeatBelowTemp = "";
            int tempDeltaValue = 0;
            int intCoolAboveValue = 0;
            int intHeatBelowValue = 0;

            //SetPointTemp calculation
            if (strGroupType == "GROUP")
            {
                // For a group, only a DB node detail has work here; any other detail skips to the
                // failure message at the end with an empty description.
                objHiddenField = (HiddenField)Parent.FindControl("hdnNodeDetail");
                string strNodeType = objHiddenField.Value;

                //Selected option is Sub Group
                if (strNodeType == "DB")
                {

                    CoolAboveTemp = DB_ONLY_COOL_ABOVE_TextBox.Text;
                    HeatBelowTemp = DB_ONLY_HEAT_BELOW_TextBox.Text;

                    // Compared as decimals, so "21.5" passes here, but the int.Parse calls that
                    // follow throw on it and the catch reports a system error.
                    if (decimal.Parse(CoolAboveTemp) < decimal.Parse(HeatBelowTemp))
                    {
                        objPELVORIA_DisplayMessage.Message = "Failed to update. Cool Above Temperature is less than Heat Below Temperature.";
                        objPELVORIA_DisplayMessage.DisplayError();
                        objPELVORIA_DisplayMessage.Visible = true;
                        return;
                    }

                    // ValidateDBToFixLimits receives heat below first and cool above second, in
                    // the units the user typed.
                    if (objBusinessLayer.ValidateDBToFixLimits(int.Parse(DB_ONLY_HEAT_BELOW_TextBox.Text), int.Parse(DB_ONLY_COOL_ABOVE_TextBox.Text), out strErrorDescription) == false)
                    {
                        objPELVORIA_DisplayMessage.Message = "Failed to update. " + strErrorDescription;
                        objPELVORIA_DisplayMessage.DisplayError();
                        objPELVORIA_DisplayMessage.Visible = true;
                        return;
                    }
                    // Example in °C: cool 24 and heat 21 give a span of 3, which ×1.8 becomes
                    // round(5.4) = 5 °F. A fractional span such as 3.5 is truncated to 3 first.
                    decimal decDeadbandSpan = decimal.Parse(CoolAboveTemp) - decimal.Parse(HeatBelowTemp);
                    tempDeltaValue = (int)Math.Truncate(decDeadbandSpan);
                    if (Session["TempUnitF"].ToString() == "0")
                    {
                        tempDeltaValue = (int)Math.Round(tempDeltaValue * 1.8);



                        if (Session["SecurityLevel"].ToString() != "9") // Not Virtual Admin
                        {
                            // Level 9 skips this check, so it reaches ValidateDBSetpointToLimits
                            // and may end with the override confirm.
                            if (objBusinessLayer.ValidateDBSetPointLimits(intGroupValue, int.Parse(DB_ONLY_COOL_ABOVE_TextBox.Text), int.Parse(DB_ONLY_HEAT_BELOW_TextBox.Text), out strErrorDescription) == false)
                            {
                                objPELVORIA_DisplayMessage.Message = "Failed to update. " + strErrorDescription;
                                objPELVORIA_DisplayMessage.DisplayError();
                                objPELVORIA_DisplayMessage.Visible = true;
                                return;
                            }
                        }

                        decimal decCoolAbove;
                        decimal decHeatBelow;

                        decCoolAbove = decimal.Parse(CoolAboveTemp);
                        decHeatBelow = decimal.Parse(HeatBelowTemp);
                        // The midpoint: the sum is truncated, halved as a decimal and cast to int,
                        // so cool 24 and heat 21 give 45 / 2 = 22.5, cut to 22. The next step
                        // turns that into round(39.6) + 32 = 72 °F.
                        strSetPointTemp = ((int)(Math.Truncate(decCoolAbove + decHeatBelow) / 2)).ToString();
                        strSetPointTemp = (((int)Math.Round(int.Parse(strSetPointTemp) * 1.8)) + 32).ToString();
                        //Set Cool/Heat Above Below Values
                        if (objBusinessLayer.ValidateDBSetpointToLimits(intGroupValue, 0, int.Parse(DB_ONLY_HEAT_BELOW_TextBox.Text), int.Parse(DB_ONLY_COOL_ABOVE_TextBox.Text), out intHeatBelowValue, out intCoolAboveValue, out strErrorDescription) == true)
                        {
                            //Update Setpoint or op mode of node/group
                            UpdateChangeSetPoint();
                            // Returning skips the failure message at the end; UpdateChangeSetPoint
                            // shows its own result.
                            return;
                        }
                        else if (Session["SecurityLevel"].ToString() == "2")
                        {
                            // Security level 2 gets no override. When the limit check returned a
                            // non-zero cool or heat value, those values replace the typed ones so
                            // the user sees allowed values, and ConfirmButtonID "OK" stops
                            // Page_PreRender from clearing or refreshing them. The method then
                            // continues to the failure message.
                            if (intCoolAboveValue != 0 ||  intHeatBelowValue != 0)
                            { 
                                DB_ONLY_HEAT_BELOW_TextBox.Text = intHeatBelowValue.ToString();
                                DB_ONLY_COOL_ABOVE_TextBox.Text = intCoolAboveValue.ToString();
                                objPELVORIA_DisplayMessage.ConfirmButtonID = "OK";
                            }
                        }
                        else if (Session["SecurityLevel"].ToString() == "9")
                        {
                            // Level 9 gets the override confirm. txtSetPointTemp is emptied, but
                            // the DB boxes are left for UpdateChangeSetPoint to reread if the
                            // confirm is accepted.
                            objPELVORIA_DisplayMessage.Message = strErrorDescription;
                            objPELVORIA_DisplayMessage.ConfirmButtonID = "ctl00_ContentPlaceHolder1_ChangeSetPoint1_Confirm_Button";
                            objPELVORIA_DisplayMessage.DisplayConfirmMessageBox();

                            objPELVORIA_DisplayMessage.Visible = false;
                            txtSetPointTemp.Text = "";
                            return;
                        }




                    }
                    else
                    {
                        // °F session: no unit conversion happens, so the midpoint is used as
                        // computed; cool 76 and heat 70 give 73.
                        if (Session["SecurityLevel"].ToString() != "9")
                        {
                            if (objBusinessLayer.ValidateDBSetPointLimits(intGroupValue, int.Parse(DB_ONLY_COOL_ABOVE_TextBox.Text), int.Parse(DB_ONLY_HEAT_BELOW_TextBox.Text), out strErrorDescription) == false)
                            {
                                objPELVORIA_DisplayMessage.Message = "Failed to update. " + strErrorDescription;
                                objPELVORIA_DisplayMessage.DisplayError();
                                objPELVORIA_DisplayMessage.Visible = true;
                                return;
                            }
                        }
                        decimal decCoolAbove;
                        decimal decHeatBelow;

                        decCoolAbove = decimal.Parse(CoolAboveTemp);
                        decHeatBelow = decimal.Parse(HeatBelowTemp);
                        strSetPointTemp = ((int)(Math.Truncate(decCoolAbove + decHeatBelow) / 2)).ToString();

                        //Set Cool/Heat Above Below Values
                        if (objBusinessLayer.ValidateDBSetpointToLimits(intGroupValue, 0, int.Parse(DB_ONLY_HEAT_BELOW_TextBox.Text), int.Parse(DB_ONLY_COOL_ABOVE_TextBox.Text), out intHeatBelowValue, out intCoolAboveValue, out strErrorDescription) == true)
                        {
                            //Update Setpoint or op mode of node/group
                            UpdateChangeSetPoint();
                            return;
                        }
                        else if (Session["SecurityLevel"].ToString() == "2")
                        {
                            if (intCoolAboveValue != 0 || intHeatBelowValue != 0)
                            {
                                DB_ONLY_HEAT_BELOW_TextBox.Text = intHeatBelowValue.ToString();
                                DB_ONLY_COOL_ABOVE_TextBox.Text = intCoolAboveValue.ToString();
                                objPELVORIA_DisplayMessage.ConfirmButtonID = "OK";
                            }
                        }
                        else if (Session["SecurityLevel"].ToString() == "9")
                        {
                            objPELVORIA_DisplayMessage.Message = strErrorDescription;
                            objPELVORIA_DisplayMessage.ConfirmButtonID = "ctl00_ContentPlaceHolder1_ChangeSetPoint1_Confirm_Button";
                            objPELVORIA_DisplayMessage.DisplayConfirmMessageBox();

                            objPELVORIA_DisplayMessage.Visible = false;
                            txtSetPointTemp.Text = "";
                            return;
                        }



                    }


                }

            }
            else
            {            
                // For a single node, only the DB detail has work; a PELVORIA node reaches the
                // failure message at the end.
                objHiddenField = (HiddenField)Parent.FindControl("hdnNodeDetail");
                string strNodeType = objHiddenField.Value;
                if (strNodeType == "DB")
                {
                    CoolAboveTemp = DB_ONLY_COOL_ABOVE_TextBox.Text;
                    HeatBelowTemp = DB_ONLY_HEAT_BELOW_TextBox.Text;

                    if (decimal.Parse(CoolAboveTemp) < decimal.Parse(HeatBelowTemp))
                    {
                        objPELVORIA_DisplayMessage.Message = "Failed to update. Cool Above Temperature is less than Heat Below Temperature.";
                        objPELVORIA_DisplayMessage.DisplayError();
                        objPELVORIA_DisplayMessage.Visible = true;
                        return;
                    }

                    if (objBusinessLayer.ValidateDBToFixLimits(int.Parse(DB_ONLY_HEAT_BELOW_TextBox.Text), int.Parse(DB_ONLY_COOL_ABOVE_TextBox.Text), out strErrorDescription) == false)
                    {
                        objPELVORIA_DisplayMessage.Message = "Failed to update. " + strErrorDescription;
                        objPELVORIA_DisplayMessage.DisplayError();
                        objPELVORIA_DisplayMessage.Visible = true;
                        return;
                    }

                    // Convert.ToInt16 needs whole numbers in the Int16 range; the int.Parse in the
                    // limit check above already throws on decimals.
                    tempDeltaValue = Convert.ToInt16(CoolAboveTemp) - Convert.ToInt16(HeatBelowTemp);
                    if (Session["TempUnitF"].ToString() == "0")
                    {
                        tempDeltaValue = (int)Math.Round(tempDeltaValue * 1.8);



                        //Set Setpoint value (mid value of cool and heat above below
                        decimal decCoolAbove;
                        decimal decHeatBelow;

                        decCoolAbove = decimal.Parse(CoolAboveTemp);
                        decHeatBelow = decimal.Parse(HeatBelowTemp);
                        strSetPointTemp = ((int)(Math.Truncate(decCoolAbove + decHeatBelow) / 2)).ToString();
                        strSetPointTemp = (((int)Math.Round(int.Parse(strSetPointTemp) * 1.8)) + 32).ToString();

                        // The node path passes -1 in the first position and the node id second,
                        // where the group path passes the id first and 0 second.
                        if (objBusinessLayer.ValidateDBSetpointToLimits(-1, intGroupValue, int.Parse(DB_ONLY_HEAT_BELOW_TextBox.Text), int.Parse(DB_ONLY_COOL_ABOVE_TextBox.Text), out intHeatBelowValue, out intCoolAboveValue, out strErrorDescription) == true)
                        {
                            //Update Setpoint or op mode of node/group
                            UpdateChangeSetPoint();
                            return;
                        }
                        else if (Session["SecurityLevel"].ToString() == "2")
                        {
                            if (intCoolAboveValue != 0 || intHeatBelowValue != 0)
                            {
                                DB_ONLY_HEAT_BELOW_TextBox.Text = intHeatBelowValue.ToString();
                                DB_ONLY_COOL_ABOVE_TextBox.Text = intCoolAboveValue.ToString();
                                objPELVORIA_DisplayMessage.ConfirmButtonID = "OK";
                            }
                        }
                        else if (Session["SecurityLevel"].ToString() == "9")
                        {
                            objPELVORIA_DisplayMessage.Message = strErrorDescription;
                            objPELVORIA_DisplayMessage.ConfirmButtonID = "ctl00_ContentPlaceHolder1_ChangeSetPoint1_Confirm_Button";
                            objPELVORIA_DisplayMessage.DisplayConfirmMessageBox();

                            objPELVORIA_DisplayMessage.Visible = false;
                            return;
                        }
                    }
                    else
                    {
                        //Set Setpoint value (mid value of cool and heat above below
                        decimal decCoolAbove;
                        decimal decHeatBelow;

                        decCoolAbove = decimal.Parse(CoolAboveTemp);
                        decHeatBelow = decimal.Parse(HeatBelowTemp);
                        strSetPointTemp = ((int)(Math.Truncate(decCoolAbove + decHeatBelow) / 2)).ToString();


                        //Set Cool/Heat Above Below Values
                        if (objBusinessLayer.ValidateDBSetpointToLimits(-1, intGroupValue, int.Parse(DB_ONLY_HEAT_BELOW_TextBox.Text), int.Parse(DB_ONLY_COOL_ABOVE_TextBox.Text), out intHeatBelowValue, out intCoolAboveValue, out strErrorDescription) == true)
                        {
                            //Update Setpoint or op mode of node/group
                            UpdateChangeSetPoint();
                            return;
                        }
                        else if (Session["SecurityLevel"].ToString() == "2")
                        {
                            if (intCoolAboveValue != 0 || intHeatBelowValue != 0)
                            {
                                DB_ONLY_HEAT_BELOW_TextBox.Text = intHeatBelowValue.ToString();
                                DB_ONLY_COOL_ABOVE_TextBox.Text = intCoolAboveValue.ToString();
                                objPELVORIA_DisplayMessage.ConfirmButtonID = "OK";
                            }
                        }
                        else if (Session["SecurityLevel"].ToString() == "9")
                        {
                            objPELVORIA_DisplayMessage.Message = strErrorDescription;
                            objPELVORIA_DisplayMessage.ConfirmButtonID = "ctl00_ContentPlaceHolder1_ChangeSetPoint1_Confirm_Button";
                            objPELVORIA_DisplayMessage.DisplayConfirmMessageBox();

                            objPELVORIA_DisplayMessage.Visible = false;
                            return;
                        }
                    }
                }
            }


            // Reached when no branch returned: a failed limit check for a level other than 9, or a
            // group or node whose detail is not DB. The description is whatever the last
            // validation call left, or empty.
            if (blnStatus == true && strErrorDescription == "")
            {
                objPELVORIA_DisplayMessage.Message = "Update Queued.";
                objPELVORIA_DisplayMessage.DisplayMessageBox();
                objPELVORIA_DisplayMessage.Visible = false;
                txtSetPointTemp.Text = "";
            }
            else
            {
                objPELVORIA_DisplayMessage.Message = "Failed to update." + strErrorDescription;
                objPELVORIA_DisplayMessage.DisplayError();
                objPELVORIA_DisplayMessage.Visible = true;

            }
        }
        catch (Exception ex)
        {
            if (Session["ExceptionDisplayFlag"].ToString() == "1")
                objPELVORIA_DisplayMessage.Message = "Failed to update. System error. " + ex.Message;
            else
                objPELVORIA_DisplayMessage.Message = "Failed to update. System error.";
            objPELVORIA_DisplayMessage.DisplayError();
            objPELVORIA_DisplayMessage.Visible = true;
        }



    }

     /// <summary>
     /// Handles a HYBRID group, whose member rows UpdateChangeSetPoint splits into deadband and
     /// other nodes. It therefore checks both the cool/heat pair and the PELVORIA setpoint before
     /// the update runs. For any other group, or for a node, it does nothing.
     /// </summary>
     protected void btnUpdate_DB_PELVORIA_Click(object sender, EventArgs e)
    {
        try
        {


            //Get selected tree node value and node details(db/pelvoria)
            HiddenField objHiddenField = (HiddenField)Parent.FindControl("hdnGroupType");
            string strGroupType = objHiddenField.Value;
            string strErrorDescription = "";
            //Get selected tree node id and node details(db/pelvoria)
            objHiddenField = (HiddenField)Parent.FindControl("hdnGroupValue");
            int intGroupValue = int.Parse(objHiddenField.Value);


            bool blnStatus = false;

            // The current setpoint label is passed to ValidateSetTemp unconverted.
            string strSetPoint = lblSetPoint.Text;



            string CoolAboveTemp = "";
            string HeatBelowTemp = "";

            //SetPointTemp calculation
            if (strGroupType == "GROUP")
            {
                objHiddenField = (HiddenField)Parent.FindControl("hdnNodeDetail");
                string strNodeType = objHiddenField.Value;

                //Selected option is Sub Group
                if (strNodeType == "HYBRID")
                {

                    DBComponent objDBComponent = new DBComponent();
                    objDBComponent.GetNodeGroupDetails(intGroupValue);


                    CoolAboveTemp = PELVORIA_DB_GROUP_Cool_Above_TextBox.Text;
                    HeatBelowTemp = PELVORIA_DB_GROUP_Heat_Below_TextBox.Text;

                    // Cool must be at least heat; equal values pass.
                    if (decimal.Parse(CoolAboveTemp) < decimal.Parse(HeatBelowTemp))
                    {
                        objPELVORIA_DisplayMessage.Message = "Failed to update. Cool Above Temperature is less than Heat Below Temperature.";
                        objPELVORIA_DisplayMessage.DisplayError();
                        objPELVORIA_DisplayMessage.Visible = true;
                        return;
                    }

                    // Unlike btnUpdate_DB_ONLY_Click, this limit check runs for every security
                    // level, level 9 included.
                    if (objBusinessLayer.ValidateDBSetPointLimits(intGroupValue, int.Parse(PELVORIA_DB_GROUP_Cool_Above_TextBox.Text), int.Parse(PELVORIA_DB_GROUP_Heat_Below_TextBox.Text), out strErrorDescription) == false)
                    {
                        objPELVORIA_DisplayMessage.Message = "Failed to update. " + strErrorDescription;
                        objPELVORIA_DisplayMessage.DisplayError();
                        objPELVORIA_DisplayMessage.Visible = true;
                        return;
                    }


                    int intHeatBelowValue = 0;
                    int intCoolAboveValue = 0;


                    // Set before the checks, so it is already on when UpdateChangeSetPoint runs,
                    // which sets it again for each member node.
                    if (rbtnDeltaOption_DB_PELVORIA.Checked == true)
                        objBusinessLayer.DeltaSetpointFlag = true;


                    // The limits are in °F, as btnUpdate_Click checks them: convert what a °C session typed.
                    string strSetPointTemp = PELVORIA_DB_GROUP_SetPointTemp_TextBox.Text;
                    // Example: 22 °C becomes 72 °F, and a 2 °C delta becomes 4.
                    if (Session["TempUnitF"].ToString() == "0")
                        strSetPointTemp = (((int)Math.Round(int.Parse(strSetPointTemp) * 1.8)) + (rbtnDeltaOption_DB_PELVORIA.Checked ? 0 : 32)).ToString();

                    //check pelvoria limits
                    if (objBusinessLayer.ValidatePELVORIAToFixLimits(strSetPointTemp, out strErrorDescription, rbtnDeltaOption_DB_PELVORIA.Checked) == false)
                    {
                        objPELVORIA_DisplayMessage.Message = "Failed to update. " + strErrorDescription;
                        objPELVORIA_DisplayMessage.DisplayError();
                        objPELVORIA_DisplayMessage.Visible = true;
                        return;
                    }

                    //Set Cool/Heat Above Below Values
                    if (objBusinessLayer.ValidateDBSetpointToLimits(intGroupValue, 0, int.Parse(PELVORIA_DB_GROUP_Heat_Below_TextBox.Text), int.Parse(PELVORIA_DB_GROUP_Cool_Above_TextBox.Text), out intHeatBelowValue, out intCoolAboveValue, out strErrorDescription) == true && objBusinessLayer.ValidateSetTemp(strSetPointTemp, intGroupValue, strGroupType, strSetPoint, out strErrorDescription) == true)
                    {
                        //Update Setpoint or op mode of node/group
                        UpdateChangeSetPoint();
                        // Reached only when both ValidateDBSetpointToLimits and ValidateSetTemp
                        // passed. Because && skips ValidateSetTemp once the first check fails,
                        // strErrorDescription holds the text of whichever check ran last.
                        return;
                    }
                    else if (Session["SecurityLevel"].ToString() == "2")
                    {
                        // Level 2 sees the returned allowed values in the hybrid boxes;
                        // ConfirmButtonID is not set on this path.
                        if (intCoolAboveValue != 0 || intHeatBelowValue != 0)
                        {
                            PELVORIA_DB_GROUP_Heat_Below_TextBox.Text = intHeatBelowValue.ToString();
                            PELVORIA_DB_GROUP_Cool_Above_TextBox.Text = intCoolAboveValue.ToString();
                        }
                    }
                    else if (Session["SecurityLevel"].ToString() == "9")
                    {

                        objPELVORIA_DisplayMessage.Message = strErrorDescription;
                        objPELVORIA_DisplayMessage.ConfirmButtonID = "ctl00_ContentPlaceHolder1_ChangeSetPoint1_Confirm_Button";
                        objPELVORIA_DisplayMessage.DisplayConfirmMessageBox();
                        objPELVORIA_DisplayMessage.Visible = false;


                        return;
                    }



                    // Reached after a failure for any level but 9; the message carries the last
                    // validation description.
                    if (blnStatus == true)
                    {
                        objPELVORIA_DisplayMessage.Message = "Update Queued.";
                        objPELVORIA_DisplayMessage.DisplayMessageBox();
                        objPELVORIA_DisplayMessage.Visible = false;

                        txtSetPointTemp.Text = "";
                    }
                    else
                    {
                        objPELVORIA_DisplayMessage.Message = "Failed to update." + strErrorDescription;
                        objPELVORIA_DisplayMessage.DisplayError();
                        objPELVORIA_DisplayMessage.Visible = true;
                    }
                }

            }



        }
        catch (Exception ex)
        {
            if (Session["ExceptionDisplayFlag"].ToString() == "1")
                objPELVORIA_DisplayMessage.Message = "Failed to update. System error. " + ex.Message;
            else
                objPELVORIA_DisplayMessage.Message = "Failed to update. System error.";
            objPELVORIA_DisplayMessage.DisplayError();
            objPELVORIA_DisplayMessage.Visible = true;
        }
    }

    /// <summary>
    /// This function cancel the change altogether
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        // Only the PELVORIA setpoint box is cleared; the DB cool/heat boxes keep their values.
        txtSetPointTemp.Text = "";
        objPELVORIA_DisplayMessage.Visible = false;


    }




    /// <summary>
    /// This function updates the screen with appropriate group/node details
    /// </summary>

    private void UpdateUI(string NodeType, string GroupType)
    {

        // GroupType is tested first, and NodeType only when GroupType is empty; with both empty
        // nothing changes. The display name comes from the parent's hdnGroupName field.
        HiddenField objHiddenField = (HiddenField)Parent.FindControl("hdnGroupName");


        string strDisplayName = objHiddenField.Value;

        if (GroupType != "")
        {
            // Group changes use no up/down arrows.
            imgUp1_Image.Visible = false;
            imgDn1_Image.Visible = false;
            imgUp2_Image.Visible = false;
            imgDn2_Image.Visible = false;

            // Kept while the admin's confirm is pending, as Page_PreRender keeps them: Confirm posts them back.
            if (objPELVORIA_DisplayMessage.ConfirmButtonID == "")
            {
            DB_ONLY_COOL_ABOVE_TextBox.Text = "";
            DB_ONLY_HEAT_BELOW_TextBox.Text = "";
            }

            //Group type selected is Pelvoria or Db...Show appropriate UI

            if (GroupType == "DB_GROUP")
            {
                // Each recognised type makes exactly one of the three panels visible. An
                // unrecognised GroupType still hides the arrows and clears the boxes, but leaves
                // the panels as they were.
                DB_ONLY_Panel.Visible = true;
                PELVORIA_ONLY_Panel.Visible = false;
                DB_PELVORIA_Group_Panel.Visible = false;
                DB_Group_Value_Label.Text = strDisplayName;

            }
            else
                if (GroupType == "PELVORIA_DB_GROUP")
                {
                    DB_ONLY_Panel.Visible = false;
                    PELVORIA_ONLY_Panel.Visible = false;
                    DB_PELVORIA_Group_Panel.Visible = true;
                    DB_PELVORIA_Group1_Value_Label.Text = strDisplayName;
                    DB_PELVORIA_Group2_Value_Label.Text = strDisplayName;
                }
                else if (GroupType == "PELVORIA_GROUP")
                {
                    DB_ONLY_Panel.Visible = false;
                    PELVORIA_ONLY_Panel.Visible = true;
                    DB_PELVORIA_Group_Panel.Visible = false;
                    lblGroupValue.Text = strDisplayName;
                    lblGroupName.Text = "Group Name";
                    lblSetPoint.Text = "";
                    lblZoneTemp.Text = "";
                }

            // Every security level other than 9 has the three update buttons disabled for a group.
            if (Session["SecurityLevel"].ToString() != "9")
            {
                btnUpdate.Enabled = false;
                Button1.Enabled = false;
                Button7.Enabled = false;


            }
            return;
        }

        if (NodeType != "")
        {
            //Node type selected is Pelvoria or Db...Show appropriate UI
            if (NodeType == "DB")
            {

                // A DB node shows the first arrow pair. The second pair depends on the security
                // level below and stays hidden for levels other than 2 and 9.
                imgUp1_Image.Visible = true;
                imgDn1_Image.Visible = true;
                imgUp2_Image.Visible = false;
                imgDn2_Image.Visible = false;

                DB_ONLY_Panel.Visible = true;
                PELVORIA_ONLY_Panel.Visible = false;
                DB_PELVORIA_Group_Panel.Visible = false;
                DB_Group_Value_Label.Text = strDisplayName;

                if (Session["SecurityLevel"].ToString() == "2")
                {
                    imgUp2_Image.Visible = false;
                    imgDn2_Image.Visible = false;

                    // Level 2 points the second extender at the first arrow images, the ones
                    // already visible; level 9 shows the second pair and points the extender
                    // there.
                    DB_ONLY_UPDN2_NumericUpDownExtender.TargetButtonUpID = "imgUp1_Image";
                    DB_ONLY_UPDN2_NumericUpDownExtender.TargetButtonDownID = "imgDn1_Image";
                }
                else
                    if (Session["SecurityLevel"].ToString() == "9")
                    {
                        imgUp2_Image.Visible = true;
                        imgDn2_Image.Visible = true;

                        DB_ONLY_UPDN2_NumericUpDownExtender.TargetButtonUpID = "imgUp2_Image";
                        DB_ONLY_UPDN2_NumericUpDownExtender.TargetButtonDownID = "imgDn2_Image";
                    }


            }
            else
                if (NodeType == "PELVORIA")
                {
                    DB_ONLY_Panel.Visible = false;
                    PELVORIA_ONLY_Panel.Visible = true;
                    DB_PELVORIA_Group_Panel.Visible = false;
                    lblGroupValue.Text = strDisplayName;
                }
            return;
        }
    }

    /// <summary>
    /// This is used to restrict the setpoint value enterd only for a changeDelta value
    /// </summary>
    protected void rbtnDeltaOption_CheckedChanged(object sender, EventArgs e)
    {
        // Switching to the delta option starts the entry at 0, as Page_PreRender does for a node
        // with the delta option on.
        txtSetPointTemp.Text = "0";
    }



    /// <summary>
    /// No validation runs on this path; the update handlers show the confirm box only to security
    /// level 9.
    /// </summary>
    protected void btnConfirm_Click(object sender, EventArgs e)
    {
        UpdateChangeSetPoint();
    }

    /// <summary>
    /// Performs the update from the current text boxes and hidden fields, so it behaves the same
    /// whether called after validation or from btnConfirm_Click. Values go to UpdateSetPoint in °F
    /// with Session["UserID"]. Success shows "Update Queued." in a message box; failure shows an
    /// inline error.
    /// </summary>
    private void UpdateChangeSetPoint()
    {
        HiddenField objHiddenField = (HiddenField)Parent.FindControl("hdnGroupType");

        string strGroupType = objHiddenField.Value;
        //Get selected tree node id and node details(db/pelvoria)
        objHiddenField = (HiddenField)Parent.FindControl("hdnGroupValue");
        // This parse and the FindControl calls sit before the try, so their exceptions reach the
        // caller instead of this method's catch.
        int intGroupValue = int.Parse(objHiddenField.Value);
        bool blnStatus = false;
        string strErrorDescription = "";
        string CoolAboveTemp = "";
        string HeatBelowTemp = "";
        decimal decDeadbandSpan = 0;
        int tempDeltaValue = 0;
        string strSetPointTemp = "";
        string nodeDetail = string.Empty;

        try
        {
            objHiddenField = (HiddenField)Parent.FindControl("hdnNodeDetail");
            nodeDetail = objHiddenField.Value;
            // For a DB node or DB group, the setpoint and delta are derived from the cool/heat
            // boxes before the branches below: cool 76 and heat 70 °F give a delta of 6 and a
            // setpoint of 73.
            if (nodeDetail == "DB")
            {
                CoolAboveTemp = DB_ONLY_COOL_ABOVE_TextBox.Text;
                HeatBelowTemp = DB_ONLY_HEAT_BELOW_TextBox.Text;
                decDeadbandSpan = decimal.Parse(CoolAboveTemp) - decimal.Parse(HeatBelowTemp);
                tempDeltaValue = (int)Math.Truncate(decDeadbandSpan);
                strSetPointTemp = "";
                strSetPointTemp = ((int)(Math.Truncate(decimal.Parse(CoolAboveTemp) + decimal.Parse(HeatBelowTemp)) / 2)).ToString();
                if (Session["TempUnitF"].ToString() == "0")
                {
                    // °C example: cool 24 and heat 21 give a delta of round(3 × 1.8) = 5 and a
                    // setpoint of 22, sent as round(39.6) + 32 = 72.
                    tempDeltaValue = (int)Math.Round(tempDeltaValue * 1.8);
                    strSetPointTemp = ((int)(Math.Truncate(decimal.Parse(CoolAboveTemp) + decimal.Parse(HeatBelowTemp)) / 2)).ToString();
                    strSetPointTemp = (((int)Math.Round(int.Parse(strSetPointTemp) * 1.8)) + 32).ToString();
                }
            }

            if (strGroupType == "GROUP")
            {
                objHiddenField = (HiddenField)Parent.FindControl("hdnNodeDetail");
                nodeDetail = objHiddenField.Value;
                //Selected option is Sub Group
                if (nodeDetail == "DB")
                {
                    // A DB group is updated as one object with the derived setpoint and delta;
                    // ConfirmButtonID is not set to "OK" on this path.
                    blnStatus = objBusinessLayer.UpdateSetPoint(intGroupValue, strGroupType, strSetPointTemp, Session["UserID"].ToString(), tempDeltaValue);

                }
                else if (nodeDetail == "HYBRID")
                {
                        // The hybrid group's member rows drive one UpdateSetPoint call per node.
                        // strGroupType becomes "NODE", so each call is made for the row's NodeID
                        // rather than for the group.
                        DBComponent objDBComponent = new DBComponent();
                        DataSet objGroupData = objDBComponent.GetNodeGroupDetails(intGroupValue);          

                        CoolAboveTemp = PELVORIA_DB_GROUP_Cool_Above_TextBox.Text;
                        HeatBelowTemp = PELVORIA_DB_GROUP_Heat_Below_TextBox.Text;
                        // short.Parse needs whole numbers within Int16; a decimal entry throws and
                        // is reported by the catch.
                        decDeadbandSpan = short.Parse(CoolAboveTemp) - short.Parse(HeatBelowTemp);
                        tempDeltaValue = (int)Math.Truncate(decDeadbandSpan);
                        strGroupType = "NODE";
                        bool blnFailed = false;

                        foreach (DataRow objDataRow in objGroupData.Tables[0].Rows)
                        {
                            int intObjectID = int.Parse(objDataRow["NodeID"].ToString());

                            int isDeadband = 0;
                            // A DataRow bool column prints "True" or "False" and DBNull prints "".
                            // An empty or "False" value therefore marks a PELVORIA node, and
                            // anything else a deadband node.
                            if (objDataRow["IsDeadband"].ToString() == "" || objDataRow["IsDeadband"].ToString() == "False")
                                isDeadband = 0;
                            else
                                isDeadband = 1;

                            if (isDeadband == 1)
                            {
                                //Update DB Node
                                objBusinessLayer.DeltaSetpointFlag = false;
                                // The flag is turned off for deadband nodes because the shared
                                // object may still hold true from the handler or an earlier
                                // PELVORIA row. The row order decides which flag each call sees.
                                int intNodeDeltaValue = tempDeltaValue;
                                if (Session["TempUnitF"].ToString() == "0")
                                {
                                    // tempDeltaValue holds the typed °C span, so it is scaled for
                                    // each row: a span of 3 becomes 5.
                                    intNodeDeltaValue = (int)Math.Round(tempDeltaValue * 1.8);
                                    strSetPointTemp = ((int)(Math.Truncate(decimal.Parse(CoolAboveTemp) + decimal.Parse(HeatBelowTemp)) / 2)).ToString();
                                    strSetPointTemp = (((int)Math.Round(int.Parse(strSetPointTemp) * 1.8)) + 32).ToString();
                                }
                                else
                                    strSetPointTemp = ((int)(Math.Truncate(decimal.Parse(CoolAboveTemp) + decimal.Parse(HeatBelowTemp)) / 2)).ToString();
                                blnStatus = objBusinessLayer.UpdateSetPoint(intObjectID, strGroupType, strSetPointTemp, Session["UserID"].ToString(), intNodeDeltaValue);
                            }
                            else
                            {
                                //Update PELVORIA node
                                if (rbtnDeltaOption_DB_PELVORIA.Checked == true)
                                    objBusinessLayer.DeltaSetpointFlag = true;
                                // A PELVORIA member gets the typed setpoint or delta, converted as
                                // in btnUpdate_Click, with a delta argument of 0. The flag is only
                                // ever turned on here, so after a deadband row sets it to false it
                                // stays false unless the delta option is checked.
                                strSetPointTemp = PELVORIA_DB_GROUP_SetPointTemp_TextBox.Text;

                                if (Session["TempUnitF"].ToString() == "0" && rbtnDeltaOption_DB_PELVORIA.Checked == false)
                                    strSetPointTemp = (((int)Math.Round(int.Parse(PELVORIA_DB_GROUP_SetPointTemp_TextBox.Text) * 1.8)) + 32).ToString();
                                else
                                    if (Session["TempUnitF"].ToString() == "0" && rbtnDeltaOption_DB_PELVORIA.Checked == true)
                                        strSetPointTemp = ((int)Math.Round(int.Parse(PELVORIA_DB_GROUP_SetPointTemp_TextBox.Text) * 1.8)).ToString();                                
                                blnStatus = objBusinessLayer.UpdateSetPoint(intObjectID, strGroupType, strSetPointTemp, Session["UserID"].ToString(), 0);                               
                            }
                            // blnFailed remembers any failed row, because each row overwrites
                            // blnStatus. With no member rows, blnStatus keeps its initial false
                            // and the default error below is shown.
                            blnFailed = blnFailed || !blnStatus;
                        }
                        // Queued only when every node's update was queued.
                        blnStatus = blnStatus && !blnFailed;
                }
                else if (nodeDetail == "PELVORIA")
                {

                    // A PELVORIA group sends the typed value with the same °C conversion as
                    // btnUpdate_Click. DeltaSetpointFlag is not set here, so it stays as the
                    // caller left it.
                    strSetPointTemp = txtSetPointTemp.Text;

                    if (Session["TempUnitF"].ToString() == "0" && rbtnDeltaOption.Checked == false)
                        strSetPointTemp = (((int)Math.Round(int.Parse(txtSetPointTemp.Text) * 1.8)) + 32).ToString();
                    else
                        if (Session["TempUnitF"].ToString() == "0" && rbtnDeltaOption.Checked == true)
                            strSetPointTemp = ((int)Math.Round(int.Parse(txtSetPointTemp.Text) * 1.8)).ToString();
                    blnStatus = objBusinessLayer.UpdateSetPoint(intGroupValue, strGroupType, strSetPointTemp, Session["UserID"].ToString(), 0);
                    if (blnStatus == true)
                    {

                        // ConfirmButtonID "OK" stops this request's Page_PreRender from clearing
                        // or refreshing the values entered.
                        objPELVORIA_DisplayMessage.ConfirmButtonID = "OK";
                    }

                }
            }
            else
            {
                objHiddenField = (HiddenField)Parent.FindControl("hdnNodeDetail");
                nodeDetail = objHiddenField.Value;
                //Selected option is Sub Group
                if (nodeDetail == "DB")
                {
                    // A single DB node uses the setpoint and delta derived at the top of the try.
                    blnStatus = objBusinessLayer.UpdateSetPoint(intGroupValue, strGroupType, strSetPointTemp, Session["UserID"].ToString(), tempDeltaValue);
                    if (blnStatus == true)
                    {
                        objPELVORIA_DisplayMessage.ConfirmButtonID = "OK";
                    }
                    
                }
                else
                   if (nodeDetail == "PELVORIA")
                    {                    
                        //Update PELVORIA node
                        if (rbtnDeltaOption.Checked == true)
                            objBusinessLayer.DeltaSetpointFlag = true;
                        // Converted as in btnUpdate_Click: an absolute °C value gets ×1.8 then
                        // +32, and a delta gets only ×1.8.
                        strSetPointTemp = txtSetPointTemp.Text;

                        if (Session["TempUnitF"].ToString() == "0" && rbtnDeltaOption.Checked == false)
                            strSetPointTemp = (((int)Math.Round(int.Parse(txtSetPointTemp.Text) * 1.8)) + 32).ToString();
                        else
                            if (Session["TempUnitF"].ToString() == "0" && rbtnDeltaOption.Checked == true)
                                strSetPointTemp = ((int)Math.Round(int.Parse(txtSetPointTemp.Text) * 1.8)).ToString();
                                   
                        blnStatus = objBusinessLayer.UpdateSetPoint(intGroupValue, strGroupType, strSetPointTemp, Session["UserID"].ToString(), 0);
                        if (blnStatus == true)
                        {
                            
                            objPELVORIA_DisplayMessage.ConfirmButtonID = "OK";
                        }
                    }
            }

            if (blnStatus == true)
            {
                objPELVORIA_DisplayMessage.Message = "Update Queued.";

                objPELVORIA_DisplayMessage.DisplayMessageBox();

                objPELVORIA_DisplayMessage.Visible = false;
            }
            else
            {
                // No call in this method fills strErrorDescription, so every failure here carries
                // the default text.
                if (strErrorDescription == "")
                {
                    strErrorDescription = "Invalid Setpoint Value.";
                }
                objPELVORIA_DisplayMessage.Message = "Failed to Update." + strErrorDescription;

                objPELVORIA_DisplayMessage.DisplayError();

                objPELVORIA_DisplayMessage.Visible = true;

            }
        }
        catch (Exception ex)
        {
            // This catch covers the update calls, but not the hidden-field reads made before the
            // try.
            if (Session["ExceptionDisplayFlag"].ToString() == "1")
                objPELVORIA_DisplayMessage.Message = "Failed to update. System error. " + ex.Message;
            else
                objPELVORIA_DisplayMessage.Message = "Failed to update. System error.";

            objPELVORIA_DisplayMessage.DisplayError();

            objPELVORIA_DisplayMessage.Visible = true;
        }

    }


    protected void rbtnSpecificOption_DB_PELVORIA_CheckedChanged(object sender, EventArgs e)
    {
        // Empties the hybrid setpoint box, instead of setting 0 as the delta option does for the
        // PELVORIA panel.
        PELVORIA_DB_GROUP_SetPointTemp_TextBox.Text = "";
    }
}

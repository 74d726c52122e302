public partial class GroupInfo_ChangeSetPoint
{
    protected global::PELVORIA_DisplayMessage objPELVORIA_DisplayMessage;

    protected global::System.Web.UI.WebControls.Panel PELVORIA_ONLY_Panel;

    protected global::System.Web.UI.WebControls.Label lblGroupName;

    protected global::System.Web.UI.WebControls.Label lblGroupValue;

    protected global::System.Web.UI.WebControls.Label lblSetPointTemp0;

    protected global::System.Web.UI.WebControls.Label lblSetPoint;

    protected global::System.Web.UI.WebControls.Label lblSetPointTemp1;

    protected global::System.Web.UI.WebControls.Label lblZoneTemp;

    protected global::System.Web.UI.WebControls.RadioButton rbtnSpecificOption;

    protected global::System.Web.UI.WebControls.RadioButton rbtnDeltaOption;

    protected global::System.Web.UI.WebControls.Label lblSetPointTemp;

    protected global::System.Web.UI.WebControls.TextBox txtSetPointTemp;

    protected global::System.Web.UI.WebControls.Button btnUpdate;

    protected global::System.Web.UI.WebControls.Button btnCancel;

    protected global::System.Web.UI.WebControls.Panel DB_ONLY_Panel;

    protected global::System.Web.UI.WebControls.Label DB_ONLY_Name_Label;

    protected global::System.Web.UI.WebControls.Label DB_Group_Value_Label;

    protected global::System.Web.UI.WebControls.Label DB_ONLY_CurrentCoolAbove0_Label;

    protected global::System.Web.UI.WebControls.Label CurrentCoolAbove_Label;

    protected global::System.Web.UI.WebControls.Label DB_ONLY_CurrentHeatBelow0_Label;

    protected global::System.Web.UI.WebControls.Label CurrentHeatBelow_Label;

    protected global::System.Web.UI.WebControls.Label DB_ONLY_CurrentZoneTemp0_Label;

    protected global::System.Web.UI.WebControls.Label CurrentZone_Label;

    protected global::System.Web.UI.WebControls.Label DB_ONLY_CoolAbove_Label;

    protected global::System.Web.UI.WebControls.TextBox DB_ONLY_COOL_ABOVE_TextBox;

    protected global::System.Web.UI.WebControls.Image imgUp1_Image;

    protected global::System.Web.UI.WebControls.Image imgDn1_Image;

    protected global::System.Web.UI.WebControls.Label DB_ONLY_HeatBelow_Label;

    protected global::System.Web.UI.WebControls.TextBox DB_ONLY_HEAT_BELOW_TextBox;

    protected global::System.Web.UI.WebControls.Image imgUp2_Image;

    protected global::System.Web.UI.WebControls.Image imgDn2_Image;

    protected global::System.Web.UI.WebControls.Button Button1;

    protected global::AjaxControlToolkit.NumericUpDownExtender DB_ONLY_UPDN1_NumericUpDownExtender;

    protected global::AjaxControlToolkit.NumericUpDownExtender DB_ONLY_UPDN2_NumericUpDownExtender;

    protected global::System.Web.UI.WebControls.Panel DB_PELVORIA_Group_Panel;

    protected global::System.Web.UI.WebControls.Label DB_PELVORIA_Group1_Value_Label;

    protected global::System.Web.UI.WebControls.RadioButton rbtnSpecificOption_DB_PELVORIA;

    protected global::System.Web.UI.WebControls.RadioButton rbtnDeltaOption_DB_PELVORIA;

    protected global::System.Web.UI.WebControls.Label PELVORIA_DB_SetPointTemp_Label;

    protected global::System.Web.UI.WebControls.TextBox PELVORIA_DB_GROUP_SetPointTemp_TextBox;

    protected global::System.Web.UI.WebControls.Label DB_PELVORIA_Group2_Value_Label;

    protected global::System.Web.UI.WebControls.Label PELVORIA_DB_GROUP_CoolAbove_Label;

    protected global::System.Web.UI.WebControls.TextBox PELVORIA_DB_GROUP_Cool_Above_TextBox;

    protected global::System.Web.UI.WebControls.Label PELVORIA_DB_GROUP_HeatBelow_Label;

    protected global::System.Web.UI.WebControls.TextBox PELVORIA_DB_GROUP_Heat_Below_TextBox;

    protected global::System.Web.UI.WebControls.Button Button7;

    protected global::System.Web.UI.WebControls.Button Confirm_Button;
}

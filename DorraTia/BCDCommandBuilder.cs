/*
 * Queues backward-channel command records (BwdChannelData) for nodes by inserting them through
 * DBComponent. Most Change* methods store their values in the instance's param fields and then
 * call SendBCDCommand. SendBCDCommand expands a node group into its nodes when the node id is 0,
 * picks the values for each node, and passes each node to sendBCDCommandToNode. That method
 * resolves routing with GetNodeInfo, copies the params the command uses, and inserts the record
 * through CreateBackChannelData. CreateTimeSyncPacket and UpdateTimeSync build and queue a
 * time-sync record the same way at the highest priority. Params, Priority, CreatedBy and the
 * routing table, which is loaded on first use and never reloaded, all live on the instance and
 * carry over between calls, so set them before the call that sends.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using CYSYS.CommonComponent;
using System.Configuration;
using System.Globalization;



namespace DorraTia
{
    public class BCDCommandBuilder
    {

        #region Private Variable declaration

        private Common objCommon = new Common();
        private DBComponent objDBComponent = new DBComponent();
        /// <summary>
        /// Holds the text of the last failure: a node with no route (from sendBCDCommandToNode) or
        /// a failed insert (from DBComponent). It is never cleared on success, so it can still
        /// describe an earlier call.
        /// </summary>
        private string strErrorMessage = "";
        private int intBCDMasterKey = 0;
        /// <summary>
        /// Set by each insert through the out parameter of InsertBwdChanneldata, so it holds the id
        /// of the last queued row, or 0 when none came back.
        /// </summary>
        private short intBCDId = 0;
        const short BufferOutSize = 32;
        /// <summary>
        /// Every record built by sendBCDCommandToNode uses Low (1) until Priority is set; time-sync
        /// records ignore this and use VeryHigh.
        /// </summary>
        short intPriority = (short)PriorityFlag.Low;
        /// <summary>
        /// These are the values actually copied into the outgoing record; which of them are sent
        /// depends on the command, as the switch in sendBCDCommandToNode decides.
        /// </summary>
        private short intparam1 = 0;
        private short intparam2 = 0;
        private short intparam3 = 0;
        private short intparam4 = 0;
        private short intparam5 = 0;
        private short intparam6 = 0;
        private short intparam7 = 0;

        /// <summary>
        /// SendBCDCommand copies these into the sent params for deadband group members and, for set
        /// temp, for a single node; in delta mode DBintparam1 is the delta added to each node's
        /// current setpoint.
        /// </summary>
        private short DBintparam1 = 0;
        private short DBintparam2 = 0;
        private short DBintparam3 = 0;

        /// <summary>
        /// These values go to non-deadband group members in place of the DB values, and for
        /// setpoint limits also to a single node.
        /// </summary>
        private short intparam1Reference = 0;
        private short intparam2Reference = 0;

        /// <summary>
        /// When true and the command is set temp, the sent setpoint becomes DBintparam1 added to
        /// each node's current setpoint instead of an absolute value. This class never resets the
        /// flag.
        /// </summary>
        private bool blnDeltaSetpointFlag = false;
        private int intDeltaSetpoint = 0;

        private string strCreatedBy = "";

        /// <summary>
        /// Routing rows are loaded by whichever of SendBCDCommand or GetNodeInfo runs first and
        /// kept for the instance's lifetime, so routes added to the database later are not seen by
        /// this instance.
        /// </summary>
        private DataSet dsNodesRoutingInfo;

        const short constBCDIdIndex = 14;
        /// <summary>
        /// Numeric priority written into each record; Low (1) is the default and VeryHigh (5) is
        /// forced for time sync.
        /// </summary>
        private enum PriorityFlag : int
        {
            VeryHigh = 5,
            High = 4,
            Medium = 3,
            Normal = 2,
            Low = 1
        }

        /// <summary>
        /// Command codes written into the Command field and switched on in sendBCDCommandToNode.
        /// </summary>
        const byte constSetTemp = 1;
        const byte constTimeSync = 6;
        const byte constKeypadLock = 8;
        const byte constSettempLimits = 9;
        const byte constTempOffset = 10;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the ErrorMessage
        /// </summary>
        public string ErrorMessage
        {
            get { return strErrorMessage; }
        }

        public int BCDMasterKey
        {
            get { return intBCDMasterKey; }
        }

        public int BCDId
        {
            get { return intBCDId; }
        }
	#endregion

        #region Write Properties

        /// <summary>
        /// Gets or Sets the Priority
        /// to Very High to Very Low
        /// with Very High being the highest priority
        /// and Very Low being the Lowest.
        /// </summary>
        public short Priority
        {
            get { return intPriority; }
            set { intPriority = value; }
        }

        /// <summary>
        /// Sent as param1 to non-deadband group members for set temp and setpoint limits.
        /// </summary>
        public short ReferenceParam1
        {
            set { intparam1Reference = value; }
        }

        /// <summary>
        /// In delta mode this holds the delta, not a setpoint.
        /// </summary>
        public short DBParam1
        {
            set { DBintparam1 = value; }
        }

        public short DBParam2
        {
            set { DBintparam2 = value; }
        }

        public short DBParam3
        {
            set { DBintparam3 = value; }
        }

        /// <summary>
        /// Param1 to Param7 are sent as set for commands SendBCDCommand does not rewrite (keypad
        /// lock, offset, 11, 12 and the default case); for set temp SendBCDCommand overwrites
        /// param1 to param3, and for limits param1 and param2.
        /// </summary>
        public short Param1
        {
            set { intparam1 = value; }
        }

        public short Param2
        {
            set { intparam2 = value; }
        }

        public short Param3
        {
            set { intparam3 = value; }
        }

        public short Param4
        {
            set { intparam4 = value; }
        }

        public short Param5
        {
            set { intparam5 = value; }
        }

        public short Param6
        {
            set { intparam6 = value; }
        }

        public short Param7
        {
            set { intparam7 = value; }
        }

        public bool DeltaSetpointFlag
        {
            set { blnDeltaSetpointFlag = value; }
        }

        
        #endregion

        #region Read Properties

        /// <summary>
        /// Copied into every record built by sendBCDCommandToNode; CreateTimeSyncPacket does not
        /// set it.
        /// </summary>
        public string CreatedBy
        {
            get { return strCreatedBy; }
            set { strCreatedBy = value; }
        }
        #endregion

       


        /// <summary>
        /// Sends Command to one node, or to every node of NodeGroupID when NodeID is 0, using the
        /// param fields the caller prepared. For a single node it returns whether that record was
        /// inserted. For a group it returns true when at least one node succeeded, and false when
        /// all failed or the group was empty.
        /// </summary>
        public bool SendBCDCommand(int NodeID, int NodeGroupID, int Command)
        {
            // Keeps the caller's id because NodeID is reused as the loop variable in the group
            // branch.
            int nodeIDReference = NodeID;
            bool result = false;
            bool deadband = false;
            DataTable dtNodeCurrentSetpoint = new DataTable();

            if (dsNodesRoutingInfo == null)
            {
                objCommon.DebugLog("Trying to get node's routing information from DB");
                dsNodesRoutingInfo = objDBComponent.GetNodesRoutingInfo();
                objCommon.DebugLog("Successfully got the routing information");
            }

            deadband = false;

            ////Getting the current setpoint for the deadband enabled nodes.
            if (blnDeltaSetpointFlag && Command == constSetTemp)
            {
                // The current setpoints of all nodes are read once per call, not once per node.
                // Outside delta set temp the table stays empty and is never read.
                dtNodeCurrentSetpoint = objDBComponent.GetNodeCurrentSetpointForAllNodes();
                //DBintparam1 is the deltaSetpoint
                intDeltaSetpoint = DBintparam1;
            }


            // NodeID 0 selects the group path; any other value sends to that node alone and
            // ignores NodeGroupID.
            if (NodeID == 0)
            {
                DataSet dsNodeGroup = objDBComponent.GetNodeGroupDetails(NodeGroupID);

                objCommon.DebugLog("Node Group ID : " + NodeGroupID.ToString());
                objCommon.DebugLog("Node Count:" + dsNodeGroup.Tables[0].Rows.Count);


                objCommon.DebugLog("------Start Updating the set temp to Node------");
                foreach (DataRow drNodeGroupDetails in dsNodeGroup.Tables[0].Rows)
                {
                    NodeID = int.Parse(drNodeGroupDetails["NodeID"].ToString());
                    objCommon.DebugLog("Node ID:" + NodeID.ToString());
                    // A null IsDeadband counts as false. Any other value goes through bool.Parse,
                    // so its text must read as True or False or the call throws.
                    if (drNodeGroupDetails["IsDeadband"] != DBNull.Value)
                       deadband = bool.Parse( drNodeGroupDetails["IsDeadband"].ToString());
                    else
                        deadband = false;

                    //sending a flag along with the setpoint for the deadband enabled nodes.
                    if (Command == constSetTemp)
                    {
                        if (deadband)
                        {
                            // Deadband nodes receive the DB values unchanged.
                            intparam1 = DBintparam1;
                            intparam2 = DBintparam2;
                            intparam3 = DBintparam3;
                        }
                        else
                        {
                            intparam1 = intparam1Reference;// Setpoint
                            // Keeps only bits 5 to 7 of DBintparam2 and drops the low five bits.
                            // After ChangeSetPoint with DBSpan 3, DBintparam2 is 99 (0x63), so
                            // this sends 0x60, which is 96.
                            intparam2 = ParseInt16(DBintparam2 & 0xE0);// Default value for param2
                            intparam3 = ParseInt16("0");
                        }

                        if (blnDeltaSetpointFlag)
                        {

                            // Delta mode replaces param1 for deadband and non-deadband nodes alike
                            // and leaves param2 and param3 as chosen above.
                            intparam1 = getNodeDeltaTemp(dtNodeCurrentSetpoint, NodeID);

                        }
                    }

                    // The four-argument ChangeSetPointLimit makes the DB and reference values
                    // match, so both branches send the same limits; the six-argument form sends
                    // its hybrid values to deadband nodes.
                    if (Command == constSettempLimits)
                    {
                        if (deadband)
                        {
                            intparam1 = DBintparam1;
                            intparam2 = DBintparam2;
                        }
                        else
                        {
                            intparam1 = intparam1Reference;// Setpoint lower limit
                            intparam2 = intparam2Reference;// Setpoint higher limit
                        }
                    }

                    // Per-node failures are logged and the loop continues. Once any node succeeds,
                    // result stays true.
                    if (sendBCDCommandToNode(NodeID, Command))
                    {
                        result = true;
                        objCommon.DebugLog("Successfully updated the set point");
                    }
                    else
                    {
                        objCommon.ErrorLog("Failed to change the set point for node:" + NodeID.ToString());
                    }
                }

                
                objCommon.DebugLog("------Completed Updating the set temp to Node------");
            }
            else
            {
                if (NodeID != 0)
                {
                    // The single-node path makes no deadband check: set temp always sends the DB
                    // values, and setpoint limits always send the reference values.
                    if (Command == constSetTemp)
                    {
                        intparam1 = DBintparam1;// Setpoint
                        intparam2 = DBintparam2; // Default value for param2
                        intparam3 = DBintparam3;

                        if (blnDeltaSetpointFlag)
                        {
                            intparam1 = getNodeDeltaTemp(dtNodeCurrentSetpoint, nodeIDReference);
                        }
                    }

                    if (Command == constSettempLimits)
                    {

                        intparam1 = intparam1Reference;// Setpoint lower limit
                        intparam2 = intparam2Reference;// Setpoint higher limit
                    }

                    result = sendBCDCommandToNode(NodeID, Command);
                }
            }

            return result;
        }


        /// <summary>
        /// Returns the node's current SetTemp plus intDeltaSetpoint, or 72 plus the delta when the
        /// node has no row or a null SetTemp. For example, delta -2 with SetTemp 70 gives 68, and
        /// no row gives 70. A SetTemp that isn't a short reads as 0, and a sum outside the short
        /// range becomes 0; sendBCDCommandToNode later clamps the result to 55..85.
        /// </summary>
        private short getNodeDeltaTemp(DataTable dtNodeCurrentSetpoint, int intNodeID)
        {
            Int32 intNewSetpoint=0;
            DataView dvNodeCurSetpoint = dtNodeCurrentSetpoint.DefaultView;
            // Setting RowFilter on DefaultView changes the table's shared view, and the filter
            // stays until the next call replaces it.
            dvNodeCurSetpoint.RowFilter = string.Format("NodeID={0}", intNodeID);

            if (dvNodeCurSetpoint.Count > 0 && dvNodeCurSetpoint[0]["SetTemp"] != DBNull.Value)
            {
                intNewSetpoint = ParseInt16(intDeltaSetpoint + ParseInt16(dvNodeCurSetpoint[0]["SetTemp"].ToString()));
            }
            else
            {
                intNewSetpoint = ParseInt16(intDeltaSetpoint + 72);
            }

            return ParseInt16(intNewSetpoint);

        }

        /// <summary>
        /// Builds and inserts one record for NodeID from its routing data and the current param
        /// fields. When the node has no routing row it returns false without inserting and puts the
        /// id in hex into ErrorMessage; node 300, for example, appears as 012C.
        /// </summary>
        private bool sendBCDCommandToNode(int NodeID, int Command)
        {
            BwdChannelData objBwdChannelData = new BwdChannelData();

            objBwdChannelData = GetNodeInfo(NodeID);

            // A NodeID of 0 on the record is taken to mean no route was found, which also rejects
            // a routing row whose OrginatorID is 0.
            if (objBwdChannelData.NodeID == 0)
            {
                strErrorMessage = "No Routing Information for Node " + string.Format("{0:X4}",NodeID);
                objCommon.ErrorLog(strErrorMessage);
                return false;
            }

            // byte.Parse of the decimal text throws OverflowException for a Command outside 0 to
            // 255, and nothing here catches it.
            objBwdChannelData.Command = byte.Parse(Command.ToString());

            switch (Command)
            {
                case constSetTemp:
                    objBwdChannelData.Param1 = intparam1;
                    objBwdChannelData.Param2 = intparam2;
                    objBwdChannelData.Param3 = intparam3;

                    // Only the sent value is clamped to 55..85, not intparam1: 90 goes out as 85
                    // and 50 as 55.
                    if (intparam1 < 55)
                    {
                        objBwdChannelData.Param1 = 55;
                    }
                    if (intparam1 > 85)
                    {
                        objBwdChannelData.Param1 = 85;
                    }

                    break;
                case constKeypadLock:
                    objBwdChannelData.Param1 = intparam1;
                    break;
                case constSettempLimits:
                    objBwdChannelData.Param1 = intparam1;
                    objBwdChannelData.Param2 = intparam2;
                    break;
                case constTempOffset:
                    objBwdChannelData.Param1 = intparam1;
                    break;
                case 11:
                    objBwdChannelData.Param1 = intparam1;
                    objBwdChannelData.Param2 = intparam2;
                    break;
                case 12:
                    objBwdChannelData.Param1 = intparam1;
                    break;
                // Other command codes send all seven param fields as they stand.
                default:
                    objBwdChannelData.Param1 = intparam1;
                    objBwdChannelData.Param2 = intparam2;
                    objBwdChannelData.Param3 = intparam3;
                    objBwdChannelData.Param4 = intparam4;
                    objBwdChannelData.Param5 = intparam5;
                    objBwdChannelData.Param6 = intparam6;
                    objBwdChannelData.Param7 = intparam7;
                    break;
            }

            // Priority and CreatedBy come from the instance, so they apply to every record until
            // changed.
            objBwdChannelData.Priority = intPriority;
            objBwdChannelData.CreatedBy = strCreatedBy;

            return CreateBackChannelData(objBwdChannelData);
        }

        /// <summary>
        /// Insert back channel data for time sync.
        /// </summary>
        internal void CreateTimeSyncPacket()
        {
            try
            {
                DateTime dtCurrentDateTime = new DateTime();

                BwdChannelData objBwdChannelData = new BwdChannelData();

                string strNetworkID = "";

                short intHour = 0;
                short intTwoDigitYear = 0;

                // A missing NetworkID setting makes ToString throw. That, and any parse error
                // below, is caught and logged, and no packet is queued.
                strNetworkID = System.Configuration.ConfigurationSettings.AppSettings["NetworkID"].ToString();

                dtCurrentDateTime = DateTime.Now;
                
                objCommon.InfoLog("Entered in CreateTimeSyncPacket");
                objCommon.DebugLog("Current Time:" + dtCurrentDateTime.ToString());
                // Each two-digit field is parsed as hex, so its decimal digits become BCD. Hour 14
                // gives 0x14 (20), and OR 0x80 sets the top bit, giving 0x94 (148).
                intHour = (short)(short.Parse(dtCurrentDateTime.ToString("HH"), NumberStyles.HexNumber) | short.Parse("80", NumberStyles.HexNumber));
                // Unlike the seconds to month fields, the two-digit year is parsed as decimal, not
                // BCD.
                intTwoDigitYear = short.Parse(dtCurrentDateTime.ToString("yy"));
                objBwdChannelData.MsgType = 10;
                // Appending 0 and parsing as hex multiplies the configured hex digit by 16, so
                // setting 3 gives 0x30 (48). A setting above F gives more than 255, so byte.Parse
                // throws and the packet is dropped.
                objBwdChannelData.NetworkID = byte.Parse(short.Parse(strNetworkID + "0", NumberStyles.AllowHexSpecifier).ToString());
                objBwdChannelData.MsgLength = 15;
                objBwdChannelData.Param1 = short.Parse(dtCurrentDateTime.ToString("ss"), NumberStyles.HexNumber);
                objBwdChannelData.Param2 = short.Parse(dtCurrentDateTime.ToString("mm"), NumberStyles.HexNumber);
                objBwdChannelData.Param3 = intHour;
                objBwdChannelData.Param4 = short.Parse(dtCurrentDateTime.ToString("dd"), NumberStyles.HexNumber);
                objBwdChannelData.Param5 = short.Parse(dtCurrentDateTime.ToString("MM"), NumberStyles.HexNumber);
                objBwdChannelData.Param6 = intTwoDigitYear;
                // The day of week as its number, Sunday 0 to Saturday 6.
                objBwdChannelData.Param7 = ParseInt16(dtCurrentDateTime.DayOfWeek.ToString("d"));

                objCommon.DebugLog("Calling UpdateTimeSync");
                // Passing false means the time-sync config is updated after a successful insert.
                UpdateTimeSync(objBwdChannelData, false);

            }
            catch (Exception ex)
            {

                objCommon.FatalLog("Exception in Time Sync", ex);
            }
            finally
            {
                objCommon.InfoLog("Exit CreateTimeSyncPacket");
            }
        }

        /// <summary>
        /// Method to update the Time sync packet for the newly connected node.
        /// This message will sent out immediately.
        /// </summary>
        /// <param name="objBwdChannelData"></param>
        /// <param name="blnUSBReaderFlag"></param>
        public bool UpdateTimeSync(BwdChannelData objBwdChannelData,bool blnUSBReaderFlag)
        {
            objCommon.InfoLog("Updating the Time Sync");

            // 10 equals GetNodeInfo's (hop << 5) + 10 with a hop count of 0, so any hop count
            // already in this field is overwritten.
            objBwdChannelData.HopCntAndMsgType = 10;
            objBwdChannelData.Command = constTimeSync;

            // Forced to VeryHigh (5) regardless of the Priority property or what the caller put in
            // the record.
            objBwdChannelData.Priority = (short)PriorityFlag.VeryHigh;
            objCommon.DebugLog("Priority:" + objBwdChannelData.Priority.ToString());

            objCommon.DebugLog("Calling CreateBackChannelData function");
            // On a failed insert this returns false with the DB error in ErrorMessage. The config
            // update runs only after a successful insert and only when not called for the USB
            // reader.
            if (CreateBackChannelData(objBwdChannelData))
            {
                //insert into timesync table
                if (!(blnUSBReaderFlag))
                {
                    objDBComponent.CheckAndUpdateTimeSyncConfig(1);
                }


                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Every record is inserted here. intBCDId receives the id from the out parameter, and on
        /// failure DBComponent's message is copied into ErrorMessage and logged.
        /// </summary>
        private bool CreateBackChannelData(BwdChannelData objBwdChannelData)
        {
            if (objDBComponent.InsertBwdChanneldata(objBwdChannelData, out intBCDId))
            {
                objCommon.DebugLog("Successfully inserted the BCD into DB");
                return true;
            }
            else
            {
                strErrorMessage = objDBComponent.ErrorMessage;
                objCommon.ErrorLog(ErrorMessage);
                return false;
            }
        }


        /// <summary>
        /// Fills the routing fields of a new record from the cached routing table, using the first
        /// row whose OrginatorID equals NodeID. With no match, the record comes back with none of
        /// these fields set, and sendBCDCommandToNode detects this through NodeID.
        /// </summary>
        public BwdChannelData GetNodeInfo(int NodeID)
        {
            short intHopCount = 0;
            short intNetworkID = 0;
            int NodeIDFinal = 0;
            string NodeIDHex = "";
            string strRoutingInfo;
            string[] strRoutingInfoList;
            Byte[] buffer = new Byte[BufferOutSize];
            DataView dvNodeRoutingInfo;
            BwdChannelData objBwdChannelData;

            if (dsNodesRoutingInfo == null)
            {
                objCommon.DebugLog("Trying to get node's routing information from DB");
                dsNodesRoutingInfo = objDBComponent.GetNodesRoutingInfo();
                objCommon.DebugLog("Successfully got the routing information");
            }

            objBwdChannelData = new BwdChannelData();

            objCommon.DebugLog("Checking for valid routing information");

            if (checkRoutingInfoExist(dsNodesRoutingInfo.Tables[0], NodeID, out dvNodeRoutingInfo))
            {

                objCommon.DebugLog("Valid routing information is available");
                // HopCount and NetworkID read as 0 when they can't be parsed as a short, whereas
                // OrginatorID goes through int.Parse and throws on bad data.
                intHopCount = ParseInt16(dvNodeRoutingInfo[0]["HopCount"].ToString());
                intNetworkID = ParseInt16(dvNodeRoutingInfo[0]["NetworkID"].ToString());
                NodeIDFinal = int.Parse(dvNodeRoutingInfo[0]["OrginatorID"].ToString());
                NodeIDHex = NodeIDFinal.ToString("X4");

                objCommon.DebugLog("Node ID in Hex:" + NodeIDHex);
                objCommon.DebugLog("Hop Count With out shifting:" + intHopCount.ToString());

                objBwdChannelData.HopCount = intHopCount;
                // Packs the hop count into bits 5 and up and message type 10 below them, so hop 2
                // gives 2*32+10 = 74. A hop count of 1024 or more exceeds the short range, and
                // ParseInt16 turns it into 0.
                intHopCount = ParseInt16((intHopCount << 5) + 10);

                objCommon.DebugLog("Hop Count With shifting:" + intHopCount.ToString());
                objBwdChannelData.MsgType = 10;
                objBwdChannelData.HopCntAndMsgType = intHopCount;
                objBwdChannelData.NetworkID = intNetworkID;
                // The message length grows by one per hop from 14, so hop 2 gives 16.
                objBwdChannelData.MsgLength = (short)(objBwdChannelData.HopCount + 14);

                objBwdChannelData.NodeID = NodeIDFinal;

                objCommon.DebugLog("Node ID:" + NodeIDFinal.ToString());
                objCommon.DebugLog("NetworkID:" + objBwdChannelData.NetworkID.ToString());
                objCommon.DebugLog("MessageLength:" + objBwdChannelData.MsgLength.ToString());
                objCommon.DebugLog("MessageType:" + objBwdChannelData.MsgType.ToString());

                strRoutingInfo = dvNodeRoutingInfo[0]["RoutingInfo"].ToString().Trim();
                // Only the text before the first comma is kept, so "A,B" yields "A".
                if (strRoutingInfo.Contains(','))
                {
                    strRoutingInfoList = strRoutingInfo.Split(char.Parse(","));
                    objBwdChannelData.RoutingInfo = strRoutingInfoList[0];
                }
                else
                    objBwdChannelData.RoutingInfo = strRoutingInfo;
            }
            else
            {
                objCommon.DebugLog("Valid routing information is not available");
            }

            return objBwdChannelData;
        }

        /// <summary>
        /// Filters the table's shared DefaultView to OrginatorID = NodeID and returns that view;
        /// the filter stays on the view afterwards, and GetNodeInfo reads its first row.
        /// </summary>
        private bool checkRoutingInfoExist(DataTable dtNodesRoutingInfo, int NodeID, out DataView dvNodeRoutingInfo)
        {
            dvNodeRoutingInfo = dtNodesRoutingInfo.DefaultView;
            dvNodeRoutingInfo.RowFilter = string.Format("OrginatorID={0}", NodeID);

            if (dvNodeRoutingInfo.Count > 0)
            {

                return true;
            }
            else
                return false;

        }


        /// <summary>
        /// Prepares a set-temp command: Setpoint goes into DBintparam1 and the reference value, and
        /// 96 (0x60) plus DBSpan goes into DBintparam2, so DBSpan 3 gives 99. When
        /// DeltaSetpointFlag is set, Setpoint acts as the delta.
        /// </summary>
        public bool ChangeSetPoint(int NodeID, int NodeGroupID, int Setpoint, int DBSpan)
        {
            DBintparam1 = ParseInt16(Setpoint);// Setpoint
            ReferenceParam1 = ParseInt16(Setpoint);
            DBintparam2 = ParseInt16(96 + DBSpan); // Default value for param2
            DBintparam3 = ParseInt16("0");

            return SendBCDCommand(NodeID, NodeGroupID, constSetTemp);
        }

        /// <summary>
        /// Change occ state.
        /// </summary>
        public bool ChangeOccState(int intNodeID,int NodeGroupID)
        {
            // Uses fixed values: setpoint 72, param2 32 + 31 = 63 (0x3F) and param3 64.
            DBintparam1 = ParseInt16(72);// Setpoint
            ReferenceParam1 = ParseInt16(72);
            int intDBSpan = 31;
            DBintparam2 = ParseInt16(32 + intDBSpan); // Default value for param2
            DBintparam3 = ParseInt16("64");

            bool result = false;
            int intCommand = 0;
            
            
            // For a group, only nodes whose OccState is non-null and non-zero get a record, and
            // the fixed values are sent directly, bypassing SendBCDCommand's deadband and delta
            // handling. A non-integer OccState makes int.Parse throw. The method returns false
            // when no node qualifies or every send fails.
            if (intNodeID == 0)
            {
                intCommand = constSetTemp;
                DataSet dsNodeGroup = objDBComponent.GetNodeDetailsAndOccState(NodeGroupID);

                objCommon.DebugLog("Node Group ID : " + NodeGroupID.ToString());
                objCommon.DebugLog("Node Count:" + dsNodeGroup.Tables[0].Rows.Count);


                objCommon.DebugLog("------Start Updating the Occ State to Node------");
                foreach (DataRow drNodeGroupDetails in dsNodeGroup.Tables[0].Rows)
                {
                    intNodeID = int.Parse(drNodeGroupDetails["NodeID"].ToString());
                    objCommon.DebugLog("Node ID:" + intNodeID.ToString());
                    int intOccStateValue = 0;

                    if (drNodeGroupDetails["OccState"] != DBNull.Value)
                        intOccStateValue = int.Parse(drNodeGroupDetails["OccState"].ToString());

                    //sending a flag along with the setpoint for the deadband enabled nodes.
                    if (intCommand == constSetTemp)
                    {
                        //check for occ node
                        if (intOccStateValue != 0)
                        {
                            intparam1 = DBintparam1;
                            intparam2 = DBintparam2;
                            intparam3 = DBintparam3;

                            if (sendBCDCommandToNode(intNodeID, intCommand))
                            {
                                result = true;
                                objCommon.DebugLog("Successfully updated the Occ state");
                            }
                            else
                            {
                                objCommon.ErrorLog("Failed to change the Occ state for node:" + intNodeID.ToString());
                            }
                        }
                    }
                }


                objCommon.DebugLog("------Completed Updating the Occ state to Node------");
            }
            else
            {
                // A single node goes through SendBCDCommand, which sends the same DB values
                // without checking OccState and still applies delta mode when DeltaSetpointFlag is
                // set.
                return SendBCDCommand(intNodeID, NodeGroupID, constSetTemp);
            }

            return result;
        }

        /// <summary>
        /// Sends 1 to lock or 0 to unlock as param1, the only param the keypad-lock case sends;
        /// SendBCDCommand leaves param1 as set here.
        /// </summary>
        public bool ChangeKeypadLock(int NodeID, int NodeGroupID, bool KeypadLockFlag)
        {
            if (KeypadLockFlag)
            {
                intparam1 = 1;
            }
            else
            {
                intparam1 = 0;
            }

            return SendBCDCommand(NodeID, NodeGroupID, constKeypadLock);
        }

        /// <summary>
        /// Writes the limits into the sent, reference and DB fields alike, so deadband members,
        /// non-deadband members and a single node all get the same low and high values.
        /// </summary>
        public bool ChangeSetPointLimit(int NodeID, int NodeGroupID, int SetpointLowLimit, int SetPointHighLimit)
        {
            intparam1 = ParseInt16(SetpointLowLimit);// Setpoint lower limit
            intparam2 = ParseInt16(SetPointHighLimit);// Setpoint higher limit

            intparam1Reference = ParseInt16(SetpointLowLimit);// Setpoint lower limit
            intparam2Reference = ParseInt16(SetPointHighLimit);// Setpoint higher limit
            DBintparam1 = intparam1Reference;// deadband group members get the same limits
            DBintparam2 = intparam2Reference;

            return SendBCDCommand(NodeID, NodeGroupID, constSettempLimits);
        }

         /// <summary>
         /// Deadband group members get the hybrid left and right values as param1 and param2, while
         /// non-deadband members and a single node get the low and high limits.
         /// </summary>
         public bool ChangeSetPointLimit(int NodeID, int NodeGroupID, int SetpointLowLimit, int SetPointHighLimit, int HybridDBLeftValue, int HybridDBRightValue)
         {
            intparam1Reference = ParseInt16(SetpointLowLimit);// Setpoint lower limit
            intparam2Reference = ParseInt16(SetPointHighLimit);// Setpoint higher limit
            DBintparam1 = ParseInt16(HybridDBLeftValue); // hybrid DB left value
            DBintparam2 = ParseInt16(HybridDBRightValue);// hybrid DB right value


            return SendBCDCommand(NodeID, NodeGroupID, constSettempLimits);
        }
        /// <summary>
        /// A non-negative offset goes out as a plain number, so 12 is sent as 12. A negative offset
        /// sends the magnitude's decimal digits read as hex with bit 7 set: -3 gives 0x83 (131) and
        /// -12 gives 0x92 (146). A magnitude whose digits exceed 7FFF as hex makes short.Parse
        /// throw.
        /// </summary>
        public bool ChangeOffsetTemp(int NodeID, int NodeGroupID, int OffsetTemp)
        {

            if (OffsetTemp >= 0)
            {
                intparam1 = ParseInt16(OffsetTemp);
            }
            else
            {
                intparam1 = ParseInt16((short.Parse((-OffsetTemp).ToString(), NumberStyles.HexNumber) | short.Parse("80", NumberStyles.HexNumber)));
            }

            return SendBCDCommand(NodeID, NodeGroupID, constTempOffset);
        }

        public bool GetNodeAndRepeaterVersion(out int NodeVersion, out int RepeaterVersion)
        {
            return objDBComponent.GetNodeAndRepeaterVersion(out NodeVersion, out RepeaterVersion);
        }

        public bool GetNodeAndRepeaterToDVersion(out int NodeVersion, out int RepeaterVersion)
        {
            return objDBComponent.GetNodeAndRepeaterToDVersion(out NodeVersion, out RepeaterVersion);
        }

        /// <summary>
        /// True when DBComponent reports a positive count for this node and command.
        /// </summary>
        public bool IsBCDExist(int nodeID,int command)
        {
            if (objDBComponent.checkBCDExistOrNot(nodeID,command) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Passes command 0 and returns DBComponent's count as is.
        /// </summary>
        public int IsBCDExist(int nodeID)
        {
            return objDBComponent.checkBCDExistOrNot(nodeID, 0);
        }

        /// <summary>
        /// Returns 0 for text that is null, not a number or outside -32768..32767, so bad input
        /// silently becomes 0 instead of throwing.
        /// </summary>
        private short ParseInt16(string strValue)
        {
            short outvalue = 0;

            short.TryParse(strValue, out outvalue);

            return outvalue;
        }

        /// <summary>
        /// Converts through the decimal text, so values outside the short range become 0 instead of
        /// wrapping; 40000, for example, gives 0.
        /// </summary>
        private short ParseInt16(int intValue)
        {
            short outvalue = 0;
            short.TryParse(intValue.ToString(), out outvalue);
            return outvalue;
        }

        /// <summary>
        /// To get the NetworkID from the LocationConfig table.
        /// </summary>
        public short GetNetworkID()
        {
            return objDBComponent.GetNetworkID();
        }
    }
}

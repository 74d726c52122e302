/*
 * Data access for the hub program: each method that touches the database creates its own Database
 * from DatabaseFactory.CreateDatabase(), builds either a stored-procedure command or an inline SQL
 * command, runs it, and hands back a DataSet, DataTable, out values or a bool. No connection or
 * command is kept between calls, so the methods can be called in any order. Writes go through the
 * private executeNonQuery helper, which returns true only when the server reports affected rows.
 * Several methods ignore that result and instead treat an empty @p_ErrorMsg output as success. On
 * failure, some methods store that text in strErrorMsg for the ErrorMessage property and others
 * pass it to Common.FatalLog.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Web.Configuration;
using System.Web;

namespace DorraTia
{
    /// <summary>
    /// Each method opens its own Database, so the only state shared between calls on one instance
    /// is the last stored error text.
    /// </summary>
    public class DBComponent
    {
        /// <summary>
        /// Set only by InsertBwdChanneldata, both InsertFwdChannelRawdata overloads and
        /// FindAndResendBCD when their procedure returns error text. It is never reset, so after a
        /// later successful call it still holds the older message.
        /// </summary>
        private string strErrorMsg = "";
        /// <summary>
        /// Used only to write fatal log entries, from CheckAndUpdateTimeSyncConfig,
        /// FindAndUpdateDefectiveNode, ExecuteToD and MoveTransDataToHistory.
        /// </summary>
        private Common objCommon = new Common();


        /// <summary>
        /// Error message if any exception occurs.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return strErrorMsg;
            }
            // The class never clears the message itself, so a caller that wants a fresh result can
            // set it to an empty string before a call.
            set
            {
                strErrorMsg = value;
            }
        }

   

        /// <summary>
        /// Gets Network ID
        /// </summary>
        public short GetNetworkID()
        {
            // When PELVORIA_Hub has no row or its ID is NULL, the method falls back to 1.
            Database db = DatabaseFactory.CreateDatabase();
            short NetworkID = 1;
            string strSQL = "SELECT TOP 1 ID FROM PELVORIA_Hub";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(strSQL);
            using (System.Data.Common.DbDataReader dbDataReader = (System.Data.Common.DbDataReader)db.ExecuteReader(dbCommand))
            {
                // HasRows and Read are both checked, so an empty table leaves the default in place
                // instead of throwing.
                if (dbDataReader.HasRows)
                {
                    if (dbDataReader.Read() && !dbDataReader.IsDBNull(0))
                    {
                        // The value goes through its string form and short.Parse, so an ID above
                        // 32767 or below -32768 throws OverflowException instead of being
                        // truncated.
                        NetworkID = short.Parse(dbDataReader["ID"].ToString());
                    }
                }
            }

            return NetworkID;
        }
        /// <summary>
        /// calls usp_GetNodeAndRepeaterVersion SP to retrieve NodeVersion and RepeaterVersion
        /// </summary>
        /// <param name="NodeVersion">returns NodeVersion</param>
        /// <param name="RepeaterVersion">returns RepeaterVersion</param>
        /// <returns>true </returns>
        internal bool GetNodeAndRepeaterVersion(out int NodeVersion, out int RepeaterVersion)
        {
            // Always returns true, even when the procedure leaves the outputs NULL; in that case
            // both out values are 0.
            getNodeAndRptrVersion("usp_GetNodeAndRepeaterVersion",out  NodeVersion, out  RepeaterVersion);
            return true;
        }

        /// <summary>
        /// Shared by both version lookups; only the procedure name differs. Both outputs are
        /// declared Int16, so the values read back fit in a short even though the out parameters
        /// are int.
        /// </summary>
        private void getNodeAndRptrVersion(string spName,out int NodeVersion, out int RepeaterVersion)
        {
            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand(spName);
            db.AddOutParameter(dbCommand, "@p_NodeVersion", DbType.Int16, 4);
            db.AddOutParameter(dbCommand, "@p_RepeaterVersion", DbType.Int16, 4);
            // The affected-row count is not used here; only the output parameters matter, and they
            // can be read once the command has run.
            executeNonQuery(db, dbCommand);
            // A NULL output becomes an empty string, TryParse fails, and the out value is 0.
            int.TryParse(dbCommand.Parameters["@p_NodeVersion"].Value.ToString(), out NodeVersion);
            int.TryParse(dbCommand.Parameters["@p_RepeaterVersion"].Value.ToString(), out RepeaterVersion);           
        }
        /// <summary>
        /// Checks if any BCD with status 1000 and statusid not equal to 1030 exists
        /// </summary>
        /// <param name="NodeID">NodeID to search with</param>
        /// <param name="Command">Command to search with</param>
        /// <returns>Number of BCD's with above condition</returns>
        internal int checkBCDExistOrNot(int NodeID, int Command)
        {
            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("usp_CheckBCDExist");
            db.AddInParameter(dbCommand, "@p_NodeID", DbType.Int32, NodeID);
            db.AddInParameter(dbCommand, "@p_Command", DbType.Int16, Command);
            // The count comes back through this Int16 output rather than as a result set.
            db.AddOutParameter(dbCommand, "@p_IsBCDExist", DbType.Int16, 4);
            executeNonQuery(db, dbCommand);
            int NumOfBCDs = 0;
            // A NULL count parses as 0, which callers cannot tell apart from a real zero.
            int.TryParse(dbCommand.Parameters["@p_IsBCDExist"].Value.ToString(), out NumOfBCDs);
            return NumOfBCDs;

        }

        /// <summary>
        /// calls usp_GetNodeAndRepeaterToDVersion SP to retrieve NodeVersion and RepeaterVersion
        /// </summary>
        /// <param name="NodeVersion">returns NodeVersion</param>
        /// <param name="RepeaterVersion">returns RepeaterVersion</param>
        /// <returns>true </returns>
        internal bool GetNodeAndRepeaterToDVersion(out int NodeVersion, out int RepeaterVersion)
        {
            getNodeAndRptrVersion("usp_GetNodeAndRepeaterToDVersion", out NodeVersion, out RepeaterVersion);
            return true;
        }

        /// <summary>
        ///  Returns the Node Routing Information
        /// </summary>
        /// <returns>DataSet having Node Routing Information</returns>
        public System.Data.DataSet GetNodesRoutingInfo()
        {

            Database db = DatabaseFactory.CreateDatabase();
            // Selects only forward-channel rows with ProcessStatusID 2410, the same filter
            // GetNodeDetailsAndOccState uses.
            string strSQL = "SELECT HopCount, NetworkID, OrginatorID, RoutingInfo FROM PELVORIA_FwdChannelData WHERE ProcessStatusID=2410";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(strSQL);
            return db.ExecuteDataSet(dbCommand);

        }

        /// <summary>
        /// Calls a stored procedure to update the sent status of a record in PELVORIA_BwdChannelData.
        /// </summary>
        /// <param name="BCDMasterKey">Key of the BCD record to update</param>
        /// <returns>true/false</returns>
        public bool UpdateBwdChannelData(int BCDMasterKey)
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("usp_UpdateBwdChannelSentStatus");
            db.AddInParameter(dbCommand, "@BCDMasterKey", DbType.Int32, BCDMasterKey);
            // Returns false whenever the procedure reports no affected rows, including when it
            // finishes without error.
            return executeNonQuery(db, dbCommand );

        }
        public bool UpdateBCDStatusToDeleted()
        {
            Database db = DatabaseFactory.CreateDatabase();
           
            // Both statements run as one batch: open rows in statuses 1000, 1010 and 1015 move to
            // 1030, then the ACK procedure runs with ACK flag 1, zero attempts, alarm flag 0 and
            // the same modifier text that UpdateBCDACKStatus sends. That second call matches
            // UpdateBCDACKStatus(1, 0, 0).
            string strSQL = " UPDATE PELVORIA_BwdChannelData SET StatusID=1030 WHERE StatusID IN (1000,1010,1015);" +
                            "exec usp_UpdateBCDACKStatus 1,0,0,'USB Reader Via BCD'";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(strSQL);
            return executeNonQuery(db, dbCommand);
        }

        /// <summary>
        /// Checks whether the TimeSync config is to be sent or not 
        /// </summary>
        /// <param name="UpdateFlag">Typically False. true when the config of TimeSync is changed.</param>
        /// <returns></returns>
        public bool CheckAndUpdateTimeSyncConfig(short UpdateFlag)
        {
            try
            {
                Database db = DatabaseFactory.CreateDatabase();
                System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_CheckAndUpdateTimeSyncConfig]");
                // Only the value 1 is sent. For any other value the parameter is left off, so the
                // procedure receives no update flag at all.
                if (UpdateFlag == 1)
                {
                    db.AddInParameter(dbCommand, "@p_UpdateFlag", DbType.Int16, UpdateFlag);
                }
                db.AddOutParameter(dbCommand, "@p_IsTimetoSent", DbType.Int16, 1);
                executeNonQuery(db, dbCommand);
                // If the procedure leaves the output NULL, Int16.Parse receives an empty string
                // and throws FormatException. The catch below logs it and returns false.
                Int16 intIsSend = Int16.Parse(dbCommand.Parameters["@p_IsTimetoSent"].Value.ToString());
                if (intIsSend == 1)
                {
                    return true;
                }
                return false;
            }
            catch (Exception exc)
            {
                // Any failure, including a connection error, is logged and turned into false. A
                // caller therefore cannot tell "not time to send" from an error.
                objCommon.FatalLog("Error in CheckAndUpdateTimeSyncConfig.",exc);
            }
            return false;
        }

        
        /// <summary>
        /// Updates the ACK Status of BCD Enqueued. Calls a stored procedure to update the data.
        /// It updates the ACK from Hub. The ACK is updated with no. of attempts
        /// </summary>
        /// <param name="ACKFlag">Flag used to update 1 (updated from hub)/ 2 (Updated with no. of attempts) (unsigned short)</param>
        /// <param name="NoOfAttempts">No Of Attempts (unsigned short)</param>
        /// <param name="BCDAlarmFlag">Used for updating BCD Alarm Flag (unsigned short)</param>
        /// <returns></returns>
        public bool UpdateBCDACKStatus(int ACKFlag, int NoOfAttempts, int BCDAlarmFlag)
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("usp_UpdateBCDACKStatus");
            db.AddInParameter(dbCommand, "@p_ACKFlag", DbType.Int32, ACKFlag);
            db.AddInParameter(dbCommand, "@p_NoOfAttempts", DbType.Int32, NoOfAttempts);
            db.AddInParameter(dbCommand, "@p_BCDAlarmFlag", DbType.Int32, BCDAlarmFlag);
            // This fixed modifier text is the same one written by UpdateBCDStatusToDeleted.
            db.AddInParameter(dbCommand, "@p_ModifiedBy", DbType.String, "USB Reader Via BCD");
            return executeNonQuery(db, dbCommand);

        }
        /// <summary>
        /// Gets the newly entered BCD cmds that needs to be sent over serial port to hub.
        /// </summary>
        /// <returns>DataSet having all the BCD CMDs that need to be sent to hubs.</returns>
        public DataSet GetBwdChannelData()
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_GetBCDDataForHub]");
            // The procedure decides which rows are returned; this method adds no filter of its
            // own.
            return db.ExecuteDataSet(dbCommand);

        }

        /// <summary>
        /// For inserting a new BCD into PELVORIA_BwdChannelData Table.
        /// </summary>
        /// <param name="objBwdChannelData">Object containg the information related to a BCD.</param>
        /// <param name="int16BCDID">short </param>
        /// <returns></returns>
        public bool InsertBwdChanneldata(BwdChannelData objBwdChannelData,out short int16BCDID)
        {


            Database db = DatabaseFactory.CreateDatabase();


            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_InsertBwdChannelData]");

            db.AddInParameter(dbCommand, "@NetworkId", DbType.Int16, objBwdChannelData.NetworkID);
            // Only the combined field is sent. HopCount, MsgType and MsgLength are not passed to
            // the procedure, so the caller must fill HopCntAndMsgType itself.
            db.AddInParameter(dbCommand, "@HopCntAndMsgType", DbType.Int16, objBwdChannelData.HopCntAndMsgType);
            db.AddInParameter(dbCommand, "@NodeID", DbType.Int32, objBwdChannelData.NodeID);
            db.AddInParameter(dbCommand, "@Command", DbType.Int16, objBwdChannelData.Command);
            db.AddInParameter(dbCommand, "@Param1", DbType.Int16, objBwdChannelData.Param1);
            db.AddInParameter(dbCommand, "@Param2", DbType.Int16, objBwdChannelData.Param2);
            db.AddInParameter(dbCommand, "@Param3", DbType.Int16, objBwdChannelData.Param3);
            db.AddInParameter(dbCommand, "@Param4", DbType.Int16, objBwdChannelData.Param4);
            db.AddInParameter(dbCommand, "@Param5", DbType.Int16, objBwdChannelData.Param5);
            db.AddInParameter(dbCommand, "@Param6", DbType.Int16, objBwdChannelData.Param6);
            db.AddInParameter(dbCommand, "@Param7", DbType.Int16, objBwdChannelData.Param7);
            db.AddInParameter(dbCommand, "@Priority", DbType.Int16, objBwdChannelData.Priority);
            db.AddInParameter(dbCommand, "@RoutingInfo", DbType.String, objBwdChannelData.RoutingInfo);
            // The short SentStatusFlag is bound with DbType.String, unlike the other Int16 fields.
            db.AddInParameter(dbCommand, "@SentStatusFlag", DbType.String, objBwdChannelData.SentStatusFlag);
            db.AddOutParameter(dbCommand, "@BCDID", DbType.Int16, 4);
            db.AddOutParameter(dbCommand, "@p_ErrorMsg", DbType.String, 1000);
            db.AddInParameter(dbCommand, "@p_CreatedBy", DbType.String, objBwdChannelData.CreatedBy);

            // The row count is not used; success is judged only from the error output below.
            executeNonQuery(db, dbCommand);
            // A NULL BCDID, as left by a failed insert, gives 0.
            Int16.TryParse(dbCommand.Parameters["@BCDID"].Value.ToString(), out int16BCDID);
            // A NULL error output also reads as an empty string and counts as success. The out ID
            // is assigned before this check, so it is set on both paths.
            if (dbCommand.Parameters["@p_ErrorMsg"].Value.ToString() == "")
                return true;
            else
            {
                strErrorMsg = dbCommand.Parameters["@p_ErrorMsg"].Value.ToString();
                return false;
            }
        }

        //function added for captruring the raw data coming from COM port
        public bool InsertFwdChannelRawdata(string strFwdChannelRawData)
        {


            Database db = DatabaseFactory.CreateDatabase();




            // Same procedure as the overload that takes a timestamp; the only difference is the
            // @CreatedTime value.
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_InsertFwdChannelRawData]");

            db.AddInParameter(dbCommand, "@Rawdata", DbType.String, strFwdChannelRawData);
            // Sends an explicit database NULL, where the other overload sends the caller's
            // timestamp.
            db.AddInParameter(dbCommand, "@CreatedTime", DbType.DateTime, DBNull.Value);
            db.AddOutParameter(dbCommand, "@p_ErrorMsg", DbType.String, 1000);



            executeNonQuery(db, dbCommand);
            // Success means the procedure returned no error text; the affected-row count is not
            // used.
            if (dbCommand.Parameters["@p_ErrorMsg"].Value.ToString() == "")
                return true;
            else
            {
                strErrorMsg = dbCommand.Parameters["@p_ErrorMsg"].Value.ToString();
                return false;
            }
        }

        public bool InsertFwdChannelRawdata(string strFwdChannelRawData, DateTime dtRawDataCreatedTime)
        {
            Database db = DatabaseFactory.CreateDatabase();

            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_InsertFwdChannelRawData]");

            db.AddInParameter(dbCommand, "@Rawdata", DbType.String, strFwdChannelRawData);
            // The caller's timestamp is passed through unchanged.
            db.AddInParameter(dbCommand, "@CreatedTime", DbType.DateTime, dtRawDataCreatedTime);
            db.AddOutParameter(dbCommand, "@p_ErrorMsg", DbType.String, 1000);
            executeNonQuery(db, dbCommand);
           
            if (dbCommand.Parameters["@p_ErrorMsg"].Value.ToString() == "")
                return true;
            else
            {
                strErrorMsg = dbCommand.Parameters["@p_ErrorMsg"].Value.ToString();
                return false;
            }
        }
        /// <summary>
        /// This is used to get Nodegroup and Nodedetails
        /// ***NOT USED IN  BCD*** This is used in DB Simulator
        /// </summary>
        /// <param name="NodeGroupID">NodegroupID</param>
        /// <returns>Returns dataset containing Nodegroup and Node Details</returns>
        public DataSet GetNodeGroupDetails(int NodeGroupID)
        {

            Database db = DatabaseFactory.CreateDatabase();
            // NodeGroupID is an int, so only digits and a sign can reach the SQL text. The
            // subquery limits the result to nodes in the network of the first PELVORIA_Hub row.
            string strSQL = string.Format("SELECT DISTINCT a.[NodeGroupID] ,a.[NodeID],b.NodeName,b.IsDeadband "
                                            + "FROM [PELVORIA_NodeGroupDetails] a INNER JOIN PELVORIA_Nodes b ON a.NodeID=b.ID "
                                            + "WHERE a.NodeGroupID={0} AND b.NetworkID=(SELECT TOP 1 ID FROM PELVORIA_Hub) ORDER BY a.[NodeID]", NodeGroupID);
            // The value 9999 replaces the whole query: the group and network filters are dropped,
            // and every group's nodes across all networks are returned. The parameterless overload
            // relies on this.
            if (NodeGroupID == 9999)
            {
                strSQL = "SELECT DISTINCT a.[NodeGroupID] ,a.[NodeID],b.NodeName,b.IsDeadband "
                        + "FROM [PELVORIA_NodeGroupDetails] a INNER JOIN PELVORIA_Nodes b ON a.NodeID=b.ID ORDER BY a.[NodeID]";
            }
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(strSQL);
            return db.ExecuteDataSet(dbCommand);

        }
        public DataSet GetNodeDetailsAndOccState(Int32 NodeGroupID)
        {

            Database db = DatabaseFactory.CreateDatabase();
            // Inner joins drop any node that has no group detail or no group setpoint row. Only
            // forward-channel rows with ProcessStatusID 2410 are included.
            string strSQL = string.Format("SELECT a.OrginatorID as NodeID, a.OccState, a.CreatedTime,b.NodeGroupID, c.IsToDEnabled "
                                            + "FROM PELVORIA_FwdChannelData a "
                                            + "  join pelvoria_nodegroupdetails b on b.NodeID=a.OrginatorID "
                                            + "  join PELVORIA_NodeGroupSetPoint c on c.NodeGroupID=b.NodeGroupID "
                                            + " WHERE b.NodeGroupID={0} and a.ProcessStatusID = 2410 ", NodeGroupID);
    
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(strSQL);
            return db.ExecuteDataSet(dbCommand);

        }
        public DataSet GetNodeDetails(Int32 NodeID)
        {

            Database db = DatabaseFactory.CreateDatabase();
            // Returns every column of the matching node row, or an empty table when no node has
            // that ID.
            string strSQL = string.Format("SELECT * FROM [PELVORIA_Nodes] WHERE ID={0} ", NodeID);

            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(strSQL);
            return db.ExecuteDataSet(dbCommand);

        }
        /// <summary>
        /// for DBSimulator. To return all nodegroups
        /// </summary>
        /// <returns>DataSet containg Nodegroup and Node details for all nodegroups</returns>
        public DataSet GetNodeGroupDetails()
        {
            // Passes 9999, the value that makes the other overload drop its filters.
            return GetNodeGroupDetails(9999);
        }

        public DataSet GetProfileQueueData()
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_GetProfileQueueData]");
            return db.ExecuteDataSet(dbCommand);

        }


        public bool UpdateProfileQueueStatus(int intProfileID, bool blnCompletedFlag)
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("usp_UpdateProfileQueueStatus");
            db.AddInParameter(dbCommand, "@p_ProfileID", DbType.Int32, intProfileID);
            // The bool flag is bound to an Int32 parameter.
            db.AddInParameter(dbCommand, "@p_CompletedFlag", DbType.Int32, blnCompletedFlag);
            return executeNonQuery(db, dbCommand);

        }

        public bool UpdateGroupToDStatus(int intNodeGroupID)
        {
            Database db = DatabaseFactory.CreateDatabase();
            // The date is taken from the database server clock, not the application clock.
            string strSQL = "UPDATE PELVORIA_NodeGroupSetpoint SET BGToDProcessedDate=getdate() WHERE NodeGroupID=@p_NodeGroupID";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(strSQL);
            db.AddInParameter(dbCommand, "@p_NodeGroupID", DbType.Int32, intNodeGroupID);
            // Returns false when no setpoint row has this group ID.
            return executeNonQuery(db, dbCommand);
        }

        public bool UpdateNodeCurrentSetPointStatus(int intCurrentSetPointID, bool blnCompletedFlag)
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_UpdateNodeCurrentSetPointStatus]");
            db.AddInParameter(dbCommand, "@p_CurrentSetPointID", DbType.Int32, intCurrentSetPointID);
            db.AddInParameter(dbCommand, "@p_CompletedFlag", DbType.Int32, blnCompletedFlag);
            return executeNonQuery(db, dbCommand);

        }

        public bool FindAndResendBCD(int WaitInterval, int SetpointTolerance)
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("usp_FindAndResendBCD");
            db.AddInParameter(dbCommand, "@p_WaitInterval", DbType.Int32, WaitInterval);
            // Cast to short to match the Int16 parameter type.
            db.AddInParameter(dbCommand, "@p_SetpointTolerance", DbType.Int16, ((short)SetpointTolerance));
            db.AddOutParameter(dbCommand, "@p_ErrorMsg", DbType.String, 300);

            executeNonQuery(db, dbCommand);

            // The executeNonQuery result is not used; success depends only on the returned error
            // text, which is stored for ErrorMessage.
            if (dbCommand.Parameters["@p_ErrorMsg"].Value.ToString() == "")
                return true;
            else
            {
                strErrorMsg = dbCommand.Parameters["@p_ErrorMsg"].Value.ToString();
                return false;
            }
        }


        public DataSet GetNodesForAmbOffsetCmd()
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_GetNodesForAmbOffsetCmd]");
            return db.ExecuteDataSet(dbCommand);
        }
        public DataTable GetNodeCurrentSetpoint()
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_GetNodeCurrentSetPoint]");
            // Only the first result set is returned, so the procedure must produce at least one
            // table or the indexer throws.
            return db.ExecuteDataSet(dbCommand).Tables[0];
        }

        public DataTable GetNodeCurrentSetpointForAllNodes()
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_GetGridviewdata]");
            // Like GetNodeCurrentSetpoint, this keeps only the first result set of the procedure.
            return db.ExecuteDataSet(dbCommand).Tables[0];
        }
        private bool executeNonQuery(Database db, System.Data.Common.DbCommand dbcommand)
        {
            // Zero affected rows, or -1 when the server does not report a count, both give false.
            int rowsAffected = db.ExecuteNonQuery(dbcommand);

            if (rowsAffected > 0)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Sends BCD for defective Nodes. Nodes which are not acknowledging the CMD for specified no. of times.
        /// </summary>
        /// <param name="intWaitInterval">Wait Interval</param>
        /// <returns>Returns true/false depending on stored procedure execution</returns>
        public bool FindAndUpdateDefectiveNode(int intWaitInterval)
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_FindAndUpdateDefectiveNode]");
            db.AddInParameter(dbCommand, "@p_WaitInterval", DbType.Int32, intWaitInterval);
            db.AddOutParameter(dbCommand, "@p_ErrorMsg", DbType.String, 300);

            executeNonQuery(db, dbCommand);

            // Unlike FindAndResendBCD, error text from this procedure goes to the fatal log and is
            // not stored in ErrorMessage. ExecuteToD and MoveTransDataToHistory follow the same
            // pattern.
            if (dbCommand.Parameters["@p_ErrorMsg"].Value.ToString() == "")
            {
                return true;
            }
            else
            {
                // The text is wrapped in an Exception because that is the form FatalLog takes. It
                // is logged, not thrown.
                Exception exc = new Exception(dbCommand.Parameters["@p_ErrorMsg"].Value.ToString());
                objCommon.FatalLog("Error in FindAndUpdateDefectiveNode", exc);
                return false;
            }
        }
        public bool ExecuteToD()
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_ToD]");
            db.AddOutParameter(dbCommand, "@p_ErrorMsg", DbType.String, 300);

            // The affected-row count is not used; only the error output decides the result.
            executeNonQuery(db, dbCommand);

            if (dbCommand.Parameters["@p_ErrorMsg"].Value.ToString() == "")
            {
                return true;
            }
            else
            {
                Exception exc = new Exception(dbCommand.Parameters["@p_ErrorMsg"].Value.ToString());
                objCommon.FatalLog("Error in ExecuteToD", exc);
                return false;
            }
        }
        public bool MoveTransDataToHistory(int recordcount)
        {

            Database db = DatabaseFactory.CreateDatabase();
            System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("[usp_MoveTransDataToHistory]");
            // The record count is passed to the procedure unchanged; how many rows it moves is
            // decided there.
            db.AddInParameter(dbCommand, "@p_Recordcount", DbType.Int32, recordcount);
            db.AddOutParameter(dbCommand, "@p_ErrorMsg", DbType.String, 300);

            executeNonQuery(db, dbCommand);

            if (dbCommand.Parameters["@p_ErrorMsg"].Value.ToString() == "")
            {
                return true;
            }
            else
            {
                // As in the other logging methods, the message reaches the fatal log only, so
                // ErrorMessage keeps whatever it held before.
                Exception exc = new Exception(dbCommand.Parameters["@p_ErrorMsg"].Value.ToString());
                objCommon.FatalLog("Error in MoveTransDataToHistory", exc);
                return false;
            }
        }
      
        
    }
}

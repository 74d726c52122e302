/*
 * Runs the BACnet message stack on a background thread and turns property writes from the stack
 * into database rows. Start stores the stack and launches a loop that calls messageStack.Run about
 * every 10 ms. No sooner than every five seconds, the loop also calls BACnetDriver.Instance.Save
 * until that reports success. The nested factory classes receive stack callbacks: LogMessage
 * routes stack log output to log4net, and InternalObjectMessage flags a save on object create,
 * delete and write. InternalObjectMessage then maps analog output writes to setpoint rows and
 * binary output instance 1 writes to occupancy rows. WriteSetpoint and WriteOccState each open
 * their own DatabaseHelper and disconnect it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using com.scadaengine.bacnet;
using System.Data.SqlClient;
using log4net;

namespace PelvoriaBACnetServerClasses
{
    /// <summary>
    /// Other code reaches the one shared object through Instance; the constructor is protected, so
    /// code outside this class and its subclasses cannot build another.
    /// </summary>
    class BACnetDriverEventHandler
    {
        /// <summary>
        /// Set by Start and used by the message thread; Start must run before the loop can call Run
        /// on it.
        /// </summary>
        private CBACnetMessageStack messageStack;
        private Thread m_MessageThread;
        /// <summary>
        /// Volatile so the loop on m_MessageThread sees Stop clearing it; clearing it ends the loop
        /// after the pass in progress.
        /// </summary>
        private volatile bool m_started;

        /// <summary>
        /// The three factories are built once in the constructor and live as long as the singleton
        /// does.
        /// </summary>
        private UnconfirmedMessageIndication m_UnconfirmedMessageIndication;
        private LogMessage m_LogMessage;
        private InternalObjectMessage m_InternalObjectMessage;

        static readonly ILog logger = LogManager.GetLogger(typeof(BACnetDriverEventHandler));

        #region Creator Class

        /// <summary>
        /// Holds the lazily created singleton; the object is built on the first read of
        /// CreatorInstance, not when the outer type loads.
        /// </summary>
        private sealed class BACnetDriverEventHandlerCreator
        {
            private static BACnetDriverEventHandler _instance = null;

            public static BACnetDriverEventHandler CreatorInstance
            {
                get
                {
                    if (_instance == null)
                        _instance = new BACnetDriverEventHandler();

                    return _instance;
                }
            }
        }
        #endregion

        protected BACnetDriverEventHandler()
        {
            m_UnconfirmedMessageIndication = new UnconfirmedMessageIndication();
            m_InternalObjectMessage = new InternalObjectMessage();
            m_LogMessage = new LogMessage();
        }

        public static BACnetDriverEventHandler Instance
        {
            get
            {
                return BACnetDriverEventHandlerCreator.CreatorInstance;
            }
        }

        /// <summary>
        /// The stack is stored and m_started set before the thread starts, because
        /// MessageThreadFunction reads both on its first pass; with m_started still false the loop
        /// would exit at once.
        /// </summary>
        public void Start(CBACnetMessageStack messageStack)
        {
            this.messageStack = messageStack;

            m_started = true;
            // A new Thread is a foreground thread by default, so the process keeps running until
            // Stop clears m_started and the loop ends.
            m_MessageThread = new Thread(new ThreadStart(MessageThreadFunction));
            m_MessageThread.Name = "BACnet Message Thread";
            m_MessageThread.Start();
        }

        /// <summary>
        /// Clears the flag, then blocks until the loop finishes its current pass, which may include
        /// a Save and a Run call; if Start never ran, there is no thread and it returns at once.
        /// </summary>
        public void Stop()
        {
            m_started = false;
            try
            {
                if (m_MessageThread != null)
                {
                    m_MessageThread.Join();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error exiting PELVORIA Server :- " + ex.Message);
            }
        }

        /// <summary>
        /// lastWriteRun moves forward only when Save returns true, so a false result is retried on
        /// the next pass, about 10 ms later, rather than after another five seconds.
        /// </summary>
        private void MessageThreadFunction()
        {
            DateTime lastWriteRun = DateTime.Now;

            while (m_started)
            {
                // With lastWriteRun at time t, this first passes once the clock is more than 5000
                // ms past t.
                if (lastWriteRun.AddMilliseconds(5000) < DateTime.Now )
                {
                    if (BACnetDriver.Instance.Save() == true)
                    {
                        lastWriteRun = DateTime.Now;
                    }
                }

                messageStack.Run();
                Thread.Sleep(10);   // give way to other threads
            }
        }


        //*******************************************************************
        // BACNet Message Classes to Override
        //*******************************************************************
        #region Message Classes

        private class UnconfirmedMessageIndication : CUnconfirmedMessageIndicationFactory
        {
            /// <summary>
            /// Returns 0 and takes no other action for I-Am notifications.
            /// </summary>
            public override int OnIam(CBACnetAddress sourceAddress, CBACnetAddress originalSourceAddress, CBACnetServiceIam service)
            {
                return 0;
            }
        }

        private class LogMessage : CLogMessageFactory
        {
            static readonly ILog logger = LogManager.GetLogger(typeof(LogMessage));

            /// <summary>
            /// Maps the stack's priorities onto log4net levels; LL_VERBOSE shares Debug, and a
            /// priority not listed in the switch is dropped without logging.
            /// </summary>
            public override void OnLogMessage(CLogMessage message)
            {
                LOG_LEVEL level = message.GetPriority();

                switch (level)
                {
                    case LOG_LEVEL.LL_ERROR:
                        logger.Error(message.GetMessage().GetString());
                        break;
                    case LOG_LEVEL.LL_WARN:
                        logger.Warn(message.GetMessage().GetString());
                        break;
                    case LOG_LEVEL.LL_INFO:
                        logger.Info(message.GetMessage().GetString());
                        break;
                    case LOG_LEVEL.LL_DEBUG:
                        logger.Debug(message.GetMessage().GetString());
                        break;
                    case LOG_LEVEL.LL_VERBOSE:
                        logger.Debug(message.GetMessage().GetString());
                        break;
                }
            }
        }


        /// <summary>
        /// Turns controller writes into new rows in PELVORIA_NodeCurrentSetpoint. Cooling and heating
        /// limits arrive as separate writes, so each is held per device and occupancy state until
        /// its counterpart comes.
        /// </summary>
        public class InternalObjectMessage : CInternalObjectMessageFactory
        {
            /// <summary>
            /// Keyed by BACnet device instance and occupancy state, e.g. "9102/2". The value is the
            /// limit from the last write that has not yet been paired with the opposite limit.
            /// </summary>
            Dictionary<string, int> LastCoolAboveMatching = new Dictionary<string, int>();
            /// <summary>
            /// Same keying as LastCoolAboveMatching; holds a heating (lower) limit until a cooling
            /// write for that key arrives.
            /// </summary>
            Dictionary<string, int> LastHeatBelowMatching = new Dictionary<string, int>();

            /// <summary>
            /// Object creation and deletion only call SetSaveRequired; a failure there is logged
            /// and not rethrown to the stack.
            /// </summary>
            public override void OnCreate(CBACnetObjectContainer ob)
            {
                try
                {
                    BACnetDriver.Instance.SetSaveRequired();
                }
                catch (Exception ex)
                {
                    logger.Error("Error while trying to set save required flag :- " + ex.Message);
                }
            }
            public override void OnDelete(CBACnetObjectContainer ob)
            {
                try
                {
                    BACnetDriver.Instance.SetSaveRequired();
                }
                catch (Exception ex)
                {
                    logger.Error("Error while trying to set save required flag :- " + ex.Message);
                }
            }

            /// <summary>
            /// Builds a guarded insert that stores a deadband as its midpoint and width, skipping
            /// the insert when a StatusID 1200 row from 'PELVORIA BACnet' with the same values
            /// exists. Integer division truncates: lower 68 and upper 73 give SetPointTemperature
            /// 70 and DeadbandSpan 5, while lower 68 and upper 74 give 71 and 6.
            /// </summary>
            private string GetDeadbandInsertQuery(string strNodeID, string strNetworkID, int lowerSetpoint, int upperSetpoint, string strOccState)
            {
                return "If Not Exists (select NodeID from PELVORIA_NodeCurrentSetPoint where StatusID = 1200 AND CreatedBy = 'PELVORIA BACnet' AND NodeID = " + strNodeID + " AND NetworkID = " + strNetworkID + " AND SetPointTemperature = " + ((upperSetpoint + lowerSetpoint) / 2).ToString() + " AND DeadbandSpan = " + (upperSetpoint - lowerSetpoint).ToString() + " AND OccState = " + strOccState + " ) INSERT INTO PELVORIA_NodeCurrentSetpoint (NodeID, NetworkID, SetpointTemperature, CreatedBy, DeadbandSpan, OccState) VALUES(" + strNodeID + ", " + strNetworkID + ", " + ((upperSetpoint + lowerSetpoint) / 2).ToString() + ", 'PELVORIA BACnet', " + (upperSetpoint - lowerSetpoint).ToString() + ", " + strOccState + ")";
            }

            /// <summary>
            /// Maps one analog output write to a setpoint row for the node whose BACnetObjectID
            /// equals the device instance. Instances 1 and 2 carry a single setpoint and act only
            /// on nodes without a deadband. Instances 3 and 5 carry the cooling (upper) limit and 4
            /// and 6 the heating (lower) limit, and these act only on deadband nodes. A write of
            /// the wrong kind for the node sets actionCompleted and changes nothing.
            /// </summary>
            private void WriteSetpoint(int instanceID, int currentBACnetObjectID, string strValue)
            {
                bool actionCompleted = false;
                string strSQL = "";
                SqlDataReader dr;

                DatabaseHelper helper = new DatabaseHelper();
                bool isDeadband = false;
                string nodeID = string.Empty;
                string networkID = string.Empty;
                int lowerSetpoint = 0;
                int upperSetpoint = 0;
                string occState = "1";

                // Instances 2, 5 and 6 write occupancy state 2 and the others write 1;
                // WriteOccState maps unoccupied, off or 0 to the same 2.
                switch (instanceID)
                {
                    case 2:
                    case 5:
                    case 6:
                        occState = "2";
                        break;
                    default:
                        break;
                }
                // Limits wait for their pair per device and occupancy state.
                string matchingKey = currentBACnetObjectID + "/" + occState;

                try
                {
                // Only the first matching row is read; with no match nodeID stays empty and
                // nothing is written. If GetRecordset returns null, dr.Read throws, and the
                // exception reaches OnWrite's catch after the finally block disconnects.
                dr = helper.GetRecordset("select ID, NetworkID, ISNULL(IsDeadband, 0) from PELVORIA_Nodes b where BACnetObjectID = " + currentBACnetObjectID);

                if (dr.Read())
                {
                    isDeadband = bool.Parse(dr[2].ToString());
                    nodeID = dr[0].ToString();
                    networkID = dr[1].ToString();
                }
                // The reader is closed before any further query because the helper runs every
                // command on one connection.
                dr.Close();

                if (nodeID != string.Empty)
                {

                    if (instanceID == 1 || instanceID == 2)
                    {
                        if (isDeadband)
                        {
                            // A deadband node ignores single-setpoint writes; actionCompleted
                            // suppresses both the insert and the log messages below.
                            actionCompleted = true;
                        }
                        else
                        {
                            double setpointValue;
                            if (double.TryParse(strValue, out setpointValue))
                            {
                                // Invariant formatting keeps a period as the decimal point in the
                                // SQL text. If TryParse fails, strSQL stays empty and the write
                                // falls through to the not-found error log below.
                                strSQL = "INSERT INTO PELVORIA_NodeCurrentSetpoint (NodeID, NetworkID, SetpointTemperature, CreatedBy, OccState) VALUES(" + nodeID + ", " + networkID + ", " + setpointValue.ToString(CultureInfo.InvariantCulture) + ", 'PELVORIA BACnet', " + occState + ")";
                            }
                        }
                    }
                    else if (instanceID == 3 || instanceID == 5)
                    {
                        if (!isDeadband)
                        {
                            actionCompleted = true;
                        }
                        else
                        {
                            // The cast truncates toward zero, so 74.9 becomes 74; float.Parse uses
                            // the current culture and throws on text it cannot read, which OnWrite
                            // logs.
                            upperSetpoint = (int)float.Parse(strValue);

                            // The cooling limit is stored under its key whether or not a heating
                            // limit is waiting, so it stays available to pair with a later heating
                            // write for the same key.
                            if (LastCoolAboveMatching.Count > 0 && LastCoolAboveMatching.ContainsKey(matchingKey))
                            {
                                LastCoolAboveMatching[matchingKey] = upperSetpoint;
                            }
                            else
                            {
                                LastCoolAboveMatching.Add(matchingKey, upperSetpoint);
                            }

                            // A waiting heating limit is used once: it is read and removed, so the
                            // next cooling write must find a new one or fall back to the database.
                            if (LastHeatBelowMatching.Count > 0 && LastHeatBelowMatching.ContainsKey(matchingKey))
                            {
                                lowerSetpoint = LastHeatBelowMatching[matchingKey];
                                LastHeatBelowMatching.Remove(matchingKey);
                            }
                            else
                            {
                                SqlDataReader dr_Setpoint;

                                // With no waiting heating limit, rebuild the lower limit from the
                                // last stored request. The forward-channel row is read first, and
                                // a later match in PELVORIA_NodeCurrentSetPoint overrides it. If
                                // neither query returns a row, lowerSetpoint stays 0.
                                dr_Setpoint = helper.GetRecordset("select TOP 1 SetTemp, ISNULL(DeadbandSpan, 0) from PELVORIA_FwdChannelData f where OrginatorID = " + nodeID + " AND NetworkID = " + networkID + " AND ProcessStatusID IN (2400,2410) Order By ProcessStatusID");

                                if (dr_Setpoint.Read())
                                {
                                    // Rebuilds the lower limit from midpoint S and span D as
                                    // trunc((2S + D + 1) / 2) - D. Example: S 70 and D 5 give
                                    // trunc(146 / 2) = 73, minus 5 = 68, the pair that
                                    // GetDeadbandInsertQuery turned into 70 and 5.
                                    lowerSetpoint = (int)Math.Truncate((float)(2 * float.Parse(dr_Setpoint[0].ToString()) + float.Parse(dr_Setpoint[1].ToString()) + 1) / 2) - int.Parse(dr_Setpoint[1].ToString());
                                }

                                dr_Setpoint.Close();

                                dr_Setpoint = helper.GetRecordset("select TOP 1 SetPointTemperature, ISNULL(DeadbandSpan, 0) from PELVORIA_NodeCurrentSetPoint c where NodeID = " + nodeID + " AND NetworkID = " + networkID + "  AND StatusID IN (1210,1200) Order by CreatedDate DESC");

                                if (dr_Setpoint.Read())
                                {
                                    lowerSetpoint = (int)Math.Truncate((float)(2 * float.Parse(dr_Setpoint[0].ToString()) + float.Parse(dr_Setpoint[1].ToString()) + 1) / 2) - int.Parse(dr_Setpoint[1].ToString());
                                }

                                dr_Setpoint.Close();
                            }

                            // An upper limit below the lower one leaves strSQL empty, which is
                            // logged below as a negative span instead of being written. With
                            // lowerSetpoint still 0 after both queries, any non-negative upper
                            // limit passes.
                            if (upperSetpoint >= lowerSetpoint)
                            {
                                strSQL = GetDeadbandInsertQuery(nodeID, networkID, lowerSetpoint, upperSetpoint, occState);
                            }
                        }
                    }
                    else if (instanceID == 4 || instanceID == 6)
                    {
                        if (!isDeadband)
                        {
                            actionCompleted = true;
                        }
                        else
                        {
                            lowerSetpoint = (int)float.Parse(strValue);

                            // Mirrors the cooling branch with the roles swapped: the heating limit
                            // is stored under its key, and a waiting cooling limit is read and
                            // removed.
                            if (LastHeatBelowMatching.Count > 0 && LastHeatBelowMatching.ContainsKey(matchingKey))
                            {
                                LastHeatBelowMatching[matchingKey] = lowerSetpoint;
                            }
                            else
                            {
                                LastHeatBelowMatching.Add(matchingKey, lowerSetpoint);
                            }

                            if (LastCoolAboveMatching.Count > 0 && LastCoolAboveMatching.ContainsKey(matchingKey))
                            {
                                upperSetpoint = LastCoolAboveMatching[matchingKey];
                                LastCoolAboveMatching.Remove(matchingKey);
                            }
                            else
                            {
                                SqlDataReader dr_Setpoint;

                                dr_Setpoint = helper.GetRecordset("select TOP 1 SetTemp, ISNULL(DeadbandSpan, 0) from PELVORIA_FwdChannelData f where OrginatorID = " + nodeID + " AND NetworkID= " + networkID + " AND ProcessStatusID IN (2400,2410) Order By ProcessStatusID");
                                if (dr_Setpoint.Read())
                                {
                                    // Only the upper limit is rebuilt here: S 70 and D 5 give
                                    // trunc((140 + 5 + 1) / 2) = 73. The current-setpoint row,
                                    // when present, overrides the forward-channel row, and
                                    // upperSetpoint stays 0 when neither query returns a row.
                                    upperSetpoint = (int)Math.Truncate((float)(2 * float.Parse(dr_Setpoint[0].ToString()) + float.Parse(dr_Setpoint[1].ToString()) + 1) / 2);
                                }
                                dr_Setpoint.Close();

                                dr_Setpoint = helper.GetRecordset("select TOP 1 SetPointTemperature, ISNULL(DeadbandSpan, 0) from PELVORIA_NodeCurrentSetPoint c where NodeID = " + nodeID + " AND NetworkID= " + networkID + "  AND StatusID IN (1210,1200) Order by CreatedDate DESC");
                                if (dr_Setpoint.Read())
                                {
                                    upperSetpoint = (int)Math.Truncate((float)(2 * float.Parse(dr_Setpoint[0].ToString()) + float.Parse(dr_Setpoint[1].ToString()) + 1) / 2);
                                }
                                dr_Setpoint.Close();
                            }

                            // If no upper limit was found, upperSetpoint is 0 and any positive
                            // heating limit fails this check, so nothing is written.
                            if (upperSetpoint >= lowerSetpoint)
                            {
                                strSQL = GetDeadbandInsertQuery(nodeID, networkID, lowerSetpoint, upperSetpoint, occState);
                            }
                        }
                    }
                }
                
                // A skipped write logs nothing, an empty strSQL is logged, and otherwise the built
                // statement runs. For a deadband node an empty strSQL means the span check failed;
                // for any other node, including one not found, it is reported as a missing device.
                if (!actionCompleted)
                {
                    if (strSQL.Length == 0)
                    {
                        if (isDeadband)
                        {
                            logger.Debug("Negative Span for Device " + currentBACnetObjectID + " upperSetpoint: " + upperSetpoint + ", lowerSetpoint: " + lowerSetpoint);
                        }
                        else
                        {
                            logger.Error("Unable to locate device " + currentBACnetObjectID + " in PELVORIA_Nodes table");
                        }
                    }
                    else
                    {
                        helper.ExecuteQuery(strSQL);
                    }
                }
                }
                finally
                {
                    // Disconnect runs even when a parse or query throws, so the connection this
                    // call opened is closed before the exception leaves.
                    helper.Disconnect();
                }
            }

            /// <summary>
            /// Records an occupancy change from binary output instance 1 by copying the node's
            /// StatusID 1210 setpoint and deadband into a new row with the new OccState. Text 0,
            /// unoccupied or off, regardless of letter case, maps to 2; anything else, such as 1 or
            /// active, maps to 1.
            /// </summary>
            private void WriteOccState(int instanceID, int currentBACnetObjectID, string strValue)
            {
                bool actionCompleted = false;
                string strSQL = "";
                SqlDataReader dr;
                DatabaseHelper helper = new DatabaseHelper();
                string nodeID = string.Empty;
                string networkID = string.Empty;

                try
                {
                dr = helper.GetRecordset("select ID, NetworkID from PELVORIA_Nodes b where BACnetObjectID = " + currentBACnetObjectID);
                if (dr.Read())
                {
                    nodeID = dr[0].ToString();
                    networkID = dr[1].ToString();
                }
                dr.Close();

                String occState = "1";

                if (nodeID != string.Empty)
                {
                    if ((strValue.ToLower() == "0") || (strValue.ToLower() == "unoccupied") || (strValue.ToLower() == "off"))
                    {
                        occState = "2";
                    }

                    string strSetpoint = string.Empty;
                    string strDeadband = string.Empty;
                    string strCurrOccState = string.Empty;

                    // If there is no StatusID 1210 row, the setpoint and deadband strings stay
                    // empty and go in as NULL, and strCurrOccState never equals occState.
                    dr = helper.GetRecordset("select SetpointTemperature, DeadbandSpan, OccState from PELVORIA_NodeCurrentSetPoint where StatusID = 1210 AND NodeID = " + nodeID + " AND NetworkID = " + networkID);
                    if (dr.Read())
                    {
                        strSetpoint = dr[0].ToString();
                        strDeadband = dr[1].ToString();
                        strCurrOccState = dr[2].ToString();
                    }
                    dr.Close();

                    // An unchanged state writes nothing; if several StatusID 1210 rows exist, only
                    // the first one returned is compared.
                    if (strCurrOccState == occState)
                    {
                        actionCompleted = true;
                    }
                    else
                    {
                        // Empty strings become SQL NULL; otherwise the text read from the row is
                        // inserted as it stands.
                        strSQL = "INSERT INTO PELVORIA_NodeCurrentSetpoint (NodeID, NetworkID, SetpointTemperature, CreatedBy, DeadbandSpan, OccState) VALUES(" + nodeID + ", " + networkID + ", " + (strSetpoint == "" ? "NULL" : strSetpoint) + ", 'PELVORIA BACnet', " + (strDeadband == "" ? "NULL" : strDeadband) + ", " + occState + ")";
                    }
                }

                // With no node found, strSQL is empty and the missing device is logged.
                if (!actionCompleted)
                {
                    if (strSQL.Length == 0)
                    {
                        logger.Error("Unable to locate device " + currentBACnetObjectID + " in PELVORIA_Nodes table");
                    }
                    else
                    {
                        helper.ExecuteQuery(strSQL);
                    }
                }
                }
                finally
                {
                    helper.Disconnect();
                }
            }

            /// <summary>
            /// Runs for every write the stack reports, and SetSaveRequired is called first for any
            /// object type. Only present-value writes at a priority above 0 reach the database, and
            /// only for analog outputs 1 to 6 or binary output 1. Any exception from the lookup,
            /// parsing or SQL is caught here and logged, so none reaches the caller.
            /// </summary>
            public override void OnWrite(CBACnetCOV cov)
            {
                try
                {
                    BACnetDriver.Instance.SetSaveRequired();

                    BACnetObjectType objectType = cov.GetObjectPropertyReference().GetObjectIdentifierObjectType();
                    int instanceID = cov.GetObjectPropertyReference().GetObjectIdentifierObjectInstance();
                    BACnetPropertyIdentifier propertyID = cov.GetObjectPropertyReference().GetPropertyIdentifier();
                    int writePriority = (int)cov.GetWritePriority();

                    logger.Debug("Write Property Request - Device " + cov.GetObjectPropertyReference().GetDeviceIdentifierObjectInstance() + " Object Type " + objectType + " Instance " + instanceID + " Property " + propertyID + " Priority "+writePriority+" Value " + cov.GetValue().GetText());

                    if (objectType == BACnetObjectType.BACNET_OBJECT_TYPE_ANALOG_OUTPUT)
                    {
                        if (instanceID == 1 || instanceID == 2 || instanceID == 3 || instanceID == 4 || instanceID == 5 || instanceID == 6)
                        {
                            if (propertyID == BACnetPropertyIdentifier.BACNET_PROPERTY_IDENTIFIER_PRESENT_VALUE && writePriority > 0)
                            {
                                // The device instance, not the object instance, identifies the
                                // node in PELVORIA_Nodes.
                                WriteSetpoint(instanceID, cov.GetObjectPropertyReference().GetDeviceIdentifierObjectInstance(), cov.GetValue().GetText());
                            }
                        }
                    }

                    if (objectType == BACnetObjectType.BACNET_OBJECT_TYPE_BINARY_OUTPUT)
                    {
                        if (instanceID == 1)
                        {
                            if (propertyID == BACnetPropertyIdentifier.BACNET_PROPERTY_IDENTIFIER_PRESENT_VALUE && writePriority > 0)
                            {
                                WriteOccState(instanceID, cov.GetObjectPropertyReference().GetDeviceIdentifierObjectInstance(), cov.GetValue().GetText());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Error while writing setpoint to PELVORIA_Nodes table :- " + ex.Message);
                }
            }
        }

        #endregion

    }

}

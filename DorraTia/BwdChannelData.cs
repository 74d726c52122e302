namespace DorraTia
{
    /// <summary>
    /// One command to a node, mapped field by field onto usp_InsertBwdChannelData. Fields marked
    /// unsigned are still stored as signed shorts, so values above 32767 wrap when assigned.
    /// </summary>
    public class BwdChannelData
    {
        public short HopCount = 0;
        public short MsgType = 0;
        /// <summary>
        /// This is the only hop and message-type field sent to the database; HopCount, MsgType and
        /// MsgLength are not sent by InsertBwdChanneldata.
        /// </summary>
        public short HopCntAndMsgType = 0;        // HopCount (2) + MsgType (2) (integer)
        public short NetworkID = 0;			// Network ID (unsigned short)
        public short MsgLength = 0;
        public int NodeID = 0;					// Node ID (unsigned integer)
        /// <summary>
        /// By default a new object carries Command 1 with Param1 65, so unset fields still produce
        /// that command.
        /// </summary>
        public short Command = 1;				// Command (unsigned short)
        public short Param1 = 65;				// Param1 (Command dependent) (unsigned short)
        public short Param2 = 0;				// Param2 (Command dependent) (unsigned short)
        public short Param3 = 0;				// Param3 (Command dependent) (unsigned short)
        public short Param4 = 0;				// Param4 (Command dependent) (unsigned short)
        public short Param5 = 0;				// Param5 (Command dependent) (unsigned short)
        public short Param6 = 0;				// Param6 (Command dependent) (unsigned short)
        public short Param7 = 0;				// Param7 (Command dependent) (unsigned short)
        public string RoutingInfo = "";			// Routing information of a node (8 chars)
        public short Priority = 0;				// Task priority (unsigned short)
        public short SentStatusFlag = 0;		// Used to set the BCD to 0: To Be Sent, 1: Sent. (unsigned short)
        public string CreatedBy = "";
    }
}

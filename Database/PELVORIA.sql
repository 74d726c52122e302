-- PELVORIA database: tables and stored procedures (T-SQL, batches separated by GO).
-- Status codes: back channel StatusID 1000 queued, 1010 sent, 1015 to resend, 1020 acknowledged,
-- 1030 deleted; forward data ProcessStatusID 2400/2410 (2410 = current, routed) and StatusID 2520
-- new for BACnet, 2530 given to BACnet; setpoint requests StatusID 1200 new (from BACnet), 1210 current.

-- The hub; its ID is the network ID of the nodes.
CREATE TABLE PELVORIA_Hub (
    ID int NOT NULL PRIMARY KEY,
    HubName nvarchar(50) NULL
)
GO

-- The thermostat nodes; BACnetObjectID is the device instance the gateway publishes.
CREATE TABLE PELVORIA_Nodes (
    ID int NOT NULL PRIMARY KEY,
    NetworkID int NOT NULL,
    NodeName nvarchar(50) NOT NULL,
    Model nvarchar(50) NULL,
    Location nvarchar(100) NULL,
    Rev nvarchar(20) NULL,
    BACnetObjectID int NULL,
    DefectiveNodeFlag bit NOT NULL DEFAULT 0,
    IsDeadband bit NULL,
    AmbOffset smallint NULL
)
GO

CREATE TABLE PELVORIA_NodeGroupDetails (
    NodeGroupID int NOT NULL,
    NodeID int NOT NULL,
    PRIMARY KEY (NodeGroupID, NodeID)
)
GO

-- Group-level settings: name, setpoint limits (°F) and time of day.
CREATE TABLE PELVORIA_NodeGroupSetPoint (
    NodeGroupID int NOT NULL PRIMARY KEY,
    NodeGroupName nvarchar(50) NOT NULL,
    SetPointLowLimit smallint NOT NULL DEFAULT 55,
    SetPointHighLimit smallint NOT NULL DEFAULT 85,
    IsToDEnabled bit NOT NULL DEFAULT 0,
    BGToDProcessedDate datetime NULL
)
GO

-- Readings the hub forwards from the nodes; RoutingInfo, HopCount and NetworkID route the back channel.
CREATE TABLE PELVORIA_FwdChannelData (
    ID int IDENTITY(1,1) PRIMARY KEY,
    NetworkID int NOT NULL,
    OrginatorID int NOT NULL,
    HopCount smallint NOT NULL DEFAULT 0,
    RoutingInfo nvarchar(100) NULL,
    SetTemp smallint NULL,
    AmbientTemp float NULL,
    DeadbandSpan smallint NULL,
    Pressure float NULL,
    BatteryStatus float NULL,
    OverrideFlag bit NOT NULL DEFAULT 0,
    ManualSetpointFlag bit NOT NULL DEFAULT 0,
    BACnetStatusFlag nvarchar(10) NULL,
    OccState smallint NULL,
    ProcessStatusID int NOT NULL DEFAULT 2400,
    StatusID int NOT NULL DEFAULT 2520,
    CreatedTime datetime NOT NULL DEFAULT GETDATE()
)
GO

-- Forward-channel rows moved out of PELVORIA_FwdChannelData.
CREATE TABLE PELVORIA_FwdChannelDataHistory (
    ID int NOT NULL PRIMARY KEY,
    NetworkID int NOT NULL,
    OrginatorID int NOT NULL,
    HopCount smallint NULL,
    RoutingInfo nvarchar(100) NULL,
    SetTemp smallint NULL,
    AmbientTemp float NULL,
    DeadbandSpan smallint NULL,
    Pressure float NULL,
    BatteryStatus float NULL,
    OverrideFlag bit NULL,
    ManualSetpointFlag bit NULL,
    BACnetStatusFlag nvarchar(10) NULL,
    OccState smallint NULL,
    ProcessStatusID int NULL,
    StatusID int NULL,
    CreatedTime datetime NULL
)
GO

-- Raw packets as read from the hub's port.
CREATE TABLE PELVORIA_FwdChannelRawData (
    ID int IDENTITY(1,1) PRIMARY KEY,
    RawData nvarchar(1000) NOT NULL,
    CreatedTime datetime NOT NULL DEFAULT GETDATE()
)
GO

-- Back-channel commands (BCD) queued for the hub.
CREATE TABLE PELVORIA_BwdChannelData (
    BCDMasterKey int IDENTITY(1,1) PRIMARY KEY,
    NetworkID smallint NOT NULL,
    HopCntAndMsgType smallint NOT NULL,
    NodeID int NOT NULL,
    Command smallint NOT NULL,
    Param1 smallint NULL,
    Param2 smallint NULL,
    Param3 smallint NULL,
    Param4 smallint NULL,
    Param5 smallint NULL,
    Param6 smallint NULL,
    Param7 smallint NULL,
    Priority smallint NOT NULL DEFAULT 0,
    RoutingInfo nvarchar(100) NULL,
    SentStatusFlag bit NOT NULL DEFAULT 0,
    StatusID int NOT NULL DEFAULT 1000,
    NoOfAttempts int NOT NULL DEFAULT 0,
    BCDAlarmFlag int NOT NULL DEFAULT 0,
    CreatedBy nvarchar(50) NULL,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    SentDate datetime NULL,
    ModifiedBy nvarchar(50) NULL,
    ModifiedDate datetime NULL
)
GO

-- Setpoint requests: written by the gateway from BACnet (StatusID 1200), made current (1210).
CREATE TABLE PELVORIA_NodeCurrentSetPoint (
    ID int IDENTITY(1,1) PRIMARY KEY,
    NodeID int NOT NULL,
    NetworkID int NOT NULL,
    SetPointTemperature smallint NULL,
    DeadbandSpan smallint NULL DEFAULT 0,
    OccState smallint NULL,
    StatusID int NOT NULL DEFAULT 1200,
    CreatedBy nvarchar(50) NULL,
    CreatedDate datetime NOT NULL DEFAULT GETDATE()
)
GO

-- Time syncs queued for the nodes (usp_CheckAndUpdateTimeSyncConfig).
CREATE TABLE PELVORIA_TimeSync (
    ID int IDENTITY(1,1) PRIMARY KEY,
    SentDate datetime NOT NULL
)
GO

-- Time-of-day profiles queued for groups (usp_ToD); CompletedFlag stays NULL until sent.
CREATE TABLE PELVORIA_ProfileQueue (
    ProfileID int IDENTITY(1,1) PRIMARY KEY,
    NodeGroupID int NOT NULL,
    CompletedFlag bit NULL,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    ModifiedDate datetime NULL
)
GO

CREATE TABLE PELVORIA_sysConfig (
    ConfigName nvarchar(50) NOT NULL PRIMARY KEY,
    ConfigValue nvarchar(100) NULL
)
GO

-- The gateway only reads and clears this flag; the site sets it to 1 to ask for a restart.
INSERT INTO PELVORIA_sysConfig (ConfigName, ConfigValue) VALUES ('BACnetRestartFlag', '0')
GO

-- Stored procedures

CREATE PROCEDURE usp_GetNodeAndRepeaterVersion
    @p_NodeVersion smallint OUTPUT,
    @p_RepeaterVersion smallint OUTPUT
AS
-- The versions that nodes and repeaters run, kept in PELVORIA_sysConfig.
SELECT @p_NodeVersion = ConfigValue FROM PELVORIA_sysConfig WHERE ConfigName = 'NodeVersion'
SELECT @p_RepeaterVersion = ConfigValue FROM PELVORIA_sysConfig WHERE ConfigName = 'RepeaterVersion'
GO

CREATE PROCEDURE usp_GetNodeAndRepeaterToDVersion
    @p_NodeVersion smallint OUTPUT,
    @p_RepeaterVersion smallint OUTPUT
AS
-- The versions from which nodes and repeaters run time-of-day profiles, kept in PELVORIA_sysConfig.
SELECT @p_NodeVersion = ConfigValue FROM PELVORIA_sysConfig WHERE ConfigName = 'NodeToDVersion'
SELECT @p_RepeaterVersion = ConfigValue FROM PELVORIA_sysConfig WHERE ConfigName = 'RepeaterToDVersion'
GO

CREATE PROCEDURE usp_CheckBCDExist
    @p_NodeID int,
    @p_Command smallint,
    @p_IsBCDExist smallint OUTPUT
AS
-- How many commands for the node are still on their way (queued, sent or to resend: neither
-- acknowledged nor deleted); Command 0 counts every command.
SELECT @p_IsBCDExist = COUNT(*) FROM PELVORIA_BwdChannelData
WHERE NodeID = @p_NodeID AND (Command = @p_Command OR @p_Command = 0) AND StatusID IN (1000, 1010, 1015)
GO

CREATE PROCEDURE usp_UpdateBwdChannelSentStatus
    @BCDMasterKey int
AS
-- The command has gone to the hub: sent (1010), waiting for the hub's ACK.
UPDATE PELVORIA_BwdChannelData SET StatusID = 1010, SentStatusFlag = 1, SentDate = GETDATE()
WHERE BCDMasterKey = @BCDMasterKey
GO

CREATE PROCEDURE usp_UpdateBCDACKStatus
    @p_ACKFlag int,
    @p_NoOfAttempts int,
    @p_BCDAlarmFlag int,
    @p_ModifiedBy nvarchar(50)
AS
-- The hub answers for the command sent to it (1010): ACKFlag 1 is its ACK (acknowledged, 1020);
-- ACKFlag 2 only tells how many attempts it has made.
UPDATE PELVORIA_BwdChannelData
SET StatusID = CASE WHEN @p_ACKFlag = 1 THEN 1020 ELSE StatusID END, NoOfAttempts = @p_NoOfAttempts,
    BCDAlarmFlag = @p_BCDAlarmFlag, ModifiedBy = @p_ModifiedBy, ModifiedDate = GETDATE()
WHERE StatusID = 1010
GO

CREATE PROCEDURE usp_CheckAndUpdateTimeSyncConfig
    @p_UpdateFlag smallint = 0,
    @p_IsTimetoSent smallint OUTPUT
AS
-- UpdateFlag 1: a time sync has just been queued, note it. A time sync is due when none was
-- queued in the last 24 hours.
IF @p_UpdateFlag = 1
    INSERT INTO PELVORIA_TimeSync (SentDate) VALUES (GETDATE())
IF EXISTS (SELECT * FROM PELVORIA_TimeSync WHERE SentDate > DATEADD(hour, -24, GETDATE()))
    SET @p_IsTimetoSent = 0
ELSE
    SET @p_IsTimetoSent = 1
GO

CREATE PROCEDURE usp_GetBCDDataForHub
AS
-- Commands for the hub: queued (1000) and to resend (1015), highest priority first, then oldest.
SELECT * FROM PELVORIA_BwdChannelData WHERE StatusID IN (1000, 1015) ORDER BY Priority DESC, BCDMasterKey
GO

CREATE PROCEDURE usp_InsertBwdChannelData
    @NetworkId smallint,
    @HopCntAndMsgType smallint,
    @NodeID int,
    @Command smallint,
    @Param1 smallint,
    @Param2 smallint,
    @Param3 smallint,
    @Param4 smallint,
    @Param5 smallint,
    @Param6 smallint,
    @Param7 smallint,
    @Priority smallint,
    @RoutingInfo nvarchar(100),
    @SentStatusFlag bit,
    @BCDID smallint OUTPUT,
    @p_ErrorMsg nvarchar(1000) OUTPUT,
    @p_CreatedBy nvarchar(50)
AS
-- Queues one command (1000, or 1010 when it has already been sent); its key is the BCD ID.
BEGIN TRY
    INSERT INTO PELVORIA_BwdChannelData (NetworkID, HopCntAndMsgType, NodeID, Command, Param1, Param2, Param3,
        Param4, Param5, Param6, Param7, Priority, RoutingInfo, SentStatusFlag, StatusID, CreatedBy)
    VALUES (@NetworkId, @HopCntAndMsgType, @NodeID, @Command, @Param1, @Param2, @Param3, @Param4, @Param5,
        @Param6, @Param7, @Priority, @RoutingInfo, @SentStatusFlag, CASE WHEN @SentStatusFlag = 1 THEN 1010 ELSE 1000 END, @p_CreatedBy)
    SET @BCDID = SCOPE_IDENTITY()
    SET @p_ErrorMsg = ''
END TRY
BEGIN CATCH
    SET @BCDID = 0
    SET @p_ErrorMsg = ERROR_MESSAGE()
END CATCH
GO

CREATE PROCEDURE usp_InsertFwdChannelRawData
    @Rawdata nvarchar(1000),
    @CreatedTime datetime,
    @p_ErrorMsg nvarchar(1000) OUTPUT
AS
-- A raw packet as read from the hub; without a time given, the time it is stored.
BEGIN TRY
    INSERT INTO PELVORIA_FwdChannelRawData (RawData, CreatedTime) VALUES (@Rawdata, ISNULL(@CreatedTime, GETDATE()))
    SET @p_ErrorMsg = ''
END TRY
BEGIN CATCH
    SET @p_ErrorMsg = ERROR_MESSAGE()
END CATCH
GO

CREATE PROCEDURE usp_GetProfileQueueData
AS
-- Time-of-day profiles waiting to be sent to their groups.
SELECT ProfileID, NodeGroupID, CreatedDate FROM PELVORIA_ProfileQueue WHERE CompletedFlag IS NULL ORDER BY ProfileID
GO

CREATE PROCEDURE usp_UpdateProfileQueueStatus
    @p_ProfileID int,
    @p_CompletedFlag int
AS
UPDATE PELVORIA_ProfileQueue SET CompletedFlag = @p_CompletedFlag, ModifiedDate = GETDATE() WHERE ProfileID = @p_ProfileID
GO

CREATE PROCEDURE usp_ToD
    @p_ErrorMsg nvarchar(300) OUTPUT
AS
-- Queues the time-of-day profile of every group with ToD enabled that has not been processed today
-- (BGToDProcessedDate) and has none waiting.
BEGIN TRY
    INSERT INTO PELVORIA_ProfileQueue (NodeGroupID)
    SELECT NodeGroupID FROM PELVORIA_NodeGroupSetPoint g
    WHERE IsToDEnabled = 1 AND (BGToDProcessedDate IS NULL OR DATEDIFF(day, BGToDProcessedDate, GETDATE()) > 0)
      AND NOT EXISTS (SELECT * FROM PELVORIA_ProfileQueue q WHERE q.NodeGroupID = g.NodeGroupID AND q.CompletedFlag IS NULL)
    SET @p_ErrorMsg = ''
END TRY
BEGIN CATCH
    SET @p_ErrorMsg = ERROR_MESSAGE()
END CATCH
GO

CREATE PROCEDURE usp_GetNodeCurrentSetPoint
AS
-- Setpoint requests written by the gateway from BACnet (1200), oldest first.
SELECT ID, NodeID, NetworkID, SetPointTemperature, DeadbandSpan, OccState FROM PELVORIA_NodeCurrentSetPoint
WHERE StatusID = 1200 ORDER BY ID
GO

CREATE PROCEDURE usp_UpdateNodeCurrentSetPointStatus
    @p_CurrentSetPointID int,
    @p_CompletedFlag int
AS
-- A request that has been queued for its node becomes the node's current setpoint (1210), in place
-- of the one before it; one not completed stays new.
IF @p_CompletedFlag = 1
BEGIN
    DELETE FROM PELVORIA_NodeCurrentSetPoint WHERE StatusID = 1210
        AND NodeID = (SELECT NodeID FROM PELVORIA_NodeCurrentSetPoint WHERE ID = @p_CurrentSetPointID)
    UPDATE PELVORIA_NodeCurrentSetPoint SET StatusID = 1210 WHERE ID = @p_CurrentSetPointID
END
GO

CREATE PROCEDURE usp_FindAndResendBCD
    @p_WaitInterval int,
    @p_SetpointTolerance smallint,
    @p_ErrorMsg nvarchar(300) OUTPUT
AS
-- To resend (1015): commands sent more than WaitInterval minutes ago without an ACK, and
-- acknowledged setpoints that the node, reporting after the wait, shows off by more than the
-- tolerance while no later setpoint was queued for it.
BEGIN TRY
    UPDATE PELVORIA_BwdChannelData SET StatusID = 1015, ModifiedDate = GETDATE()
    WHERE StatusID = 1010 AND SentDate < DATEADD(minute, -@p_WaitInterval, GETDATE())
    UPDATE PELVORIA_BwdChannelData SET StatusID = 1015, ModifiedDate = GETDATE()
    WHERE StatusID = 1020 AND Command = 1 AND ModifiedDate < DATEADD(minute, -@p_WaitInterval, GETDATE())
      AND EXISTS (SELECT * FROM PELVORIA_FwdChannelData f WHERE f.OrginatorID = PELVORIA_BwdChannelData.NodeID
          AND f.ProcessStatusID = 2410 AND f.CreatedTime > PELVORIA_BwdChannelData.ModifiedDate
          AND ABS(f.SetTemp - PELVORIA_BwdChannelData.Param1) > @p_SetpointTolerance)
      AND NOT EXISTS (SELECT * FROM PELVORIA_BwdChannelData n WHERE n.NodeID = PELVORIA_BwdChannelData.NodeID
          AND n.Command = 1 AND n.BCDMasterKey > PELVORIA_BwdChannelData.BCDMasterKey)
    SET @p_ErrorMsg = ''
END TRY
BEGIN CATCH
    SET @p_ErrorMsg = ERROR_MESSAGE()
END CATCH
GO

CREATE PROCEDURE usp_GetNodesForAmbOffsetCmd
AS
-- Nodes with an ambient temperature offset for which no offset command (10) is on its way or acknowledged.
SELECT ID AS NodeID, NetworkID, AmbOffset FROM PELVORIA_Nodes
WHERE AmbOffset IS NOT NULL AND NOT EXISTS (SELECT * FROM PELVORIA_BwdChannelData b
    WHERE b.NodeID = PELVORIA_Nodes.ID AND b.Command = 10 AND b.StatusID IN (1000, 1010, 1015, 1020))
GO

CREATE PROCEDURE usp_GetGridviewdata
AS
-- Every node with the setpoint of its current reading (2410), NULL when it has none.
SELECT a.ID AS NodeID, a.NodeName, b.SetTemp FROM PELVORIA_Nodes a
LEFT JOIN PELVORIA_FwdChannelData b ON b.OrginatorID = a.ID AND b.ProcessStatusID = 2410
ORDER BY a.ID
GO

CREATE PROCEDURE usp_FindAndUpdateDefectiveNode
    @p_WaitInterval int,
    @p_ErrorMsg nvarchar(300) OUTPUT
AS
-- A node is defective while a command sent to it (1010, 1015) has gone unacknowledged for more than
-- WaitInterval minutes since it was queued.
BEGIN TRY
    UPDATE PELVORIA_Nodes SET DefectiveNodeFlag = 1 WHERE DefectiveNodeFlag = 0
      AND ID IN (SELECT NodeID FROM PELVORIA_BwdChannelData WHERE StatusID IN (1010, 1015)
          AND CreatedDate < DATEADD(minute, -@p_WaitInterval, GETDATE()))
    UPDATE PELVORIA_Nodes SET DefectiveNodeFlag = 0 WHERE DefectiveNodeFlag = 1
      AND ID NOT IN (SELECT NodeID FROM PELVORIA_BwdChannelData WHERE StatusID IN (1010, 1015)
          AND CreatedDate < DATEADD(minute, -@p_WaitInterval, GETDATE()))
    SET @p_ErrorMsg = ''
END TRY
BEGIN CATCH
    SET @p_ErrorMsg = ERROR_MESSAGE()
END CATCH
GO

CREATE PROCEDURE usp_MoveTransDataToHistory
    @p_Recordcount int,
    @p_ErrorMsg nvarchar(300) OUTPUT
AS
-- Moves up to Recordcount of the oldest readings that are neither current (2410) nor their node's
-- newest into PELVORIA_FwdChannelDataHistory.
BEGIN TRY
    BEGIN TRAN
    INSERT INTO PELVORIA_FwdChannelDataHistory
    SELECT TOP (@p_Recordcount) * FROM PELVORIA_FwdChannelData a WHERE a.ProcessStatusID <> 2410
      AND a.CreatedTime < (SELECT MAX(b.CreatedTime) FROM PELVORIA_FwdChannelData b WHERE b.OrginatorID = a.OrginatorID)
    ORDER BY a.ID
    DELETE FROM PELVORIA_FwdChannelData WHERE ID IN (SELECT ID FROM PELVORIA_FwdChannelDataHistory)
    COMMIT TRAN
    SET @p_ErrorMsg = ''
END TRY
BEGIN CATCH
    ROLLBACK TRAN
    SET @p_ErrorMsg = ERROR_MESSAGE()
END CATCH
GO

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
    IsDeadband bit NULL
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

CREATE TABLE PELVORIA_sysConfig (
    ConfigName nvarchar(50) NOT NULL PRIMARY KEY,
    ConfigValue nvarchar(100) NULL
)
GO

-- The gateway only reads and clears this flag; the site sets it to 1 to ask for a restart.
INSERT INTO PELVORIA_sysConfig (ConfigName, ConfigValue) VALUES ('BACnetRestartFlag', '0')
GO

-- Stored procedures

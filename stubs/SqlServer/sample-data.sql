-- Stand-in for a live hub's network: sample rows for trying the programs by hand (T-SQL, run by
-- the SQL Server stand-in: dotnet run --project stubs/SqlServer -- --load stubs/SqlServer/sample-data.sql).
-- One hub (network 1); group 1 of plain nodes, group 2 of deadband nodes, group 3 mixed (hybrid).

INSERT INTO PELVORIA_Hub (ID, HubName) VALUES (1, N'Hub 1')

INSERT INTO PELVORIA_Nodes (ID, NetworkID, NodeName, Model, Location, Rev, BACnetObjectID, DefectiveNodeFlag, IsDeadband) VALUES
    (101, 1, N'Office 101', N'WT-100', N'North wing, floor 1', N'2.1', 1101, 0, 0),
    (102, 1, N'Office 102', N'WT-100', N'North wing, floor 1', N'2.1', 1102, 0, 0),
    (201, 1, N'Lab 201', N'WT-200', N'South wing, floor 2', N'2.1', 1201, 0, 1),
    (202, 1, N'Lab 202', N'WT-200', N'South wing, floor 2', N'2.1', 1202, 0, 1),
    (301, 1, N'Lobby east', N'WT-100', N'Lobby', N'2.0', 1301, 0, 0),
    (302, 1, N'Lobby west', N'WT-200', N'Lobby', N'2.0', 1302, 0, 1)

-- Office 102 reads 1 °F high: the BCD service sends it an ambient offset.
UPDATE PELVORIA_Nodes SET AmbOffset = -1 WHERE ID = 102

-- The firmware versions of the nodes and repeaters, and from which they run time-of-day profiles.
INSERT INTO PELVORIA_sysConfig (ConfigName, ConfigValue) VALUES
    (N'NodeVersion', N'21'), (N'RepeaterVersion', N'20'), (N'NodeToDVersion', N'20'), (N'RepeaterToDVersion', N'20')

INSERT INTO PELVORIA_NodeGroupSetPoint (NodeGroupID, NodeGroupName, SetPointLowLimit, SetPointHighLimit, IsToDEnabled) VALUES
    (1, N'North wing', 60, 80, 0),
    (2, N'Labs', 62, 78, 1),
    (3, N'Lobby', 65, 75, 0)

INSERT INTO PELVORIA_NodeGroupDetails (NodeGroupID, NodeID) VALUES
    (1, 101), (1, 102), (2, 201), (2, 202), (3, 301), (3, 302)

-- An older reading of node 101, already given to BACnet, then the current (routed) readings.
INSERT INTO PELVORIA_FwdChannelData (NetworkID, OrginatorID, HopCount, RoutingInfo, SetTemp, AmbientTemp, DeadbandSpan, Pressure, BatteryStatus, OverrideFlag, ManualSetpointFlag, BACnetStatusFlag, OccState, ProcessStatusID, StatusID, CreatedTime)
    VALUES (1, 101, 0, N'', 70, 69.5, NULL, 0, 3.0, 0, 0, N'11111', 1, 2400, 2530, DATEADD(mi, -30, GETDATE()))

INSERT INTO PELVORIA_FwdChannelData (NetworkID, OrginatorID, HopCount, RoutingInfo, SetTemp, AmbientTemp, DeadbandSpan, Pressure, BatteryStatus, OverrideFlag, ManualSetpointFlag, BACnetStatusFlag, OccState, ProcessStatusID, StatusID) VALUES
    (1, 101, 0, N'', 72, 71.5, NULL, 0, 3.0, 0, 0, N'11111', 1, 2410, 2520),
    (1, 102, 1, N'0065', 70, 72.5, NULL, 0, 2.9, 0, 1, N'11111', 1, 2410, 2520),
    (1, 201, 1, N'0066', 72, 73.0, 4, 0, 3.1, 1, 0, N'11111', 1, 2410, 2520),
    (1, 202, 2, N'00650066,00670068', 70, 69.0, 6, 0, 3.0, 0, 0, N'11111', 2, 2410, 2520),
    (1, 301, 0, N'', 74, 74.5, NULL, 0, 3.0, 0, 0, N'11111', 1, 2410, 2520),
    (1, 302, 1, N'0065', 71, 70.5, 5, 0, 3.0, 0, 0, N'11111', 1, 2410, 2520)

-- The current setpoint of each node (StatusID 1210), which the gateway's occupancy writes copy.
INSERT INTO PELVORIA_NodeCurrentSetPoint (NodeID, NetworkID, SetPointTemperature, DeadbandSpan, OccState, StatusID, CreatedBy) VALUES
    (101, 1, 72, 0, 1, 1210, N'Sample'),
    (102, 1, 70, 0, 1, 1210, N'Sample'),
    (201, 1, 72, 4, 1, 1210, N'Sample'),
    (202, 1, 70, 6, 2, 1210, N'Sample'),
    (301, 1, 74, 0, 1, 1210, N'Sample'),
    (302, 1, 71, 5, 1, 1210, N'Sample')
GO

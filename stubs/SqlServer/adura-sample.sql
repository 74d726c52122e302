-- Stand-in for the optional Adura lighting table: its presence turns the gateway's lighting path
-- on. Load with: dotnet run --project stubs/SqlServer -- --load stubs/SqlServer/adura-sample.sql
CREATE TABLE Adura_Lighting (
    ID int NOT NULL PRIMARY KEY,
    SensorName nvarchar(50) NOT NULL,
    Status int NOT NULL DEFAULT 0,
    KW float NULL,
    mAmps float NULL,
    RelayState float NULL,
    BACnetStatus int NOT NULL DEFAULT 2520
)
GO

INSERT INTO Adura_Lighting (ID, SensorName, Status, KW, mAmps, RelayState, BACnetStatus) VALUES
    (1, N'Corridor.LX-10', 1, 0.12, 540, 1, 2520),
    (2, N'Stairs.LX-10', 0, 0, 0, 0, 2520)
GO

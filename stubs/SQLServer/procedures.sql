-- Data of the SQL Server stand-in (tds_server.py): the tables, then each stored procedure the project calls,
-- one SQL statement after its "-- procedure NAME" line. Parameters are @Names; one that is not passed is NULL.
CREATE TABLE IF NOT EXISTS Device (DeviceID int PRIMARY KEY, ShopID int, DeviceType int, DeviceLoginID nvarchar, Description nvarchar, Path nvarchar, TimestampLocked datetime, LastUpdate datetime);
CREATE TABLE IF NOT EXISTS Session (SessionID nvarchar PRIMARY KEY, ShopID int, UserID int, DeviceID int, BYODeviceID nvarchar, IPAddress nvarchar, LocalIPAddress nvarchar, TimestampCreated datetime, TimestampClosed datetime);
CREATE TABLE IF NOT EXISTS InvoiceBon (InvoiceID int, BonText nvarchar, timestampCreated datetime);
CREATE TABLE IF NOT EXISTS InvoiceHeaderData (shopid int, type nvarchar, "left" nvarchar, center nvarchar, "right" nvarchar, image nvarchar);
CREATE TABLE IF NOT EXISTS TlogReportConfig (Kind nvarchar, CreateReportDay bit, StartStockDay bit, PumpDayEndDay bit, PumpMeterDay bit, GoodsReceivingDay bit, CreateEndReportDay bit, CashFloatDay bit, CashFloatDetailDay bit, ReportValuesDay bit);
CREATE TABLE IF NOT EXISTS DayReportDetail (StationNo int, Pos tinyint, TlogNo int, "Key" nvarchar, Val1 decimal(18,3), Val2 decimal(18,3), Val3 decimal(18,3), PRIMARY KEY (StationNo, Pos, TlogNo, "Key"));
CREATE TABLE IF NOT EXISTS ShiftReportDetail (StationNo int, Pos tinyint, TlogNo int, ShiftNo tinyint, "Key" nvarchar, Val1 decimal(18,3), Val2 decimal(18,3), Val3 decimal(18,3), PRIMARY KEY (StationNo, Pos, TlogNo, ShiftNo, "Key"));
CREATE TABLE IF NOT EXISTS OperatorReportDetail (StationNo int, Pos tinyint, TlogNo int, ShiftNo tinyint, OperatorNo tinyint, "Key" nvarchar, Val1 decimal(18,3), Val2 decimal(18,3), Val3 decimal(18,3), PRIMARY KEY (StationNo, Pos, TlogNo, ShiftNo, OperatorNo, "Key"));

-- procedure POS.getDeviceList
SELECT * FROM Device WHERE ShopID = @ShopId AND (@DeviceType IS NULL OR DeviceType = @DeviceType) ORDER BY DeviceID;
-- procedure REDIRECTOR.getDeviceByDeviceLoginID
SELECT * FROM Device WHERE DeviceLoginID = @DeviceLoginID;
-- procedure POS.getDeviceByDeviceId
SELECT * FROM Device WHERE DeviceID = @DeviceID;
-- procedure POS.getSessionBySessionID
SELECT * FROM Session WHERE SessionID = @SessionID;
-- procedure POS.createSession
INSERT INTO Session (SessionID, ShopID, UserID, DeviceID, IPAddress, LocalIPAddress, TimestampCreated) VALUES (@SessionID, @ShopId, @UserID, @DeviceID, @IPAddress, @LocalIPAddress, CURRENT_TIMESTAMP);
-- procedure POS.updateSession
UPDATE Session SET ShopID = @ShopId, UserID = @UserID, DeviceID = @DeviceID WHERE SessionID = @SessionID;
-- procedure POS.reconnectSession
UPDATE Session SET IPAddress = @IPAddress WHERE SessionID = @SessionID AND TimestampClosed IS NULL RETURNING DeviceID, ShopID, UserID;
-- procedure POS.closeSession
UPDATE Session SET TimestampClosed = CURRENT_TIMESTAMP WHERE SessionID = @SessionID;
-- procedure SERVER.CloseAllRedirectorSessions
UPDATE Session SET TimestampClosed = CURRENT_TIMESTAMP WHERE TimestampClosed IS NULL AND DeviceID IN (SELECT DeviceID FROM Device WHERE DeviceType = 3);

-- procedure usp_InsertDayReportDetail
INSERT OR REPLACE INTO DayReportDetail VALUES (@StationNo, @Pos, @TlogNo, @Key, @Val1, @Val2, @Val3);
-- procedure usp_LoadDayReportDetail
SELECT * FROM DayReportDetail WHERE (@StationNo IS NULL OR StationNo = @StationNo) AND (@Pos IS NULL OR Pos = @Pos) AND (@TlogNo IS NULL OR TlogNo = @TlogNo) AND (@Key IS NULL OR "Key" = @Key) ORDER BY StationNo, Pos, TlogNo, "Key";
-- procedure usp_InsertShiftReportDetail
INSERT OR REPLACE INTO ShiftReportDetail VALUES (@StationNo, @Pos, @TlogNo, @ShiftNo, @Key, @Val1, @Val2, @Val3);
-- procedure usp_LoadShiftReportDetail
SELECT * FROM ShiftReportDetail WHERE (@StationNo IS NULL OR StationNo = @StationNo) AND (@Pos IS NULL OR Pos = @Pos) AND (@TlogNo IS NULL OR TlogNo = @TlogNo) AND (@ShiftNo IS NULL OR ShiftNo = @ShiftNo) AND (@Key IS NULL OR "Key" = @Key) ORDER BY StationNo, Pos, TlogNo, ShiftNo, "Key";
-- procedure usp_InsertOperatorReportDetail
INSERT OR REPLACE INTO OperatorReportDetail VALUES (@StationNo, @Pos, @TlogNo, @ShiftNo, @OperatorNo, @Key, @Val1, @Val2, @Val3);
-- procedure usp_LoadOperatorReportDetail
SELECT * FROM OperatorReportDetail WHERE (@StationNo IS NULL OR StationNo = @StationNo) AND (@Pos IS NULL OR Pos = @Pos) AND (@TlogNo IS NULL OR TlogNo = @TlogNo) AND (@ShiftNo IS NULL OR ShiftNo = @ShiftNo) AND (@OperatorNo IS NULL OR OperatorNo = @OperatorNo) AND (@Key IS NULL OR "Key" = @Key) ORDER BY StationNo, Pos, TlogNo, ShiftNo, OperatorNo, "Key";
-- procedure usp_GetFormerTlogNo
SELECT MAX(TlogNo) AS TlogNo FROM DayReportDetail WHERE StationNo = @StationNo AND Pos = @Pos AND TlogNo < @TlogNo;
-- procedure usp_GetFormerShiftNo
SELECT ShiftNo FROM ShiftReportDetail WHERE StationNo = @StationNo AND Pos = @Pos AND (TlogNo < @TlogNo OR (TlogNo = @TlogNo AND ShiftNo < @ShiftNo)) ORDER BY TlogNo DESC, ShiftNo DESC LIMIT 1;
-- procedure usp_GetFormerShiftTlogNo
SELECT TlogNo FROM ShiftReportDetail WHERE StationNo = @StationNo AND Pos = @Pos AND (TlogNo < @TlogNo OR (TlogNo = @TlogNo AND ShiftNo < @ShiftNo)) ORDER BY TlogNo DESC, ShiftNo DESC LIMIT 1;

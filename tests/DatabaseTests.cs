using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GlobalBasics;
using GlobalBasics.Invoice;
using GlobalBasics.Session;
using Tlog.UserControls;
using TlogStructs.Data;
using Xunit;

namespace Tests
{
    /// <summary>the SQL Server stand-in (stubs/SQLServer) on a loopback port, with a fresh database</summary>
    public class SqlServerStandIn : IDisposable
    {
        readonly Process server;
        public readonly string ConnectionString;

        public SqlServerStandIn()
        {
            int port = HIDTests.FreePort();
            // The script is found four directories above the folder of the path
            // RedirectorHarness.Exe returns for this type, then under stubs/SQLServer.
            string script = Path.Combine(Path.GetDirectoryName(RedirectorHarness.Exe(typeof(SqlServerStandIn))), "../../../../stubs/SQLServer/tds_server.py");
            server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + port + " \"" + Path.Combine(GlobalBasicsTests.TempDir(), "pos.db") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, so no connection is tried before it
            // is ready; a first line not starting with listening fails the test here.
            Assert.StartsWith("listening", server.StandardOutput.ReadLine());
            // Drains the rest of the redirected standard output in the background, so the child
            // cannot stall writing to a full pipe.
            System.Threading.Tasks.Task.Run(() => server.StandardOutput.ReadToEnd());
            ConnectionString = "Data Source=127.0.0.1," + port + ";User ID=sa;Password=sa;Encrypt=false;Pooling=false";
            Environment.SetEnvironmentVariable("STATION_CONNECTION", ConnectionString);
        }

        /// <summary>
        /// Returns a new, unopened connection on every call; the classes under test get one per
        /// call and open it themselves.
        /// </summary>
        public SqlConnection Connection() => new SqlConnection(ConnectionString);

        /// <summary>plain SQL text, as the row readers' callers send it</summary>
        public SqlDataReader Query(string sql)
        {
            var con = Connection();
            con.Open();
            // CloseConnection ties the connection to the reader, so disposing the returned reader
            // also closes the connection opened here; callers must dispose it.
            return new SqlCommand(sql, con).ExecuteReader(System.Data.CommandBehavior.CloseConnection);
        }

        public void Execute(string sql)
        {
            // Runs statements for their effect only, such as INSERT batches or DROP TABLE; the
            // empty using disposes the reader at once and so closes its connection.
            using (var reader = Query(sql)) { }
        }

        public void Dispose()
        {
            // Kill throws if the process has already exited; that case is swallowed so Dispose
            // cannot fail a test.
            try { server.Kill(); } catch { }
        }
    }

    public class DatabaseTests
    {
        [Fact]
        public void DevicesAreLoadedByShopLoginAndID()
        {
            using (var sql = new SqlServerStandIn())
            {
                sql.Execute(@"INSERT INTO Device VALUES (1, 10, 2, 'kasse-1', 'Kasse 1', 'themes/a', NULL, '2026-12-01 08:00:00');
                              INSERT INTO Device VALUES (2, 10, 3, 'redirector-1', 'Redirector', 'themes/b', '2026-12-02 09:30:00', NULL);
                              INSERT INTO Device VALUES (3, 20, 2, 'kasse-2', 'Kasse 2', '', NULL, NULL)");
                // A null type means every type: shop 10's rows 1 and 2 come back in DeviceID
                // order, and row 3 of shop 20 is left out.
                Assert.Equal(new[] { 1, 2 }, Device.Load(10, null, sql.Connection()).Select(d => d.DeviceID));
                // Only the row with type 3 matches; the tuples below show that type 2 reads as POS
                // and type 3 as Redirector.
                var redirector = Device.Load(10, DeviceTypeID.DeviceType.Redirector, sql.Connection()).Single();
                // IsLocked is true only for device 2, the one row with a value in its seventh
                // column; devices 1 and 3 have NULL there.
                Assert.Equal((2, 10, DeviceTypeID.DeviceType.Redirector, "redirector-1", "themes/b", true), Fields(redirector));
                Assert.Equal((3, 20, DeviceTypeID.DeviceType.POS, "kasse-2", "", false), Fields(Device.getDeviceByDeviceLoginID("kasse-2", sql.Connection())));
                // An unknown login ID gives null, not an exception.
                Assert.Null(Device.getDeviceByDeviceLoginID("unbekannt", sql.Connection()));

                Device device = Device.getDeviceByDeviceID(1, sql.Connection());
                Assert.Equal((1, 10, DeviceTypeID.DeviceType.POS, "kasse-1", "themes/a", false), Fields(device));
                // ToXML wraps the description in CDATA, writes the last update as year-month-day
                // hours:minutes:seconds, and writes an empty element for the NULL lock column.
                string xml = device.ToXML();
                Assert.Contains("<description><![CDATA[Kasse 1]]></description>", xml);
                Assert.Contains("<lastupdate>2026-12-01 08:00:00</lastupdate>", xml);
                Assert.Contains("<timestamplocked></timestamplocked>", xml);

                // a failing database is an error, not an empty shop or an unknown device
                sql.Execute("DROP TABLE Device");
                Assert.Throws<SqlException>(() => Device.Load(10, null, sql.Connection()));
                Assert.Throws<SqlException>(() => Device.getDeviceByDeviceLoginID("kasse-2", sql.Connection()));
                Assert.Throws<SqlException>(() => Device.getDeviceByDeviceID(1, sql.Connection()));
            }
        }

        /// <summary>
        /// Packs the six checked fields into one tuple, so a single Assert.Equal compares all of
        /// them and shows every field on failure.
        /// </summary>
        static (int, int, DeviceTypeID.DeviceType, string, string, bool) Fields(Device d) => (d.DeviceID, d.ShopID, d.DeviceType, d.DeviceLoginID, d.ThemePath, d.IsLocked);

        [Fact]
        public void SessionsAreCreatedUpdatedReconnectedAndClosed()
        {
            using (var sql = new SqlServerStandIn())
            {
                // Device 5 has type 3 and exists before the session refers to it;
                // CloseAllRedirectorSessions later reaches the second session through it.
                sql.Execute("INSERT INTO Device VALUES (5, 10, 3, 'redirector-1', 'Redirector', '', NULL, NULL)");
                // Create(10, 7) makes the new SessionID from the shop and user numbers;
                // SessionIDsAreHashes shows that two such calls give different IDs.
                var session = new POSSession { SessionID = POSSession.Create(10, 7), ShopID = 10, UserID = 7, IPAddress = "127.0.0.1", LocalIPAddress = "10.0.0.5" };
                // the session's row: ShopID, UserID, DeviceID, IPAddress, LocalIPAddress
                string[] Row()
                {
                    // Reads the raw row back; Convert.ToString turns a NULL column (DBNull) into
                    // an empty string, so an unset DeviceID appears as "". The result is null when
                    // no row exists.
                    using (var reader = sql.Query("SELECT ShopID, UserID, DeviceID, IPAddress, LocalIPAddress FROM Session WHERE SessionID = '" + session.SessionID + "'"))
                        return reader.Read() ? Enumerable.Range(0, 5).Select(i => Convert.ToString(reader.GetValue(i))).ToArray() : null;
                }
                Assert.True(session.Create(sql.Connection()));
                // Create stores the shop, the user and both addresses, and leaves DeviceID NULL
                // because it was never set.
                Assert.Equal(new[] { "10", "7", "", "127.0.0.1", "10.0.0.5" }, Row());
                var read = POSSession.GetBySessionID(session.SessionID, sql.Connection());
                Assert.Equal(new int?[] { 10, 7, null }, new[] { read.ShopID, read.UserID, read.DeviceID });
                // Reconnect succeeds for a session that has no device yet, given only its
                // SessionID.
                Assert.True(new POSSession { SessionID = session.SessionID }.Reconnect(sql.Connection(), "127.0.0.1")); // no device yet

                session.ShopID = 11;
                session.UserID = 8;
                session.DeviceID = 5;
                // Update writes the changed shop, user and device into the same row.
                Assert.True(session.Update(sql.Connection()));
                var reconnected = new POSSession { SessionID = session.SessionID };
                // A fresh object holding only the SessionID is filled from the row by Reconnect.
                // Reconnect also writes the address it is given into IPAddress, while
                // LocalIPAddress keeps the value from Create.
                Assert.True(reconnected.Reconnect(sql.Connection(), "127.0.0.2"));
                Assert.Equal(new int?[] { 11, 8, 5 }, new[] { reconnected.ShopID, reconnected.UserID, reconnected.DeviceID });
                Assert.Equal(new[] { "11", "8", "5", "127.0.0.2", "10.0.0.5" }, Row());

                // Close removes the row: it can no longer be read, and Reconnect then returns
                // false.
                session.Close(sql.Connection());
                Assert.Null(POSSession.GetBySessionID(session.SessionID, sql.Connection()));
                Assert.False(reconnected.Reconnect(sql.Connection(), "127.0.0.3"));

                // This ID is made from a text instead of shop and user numbers; the session sits
                // on device 5.
                var other = new POSSession { SessionID = POSSession.Create("andere"), ShopID = 10, UserID = 1, DeviceID = 5 };
                Assert.True(other.Create(sql.Connection()));
                // Removes the session on device 5, the row of type 3 inserted at the start of the
                // test.
                POSSession.CloseAllRedirectorSessions(sql.Connection());
                Assert.Null(POSSession.GetBySessionID(other.SessionID, sql.Connection()));
            }
        }

        [Fact]
        public void RowReadersReadWhatAQueryReturns()
        {
            using (var sql = new SqlServerStandIn())
            {
                sql.Execute(@"INSERT INTO InvoiceHeaderData VALUES (10, 'footerbon', 'links', 'mitte', 'rechts', 'logo.png');
                              INSERT INTO TlogReportConfig VALUES ('Day', 1, 0, 1, 0, 1, 0, 1, 0, 1)");
                // The header reader takes a reader that Read has already moved onto a row.
                using (var reader = sql.Query("SELECT * FROM InvoiceHeaderData WHERE shopid = 10"))
                {
                    Assert.True(reader.Read());
                    var header = new InvoiceHeaderData(reader);
                    // The text footerbon in the type column maps to IDType.FooterBon.
                    Assert.Equal(InvoiceHeaderData.IDType.FooterBon, header.Type);
                    Assert.Equal("mitte", header.Center);
                    // Round trip: ToXML writes an invoicedata root, and the XPath constructor
                    // reads the same fields back from it.
                    var again = new InvoiceHeaderData(GlobalBasicsTests.Nav(header.ToXML()).SelectSingleNode("/invoicedata"));
                    Assert.Equal("rechts", again.Right);
                    Assert.Equal("logo.png", again.ImageUrl);
                }
                using (var reader = sql.Query("SELECT * FROM TlogReportConfig WHERE Kind = 'Day'"))
                {
                    Assert.True(reader.Read());
                    // The constructor takes only the kind; SetFields then fills the flags from the
                    // reader's current row.
                    var config = new TlogReportConfig("Day");
                    config.SetFields(reader);
                    // The nine 1/0 columns after Kind land on these nine flags in this order; the
                    // alternating pattern would fail if any two neighbouring columns were swapped.
                    Assert.Equal(new[] { true, false, true, false, true, false, true, false, true }, new[] { config.CreateReport, config.StartStock, config.PumpDayEnd, config.PumpMeter,
                        config.GoodsReceiving, config.CreateEndReport, config.CashFloat, config.CashFloatDetail, config.ReportValues });
                }
            }
        }

        [Fact]
        public void ReportDetailsAreSavedLoadedListedAndFindTheirPredecessors()
        {
            using (var sql = new SqlServerStandIn())
            {
                TlogTests.PluginPath();
                var day = new DayReportDetail { StationNo = 4711, Pos = 2, TlogNo = 364, Key = "F001", Val1 = 1500.5m, Val2 = 2100.75m, Val3 = 0m };
                // Nothing has been saved yet, so there is no earlier record and the result is
                // null.
                Assert.Null(day.GetPrecedingRecord());
                // Three rows are saved: keys F001 and F002 under tlog 364, and F001 again under
                // tlog 365.
                day.Save();
                new DayReportDetail { StationNo = 4711, Pos = 2, TlogNo = 364, Key = "F002", Val1 = 3m }.Save();
                new DayReportDetail { StationNo = 4711, Pos = 2, TlogNo = 365, Key = "F001", Val1 = 1600m }.Save();

                var loaded = new DayReportDetail { StationNo = 4711, Pos = 2, TlogNo = 364, Key = "F001" };
                // Load finds the row by station, position, tlog and key and fills the values; Pos
                // comes back as a byte.
                Assert.True(loaded.Load());
                Assert.Equal(new object[] { 4711, (byte)2, 364, "F001", 1500.5m, 2100.75m, 0m }, new object[] { loaded.StationNo, loaded.Pos, loaded.TlogNo, loaded.Key, loaded.Val1, loaded.Val2, loaded.Val3 });
                // No row exists for tlog 1, so Load returns false instead of throwing.
                Assert.False(new DayReportDetail { StationNo = 4711, Pos = 2, TlogNo = 1, Key = "F001" }.Load());
                // The instance LoadList keeps its own station, position and tlog, which gives both
                // keys of tlog 364 in key order.
                Assert.Equal(new[] { "F001", "F002" }, new DayReportDetail { StationNo = 4711, Pos = 2, TlogNo = 364 }.LoadList(null).Select(d => d.Key));
                // In the static LoadList a null tlog means any tlog, so key F001 is found under
                // both 364 and 365.
                Assert.Equal(new[] { 364, 365 }, DayReportDetail.LoadList(4711, 2, null, "F001").Select(d => d.TlogNo));

                // The record preceding tlog 365, key F001, is the same key in the earlier tlog
                // 364, with its values loaded.
                var preceding = new DayReportDetail { StationNo = 4711, Pos = 2, TlogNo = 365, Key = "F001" }.GetPrecedingRecord();
                Assert.Equal(364, preceding.TlogNo);
                Assert.Equal(1500.5m, preceding.Val1);
                // No earlier row has key F009, so the result is null.
                Assert.Null(new DayReportDetail { StationNo = 4711, Pos = 2, TlogNo = 365, Key = "F009" }.GetPrecedingRecord());

                new ShiftReportDetail { StationNo = 4711, Pos = 2, TlogNo = 364, ShiftNo = 3, Key = "S001", Val2 = 80m }.Save();
                new ShiftReportDetail { StationNo = 4711, Pos = 2, TlogNo = 365, ShiftNo = 1, Key = "S001", Val2 = 90m }.Save();
                var shift = new ShiftReportDetail { StationNo = 4711, Pos = 2, TlogNo = 365, ShiftNo = 1, Key = "S001" };
                // For shifts, the record preceding tlog 365 shift 1 is the S001 row of the earlier
                // tlog 364, shift 3.
                var formerShift = (ShiftReportDetail)shift.GetPrecedingRecord();
                Assert.Equal(new[] { 364, 3 }, new[] { formerShift.TlogNo, formerShift.ShiftNo });
                Assert.Equal(80m, formerShift.Val2);
                // The tlog 364 row has nothing before it.
                Assert.Null(formerShift.GetPrecedingRecord());
                Assert.Null(new ShiftReportDetail { StationNo = 4711, Pos = 2, TlogNo = 365, ShiftNo = 1, Key = "S009" }.GetPrecedingRecord());
                // With tlog and key both null, both shift rows are returned.
                Assert.Equal(2, ShiftReportDetail.LoadList(4711, 2, null, null).Count);
                // The instance LoadList keeps its tlog and shift, so only the 365/1 row matches.
                Assert.Single(shift.LoadList(null));

                new OperatorReportDetail { StationNo = 4711, Pos = 2, TlogNo = 365, ShiftNo = 1, OperatorNo = 17, Key = "O001", Val3 = 4m }.Save();
                new OperatorReportDetail { StationNo = 4711, Pos = 2, TlogNo = 365, ShiftNo = 1, OperatorNo = 18, Key = "O001", Val3 = 5m }.Save();
                // The static operator LoadList filters by station, position, tlog, shift and
                // operator, so only operator 18's row matches.
                var op = OperatorReportDetail.LoadList(4711, 2, 365, 1, 18, null).Single();
                Assert.Equal(new[] { 18m, 5m }, new[] { (decimal)op.OperatorNo, op.Val3 });
                var loadedOp = new OperatorReportDetail { StationNo = 4711, Pos = 2, TlogNo = 365, ShiftNo = 1, OperatorNo = 18, Key = "O001" };
                Assert.True(loadedOp.Load());
                Assert.Equal(5m, loadedOp.Val3);
                // With every filter except the key left null, the rows of both operators are
                // returned.
                Assert.Equal(2, OperatorReportDetail.LoadList(null, null, null, null, null, "O001").Count);
                // The instance LoadList also keeps its operator number, so it returns one row.
                Assert.Single(op.LoadList(null));
            }
        }
    }
}

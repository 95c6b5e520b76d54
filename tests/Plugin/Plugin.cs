/*
 * Supplies plain property holders for day, shift and operator reports and a station database
 * setting; each class also acts as its own factory, and its CreateInstance returns a fresh
 * instance of that class.
 */
using System;
using BackofficeInterface;
using TlogStructs.Factory;

namespace Plugin
{
    public class DayReport : IDayReport, IGenericFactory<IDayReport>
    {
        public int StationNo { get; set; }
        public byte PosNo { get; set; }
        public int TlogNo { get; set; }
        public IDayReport CreateInstance() => new DayReport();
    }

    public class ShiftReport : IShiftReport, IGenericFactory<IShiftReport>
    {
        public int StationNo { get; set; }
        public byte PosNo { get; set; }
        public int TlogNo { get; set; }
        public byte ShiftNo { get; set; }
        public IShiftReport CreateInstance() => new ShiftReport();
    }

    public class OperatorReport : IOperatorReport, IGenericFactory<IOperatorReport>
    {
        public int StationNo { get; set; }
        public byte PosNo { get; set; }
        public int TlogNo { get; set; }
        /// <summary>
        /// ShiftNo is an int here, unlike the byte ShiftNo of ShiftReport.
        /// </summary>
        public int ShiftNo { get; set; }
        public int OperatorNo { get; set; }
        public IOperatorReport CreateInstance() => new OperatorReport();
    }

    /// <summary>the station's database: the connection string in STATION_CONNECTION</summary>
    public class StationDataConfiguration : IStationDataConfiguration, IGenericFactory<IStationDataConfiguration>
    {
        /// <summary>
        /// Read on every call and not cached; when the variable is unset, the result is null.
        /// </summary>
        public string GetConnectionString() => Environment.GetEnvironmentVariable("STATION_CONNECTION");
        public IStationDataConfiguration CreateInstance() => new StationDataConfiguration();
    }
}

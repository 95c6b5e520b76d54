/*
 * Maps a report type to a new, empty detail of the matching subclass, so callers can save or load
 * without knowing it; any other type gives null.
 */
using System.Data.SqlClient;
using Tlog.UserControls;
using TlogStructs.Factory;

namespace TlogStructs.Data
{
    public class ReportDetailFactory
    {
        public static ReportDetailBase CreateInstance(ReportTypes reportType)
        {
            switch (reportType)
            {
                case ReportTypes.Day:
                    return new DayReportDetail();
                case ReportTypes.Operator:
                    return new OperatorReportDetail();
                case ReportTypes.Shift:
                    return new ShiftReportDetail();
                default:
                    return null;
            }
        }
    }
}

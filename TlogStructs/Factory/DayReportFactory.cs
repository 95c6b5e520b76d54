/*
 * Creates a day report through GenericFactory and sets its station, Pos and TLog numbers, so it is
 * returned already identified.
 */
using BackofficeInterface;

namespace TlogStructs.Factory
{
    public class DayReportFactory : GenericFactory<IDayReport>
    {
        public static IDayReport CreateInstance(int stationNo, byte posNo, int tlogNo)
        {
            var dayReport = GenericFactory<IDayReport>.CreateInstance();
            dayReport.StationNo = stationNo;
            dayReport.PosNo = posNo;
            dayReport.TlogNo = tlogNo;
            return dayReport;
        }
    }
}

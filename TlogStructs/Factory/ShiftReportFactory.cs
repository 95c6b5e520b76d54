/*
 * Creates a shift report through GenericFactory and sets its station, Pos, TLog and shift numbers
 * before returning it.
 */
using BackofficeInterface;

namespace TlogStructs.Factory
{
    public class ShiftReportFactory : GenericFactory<IShiftReport>
    {
        public static IShiftReport CreateInstance(int stationNo, byte posNo, int tlogNo, byte shiftNo)
        {
            var shiftReport = GenericFactory<IShiftReport>.CreateInstance();
            shiftReport.StationNo = stationNo;
            shiftReport.PosNo = posNo;
            shiftReport.TlogNo = tlogNo;
            shiftReport.ShiftNo = shiftNo;
            return shiftReport;
        }
    }
}

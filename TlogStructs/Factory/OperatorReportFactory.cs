/*
 * Creates an operator report through GenericFactory and sets its station, Pos, TLog, shift and
 * operator numbers, so it is returned fully identified.
 */
using BackofficeInterface;

namespace TlogStructs.Factory
{
    public class OperatorReportFactory : GenericFactory<IOperatorReport>
    {
        public static IOperatorReport CreateInstance(int stationNo, byte posNo, int tlogNo, int shiftNo, int operatorNo)
        {
            var operatorReport = GenericFactory<IOperatorReport>.CreateInstance();
            operatorReport.StationNo = stationNo;
            operatorReport.PosNo = posNo;
            operatorReport.TlogNo = tlogNo;
            operatorReport.ShiftNo = shiftNo;
            operatorReport.OperatorNo = operatorNo;
            return operatorReport;
        }
    }
}

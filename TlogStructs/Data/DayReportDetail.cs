using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Tlog.UserControls;
using TlogStructs.Factory;

namespace TlogStructs.Data
{
    /// <summary>
    /// Represents the values of a single TLog data record
    /// where a value is identified by a key.
    /// Values are primarily groupped by the Key property, 
    /// additional they are grouped by Pos, TLogNo and StationNo.
    /// To save the state of this object call the method Save.
    /// </summary>
    public class DayReportDetail : ReportDetailBase
    {
        /// <summary>
        /// Builds the same Key's detail from the TLog before this one at the same station and Pos.
        /// It returns null when there is no former TLog, when Key is null or empty, or when that
        /// TLog has no stored row for the Key. The former TLog is queried before Key is checked.
        /// </summary>
        public override ReportDetailBase GetPrecedingRecord()
        {
            var prec = new DayReportDetail();
            // Station is the same as it doesn't change in the middle of the day
            // Pos is the same as it doesn't change in the middle of the day

            // get the tlog no of the preceding value
            // Please note: if a Tlog was restarted in the middle of a day (e.g. becaus of a power outage), 
            // this procedure doesn't find the appropriate TLog no for the former TLog.
            int? precTlogNo = TlogDataRecord.GetFormerTlogNo(TlogNo, StationNo, Pos);
            if (!precTlogNo.HasValue)
            {
                // no preceding record found
                return null;
            }

            prec.TlogNo = precTlogNo.Value;
            prec.Pos = Pos;
            prec.StationNo = StationNo;
            if (!string.IsNullOrEmpty(Key))
            {
                prec.Key = Key;
                if (prec.Load()) return prec;
            }
            // no stored detail for the key
            return null;
        }

        /// <summary>
        /// The filters are nullable: with tlogNo null, the tests get the F001 rows of both TLog 364
        /// and TLog 365. The list is empty, never null, when no row matches.
        /// </summary>
        public static List<DayReportDetail> LoadList(int? stationNo, byte? posNo, int? tlogNo, string key)
        {
            var stationConfig = StationDataConfigFactory.CreateInstance();

            using (var connection = new SqlConnection(stationConfig.GetConnectionString()))
            {
                connection.Open();

                var cmd = new SqlCommand("usp_LoadDayReportDetail", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@StationNo", stationNo);
                cmd.Parameters.AddWithValue("@Pos", posNo);
                cmd.Parameters.AddWithValue("@TlogNo", tlogNo);
                cmd.Parameters.AddWithValue("@Key", key);
                using (var reader = cmd.ExecuteReader())
                {
                    var dayReportDetailList = new List<DayReportDetail>();
                    while (reader.Read())
                    {
                        var record = new DayReportDetail();
                        record.SetFields(reader);
                        dayReportDetailList.Add(record);
                    }
                    return dayReportDetailList;
                }
            }
        }

        /// <summary>
        /// Same query as the static LoadList, but station, Pos and TLog no come from this object. A
        /// null key lists every key of that TLog (F001 and F002 in the tests).
        /// </summary>
        public override List<ReportDetailBase> LoadList(string key)
        {
            var stationConfig = StationDataConfigFactory.CreateInstance();

            using (var connection = new SqlConnection(stationConfig.GetConnectionString()))
            {
                connection.Open();

                var cmd = new SqlCommand("usp_LoadDayReportDetail", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@StationNo", StationNo);
                cmd.Parameters.AddWithValue("@Pos", Pos);
                cmd.Parameters.AddWithValue("@TlogNo", TlogNo);
                cmd.Parameters.AddWithValue("@Key", key);
                using (var reader = cmd.ExecuteReader())
                {
                    var dayReportDetailList = new List<ReportDetailBase>();
                    while (reader.Read())
                    {
                        var record = new DayReportDetail();
                        record.SetFields(reader);
                        dayReportDetailList.Add(record);
                    }
                    return dayReportDetailList;
                }
            }
        }

        protected override string SaveCmdName
        {
            get { return "usp_InsertDayReportDetail"; }
        }

        protected override string LoadCmdName
        {
            get { return "usp_LoadDayReportDetail"; }
        }
    }
}

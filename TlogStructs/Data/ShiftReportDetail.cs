/*
 * Stores and reads per-shift report values, adding a shift number to the identity shared by all
 * report details and passing it to the save and load commands and back through SetFields.
 * GetPrecedingRecord finds the value of the shift before this one by asking TlogDataRecord for the
 * former shift and TLog numbers, then loading the stored detail with the same key. The two
 * LoadList methods return every matching row as a new object.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Tlog.UserControls;
using TlogStructs.Factory;

namespace TlogStructs.Data
{
    public class ShiftReportDetail : ReportDetailBase
    {
        public byte ShiftNo
        {
            get; set;
        }

        public override ReportDetailBase GetPrecedingRecord()
        {
            // Starts as a copy of this object's station, Pos and TlogNo; only TlogNo and ShiftNo
            // are changed below.
            var prec = new ShiftReportDetail();
            // TlogNo, Pos and StationNo are the same as the ShiftNo
            // can only be the same as the preceding value... if at all.
            // The case that a shift spans midnight is handled in the called procedure
            prec.TlogNo = TlogNo;
            prec.Pos = Pos;
            prec.StationNo = StationNo;

            // get the shift no of the preceding value
            var precShiftNo = TlogDataRecord.GetFormerShiftNo(TlogNo, StationNo, Pos, ShiftNo);
            if(!precShiftNo.HasValue)
            {
                // no preceding record found
                return null;
            }

            // get the tlog no of the preceding value - for cases where a halt occured
            // Not handled for daily reports because there is no determinable indicator.
            var tlogNo = TlogDataRecord.GetFormerTlogNo(TlogNo, StationNo, Pos, ShiftNo);
            // Looked up separately because the former shift may lie in an earlier TLog; for
            // example, if the former shift is 1 and this returns 14, prec becomes TLog 14, shift
            // 1, with the same station and Pos.
            if(!tlogNo.HasValue)
            {
                // no preceding record found
                return null;
            }

            prec.TlogNo = tlogNo.Value;
            prec.ShiftNo = precShiftNo.Value;
            // Key is either null or exactly four characters because of its setter; a null key
            // skips the load and yields null.
            if (!string.IsNullOrEmpty(Key))
            {
                prec.Key = Key;
                // Load replaces prec's fields with the first matching row; if none is stored, null
                // is returned below.
                if (prec.Load()) return prec;
            }
            // no stored detail for the key
            return null;
        }

        /// <summary>
        /// ShiftNo is only taken when the record carries one; otherwise it keeps its current value,
        /// 0 on a new object.
        /// </summary>
        public override void FromRecord(TlogDataRecord dataRecord)
        {
            base.FromRecord(dataRecord);

            if (dataRecord.ShiftNo.HasValue)
            {
                ShiftNo = dataRecord.ShiftNo.Value;
            }
        }

        protected override SqlCommand CreateSaveCommand()
        {
            var cmd = base.CreateSaveCommand();
            cmd.Parameters.AddWithValue("@ShiftNo", ShiftNo);
            return cmd;
        }

        /// <summary>
        /// Filters on this object's identity and shift plus the given key; no match gives an empty
        /// list.
        /// </summary>
        public override List<ReportDetailBase> LoadList(string key)
        {
            var stationConfig = StationDataConfigFactory.CreateInstance();

            using (var connection = new SqlConnection(stationConfig.GetConnectionString()))
            {
                connection.Open();

                var cmd = new SqlCommand("usp_LoadShiftReportDetail", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@StationNo", StationNo);
                cmd.Parameters.AddWithValue("@Pos", Pos);
                cmd.Parameters.AddWithValue("@TlogNo", TlogNo);
                cmd.Parameters.AddWithValue("@Key", key);
                cmd.Parameters.AddWithValue("@ShiftNo", ShiftNo);
                using (var reader = cmd.ExecuteReader())
                {
                    var reportDetailList = new List<ReportDetailBase>();
                    while (reader.Read())
                    {
                        var record = new ShiftReportDetail();
                        record.SetFields(reader);
                        reportDetailList.Add(record);
                    }
                    return reportDetailList;
                }
            }
        }

        public static List<ShiftReportDetail> LoadList(int? stationNo, byte? posNo, int? tlogNo, string key)
        {
            var stationConfig = StationDataConfigFactory.CreateInstance();

            using (var connection = new SqlConnection(stationConfig.GetConnectionString()))
            {
                connection.Open();

                var cmd = new SqlCommand("usp_LoadShiftReportDetail", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@StationNo", stationNo);
                cmd.Parameters.AddWithValue("@Pos", posNo);
                cmd.Parameters.AddWithValue("@TlogNo", tlogNo);
                cmd.Parameters.AddWithValue("@Key", key);
                using (var reader = cmd.ExecuteReader())
                {
                    var reportDetailList = new List<ShiftReportDetail>();
                    while (reader.Read())
                    {
                        var record = new ShiftReportDetail();
                        record.SetFields(reader);
                        reportDetailList.Add(record);
                    }
                    return reportDetailList;
                }
            }
        }

        protected override string SaveCmdName
        {
            get { return "usp_InsertShiftReportDetail"; }
        }

        protected override string LoadCmdName
        {
            get { return "usp_LoadShiftReportDetail"; }
        }

        protected override SqlCommand CreateLoadCommand()
        {
            var cmd = base.CreateLoadCommand();
            cmd.Parameters.AddWithValue("@ShiftNo", ShiftNo);
            return cmd;
        }

        /// <summary>
        /// shiftNo must be a non-null tinyint column or GetByte throws.
        /// </summary>
        protected override void SetFields(SqlDataReader reader)
        {
            base.SetFields(reader);
            ShiftNo = reader.GetByte(reader.GetOrdinal("shiftNo"));
        }
    }
}

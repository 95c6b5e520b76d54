/*
 * Stores and reads per-operator report values in the database, adding a shift and an operator
 * number to the station, Pos, TLog number and key shared by all report details. The base class's
 * Save and Load build their commands through CreateSaveCommand and CreateLoadCommand, which this
 * class extends with the two numbers, and fill the object through SetFields, which reads them
 * back. FromRecord takes the identity from a TLog record before saving, and the two LoadList
 * methods return every matching row as a new object.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Tlog.UserControls;
using TlogStructs.Factory;

namespace TlogStructs.Data
{
    public class OperatorReportDetail : ReportDetailBase
    {
        public byte OperatorNo
        {
            get; set;
        }

        public byte ShiftNo
        {
            get; set;
        }

        /// <summary>
        /// Always null, so no earlier operator value is ever loaded for comparison, while day and
        /// shift details look one up in the database.
        /// </summary>
        public override ReportDetailBase GetPrecedingRecord()
        {
            // Operator report has no preceding values
            return null;
        }

        /// <summary>
        /// OperatorNo and ShiftNo are only overwritten when the record carries them; otherwise they
        /// keep their current values, which are 0 on a new object.
        /// </summary>
        public override void FromRecord(TlogDataRecord dataRecord)
        {
            base.FromRecord(dataRecord);
            if (dataRecord.OperatorId.HasValue)
            {
                OperatorNo = dataRecord.OperatorId.Value;
            }
            if (dataRecord.ShiftNo.HasValue)
            {
                ShiftNo = dataRecord.ShiftNo.Value;
            }
        }

        /// <summary>
        /// The insert thus receives station, Pos, TlogNo, key, the three values, then shift and
        /// operator, so the stored procedure has to accept all nine parameters.
        /// </summary>
        protected override SqlCommand CreateSaveCommand()
        {
            var cmd = base.CreateSaveCommand();
            cmd.Parameters.AddWithValue("@ShiftNo", ShiftNo);
            cmd.Parameters.AddWithValue("@OperatorNo", OperatorNo);
            return cmd;
        }

        /// <summary>
        /// Filters on this object's own identity, shift and operator plus the given key; each row
        /// becomes a new object filled through SetFields, and no match gives an empty list.
        /// </summary>
        public override List<ReportDetailBase> LoadList(string key)
        {
            var stationConfig = StationDataConfigFactory.CreateInstance();

            using (var connection = new SqlConnection(stationConfig.GetConnectionString()))
            {
                connection.Open();

                var cmd = new SqlCommand("usp_LoadOperatorReportDetail", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@StationNo", StationNo);
                cmd.Parameters.AddWithValue("@Pos", Pos);
                cmd.Parameters.AddWithValue("@TlogNo", TlogNo);
                cmd.Parameters.AddWithValue("@Key", key);
                cmd.Parameters.AddWithValue("@ShiftNo", ShiftNo);
                cmd.Parameters.AddWithValue("@OperatorNo", OperatorNo);
                using (var reader = cmd.ExecuteReader())
                {
                    var reportDetailList = new List<ReportDetailBase>();
                    while (reader.Read())
                    {
                        var record = new OperatorReportDetail();
                        record.SetFields(reader);
                        reportDetailList.Add(record);
                    }
                    return reportDetailList;
                }
            }
        }

        protected override string SaveCmdName
        {
            get { return "usp_InsertOperatorReportDetail"; }
        }

        protected override string LoadCmdName
        {
            get { return "usp_LoadOperatorReportDetail"; }
        }

        /// <summary>
        /// Load runs this command and fills the object from the first returned row only.
        /// </summary>
        protected override SqlCommand CreateLoadCommand()
        {
            var cmd = base.CreateLoadCommand();
            cmd.Parameters.AddWithValue("@ShiftNo", ShiftNo);
            cmd.Parameters.AddWithValue("@OperatorNo", OperatorNo);
            return cmd;
        }

        /// <summary>
        /// Same query as the instance LoadList, but every filter is passed in as given and the list
        /// is typed to this class.
        /// </summary>
        public static List<OperatorReportDetail> LoadList(int? stationNo, byte? posNo, int? tlogNo, int? shiftNo, int? operatorNo, string key)
        {
            var stationConfig = StationDataConfigFactory.CreateInstance();

            using (var connection = new SqlConnection(stationConfig.GetConnectionString()))
            {
                connection.Open();

                var cmd = new SqlCommand("usp_LoadOperatorReportDetail", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@StationNo", stationNo);
                cmd.Parameters.AddWithValue("@Pos", posNo);
                cmd.Parameters.AddWithValue("@TlogNo", tlogNo);
                cmd.Parameters.AddWithValue("@Key", key);
                cmd.Parameters.AddWithValue("@ShiftNo", shiftNo);
                cmd.Parameters.AddWithValue("@OperatorNo", operatorNo);
                using (var reader = cmd.ExecuteReader())
                {
                    var operatorReportDetailList = new List<OperatorReportDetail>();
                    while (reader.Read())
                    {
                        var record = new OperatorReportDetail();
                        record.SetFields(reader);
                        operatorReportDetailList.Add(record);
                    }
                    return operatorReportDetailList;
                }
            }
        }

        /// <summary>
        /// GetByte needs tinyint columns named shiftNo and operatorNo; another type or a NULL value
        /// throws.
        /// </summary>
        protected override void SetFields(SqlDataReader reader)
        {
            base.SetFields(reader);
            ShiftNo = reader.GetByte(reader.GetOrdinal("shiftNo"));
            OperatorNo = reader.GetByte(reader.GetOrdinal("operatorNo"));
        }
    }
}

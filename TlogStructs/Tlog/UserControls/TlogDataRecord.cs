/*
 * A TLog record with its type code and sub type code plus where it was written. WriteXml writes
 * one element named by Name, carrying the codes as ty and st attributes. The static helpers look
 * up the former TLog or shift number by calling stored procedures in the station database. The
 * connection string for that database comes from StationDataConfigFactory.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using TlogStructs.Factory;

namespace Tlog.UserControls
{
    public enum ReportTypes
    {
        Day,
        Operator,
        Shift
    }

    /// <summary>
    /// A TLog data record: its kind (type code and sub type code) and where it was written.
    /// </summary>
    public class TlogDataRecord
    {
        public byte TypeCode { get; set; }
        public byte SubTypeCode { get; set; }
        public byte Pos { get; set; }
        public int TlogNo { get; set; }
        public int StationNo { get; set; }
        public byte? OperatorId { get; set; }
        public byte? ShiftNo { get; set; }

        public virtual string Name
        {
            // Subclasses override this; the base record is written as element "t".
            get { return "t"; }
        }

        public void WriteTlogMetaData(XmlWriter writer)
        {
            // Both codes are written as decimal text, for example ty="12".
            writer.WriteAttributeString("ty", TypeCode.ToString());
            writer.WriteAttributeString("st", SubTypeCode.ToString());
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            WriteTlogMetaData(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// TLog no of the record before (tlogNo) in the station's database; with shiftNo the TLog no of the shift before
        /// </summary>
        public static int? GetFormerTlogNo(int tlogNo, int stationNo, byte pos, byte? shiftNo = null)
        {
            // With shiftNo, the shift procedure is called and @ShiftNo is passed; without it, only
            // TLog no, station and POS go to usp_GetFormerTlogNo.
            object result = AskStation(shiftNo.HasValue ? "usp_GetFormerShiftTlogNo" : "usp_GetFormerTlogNo", tlogNo, stationNo, pos, shiftNo);
            // Null when the procedure returns no row or a database NULL.
            return result == null ? (int?)null : Convert.ToInt32(result);
        }

        /// <summary>
        /// Shift no of the shift before (tlogNo, shiftNo) in the station's database
        /// </summary>
        public static byte? GetFormerShiftNo(int tlogNo, int stationNo, byte pos, byte shiftNo)
        {
            object result = AskStation("usp_GetFormerShiftNo", tlogNo, stationNo, pos, shiftNo);
            return result == null ? (byte?)null : Convert.ToByte(result);
        }

        /// <summary>
        /// Each call opens its own connection, and the using block disposes it; SQL and connection
        /// errors go back to the caller.
        /// </summary>
        private static object AskStation(string procedure, int tlogNo, int stationNo, byte pos, byte? shiftNo)
        {
            var stationConfig = StationDataConfigFactory.CreateInstance();

            using (var connection = new SqlConnection(stationConfig.GetConnectionString()))
            {
                connection.Open();
                var cmd = new SqlCommand(procedure, connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TlogNo", tlogNo);
                cmd.Parameters.AddWithValue("@StationNo", stationNo);
                cmd.Parameters.AddWithValue("@Pos", pos);
                // @ShiftNo is added only when a shift is given, so the other procedure gets three
                // parameters.
                if (shiftNo.HasValue) cmd.Parameters.AddWithValue("@ShiftNo", shiftNo.Value);
                object result = cmd.ExecuteScalar();
                // ExecuteScalar gives null for no row and DBNull for a NULL value. Both become
                // null, so callers check only for null.
                return result == DBNull.Value ? null : result;
            }
        }
    }

    public static class TlogDataRecordFactory
    {
        public static TlogDataRecord CreateInstance(byte typeCode, byte subTypeCode)
        {
            // Always creates a plain TlogDataRecord, never a subclass, so its element name is "t".
            return new TlogDataRecord { TypeCode = typeCode, SubTypeCode = subTypeCode };
        }
    }
}

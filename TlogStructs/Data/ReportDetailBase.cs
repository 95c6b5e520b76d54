using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Tlog.UserControls;
using TlogStructs.Factory;

namespace TlogStructs.Data
{
    /// <summary>
    /// Base for report detail rows saved and loaded through stored procedures. Subclasses supply
    /// the procedure names and any extra key columns.
    /// </summary>
    public abstract class ReportDetailBase
    {
        #region Public Properties

        /// <summary>
        /// Station number of the Filling Station
        /// </summary>
        public int StationNo { get; set; }

        /// <summary>
        /// Pos number of the Filling Station
        /// </summary>
        public byte Pos { get; set; }

        /// <summary>
        /// TLog number (usually starts with 1 on 1st of Januar of every year)
        /// </summary>
        public int TlogNo { get; set; }

        private string key;

        /// <summary>
        /// Key contains Goods type (fuel, goods, etc.), goods number (number of nozzle, Scancode of Good)
        /// and additional informations
        /// </summary>
        public string Key
        {
            get { return key; }
            set
            {
                // Null, empty or any length other than four is rejected, so a key is always
                // exactly four characters: "0012" passes, "12" throws.
                if (string.IsNullOrEmpty(value) || value.Length != 4)
                {
                    throw new InvalidDataException("Key must have a length of 4!");
                }
                key = value;
            }
        }

        /// <summary>
        /// Val1 contains the Quantity value of the TLog data record (e.g. Pump reading, or sold goods quantity)
        /// </summary>
        public decimal Val1 { get; set; }

        /// <summary>
        /// Val2 contains the Amount value of the TLog data record (e.g. sold fuel amount or sold goods amaount)
        /// </summary>
        public decimal Val2 { get; set; }

        /// <summary>
        /// Val3 contains the Article number of the sold goods
        /// </summary>
        public decimal Val3 { get; set; }

        #endregion

        public abstract ReportDetailBase GetPrecedingRecord();

        protected abstract string SaveCmdName { get; }

        protected abstract string LoadCmdName { get; }

        public abstract List<ReportDetailBase> LoadList(string key);

        /// <summary>
        /// Copies only the identity fields. Key and the three values are left for the caller to
        /// set.
        /// </summary>
        public virtual void FromRecord(TlogDataRecord dataRecord)
        {
            Pos = dataRecord.Pos;
            TlogNo = dataRecord.TlogNo;
            StationNo = dataRecord.StationNo;
        }

        protected ReportDetailBase()
        {
            Val1 = 0m;
            Val2 = 0m;
            Val3 = 0m;
        }

        /// <summary>
        /// Opens a new connection on each call. The command is built before it is bound, so
        /// subclasses override CreateSaveCommand only to add parameters.
        /// </summary>
        public void Save()
        {
            var stationConfig = StationDataConfigFactory.CreateInstance();

            using (var connection = new SqlConnection(stationConfig.GetConnectionString()))
            {
                connection.Open();
                var cmd = CreateSaveCommand();
                cmd.Connection = connection;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A missing column makes GetOrdinal throw. Key goes through its setter, so a stored key of
        /// the wrong length throws InvalidDataException.
        /// </summary>
        protected virtual void SetFields(SqlDataReader reader)
        {
            StationNo = reader.GetInt32(reader.GetOrdinal("StationNo"));
            Pos = reader.GetByte(reader.GetOrdinal("Pos"));
            TlogNo = reader.GetInt32(reader.GetOrdinal("tlogNo"));
            Key = reader.GetString(reader.GetOrdinal("key"));
            Val1 = reader.GetDecimal(reader.GetOrdinal("val1"));
            Val2 = reader.GetDecimal(reader.GetOrdinal("val2"));
            Val3 = reader.GetDecimal(reader.GetOrdinal("val3"));
        }

        /// <summary>
        /// Identifies one row by station, POS, tlog and Key. Subclasses append their own columns.
        /// </summary>
        protected virtual SqlCommand CreateLoadCommand()
        {
            var cmd = new SqlCommand(LoadCmdName);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@StationNo", StationNo);
            cmd.Parameters.AddWithValue("@Pos", Pos);
            cmd.Parameters.AddWithValue("@TlogNo", TlogNo);
            cmd.Parameters.AddWithValue("@Key", Key);
            return cmd;
        }

        protected virtual SqlCommand CreateSaveCommand()
        {
            var cmd = new SqlCommand(SaveCmdName);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@StationNo", StationNo);
            cmd.Parameters.AddWithValue("@Pos", Pos);
            cmd.Parameters.AddWithValue("@TlogNo", TlogNo);
            cmd.Parameters.AddWithValue("@Key", Key);
            cmd.Parameters.AddWithValue("@Val1", Val1);
            cmd.Parameters.AddWithValue("@Val2", Val2);
            cmd.Parameters.AddWithValue("@Val3", Val3);
            return cmd;
        }

        /// <summary>
        /// Returns false and leaves the fields unchanged when nothing matches. Only the first row
        /// is read when several match.
        /// </summary>
        public bool Load()
        {
            var stationConfig = StationDataConfigFactory.CreateInstance();

            using (var connection = new SqlConnection(stationConfig.GetConnectionString()))
            {
                connection.Open();

                var cmd = CreateLoadCommand();
                cmd.Connection = connection;
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        SetFields(reader);
                        return true;
                    }
                }
                return false;
            }
        }

    }
}

/*
 * Holds nine on/off switches for one kind of report, read from a single database row whose column
 * names end in the kind given at construction.
 */
using System.Data;
using System.Data.SqlClient;

namespace TlogStructs.Data
{
    public class TlogReportConfig
    {
        /// <summary>
        /// Suffix for every column name: with kind "X", CreateReport is read from column
        /// CreateReportX.
        /// </summary>
        protected string kind;

        public TlogReportConfig(string kind)
        {
            this.kind = kind;
        }

        public bool CreateReport
        {
            get; set;
        }

        public bool StartStock
        {
            get; set;
        }

        public bool PumpDayEnd
        {
            get; set;
        }

        public bool PumpMeter
        {
            get; set;
        }

        public bool GoodsReceiving
        {
            get; set;
        }

        public bool CreateEndReport
        {
            get; set;
        }

        public bool CashFloat
        {
            get; set;
        }

        public bool CashFloatDetail
        {
            get; set;
        }

        public bool ReportValues
        {
            get; set;
        }

        /// <summary>
        /// The reader must already be on a row; a missing suffixed column makes GetOrdinal throw,
        /// and a non-bit or NULL column makes GetBoolean throw.
        /// </summary>
        public void SetFields(SqlDataReader reader)
        {
            CreateReport = reader.GetBoolean(reader.GetOrdinal("CreateReport" + kind));
            StartStock = reader.GetBoolean(reader.GetOrdinal("StartStock" + kind));
            PumpDayEnd = reader.GetBoolean(reader.GetOrdinal("PumpDayEnd" + kind));
            PumpMeter = reader.GetBoolean(reader.GetOrdinal("PumpMeter" + kind));
            GoodsReceiving = reader.GetBoolean(reader.GetOrdinal("GoodsReceiving" + kind));
            CreateEndReport = reader.GetBoolean(reader.GetOrdinal("CreateEndReport" + kind));
            CashFloat = reader.GetBoolean(reader.GetOrdinal("CashFloat" + kind));
            CashFloatDetail = reader.GetBoolean(reader.GetOrdinal("CashFloatDetail" + kind));
            ReportValues = reader.GetBoolean(reader.GetOrdinal("ReportValues" + kind));
        }
    }
}

/*
 * Builds a receipt-text record from one database row; a DBNull timestampCreated becomes null,
 * while InvoiceID and BonText are converted directly.
 */
using System;
using System.Data.SqlClient;

namespace GlobalBasics.Invoice
{
    public class InvoiceBon
    {
        private int invoiceID;
        private string xmlBonText;
        private DateTime? timestampCreated;

        public InvoiceBon(SqlDataReader rdr)
        {
            this.invoiceID = Convert.ToInt32(rdr["InvoiceID"]);
            this.xmlBonText = Convert.ToString(rdr["BonText"]);
            this.timestampCreated = rdr["timestampCreated"] == System.DBNull.Value ? default(DateTime?) : Convert.ToDateTime(rdr["timestampCreated"]);
        }

    }
}

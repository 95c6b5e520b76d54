using System.Xml;
using Tlog.UserControls;

namespace Tlog.Structs.Transactions.STB
{
    /// <summary>
    /// A sale transaction of the TLog: its header record is what it reads and writes.
    /// </summary>
    public abstract class BaseSaleTransaction : TlogDataRecord
    {
        public abstract string TlogFriendlyName { get; }

        public int ReceiptNo { get; set; }

        /// <summary>
        /// Replaces the base output: only the header record is written, with no element named by
        /// Name and no ty/st attributes.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            WriteHeaderRecord(writer);
        }

        protected abstract void ReadHeaderRecord(XmlReader reader);

        protected abstract void WriteHeaderRecord(XmlWriter writer);
    }
}

/*
 * Extends a sale transaction with customer number, delivery number, miles and plate, and maps them
 * to and from attributes of one header XML element. ReadHeaderRecord takes attributes r, c, m, d
 * and p from the reader's current element, and WriteHeaderRecord writes the same names back, so
 * both must change together.
 */
using System;
using System.Xml;


namespace Tlog.Structs.Transactions.STB {
    public abstract class CustomerAbstractTransaction : BaseSaleTransaction {

        public int CustomerNumber { get; set; }

        public string DeliveryNumber { get; set; }

        public int Miles { get; set; }

        public string Plate { get; set; }

		public override string ToString() {
			return string.Format( "{0} {1} {2} {3} {4}", TlogFriendlyName, CustomerNumber, Plate, Miles, DeliveryNumber );
		}

	    #region Helper Methods

        protected override void ReadHeaderRecord(XmlReader reader) {
            string r = reader.GetAttribute("r");
            // An absent or empty numeric attribute leaves the property unchanged, while a
            // non-numeric value makes Int32.Parse throw FormatException.
            if (! string.IsNullOrEmpty(r)) {
                ReceiptNo = Int32.Parse(r);
            }

            r = reader.GetAttribute("c");
            if (! string.IsNullOrEmpty(r)) {
                CustomerNumber = Int32.Parse(r);
            }

            r = reader.GetAttribute("m");
            if (! string.IsNullOrEmpty(r)) {
                Miles = Int32.Parse(r);
            }

            // Text attributes are copied as read, so a missing d or p gives null.
            DeliveryNumber = reader.GetAttribute("d");
            Plate = reader.GetAttribute("p");
        }

        protected override void WriteHeaderRecord(XmlWriter writer) {
            writer.WriteStartElement(Name);
            WriteTlogMetaData(writer);

            // Numbers are always written, so an unset value comes out as "0".
            writer.WriteAttributeString("r", ReceiptNo.ToString());
            writer.WriteAttributeString("c", CustomerNumber.ToString());
            writer.WriteAttributeString("m", Miles.ToString());
            writer.WriteAttributeString("d", DeliveryNumber);
            writer.WriteAttributeString("p", Plate);

            // end of HeaderRecord record
            writer.WriteEndElement();
        }

        #endregion
    }
}

/*
 * Represents a sale item as a keyed ParameterString. Each property reads or writes one key of the
 * wrapped ParameterString, and ToString returns its full string. A product is built either around
 * an existing ParameterString, which it then edits in place, or from an InvoiceItem, whose set
 * fields are copied into a new one. SerializedProductList builds one product per invoice item, in
 * enumeration order.
 */
using System;
using System.Collections.Generic;
using GlobalBasics.Invoice;
using System.Globalization;
using System.Xml.XPath;
using GlobalFunctions;

namespace POSConnection.Payment
{
    public class SerializedProduct
    {
        /// <summary>
        /// The initializer runs before each constructor body. The ParameterString constructor then
        /// replaces it with the caller's own instance, so setters change that shared object.
        /// </summary>
        private readonly ParameterString serializedItem = new GlobalFunctions.ParameterString('=', ';');

        public SerializedProduct(ParameterString parameterString) {
            serializedItem = parameterString;
        }

        public SerializedProduct(InvoiceItem product)
        {
            SerializeItem(product);
        }

        public decimal Amount
        {
            get { return serializedItem.GetDecimalValue("AMT", Decimal.Zero); }
            set { serializedItem.Insert("AMT", value, 2); }
        }

        public bool IsRedeemed
        {
            get { return serializedItem.GetIntValue("ISREDEEMED", 0) > 0; }
            set { serializedItem.Insert("ISREDEEMED", value ? "1" : "0"); }
        }

        public string Description
        {
            get { return serializedItem.GetStrValue("DESC", string.Empty); }
            // Commas become periods before storing, so "A, B" is stored as "A. B". A null value
            // throws here, since Replace is called on it.
            set { serializedItem.Insert("DESC", value.Replace(",", ".")); }
        }

        public Int32 VATRate
        {
            // Reads 20 when passed as the fallback for VAT.
            get { return serializedItem.GetInt32Value("VAT", 20); }
            set { serializedItem.Insert("VAT", value.ToString()); }
        }

        public Int32? FuelPointId
        {
            get
            {
                // FPID, DOMSSEQ and PTS check key presence first, so an absent key gives null (or
                // 0 for BonusPoints) rather than a parsed value.
                if (serializedItem.parsedString.ContainsKey("FPID"))
                {
                    return serializedItem.GetInt32Value("FPID"); 
                }
                return null;
            }
            // Setting null inserts the empty text of Nullable.ToString, which leaves the FPID key
            // present. The DOMSSEQ setter behaves the same way.
            set { serializedItem.Insert("FPID", value.ToString()); }
        }

        public Int32 ItemNo
        {
            get { return serializedItem.GetInt32Value("ITMNO", 0); }
            set { serializedItem.Insert("ITMNO", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        public Int32 KT4Code
        {
            get { return serializedItem.GetInt32Value("KT4", 0); }
            set
            {
                serializedItem.Insert("KT4", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public Boolean NeedsAwarding
        {
            get { return serializedItem.GetIntValue("NEEDSAWARDING", 0) == 1; }
            set { serializedItem.Insert("NEEDSAWARDING", value ? "1" : "0"); }
        }

        public Boolean Discounted
        {
            get { return serializedItem.GetIntValue("DISCOUNTED", 0) == 1; }
            set { serializedItem.Insert("DISCOUNTED", value ? "1" : "0"); }
        }

        public decimal Price
        {
            get { return serializedItem.GetDecimalValue("PRC", decimal.Zero); }
            // Price passes 3 to Insert, whereas Amount and Quantity pass 2.
            set { serializedItem.Insert("PRC", value, 3); }
        }

        public decimal Quantity
        {
            get { return serializedItem.GetDecimalValue("QTY", decimal.Zero); }
            set { serializedItem.Insert("QTY", value, 2); }
        }

        public string ScannedBarcode
        {
            get { return serializedItem.GetStrValue("BCODE", string.Empty); }
            set { serializedItem.Insert("BCODE", value); }
        }

        public Int32? SequenceNumber
        {
            get {
                if (serializedItem.parsedString.ContainsKey("DOMSSEQ"))
                {
                    return serializedItem.GetInt32Value("DOMSSEQ"); 
                }
                return null;
            }
            set { serializedItem.Insert("DOMSSEQ", value.ToString()); }
        }

        /// <summary>
        /// Copies Quantity, Amount, SalesPrice and ItemNo only when they have values, so unset
        /// fields add no key. Description is always copied, so it must not be null.
        /// </summary>
        protected void SerializeItem(InvoiceItem saleItem)
        {
            if (saleItem.Quantity.HasValue)
                Quantity = saleItem.Quantity.Value;
            if (saleItem.Amount.HasValue)
                Amount = saleItem.Amount.Value;
            if (saleItem.SalesPrice.HasValue)
                Price = saleItem.SalesPrice.Value;
            Description = saleItem.Description;
            if (saleItem.ItemNo.HasValue)
                ItemNo = saleItem.ItemNo.Value;
        }

        public ParameterString ParameterString
        {
            get { return serializedItem; }
        }

        public Int32 BonusPoints
        {
            get
            {
                if (serializedItem.parsedString.ContainsKey("PTS"))
                {
                    return serializedItem.GetInt32Value("PTS");
                }
                return 0;
            }
            set { serializedItem.Insert("PTS", value.ToString()); }
        }

        public override string ToString()
        {
            return serializedItem.fullString;
        }
    }

    public class SerializedProductList : List<SerializedProduct>
    {
        #region Constructor
        /// <summary>
        /// Adds one SerializedProduct per item, each built through SerializeItem, in the order the
        /// sequence yields them.
        /// </summary>
        public SerializedProductList(IEnumerable<InvoiceItem> products)
        {
            foreach (var item in products)
            {
                Add(new SerializedProduct(item));
            }
        }

        public SerializedProductList()
        {
        }

        #endregion

    }
}

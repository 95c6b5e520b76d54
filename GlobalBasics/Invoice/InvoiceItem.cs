/*
 * Represents one invoice detail line. It can be loaded from an XPathNavigator and written back out
 * as an invoiceitem XML string. Setting Quantity, SalesPrice or Discount recomputes the stored
 * amount, while setting Amount directly does not, so the last write decides what Amount returns.
 * VatAmount is never stored and is derived on each read from the VAT-inclusive Amount and the
 * VatCode rate.
 */
using System;
using System.Xml.XPath;


namespace GlobalBasics.Invoice
{
    public class InvoiceItem : InvoiceBonLine
    {
        /// <summary>
        /// Backing fields for the three price inputs and their result. The inputs' setters write
        /// amount through calculateAmount, and the XML constructor also writes amount directly.
        /// </summary>
        private decimal? quantity = null;
        private decimal? salesPrice = null;
        private decimal? discount = null;
        private decimal? amount = null;

        public int? InvoiceDetailID { get; set; }
        public long? InvoiceID { get; set; }
        public int? InvoicePosNo { get; set; }
        public int? ItemNo { get; set; }
        public string Description { get; set; }
        public string DescriptionShort { get; set; }
        public string Text { get; set; }
        public long? ProductGroup { get; set; }
        public string ProductGroupDescription { get; set; }
        public long? AccountNo { get; set; }
        public VatCode VatCode { get; set; }
        public decimal? Quantity {
            get
            {
                return quantity;
            }
            set
            {
                quantity = value;
                calculateAmount();
            }
        }
        public decimal? SalesPrice
        {
            get
            {
                return salesPrice;
            }
            set
            {
                salesPrice = value;
                calculateAmount();
            }
        }
        public decimal? PurchasePrice { get; set; }
        public decimal? Discount {
            get
            {
                return discount;
            }
            set
            {
                discount = value;
                calculateAmount();
            }
        }
        /// <summary>
        /// Stores the value as given without touching quantity, price or discount. A later change
        /// to any of those three replaces it.
        /// </summary>
        public decimal? Amount {
            get
            {
                return amount;
            }
            set
            {
                amount = value;
            }
        }

        /// <summary>
        /// Treats Amount as including VAT. The net part is Amount divided by 1 + rate/100, rounded
        /// to two decimals with decimal Math.Round's default to-even midpoint rule, and the VAT is
        /// what remains. For Amount 10.00 and rate 21, the net is 8.2644..., rounded to 8.26,
        /// giving 1.74. The result is null when Amount, VatCode or its rate is missing.
        /// </summary>
        public decimal? VatAmount
        {
            get
            {
                if (Amount == null || VatCode == null || VatCode.VatRate == null)
                {
                    return null;
                }
                else
                {
                    return Amount.Value - Math.Round(Amount.Value / (1 + (VatCode.VatRate.Value / 100)), 2);
                }

            }
        }

        public DateTime? TimestampCreated { get; set; }
        public DateTime? TimestampCancelled { get; set; }

        /// <summary>
        /// Lege constructor
        /// </summary>
        public InvoiceItem()
        {
            
        }

        /// <summary>
        /// Constructor met XML
        /// </summary>
        public InvoiceItem(XPathNavigator xPathNav) 
        {
            InvoiceDetailID = XMLHelper.getAsInt(xPathNav, "invoicedetailid", null);
            InvoiceID = (long?)XMLHelper.getAsInt(xPathNav, "invoiceid", null);
            InvoicePosNo = XMLHelper.getAsInt(xPathNav, "invoiceposno", null);
            ItemNo = XMLHelper.getAsInt(xPathNav, "itemno", null);
            Description = XMLHelper.getAsString(xPathNav, "description", null);
            DescriptionShort = XMLHelper.getAsString(xPathNav, "descriptionshort", null);
            Text = XMLHelper.getAsString(xPathNav, "text", null);
            ProductGroup = XMLHelper.getAsLong(xPathNav, "productgroup", null);
            AccountNo = XMLHelper.getAsLong(xPathNav, "accountno", null);
            ProductGroupDescription = XMLHelper.getAsString(xPathNav, "productgroupdescription", null);
            // VatCode stays null when there is no vatcode child, which makes VatAmount null and
            // leaves vatcode out of ToXML.
            if (xPathNav.SelectSingleNode("vatcode") != null)
            {
                VatCode = new VatCode(xPathNav.SelectSingleNode("vatcode"));
            }
            // Quantity, SalesPrice and Discount are assigned through their properties, so each of
            // these assignments reruns calculateAmount.
            Quantity = XMLHelper.getAsDecimal(xPathNav, "quantity", null);
            SalesPrice = XMLHelper.getAsDecimal(xPathNav, "salesprice", null);
            PurchasePrice = XMLHelper.getAsDecimal(xPathNav, "purchaseprice", null);
            Discount = XMLHelper.getAsDecimal(xPathNav, "discount", null);
            // Written to the field after the three recalculating setters, so the amount read from
            // the XML replaces the computed one. Moving it above them would let the setters
            // overwrite it. Whatever getAsDecimal returns here wins, even if it differs from price
            // times quantity minus discount.
            amount = XMLHelper.getAsDecimal(xPathNav, "amount", null);
            TimestampCreated = XMLHelper.getAsDateTime(xPathNav, "timestampcreated", null);
            // The element is spelled timestampcanceled both here and in ToXML, so reading and
            // writing must change together.
            TimestampCancelled = XMLHelper.getAsDateTime(xPathNav, "timestampcanceled", null);
        }

        /// <summary>
        /// Bereken het amount
        /// </summary>
        private void calculateAmount()
        {
            // Uses lifted decimal arithmetic: if salesPrice or quantity is null the result is
            // null, while a null discount counts as 0. For example, price 2.50, quantity 4 and
            // discount 1.00 give 9.00.
            amount = (salesPrice * quantity) - (discount ?? 0);
        }

        public String ToXML()
        {
            return ToXML(false);
        }

        /// <summary>
        /// Genereer een XML-string
        /// </summary>
        public String ToXML(bool simple)
        {
            String s = "";
            s += "<invoiceitem>" + Environment.NewLine;
            // With simple set, the ids, purchaseprice and both timestamps are left out, but their
            // Environment.NewLine is still appended, so a blank line stays in their place.
            s += (simple ? "" : ("    <invoicedetailid>" + XMLHelper.ToString(InvoiceDetailID == null ? (decimal?)null : (decimal?)InvoiceDetailID, null) + "</invoicedetailid>")) + Environment.NewLine;
            s += (simple ? "" : ("    <invoiceid>" + XMLHelper.ToString(InvoiceID == null ? (decimal?)null : (decimal?)InvoiceID, null) + "</invoiceid>")) + Environment.NewLine;
            // Integer and long fields are cast to decimal? so they go through the same nullable
            // XMLHelper.ToString overload with a null second argument.
            s += "    <invoiceposno>" + XMLHelper.ToString(InvoicePosNo == null ? (decimal?)null : (decimal?)InvoicePosNo, null) + "</invoiceposno>" + Environment.NewLine;
            s += "    <itemno>" + XMLHelper.ToString(ItemNo == null ? (decimal?)null : (decimal?)ItemNo, null) + "</itemno>" + Environment.NewLine;
            s += "    <description>" + XMLHelper.ToString(Description) + "</description>" + Environment.NewLine;
            s += "    <descriptionshort>" + XMLHelper.ToString(DescriptionShort) + "</descriptionshort>" + Environment.NewLine;
            s += "    <text>" + XMLHelper.ToString(Text) + "</text>" + Environment.NewLine;
            s += "    <productgroup>" + XMLHelper.ToString(ProductGroup == null ? (decimal?)null : (decimal?)ProductGroup, null) + "</productgroup>" + Environment.NewLine;
            s += "    <accountno>" + XMLHelper.ToString(AccountNo == null ? (decimal?)null : (decimal?)AccountNo, null) + "</accountno>" + Environment.NewLine;
            s += "    <productgroupdescription>" + XMLHelper.ToString(ProductGroupDescription) + "</productgroupdescription>" + Environment.NewLine;

            // vatcode and vatamount are written only when present, so readers of this XML must
            // accept both being absent.
            if (this.VatCode != null)
            {
                s += "    " + this.VatCode.ToXML() + Environment.NewLine;
            }

            // vatamount is computed on this read and is not parsed back by the XML constructor.
            if (VatAmount != null)
            {
                s += "    <vatamount>" + XMLHelper.ToString(VatAmount) + "</vatamount>" + Environment.NewLine;
            }


            s += "    <quantity>" + XMLHelper.ToString(Quantity) + "</quantity>" + Environment.NewLine;
            s += "    <salesprice>" + XMLHelper.ToString(SalesPrice) + "</salesprice>" + Environment.NewLine;
            s += (simple ? "" : ("    <purchaseprice>" + XMLHelper.ToString(PurchasePrice) + "</purchaseprice>")) + Environment.NewLine;
            s += "    <discount>" + XMLHelper.ToString(Discount) + "</discount>" + Environment.NewLine;
            s += "    <amount>" + XMLHelper.ToString(Amount) + "</amount>" + Environment.NewLine;
            s += (simple ? "" : ("    <timestampcreated>" + XMLHelper.ToString(TimestampCreated) + "</timestampcreated>")) + Environment.NewLine;
            s += (simple ? "" : ("    <timestampcanceled>" + XMLHelper.ToString(TimestampCancelled) + "</timestampcanceled>")) + Environment.NewLine;
            s += "</invoiceitem>" + Environment.NewLine;

            return s;
        }
    }
}

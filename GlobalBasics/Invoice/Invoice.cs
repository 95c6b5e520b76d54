/*
 * Holds one invoice: header fields, customer address and a single mixed list of item and payment
 * lines, loaded from and written back to a hand-built XML form. Read fills every field from an
 * XPath node and then recomputes Amount and SaleAmount from the item lines, so the amount element
 * in the XML is overridden. ToXML writes the header through ToXMLHeader, then the items and the
 * payments as two separate blocks. The URL id and password are created lazily on first read and
 * cached until Cancel clears them, so serializing an invoice fixes them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.XPath;

namespace GlobalBasics.Invoice
{
    public class Invoice
    {
        /// <summary>
        /// Shared by every Invoice; NextRandom locks on it around each GetBytes call because this
        /// one instance is used by all of them.
        /// </summary>
        private static readonly RandomNumberGenerator rnd = RandomNumberGenerator.Create();
        public int Receipts { get; set; }
        public bool NeedsSignature { get; set; }

        /// <summary>
        /// Holds both InvoiceItem and InvoicePayment lines in one list; PayedAmount, Read and ToXML
        /// tell them apart by their type.
        /// </summary>
        private List<InvoiceBonLine> items = new List<InvoiceBonLine>();

        public Invoice(XPathNavigator xPathNav)
        {
            // Delegates fully to Read, so a loaded invoice gets the same defaults as one that is
            // re-read later.
            this.Read(xPathNav);
        }
        /// <summary>
        /// Creates an empty invoice with no lines; unlike the XPath constructor, Status and
        /// DocumentType stay null until set, because their defaults come only from Read.
        /// </summary>
        public Invoice()
        {
            BonText = null;
            ItemCounter = null;
        }

        public int PosNo { get; set; }
        public long? InvoiceID { get; set; }
        public int? ShopID { get; set; }
        public int? StoreID { get; set; }
        public long? DeviceID { get; set; }
        public int? UserID { get; set; }
        public int? ShiftID { get; set; }
        public int? DocumentNo { get; set; }
        public int Printed { get; set; }

        public string Status { get; set; }

        public DateTime? TimestampCanceled { get; set; }

        public string DocumentType { get; set; }
        public decimal Amount { get; set; }

        public decimal SaleAmount { get; set; }

        public decimal Discount { get; set; }
        public decimal MoneyReceived { get; set; }

        public DateTime? TimestampStart { get; set; }
        public DateTime? TimestampEnd { get; set; }

        public InvoiceBon BonText { get; set; }

        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Street { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string TaxNumber { get; set; }
        public int? ItemCounter { get; set; }
        public bool AddressLinesVisible { get; set; }
        public int AdditionalTextLines { get; set; }

        /// <summary>
        /// Returns a number in [0, maxExclusive) by taking four random bytes as an unsigned 32-bit
        /// value and reducing it modulo maxExclusive; for example, bytes giving 123456789 with
        /// maxExclusive 10000 yield 6789. maxExclusive must be positive, because zero would divide
        /// by zero.
        /// </summary>
        private static int NextRandom(int maxExclusive)
        {
            byte[] buffer = new byte[4];
            lock (rnd)
            {
                rnd.GetBytes(buffer);
            }
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxExclusive);
        }

        private string invoiceUrlPassword = null;
        public string InvoiceUrlPassword
        {
            get
            {
                // An empty value, including the empty string Read stores when invoiceurlpwd is
                // missing, makes a fresh four-digit code; the "0000" format pads small draws, so
                // 42 becomes "0042".
                if (string.IsNullOrEmpty(invoiceUrlPassword))
                {
                    invoiceUrlPassword = NextRandom(10000).ToString("0000");
                }
                return invoiceUrlPassword;
            }
            set
            {
                this.invoiceUrlPassword = value;
            }
        }

        private string invoiceUrlId = null;
        public string InvoiceUrlId
        {
            get
            {
                // Taken from InvoiceID only once and then cached, so a later change to InvoiceID
                // is not reflected until Cancel or the setter clears it. With no InvoiceID the
                // getter returns whatever is stored, which can be null or empty.
                if (string.IsNullOrEmpty(invoiceUrlId) && InvoiceID!=null)
                {
                    invoiceUrlId = InvoiceID.ToString();
                }
                return invoiceUrlId;
            }
            set
            {
                this.invoiceUrlId = value;
            }
        }

        /// <summary>
        /// Sums the Amount of InvoicePayment lines only; item lines are ignored, and an invoice
        /// with no payments gives 0.
        /// </summary>
        public decimal PayedAmount
        {
            get
            {
                return items.OfType<InvoicePayment>().Sum(x => x.Amount);
            }
        }

        //Properties
        public List<InvoiceBonLine> Items
        {
            get { return items; }
            // Replaces the list reference, so the invoice then shares that list with the caller,
            // and a later Read clears the caller's list as well.
            set
            {
                this.items = value;
            }
        }

        /// <summary>
        /// For a positive Amount the invoice is finished once payments reach it, e.g. Amount 50
        /// with payments of 30 and 20. For a zero or negative Amount the payments must be at or
        /// below it, so Amount -20 with a payment of -20 counts as finished, and so does Amount 0
        /// with no payments.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                if (this.Amount > 0) return PayedAmount >= Amount;
                else return PayedAmount <= Amount;
            }
        }

        /// <summary>
        /// Clears amounts, timestamps, document number, URL credentials and lines, but keeps the
        /// IDs, Status, DocumentType, SaleAmount and address fields. The line list is replaced
        /// rather than cleared, so a list obtained earlier through Items keeps its contents.
        /// </summary>
        public void Cancel()
        {
            Amount = 0;
            Discount = 0;
            MoneyReceived = 0;
            TimestampStart = null;
            TimestampEnd = null;
            TimestampCanceled = null;
            DocumentNo = null;
            invoiceUrlId = null;
            invoiceUrlPassword = null;
            items = new List<InvoiceBonLine>();
        }

        public void Read(XPathNavigator xPathNav)
        {
            // Resets first so a reused instance keeps no lines from an earlier read; Clear empties
            // the current list object in place.
            this.BonText = null;
            items.Clear();
            XPathNodeIterator iter = null;

            this.InvoiceID = XMLHelper.getAsLong(xPathNav, "invoiceid", null);
            this.ShopID = XMLHelper.getAsInt(xPathNav, "shopid", null);
            this.StoreID = XMLHelper.getAsInt(xPathNav, "storeid", null);
            this.DeviceID = XMLHelper.getAsLong(xPathNav, "deviceid", null);
            this.UserID = XMLHelper.getAsInt(xPathNav, "userid", null);
            this.ShiftID = XMLHelper.getAsInt(xPathNav, "shiftid", null);
            this.DocumentNo = XMLHelper.getAsInt(xPathNav, "documentno", null);

            // Stored as "" when absent, so the lazy getters still generate a value later.
            this.invoiceUrlId = XMLHelper.getAsString(xPathNav, "invoiceurlid", "");
            this.invoiceUrlPassword = XMLHelper.getAsString(xPathNav, "invoiceurlpwd", "");

            this.NeedsSignature = XMLHelper.getAsBoolean(xPathNav, "needssignature", false) ?? false;
            this.Receipts = XMLHelper.getAsInt(xPathNav, "receipts", 0) ?? 0;

            this.Amount = XMLHelper.getAsDecimal(xPathNav, "amount", 0M) ?? 0;
            this.Discount = XMLHelper.getAsDecimal(xPathNav, "discount", 0M) ?? 0;
            this.PosNo = XMLHelper.getAsInt(xPathNav, "posno", 0) ?? 0;

            this.MoneyReceived = XMLHelper.getAsDecimal(xPathNav, "moneyreceived", 0M) ?? 0;
            this.TimestampStart = XMLHelper.getAsDateTime(xPathNav, "timestampstart", null);
            this.TimestampEnd = XMLHelper.getAsDateTime(xPathNav, "timestampend", null);
            this.TimestampCanceled = XMLHelper.getAsDateTime(xPathNav, "timestampcanceled", null);

            // Defaults apply when the element is absent: the invoice is then treated as INPROCESS
            // and of type INV.
            this.Status = XMLHelper.getAsString(xPathNav, "status", "INPROCESS");
            this.DocumentType = XMLHelper.getAsString(xPathNav, "documenttype", "INV");
            this.Name1 = XMLHelper.getAsString(xPathNav, "name1", string.Empty);
            this.Street = XMLHelper.getAsString(xPathNav, "street", string.Empty);
            this.Name2 = XMLHelper.getAsString(xPathNav, "name2", string.Empty);
            this.ZipCode = XMLHelper.getAsString(xPathNav, "zipcode", string.Empty);
            this.City = XMLHelper.getAsString(xPathNav, "city", string.Empty);
            this.TaxNumber = XMLHelper.getAsString(xPathNav, "taxnumber", string.Empty);
            this.AddressLinesVisible = XMLHelper.getAsBoolean(xPathNav, "addresslinesvisible", false) ?? false;
            this.AdditionalTextLines = XMLHelper.getAsInt(xPathNav, "additionaltextlines", 0) ?? 0;
            this.ItemCounter = XMLHelper.getAsInt(xPathNav, "itemcounter", null);

            /*read the InvoiceItems*/
            iter = xPathNav.Select("items/invoiceitem");
            // Items are added before payments, so the list always holds all items first and then
            // all payments, whatever their order in the XML.
            while (iter.MoveNext())
            {
                items.Add(new InvoiceItem(iter.Current));
            }

            /*read the InvoicePayments*/
            iter = xPathNav.Select("payments/invoicepayment");
            while (iter.MoveNext())
            {
                items.Add(new InvoicePayment(iter.Current));
            }
            // Recomputed from the loaded item lines, overriding the amount element read above;
            // SaleAmount copies the result, so items of 10 and 5.50 give 15.50 for both.
            this.Amount = Items.OfType<InvoiceItem>().Sum(v => v.Amount) ?? 0;
            this.SaleAmount = this.Amount;

        }

        /// <summary>
        /// Writes the header fields as indented elements, wrapped in invoice tags unless invoiceTag
        /// is false, as ToXML passes it. Reading InvoiceUrlId and InvoiceUrlPassword here triggers
        /// their lazy creation, so the output always carries a password. Null nullable numbers
        /// become empty elements, and timestamps use the invariant culture so the output does not
        /// depend on the machine's locale.
        /// </summary>
        public string ToXMLHeader(bool invoiceTag = true)
        {
            string res = "";
            res += invoiceTag ? "<invoice>" + System.Environment.NewLine : "";
            res += "    <invoiceid>" + (InvoiceID.HasValue ? InvoiceID.Value.ToString() : "") + "</invoiceid>" + System.Environment.NewLine;
            res += "    <shopid>" + (ShopID.HasValue ? ShopID.Value.ToString() : "") + "</shopid>" + System.Environment.NewLine;
            res += "    <storeid>" + (StoreID.HasValue ? StoreID.Value.ToString() : "") + "</storeid>" + System.Environment.NewLine;
            res += "    <shiftid>" + (ShiftID.HasValue ? ShiftID.Value.ToString() : "") + "</shiftid>" + System.Environment.NewLine;
            res += "    <deviceid>" + (DeviceID.HasValue ? DeviceID.Value.ToString() : "") + "</deviceid>" + System.Environment.NewLine;
            res += "    <needssignature>" + XMLHelper.ToString(this.NeedsSignature) + "</needssignature>" + System.Environment.NewLine;
            res += "    <receipts>" + XMLHelper.ToString(this.Receipts) + "</receipts>" + System.Environment.NewLine;
            res += "    <posno>" + XMLHelper.ToString(PosNo) + "</posno>" + System.Environment.NewLine;
            res += "    <documenttype>" + XMLHelper.ToString(DocumentType) + "</documenttype>" + System.Environment.NewLine;
            res += "    <userid>" + (UserID.HasValue ? UserID.Value.ToString() : "") + "</userid>" + System.Environment.NewLine;
            res += "    <status>" + Status + "</status>" + System.Environment.NewLine;
            res += "    <documentno>" + (DocumentNo.HasValue ? DocumentNo.Value.ToString() : "") + "</documentno>" + System.Environment.NewLine;
            res += "    <invoiceurlid>" + XMLHelper.ToString(this.InvoiceUrlId) + "</invoiceurlid>" + System.Environment.NewLine;
            res += "    <invoiceurlpwd>" + XMLHelper.ToString(this.InvoiceUrlPassword) + "</invoiceurlpwd>" + System.Environment.NewLine;
            res += "    <amount>" + XMLHelper.ToString(Amount) + "</amount>" + System.Environment.NewLine;
            res += "    <discount>" + XMLHelper.ToString(Discount) + "</discount>" + System.Environment.NewLine;
            res += "    <moneyreceived>" + XMLHelper.ToString(MoneyReceived) + "</moneyreceived>" + System.Environment.NewLine;
            // Cast to decimal? so the nullable ItemCounter goes through the decimal? overload of
            // XMLHelper.ToString.
            res += "    <itemcounter>" + XMLHelper.ToString((decimal?)ItemCounter) + "</itemcounter>" + System.Environment.NewLine;
            res += "    <timestampstart>" + (TimestampStart.HasValue ? TimestampStart.Value.ToString(CultureInfo.InvariantCulture) : "") + "</timestampstart>" + System.Environment.NewLine;
            res += "    <timestampend>" + (TimestampEnd.HasValue ? TimestampEnd.Value.ToString(CultureInfo.InvariantCulture) : "") + "</timestampend>" + System.Environment.NewLine;
            res += "    <timestampcanceled>" + (TimestampCanceled.HasValue ? TimestampCanceled.Value.ToString(CultureInfo.InvariantCulture) : "") + "</timestampcanceled>" + System.Environment.NewLine;
            res += "    <name1>" + XMLHelper.ToString(Name1) + "</name1>" + System.Environment.NewLine;
            res += "    <name2>" + XMLHelper.ToString(Name2) + "</name2>" + System.Environment.NewLine;
            res += "    <street>" + XMLHelper.ToString(Street) + "</street>" + System.Environment.NewLine;
            res += "    <zipcode>" + XMLHelper.ToString(ZipCode) + "</zipcode>" + System.Environment.NewLine;
            res += "    <city>" + XMLHelper.ToString(City) + "</city>" + System.Environment.NewLine;
            res += "    <taxnumber>" + XMLHelper.ToString(TaxNumber) + "</taxnumber>" + System.Environment.NewLine;
            res += "    <addresslinesvisible>" + XMLHelper.ToString(this.AddressLinesVisible) + "</addresslinesvisible>" + System.Environment.NewLine;
            res += "    <additionaltextlines>" + XMLHelper.ToString(AdditionalTextLines) + "</additionaltextlines>" + System.Environment.NewLine;
            res += invoiceTag ? "</invoice>" + System.Environment.NewLine : "";
            return res;
        }

        /// <summary>
        /// Builds the full invoice XML: the header without its own wrapper, then the items, then
        /// the payments. The exact type check leaves out any line whose runtime type is a subclass
        /// of InvoiceItem or InvoicePayment, and lines of other types appear in neither block.
        /// </summary>
        public string ToXML(bool simple = false)
        {
            string res = "";
            res += "<invoice>" + System.Environment.NewLine;

            res += ToXMLHeader(false);

            /*write the InvoiceItems*/
            res += "    <items>" + System.Environment.NewLine;
            for (int i = 0; i < items.Count(); i++)
            {
                if (items[i].GetType() == typeof(InvoiceItem))
                {
                    res += ((InvoiceItem)items[i]).ToXML();
                }
            }
            res += "    </items>" + System.Environment.NewLine;

            /*write the InvoicePayments*/
            res += "    <payments>" + System.Environment.NewLine;
            for (int i = 0; i < items.Count(); i++)
            {
                if (items[i].GetType() == typeof(InvoicePayment))
                {
                    res += ((InvoicePayment)items[i]).ToXML();
                }
            }
            res += "    </payments>" + System.Environment.NewLine;

            res += "</invoice>" + System.Environment.NewLine;
            return res;
        }
    }
}

/*
 * Represents one payment on an invoice together with its receipt lines. It can be loaded from an
 * XPathNavigator or written out as an invoicepayment XML string. The XML constructor reads the
 * scalar fields, then builds each receipt line through ReceiptLineFactory and keeps only non-null
 * results. ToXML writes the same scalar elements back and lets each receipt line serialize itself.
 * Tender joins tender type and code into one string.
 */
using GlobalBasics.Invoice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace GlobalBasics.Invoice
{
    public class InvoicePayment : InvoiceBonLine
    {
        /// <summary>
        /// Starts as an empty list so a payment built with either constructor can take lines at
        /// once. ToXML iterates it, so it must not be replaced with null through ReceiptLines.
        /// </summary>
        private List<AbstractReceiptLine> receiptLines = new List<AbstractReceiptLine>();

        /// <summary>
        /// Standaardconstructor
        /// </summary>
        public InvoicePayment() 
        {
            
        }

        /// <summary>
        /// Een lijst met de receiptlines gekoppeld aan deze betaling.
        /// </summary>
        public List<AbstractReceiptLine> ReceiptLines
        {
            get
            {
                return receiptLines;
            }
            set
            {
                receiptLines = value;
            }
        }

        /// <summary>
        /// Initieerd het object met de waarden uit de XPathNavigator
        /// </summary>
        public InvoicePayment(XPathNavigator xPath)
        {
            // Non-nullable fields are read with a default of 0 and unwrapped with .Value. The
            // timestamp and string fields keep null as their default.
            InvoicePaymentId = XMLHelper.getAsInt(xPath, "invoicepaymentid", 0).Value;
            InvoiceId = XMLHelper.getAsInt(xPath, "invoiceid", 0).Value;
            InvoicePosNo = XMLHelper.getAsInt(xPath, "invoiceposno", 0).Value;
            TenderType = XMLHelper.getAsString(xPath, "tendertype", null);
            TenderCode = XMLHelper.getAsString(xPath, "tendercode", null);
            Amount = XMLHelper.getAsDecimal(xPath, "amount", 0).Value;
            TipAmount = XMLHelper.getAsDecimal(xPath, "tipamount", 0).Value;
            // The element name additonalpaymentinformation is spelled the same way in ToXML, so
            // reading and writing stay in step.
            AdditionalPaymentInformation = XMLHelper.getAsString(xPath, "additonalpaymentinformation", null);
            TimestampCreated = XMLHelper.getAsDateTime(xPath, "timestampcreated", null);
            Text = XMLHelper.getAsString(xPath, "text", null);
            TenderDescription = XMLHelper.getAsString(xPath, "tenderdescription", null);

            // XPath names are case-sensitive, so only receiptLine children with exactly this
            // casing under receiptlines are picked up.
            XPathNodeIterator receiptLineIterator = xPath.Select("receiptlines/receiptLine");
            while (receiptLineIterator.MoveNext())
            {
                AbstractReceiptLine newReceiptLine = ReceiptLineFactory.ReceiptLine(receiptLineIterator.Current);
                // The factory can return null, and such nodes are dropped, so this constructor
                // adds no null entries to the list.
                if (newReceiptLine != null)
                {
                    receiptLines.Add(newReceiptLine);
                }
            }
        }

        public string Text { get; set; }
        public int InvoicePaymentId { get; set; }
        public int InvoiceId { get; set; }
        public int InvoicePosNo { get; set; }
        public string TenderType { get; set; }
        public string TenderCode { get; set; }
        public string TenderDescription { get; set; }
        public decimal Amount { get; set; }
        public decimal TipAmount { get; set; }
        public string AdditionalPaymentInformation { get; set; }
        public DateTime? TimestampCreated { get; set; }
        public string Tender        
        {
            get
            {
                // Plain string concatenation, so a null part counts as empty. Type A and code 1
                // give A1, and with both null the result is an empty string.
                return TenderType+TenderCode;
            }
        }
        
        /// <summary>
        /// Genereert een XML-string op basis van de eigenschappen van dit object.
        /// </summary>
        public string ToXML()
        {
            string xml = "";
            xml += "<invoicepayment>" + Environment.NewLine;
            xml += "    <invoicepaymentid>" + XMLHelper.ToString(InvoicePaymentId) + "</invoicepaymentid>" + Environment.NewLine;
            xml += "    <invoiceid>" + XMLHelper.ToString(InvoiceId) + "</invoiceid>" + Environment.NewLine;
            xml += "    <invoiceposno>" + XMLHelper.ToString(InvoicePosNo) + "</invoiceposno>" + Environment.NewLine;
            xml += "    <tendertype>" + XMLHelper.ToString(TenderType) + "</tendertype>" + Environment.NewLine;
            xml += "    <tendercode>" + XMLHelper.ToString(TenderCode) + "</tendercode>" + Environment.NewLine;
            xml += "    <amount>" + XMLHelper.ToString(Amount) + "</amount>" + Environment.NewLine;            
            xml += "    <tipamount>" + XMLHelper.ToString(TipAmount) + "</tipamount>" + Environment.NewLine;            
            xml += "    <text>" + XMLHelper.ToString(Text) + "</text>" + Environment.NewLine;
            xml += "    <tenderdescription>" + XMLHelper.ToString(TenderDescription) + "</tenderdescription>" + Environment.NewLine;
            // amountreceived carries the same Amount value as the amount element.
            xml += "    <amountreceived>" + XMLHelper.ToString(Amount) + "</amountreceived>" + Environment.NewLine;
            xml += "    <additonalpaymentinformation>" + XMLHelper.ToString(AdditionalPaymentInformation) + "</additonalpaymentinformation>" + Environment.NewLine;
            xml += "    <timestampcreated>" + XMLHelper.ToString(TimestampCreated) + "</timestampcreated>" + Environment.NewLine;
            // The receiptlines open and close tags get no newline, and each line's ConvertToXml
            // output is indented by eight spaces. An empty list yields the two tags with nothing
            // between them.
            xml += "    <receiptlines>";
            foreach (AbstractReceiptLine receiptLine in receiptLines)
            {
                xml += "        " + receiptLine.ConvertToXml();
            }
            xml += "    </receiptlines>";
            xml += "</invoicepayment>" + Environment.NewLine;

            return xml;
        }
    }
}

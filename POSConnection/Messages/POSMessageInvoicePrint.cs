/*
 * Prints an invoice carried in the message: the invoice element's OuterXml becomes the PInvoice
 * layout, the optional pagedata element supplies its data, and the result goes to the named
 * printer.
 */
using System.Xml.XPath;
using Print;

namespace POSMessages
{
    /// <summary>
    /// Rechnung drucken: /message/data/invoice ist das Layout, /message/data/pagedata seine Daten
    /// </summary>
    public class POSMessageInvoicePrint : POSMessage
    {
        public POSMessageInvoicePrint(string XML)
            : base(XML)
        {
        }

        public void Print(string printerName)
        {
            PInvoice invoice = new PInvoice(xPathNav.SelectSingleNode("/message/data/invoice").OuterXml);
            XPathNavigator pageData = xPathNav.SelectSingleNode("/message/data/pagedata");
            // Without pagedata the invoice is printed with no data set.
            if (pageData != null)
            {
                invoice.Set(new PageData(pageData));
            }
            invoice.Print(printerName);
        }
    }
}

/*
 * Base type of the lines in Invoice.Items; its own ToXML writes nothing.
 */
using System.Xml.XPath;
using System.Data.SqlClient;

namespace GlobalBasics.Invoice
{
    public class InvoiceBonLine
    {
        private XPathNavigator xPathNavigator = null;

        public string ToXML()
        {
            string res = "";
            return res;
        }
    }
}

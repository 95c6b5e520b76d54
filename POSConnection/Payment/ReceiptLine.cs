/*
 * Holds one receipt line's text and converts it to and from a small XML fragment. ConvertToXml
 * writes a receiptLine element with the text inside a CDATA section in Content, and Read parses
 * that same shape back. ReceiptLines relies on both methods to serialise whole lists.
 */
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace POSConnection.Payment
{
    public class ReceiptLine
    {
        public string Content { get; protected set; }

        public ReceiptLine() { }

        public ReceiptLine(string line) {
            Content = line;
        }

        /// <summary>
        /// Replaces Content with the text of the root element's Content child. The root element's
        /// name is not checked, and if no Content child exists, the old Content is kept. LoadXml
        /// throws XmlException on malformed input.
        /// </summary>
        public void Read(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the input are not
            // fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            XPathNavigator nav = xmlDoc.CreateNavigator();
            if (nav.MoveToFirstChild())
            {
                XPathNavigator node = nav.SelectSingleNode("Content");
                if (node != null)
                {
                    Content = node.Value;
                }
            }
        }
        
        public string ConvertToXml()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Fragment conformance writes no XML declaration, so ReceiptLines can embed this
            // output inside its own element.
            var xmlSettings = new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8, ConformanceLevel = ConformanceLevel.Fragment };
            using (XmlWriter xmlWriter = XmlTextWriter.Create(stringBuilder, xmlSettings))
            {
                xmlWriter.WriteStartElement("receiptLine");
                    xmlWriter.WriteStartElement("Content");
                    xmlWriter.WriteCData(Content);
                    xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }
    }
}

/*
 * Serialises a list of ReceiptLine objects as a receiptLines element and reads one back. Each
 * item's own ConvertToXml and Read handle the inner receiptLine fragments.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace POSConnection.Payment
{
    public class ReceiptLines : List<ReceiptLine>
    {
        public string ConvertToXml()
        {
            var stringBuilder = new StringBuilder();
            var xmlSettings = new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8, ConformanceLevel = ConformanceLevel.Fragment };
            using (XmlWriter xmlWriter = XmlTextWriter.Create(stringBuilder, xmlSettings))
            {
                xmlWriter.WriteStartElement("receiptLines");
                // WriteRaw inserts each line's fragment unchanged, keeping the CDATA sections
                // written by ReceiptLine.ConvertToXml.
                ForEach(v => xmlWriter.WriteRaw(v.ConvertToXml()));
                xmlWriter.WriteEndElement();
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Selects the receiptLine children of the root element and re-parses each one's OuterXml
        /// with ReceiptLine.Read. Items are appended to the existing contents, so reading twice
        /// into the same list duplicates them.
        /// </summary>
        public void Read(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            XPathNavigator nav = xmlDoc.CreateNavigator();
            if (nav.MoveToFirstChild())
            {
                XPathNodeIterator nodes = nav.Select("receiptLine");
                while (nodes.MoveNext())
                {
                    var receiptLine = new ReceiptLine();
                    receiptLine.Read(nodes.Current.OuterXml);
                    Add(receiptLine);
                }
            }
        }
    }
}

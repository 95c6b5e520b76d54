/*
 * Maps a linetype value to a new receipt line: image, text and barcode are known, and anything
 * else gives null. The node overload then has the line parse the node's full XML.
 */
using System.Xml.XPath;

namespace GlobalBasics.Invoice
{
    public class ReceiptLineFactory
    {
        public static AbstractReceiptLine ReceiptLine(XPathNavigator node)
        {
            // A missing attribute yields an empty string, which matches no case, so the result is
            // null.
            string lineType = node.GetAttribute("linetype", string.Empty);
            AbstractReceiptLine line = ReceiptLine(lineType);
            if (line != null)
            {
                line.Read(node.OuterXml);
            }
            return line;
        }

        public static AbstractReceiptLine ReceiptLine(string lineType)
        {
            switch (lineType)
            {
                case "image": return new ImageReceiptLine();
                case "text": return new TextReceiptLine();
                case "barcode": return new BarcodeReceiptLine();
            }
            return null;
        }

        public ReceiptLineFactory()
        {
        }
    }
}

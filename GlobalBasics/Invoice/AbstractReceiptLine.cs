/*
 * Base for receipt lines that serialise to and from a receiptLine XML element. ConvertToXml writes
 * the element, the linetype attribute and formatname through WriteHeader, then calls the WriteData
 * hook. Read parses a string, moves to its root element, reads formatname through ReadHeader, then
 * calls the ReadData hook, so subclasses only override the two data hooks.
 */
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Text;

namespace GlobalBasics.Invoice
{
    public abstract class AbstractReceiptLine
    {
		#region conversion

        public AbstractReceiptLine()
            : this(string.Empty)
        {
			
        }

        /// <summary>
        /// Reads from whatever the root element is and does not check its name or its linetype
        /// attribute.
        /// </summary>
        public virtual void Read(string xml)
        {
            // Parses XML
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);

            XPathNavigator xPathNavigator = xmlDocument.CreateNavigator();

            if (xPathNavigator.MoveToFirstChild())
            {
                ReadHeader(xPathNavigator);
            }
        }

        protected virtual void ReadData(XPathNavigator xPathNavigator)
        {

        }

        /// <summary>
        /// Value written as the linetype attribute; each concrete line returns a fixed string.
        /// </summary>
        public abstract string lineType { get; }

        /// <summary>
        /// Initialises a new instance of the <see cref="AbstractReceiptLine"/> class.
        /// </summary>
        /// <param name="lineName">Name of receipt line.</param>
        public AbstractReceiptLine(string lineName)
        {
            LineName = lineName;
        }

        protected virtual void WriteHeader(XmlWriter xmlWriter)
        {
            // The attribute must be written before any child element, because XmlWriter refuses
            // attributes once content has started.
            xmlWriter.WriteAttributeString("linetype", lineType);
            xmlWriter.WriteElementString("formatname", LineName);
        }

        protected virtual void ReadHeader(XPathNavigator xPathNavigator)
        {
            // An absent formatname sets LineName to null.
            LineName = XMLHelper.getAsString(xPathNavigator, "formatname", null);
            ReadData(xPathNavigator);
        }

        protected virtual void WriteData(XmlWriter xmlWriter)
        {
        }

        public virtual string ConvertToXml()
        {
            StringBuilder stringBuilder = new StringBuilder();
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
            {
                Indent = true,
                Encoding = Encoding.UTF8,
                ConformanceLevel = ConformanceLevel.Fragment
            };

            // Fragment conformance lets the writer emit this single element without a
            // document-level declaration.
            using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, xmlWriterSettings))
            {
                xmlWriter.WriteStartElement("receiptLine");
                WriteHeader(xmlWriter);
                WriteData(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }
		#endregion conversion
        /// <summary>
        /// Identifying name for receipt line, often used as format name.
        /// </summary>
        public string LineName { get; set; }
    }

    /// <summary>
    /// Line with no extra data; it serialises only the header.
    /// </summary>
    public class BarcodeReceiptLine : AbstractReceiptLine
    {
        public override string lineType
        {
            get { return "barcode"; }
        }
        public BarcodeReceiptLine()
            : base()
        {
        }
    }
}

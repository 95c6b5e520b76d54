/*
 * A text line on a receipt: a format string applied to a collection of content values, with size,
 * bold and alignment. ReadData and WriteData move it to and from XML, and FromConfig takes
 * alignment and bold from attributes of a configuration node.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace GlobalBasics.Invoice
{
    public class TextReceiptLine : AbstractReceiptLine
    {

        public string Format { get; set; }
        /// <summary>
        /// Fills Format with the content values; an empty Format, or one that does not fit them
        /// such as "{1}" with a single value, gives an empty string instead of throwing.
        /// </summary>
        public string FormattedValue
        {
            get
            {
                if (string.IsNullOrEmpty(Format)) return string.Empty;
                try
                {
                    return string.Format(Format, Content.ToArray());
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public int Size { get; set; }
        public bool Bold { get; set; }
        public Alignment Alignment { get; set; }
        protected ContentCollection content = new ContentCollection();

        public ContentCollection Content
        {
            get { return content; }
            set
            {
                content = value;
            }
        }

        public TextReceiptLine() : base() { }

        public TextReceiptLine AddContent(Object line)
        {
            content.Add(line);
            return this;
        }

        /// <summary>
        /// Replaces the collection rather than clearing it, so a collection taken earlier from
        /// Content keeps its values.
        /// </summary>
        public TextReceiptLine SetContent(string line)
        {
            Content = new ContentCollection();
            Content.Add(line);
            return this;
        }

        protected override void ReadData(XPathNavigator xPathNavigator)
        {
            this.Content.Read(xPathNavigator.OuterXml);

            this.Format = XMLHelper.getAsString(xPathNavigator, "format", null);
            // Absent elements fall back to size 1, not bold, and alignment value 0.
            this.Size = XMLHelper.getAsInt(xPathNavigator, "size", null) ?? 1;
            this.Bold = XMLHelper.getAsBoolean(xPathNavigator, "bold", null) ?? false;
            this.Alignment = (Alignment)(XMLHelper.getAsInt(xPathNavigator, "alignment", null) ?? 0);

            var formattedvalue = XMLHelper.getAsString(xPathNavigator, "formattedvalue", null);
            // Only when a formatted value exists but no format does that value become the sole
            // content with format "{0}", so FormattedValue returns the text unchanged.
            if ((!string.IsNullOrEmpty(formattedvalue)) && string.IsNullOrEmpty(Format))
            {
                this.SetContent(formattedvalue);

                if (string.IsNullOrEmpty(formattedvalue))
                    Format = string.Empty;
                else
                    Format = "{0}";
            }
        }

        protected override void WriteData(XmlWriter xmlWriter)
        {
            this.Content.ConvertToXml(xmlWriter);

            xmlWriter.WriteElementString("format", this.Format);
            xmlWriter.WriteElementString("size", XMLHelper.ToString(this.Size));
            xmlWriter.WriteElementString("bold", XMLHelper.ToString(this.Bold));
            xmlWriter.WriteElementString("alignment", XMLHelper.ToString((int)this.Alignment));

            // Written as CDATA from the current Format and Content, so it reflects their values at
            // write time.
            xmlWriter.WriteStartElement("formattedvalue");
            xmlWriter.WriteCData(this.FormattedValue);
            xmlWriter.WriteEndElement();
        }

        public TextReceiptLine(string format, string text)
        {
            this.Format = format;
            this.Content = new ContentCollection();
            Content.Add(text);
        }

        public void FromConfig(XPathNavigator xPathNavigator)
        {
            /**
             * alignment (left, right, center)
             */
            string alignment = xPathNavigator.GetAttribute("alignment", string.Empty);
            // Unknown or missing alignment values leave Alignment unchanged.
            switch (alignment)
            {
                case "center":
                    this.Alignment = Alignment.CENTER;
                    break;
                case "left":
                    this.Alignment = Alignment.LEFT;
                    break;
                case "right":
                    this.Alignment = Alignment.RIGHT;
                    break;
            }

            /**
             * bold (true, false)
             */
            string bold = xPathNavigator.GetAttribute("bold", string.Empty);

            // Compares with "True" ignoring case, so "true" and "TRUE" set bold; anything else,
            // including a missing attribute, clears it.
            if (bold.Equals(true.ToString(), StringComparison.OrdinalIgnoreCase))
                this.Bold = true;
            else
                this.Bold = false;

        }

        /// <summary>
        /// Content stays the empty collection created with the field.
        /// </summary>
        public TextReceiptLine(string format)
        {
            this.Format = format;
        }

        /// <summary>
        /// Matches the "text" key that ReceiptLineFactory uses to create this type.
        /// </summary>
        public override string lineType
        {
            get { return "text"; }
        }
    }
}

/*
 * Receipt line carrying an image as a base64 string plus an alignment value. The Image property
 * converts between that string and a System.Drawing image, and the data hooks write and read the
 * string and alignment as child elements.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace GlobalBasics.Invoice
{
    public class ImageReceiptLine : AbstractReceiptLine
    {
        public string Base64EncodedImage { get; set; }

        public override string lineType
        {
            get { return "image"; }
        }

        public Alignment Alignment { get; set; }

        /// <summary>
        /// Decodes the stored string on every get, so each call returns a new Image object. Returns
        /// null when no data is stored.
        /// </summary>
        public Image Image
        {
            get
            {
                if (string.IsNullOrEmpty(this.Base64EncodedImage)) return null;
                byte[] data = Convert.FromBase64String(this.Base64EncodedImage);
                // the stream stays open as long as the image needs it
                return Image.FromStream(new MemoryStream(data));
            }

            set
            {
                if (value != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // No check to which type the Converter would turn. Forced to PNG.
                        value.Save(ms, ImageFormat.Png);
                        // The setter always stores PNG bytes, whatever format the source image
                        // had; null stores an empty string.
                        byte[] data = ms.ToArray();
                        this.Base64EncodedImage = Convert.ToBase64String(data);
                    }
                }
                else
                {
                    this.Base64EncodedImage = String.Empty;
                }
            }
        }

		#region conversion

        protected override void ReadData(XPathNavigator xPathNavigator)
        {
            Base64EncodedImage = XMLHelper.getAsString(xPathNavigator, "imageAsBase64", null);
            // A missing alignment element is read as 0.
            Alignment = (Alignment)(XMLHelper.getAsInt(xPathNavigator, "alignment", null) ?? 0);
        }
        public ImageReceiptLine() : base()
        {
        }

        protected override void WriteData(XmlWriter xmlWriter) 
        {
            xmlWriter.WriteElementString("imageAsBase64", this.Base64EncodedImage);
            xmlWriter.WriteElementString("alignment", XMLHelper.ToString((int)this.Alignment));
        }
		#endregion conversion
    }
}

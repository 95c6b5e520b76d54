/*
 * Reads one image element's position, size, content and alignment from XML, then draws it on a
 * System.Drawing surface or a PdfSharp surface, or writes it back out as XML. The content comes
 * from one of two places. A Data string that starts with "[I|$" names a variable whose Image is
 * held in the invoice's PageData; any other non-empty Data is decoded as Base64. Sizes and
 * positions are millimetres, converted through the first page of the owning invoice, so that
 * page's PageBounds must be set before either Print runs. Horizontal alignment shifts the image
 * within the width the caller passes in.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml.XPath;
using GlobalBasics;
using System.Diagnostics;
using PdfSharp.Drawing;

namespace Print
{
    public class PImage
    {
        public decimal Top { get; private set; }
        public decimal Left { get; private set; }
        public decimal Height { get; private set; }
        public decimal Width { get; private set; }
        public string Data { get; private set; }
        public string Type { get; private set; }
        public Alignment Alignment { get; private set; }
        public PBlock Parent { get; private set; }
        public PInvoice Invoice { get; private set; }

        /// <summary>
        /// Geometry is zeroed and the parent and invoice are stored before the null check, so an
        /// image built from a missing node keeps zero size while Data, Type and Alignment stay
        /// unset.
        /// </summary>
        public PImage(XPathNavigator xPath, PBlock parent, PInvoice invoice)
        {
            Top = 0;
            Left = 0;
            Height = 0;
            Width = 0;            

            Parent = parent;
            Invoice = invoice;

            // Found no image so exit
            if (xPath == null) return;

            // Each read passes the zero set above as its fallback and unwraps the nullable result.
            Top = XMLHelper.getAsDecimal(xPath, "top", Top).Value;
            Left = XMLHelper.getAsDecimal(xPath, "left", Left).Value;
            Height = XMLHelper.getAsDecimal(xPath, "height", Height).Value;
            Width = XMLHelper.getAsDecimal(xPath, "width", Width).Value;
            Data = XMLHelper.getAsString(xPath, "data", "");            
            Alignment = new Alignment(xPath.SelectSingleNode("alignment"));
            // "." selects the image node itself, so Type comes from its own type attribute rather
            // than a child element; GetAttribute yields an empty string when the attribute is
            // absent.
            Type = xPath.SelectSingleNode(".").GetAttribute("type", "");
        }

        /// <summary>
        /// Resolves the image, computes the alignment shift, then draws into a rectangle whose
        /// origin is the converted Left and Top plus the caller's offsets.
        /// </summary>
        public void Print(Graphics dc, int offsetX, int offsetY, int width, int height)
        {
            int offsetPosition = 0;
            Image image = null;
            decimal imageWidth = Width;

            //Added if Statement, so printed content has same size as PDF - because of the 0,8 Factor in PdfExport
            if((int)Math.Floor(Invoice.Page[0].PageBounds.Width) <= this.Invoice.Page[0].MillimeterToPixelX(Width))
            {
                // The test uses the unscaled Width, and only the drawn width shrinks. Example:
                // bounds width 595.3 floors to 595; a Width converting to 595 or more, such as 210
                // mm, becomes 168 mm, while Height stays as read.
                imageWidth = Width * 4 / 5;
            }

            // Removing "[I|" and every "]" turns "[I|$logo]" into "$logo", the '$'-prefixed key
            // form PageData stores. A missing variable gives null, so nothing is drawn; a stored
            // non-Image value makes the cast throw.
            if (Data.IndexOf("[I|$") == 0) image = (Image)Invoice.Data.Get(Data.Replace("[I|", "").Replace("]", ""));
            else
                if (!string.IsNullOrEmpty(Data))
                    image = Base64ToImage(Data);

            if (image == null) return; // Don't print empty image

            // "left" and any unlisted value leave the shift at zero. For center, each half is an
            // integer division: width 501 and image 201 give 250 - 100 = 150. For right, width 500
            // and image 200 give 300.
            switch (Alignment.Horizontal)
            {
                case "left":
                    // Nothing to do
                    break;
                case "center":
                case "middle":
                    offsetPosition = width / 2 - Invoice.Page[0].MillimeterToPixelX(imageWidth) / 2; // Veränderte Position des Bildes
                    break;
                case "right":
                    offsetPosition = width - this.Invoice.Page[0].MillimeterToPixelX(imageWidth); // Veränderte Position des Bildes
                    break;
            }

            Debug.WriteLine("Millimetertopixel: " + Invoice.Page[0].MillimeterToPixelX(imageWidth).ToString());
            Debug.WriteLine("PageBounds.Width: " + Invoice.Page[0].PageBounds.Width.ToString());
            Debug.WriteLine("PageBounds.X: " + Invoice.Page[0].PageBounds.X.ToString());
            // The width comes from the possibly scaled imageWidth, but the height comes from the
            // unscaled Height.
            dc.DrawImage(image, new Rectangle(Invoice.Page[0].MillimeterToPixelX(Left) + offsetX + offsetPosition, Invoice.Page[0].MillimeterToPixelY(Top) + offsetY, Invoice.Page[0].MillimeterToPixelX(imageWidth), Invoice.Page[0].MillimeterToPixelY(Height)));
            if (Data.IndexOf("[I|$") != 0) image.Dispose(); // decoded here; the data's own images belong to the data
        }

        /// <summary>
        /// Uses the same lookup and alignment as the Graphics overload, but always uses the
        /// unscaled Width and no 4/5 factor.
        /// </summary>
        public void Print(XGraphics xdc, int offsetX, int offsetY, int width, int height)
        {
            int offsetPosition = 0;
            Image image = null;

            if (Data.IndexOf("[I|$") == 0) image = (Image)Invoice.Data.Get(Data.Replace("[I|", "").Replace("]", ""));
            else
                if (!string.IsNullOrEmpty(Data))
                    image = Base64ToImage(Data);

            if (image == null) return; // Don't print empty image

            switch (Alignment.Horizontal)
            {
                case "left":
                    // Nothing to do
                    break;
                case "center":
                case "middle":
                    offsetPosition = width / 2 - Invoice.Page[0].MillimeterToPixelX(Width) / 2; // Veränderte Position des Bildes
                    break;
                case "right":
                    offsetPosition = width - this.Invoice.Page[0].MillimeterToPixelX(Width); // Veränderte Position des Bildes
                    break;
            }

            // The Image is encoded as PNG Base64 by XMLHelper, decoded back to bytes and loaded as
            // an XImage, which the using block disposes after the one draw.
            using (XImage ximage = XImage.FromStream(new MemoryStream(Convert.FromBase64String(XMLHelper.ToString(image, System.Drawing.Imaging.ImageFormat.Png)))))
                xdc.DrawImage(ximage, new XRect(Invoice.Page[0].MillimeterToPixelX(Left) + offsetX + offsetPosition, Invoice.Page[0].MillimeterToPixelY(Top) + offsetY, Invoice.Page[0].MillimeterToPixelX(Width), Invoice.Page[0].MillimeterToPixelY(Height)));
            if (Data.IndexOf("[I|$") != 0) image.Dispose(); // decoded here; the data's own images belong to the data
        }

        /// <summary>
        /// When the stripped Data names an image in the page data, that image is serialised in
        /// place of the placeholder, so the output carries the content itself; otherwise Data is
        /// written as it stands.
        /// </summary>
        public string ToXML()
        {
            Image image = (Image)Invoice.Data.Get(Data.Replace("[I|", "").Replace("]", ""));
            string xml = "<image type='" + Type + "'>" + Environment.NewLine;
            xml += "    <top>" + XMLHelper.ToString(Top) + "</top>" + Environment.NewLine;
            xml += "    <left>" + XMLHelper.ToString(Left) + "</left>" + Environment.NewLine;
            xml += "    <height>" + XMLHelper.ToString(Height) + "</height>" + Environment.NewLine;
            xml += "    <width>" + XMLHelper.ToString(Width) + "</width>" + Environment.NewLine;
            xml += "    <data>" + (image != null ? XMLHelper.ToString(image) : Data) + "</data>" + Environment.NewLine;
            xml += Alignment.ToXML() + Environment.NewLine;
            xml += "</image>" + Environment.NewLine;
            return xml;
        }

        private Image Base64ToImage(string base64String)
        {
            // Convert Base64 String to byte[]
            byte[] imageBytes = Convert.FromBase64String(base64String);
            // Convert byte[] to Image (the stream stays open as long as the image needs it)
            MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);
            // Passing true asks GDI+ to apply any colour management data embedded in the image.
            Image image = Image.FromStream(ms, true);
            return image;
        }
    }
}

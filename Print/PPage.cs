/*
 * Holds one page: its orientation, its page-or-bon type, its font and its root block, plus
 * PageBounds in device units, which the invoice sets before drawing. Millimetre conversions scale
 * by PageBounds divided by the root block's size. Print and ToPDF reset the invoice's positionY
 * and draw the root block. ToXML repeats the root block's serialisation, one page element per
 * pass, until the page data reports every list line printed.
 */
using System;
using System.Drawing;
using System.Xml.XPath;
using GlobalBasics;
using PdfSharp.Drawing;

namespace Print
{
    public class PPage
    {
        public string Orientation { get; private set; }
        public enum PageTypeSelection { Bon = 1, Page = 2 };
        public PageTypeSelection PageType { get; private set; }
        private PInvoice invoice { get; set; }
        public PFont Font { get; private set; }
        public int PageNo { get; private set; }
                
        public PBlock root = null;
        public RectangleF PageBounds = new RectangleF();

        public PPage(XPathNavigator xPath, PInvoice invoice)
        {
            // Found no page so exit
            if (xPath == null) return;
            
            this.invoice = invoice;

            Orientation = XMLHelper.getAsString(xPath, "orientation", "portrait");
            // Any type other than "page", in any letter case, becomes Bon.
            PageType = (XMLHelper.getAsString(xPath, "type", "page").ToLower() == "page") ? PageTypeSelection.Page : PageTypeSelection.Bon;
            Font = new PFont(xPath.SelectSingleNode("font"));
            root = new PBlock(xPath.SelectSingleNode("block"),null,invoice);
        }

        /// <summary>
        /// Needs root.Width set and non-zero. Example: bounds 595 and root width 210 turn 100 mm
        /// into floor(283.33) = 283.
        /// </summary>
        public int MillimeterToPixelX(decimal millimeter)
        {
            decimal invoicePageWidth = root.Width.Value;
            decimal printPageWidth = (decimal)PageBounds.Width;
            decimal ratio = printPageWidth / invoicePageWidth;
            decimal pixel = millimeter * ratio;
            return (int)Math.Floor(pixel);
        }

        public int MillimeterToPixelY(decimal millimeter)
        {
            // Without a root height, 100 is used, so bounds of 842 give 8.42 units per millimetre.
            decimal invoicePageHeight = (root.Height.HasValue) ? root.Height.Value : 100;
            decimal printPageHeight = (decimal)PageBounds.Height;
            decimal ratio = printPageHeight / invoicePageHeight;
            decimal pixel = millimeter * ratio;
            return (int)Math.Floor(pixel);
        }

        public void Print(Graphics dc)
        {
            //Root ist Hauptdaten
            this.invoice.positionY = 0;
            root.Print(dc, null);

            // For a bon, "--" in a 1-pixel Arial is drawn 30 units below whatever positionY holds
            // after root.Print.
            if(PageType == PageTypeSelection.Bon)
            {
                using (var font = new Font("Arial", 1, FontStyle.Regular, GraphicsUnit.Pixel))
                    dc.DrawString("--", font, Brushes.Black, new Point(1,this.MillimeterToPixelY(invoice.positionY) + 30));
            }
        }

        public void ToPDF(XGraphics xdc)
        {
            this.invoice.positionY = 0;
            root.Print(xdc, null);
        }

        /// <summary>
        /// The do-while writes at least one page element. With no list variables, AllPrinted is
        /// true, so exactly one is written; each pass resets positionY and advances PageNo from 1.
        /// </summary>
        public string ToXML()
        {
            string xml = "";
            PageNo = 1;

            do
            {
                invoice.positionY = 0;
                
                xml += "<page>" + Environment.NewLine;
                xml += "    <orientation>" + XMLHelper.ToString(Orientation) + "</orientation>" + Environment.NewLine;
                xml += "    <type>" + ((this.PageType == PageTypeSelection.Bon) ? "bon" : "page") + "</type>" + Environment.NewLine;

                xml += root.ToXML();
                xml += "</page>" + Environment.NewLine;
                PageNo++;
            } while (!invoice.Data.AllPrinted);

            return xml;
        }
    }
}

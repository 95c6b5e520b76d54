/*
 * Reads a line element's start, extent, thickness and colour from XML and draws a straight line
 * from (Left, Top) to (Left + Width, Top + Height). The millimetres are converted through the
 * first page of the owning invoice, and the line goes onto either a GDI+ or a PdfSharp surface or
 * back out as XML. A zero Height gives a horizontal line, and a zero Width a vertical one.
 */
using System;
using System.Xml.XPath;
using GlobalBasics;
using System.Drawing;
using PdfSharp.Drawing;

namespace Print
{
    public class PLine
    {
        public decimal Top { get; private set; }
        public decimal Left { get; private set; }
        public decimal Height { get; private set; }
        public decimal Width { get; private set; }
        public int LineWidth { get; private set; }
        public string Color { get; private set; }
        public PBlock Parent { get; private set; }
        public PInvoice Invoice { get; private set; }

        /// <summary>
        /// A missing node leaves an empty colour, zero geometry and a thickness of 1.
        /// </summary>
        public PLine(XPathNavigator xPath, PBlock parent, PInvoice invoice)
        {
            Color = "";
            Top = 0;
            Left = 0;
            Height = 0;
            Width = 0;
            LineWidth = 1;

            Parent = parent;
            Invoice = invoice;

            // Found no line so exit
            if (xPath == null) return;

            Color = XMLHelper.getAsString(xPath, "color", Color);
            Top = XMLHelper.getAsDecimal(xPath, "top", Top).Value;
            Left = XMLHelper.getAsDecimal(xPath, "left", Left).Value;
            Height = XMLHelper.getAsDecimal(xPath, "height", Height).Value;
            Width = XMLHelper.getAsDecimal(xPath, "width", Width).Value;
            LineWidth = XMLHelper.getAsInt(xPath, "linewidth", LineWidth).Value;
        }

        public void Print(Graphics dc, int offsetX, int offsetY)
        {
            // The end point adds separately floored conversions. At ratio 2.5, Left 1.5 and Width
            // 1.5 each give 3, so the line ends at 6 rather than floor(7.5) = 7.
            using (var brush = new SolidBrush(PHelper.getColor(this.Color)))
            using (var pen = new Pen(brush, LineWidth))
                dc.DrawLine(pen, Invoice.Page[0].MillimeterToPixelX(Left) + offsetX, Invoice.Page[0].MillimeterToPixelY(Top) + offsetY, Invoice.Page[0].MillimeterToPixelX(Left) + offsetX + Invoice.Page[0].MillimeterToPixelX(Width), Invoice.Page[0].MillimeterToPixelY(Top) + offsetY+ Invoice.Page[0].MillimeterToPixelY(Height));
        }

        public void Print(XGraphics xdc, int offsetX, int offsetY)
        {
            //Hier auch Faktor benötigt, damit die Linien nicht zu dick gezeichnet werden.
            XPen xpen = new XPen(XColor.FromArgb(PHelper.getColor(this.Color).ToArgb()), LineWidth);
            // A LineWidth of 1 becomes a 0.8 pen; the GDI+ overload keeps the full width.
            xpen.Width = xpen.Width * 0.8;
            xdc.DrawLine(xpen, Invoice.Page[0].MillimeterToPixelX(Left) + offsetX, Invoice.Page[0].MillimeterToPixelY(Top) + offsetY, Invoice.Page[0].MillimeterToPixelX(Left) + offsetX + Invoice.Page[0].MillimeterToPixelX(Width), Invoice.Page[0].MillimeterToPixelY(Top) + offsetY + Invoice.Page[0].MillimeterToPixelY(Height));
        }


        /// <summary>
        /// Element names match the ones the constructor reads, so the output can be parsed back;
        /// the colour is written even when empty.
        /// </summary>
        public string ToXML()
        {
            string xml = "<line>" + Environment.NewLine;
            xml += " <top>" + XMLHelper.ToString(Top) + "</top>" + Environment.NewLine;
            xml += " <left>" + XMLHelper.ToString(Left) + "</left>" + Environment.NewLine;
            xml += " <height>" + XMLHelper.ToString(Height) + "</height>" + Environment.NewLine;
            xml += " <width>" + XMLHelper.ToString(Width) + "</width>" + Environment.NewLine;
            xml += " <linewidth>" + XMLHelper.ToString(LineWidth) + "</linewidth>" + Environment.NewLine;
            xml += " <color>" + XMLHelper.ToString(Color) + "</color>" + Environment.NewLine;
            xml += "</line>" + Environment.NewLine;
            return xml;
        }
    }
}

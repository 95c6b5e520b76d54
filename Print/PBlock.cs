/*
 * Builds a layout block tree from XML: each block reads its box, text and list settings, takes its
 * font, then creates its child blocks, lines and images. Both Print overloads, for GDI+ and
 * PDFsharp, go through paint and pass in drawing delegates. Positions are millimetres relative to
 * the parent and are turned into pixels through the first page. A list block draws its children
 * once per not yet printed row and shifts them by rowOffset, which children read through
 * AbsoluteTop. ToXML instead writes a data-filled copy and marks the list rows it writes as
 * printed. Both paths raise Invoice.positionY to the lowest edge reached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.XPath;
using GlobalBasics;
using PdfSharp.Drawing;

namespace Print
{
    /// <summary>
    /// Ein Block des Layouts: Text, Linien, Bilder und Unterblöcke in seinem Rahmen (Millimeter, relativ zum Elternblock).
    /// Ein Block mit Listenvariable (list) wiederholt seine Unterblöcke für jede Zeile der Liste, im Abstand rowheight.
    /// </summary>
    public class PBlock
    {
        public decimal Top { get; private set; }
        public decimal Left { get; private set; }
        /// <summary>
        /// Null means the parent's remaining width (see BoxWidth).
        /// </summary>
        public decimal? Width { get; private set; }
        /// <summary>
        /// Null lets paint size the block from its text lines, or use 0 when there is no text.
        /// </summary>
        public decimal? Height { get; private set; }
        public string Text { get; private set; }
        public string List { get; private set; }
        /// <summary>
        /// Defaults to 0. Then toXML puts all rows into one call and paint stacks every row at the
        /// same offset.
        /// </summary>
        public decimal RowHeight { get; private set; }
        public int? Wrap { get; private set; }
        public string Padding { get; private set; }
        public Alignment Alignment { get; private set; }
        public PBlock Parent { get; private set; }
        public PInvoice Invoice { get; private set; }
        public List<PBlock> Blocks { get; private set; }
        public List<PLine> Lines { get; private set; }
        public List<PImage> Images { get; private set; }

        /// <summary>
        /// An inherited font is the parent's navigator object itself; toXML relies on that
        /// reference match to write a font only where a block has its own.
        /// </summary>
        private XPathNavigator fontNode;
        // Versatz der gerade gedruckten Listenzeile
        private decimal rowOffset = 0;

        public PBlock(XPathNavigator xPath, PBlock parent, PInvoice invoice)
        {
            Parent = parent;
            Invoice = invoice;
            Blocks = new List<PBlock>();
            Lines = new List<PLine>();
            Images = new List<PImage>();

            // .Value is safe because the default is 0, not null.
            Top = XMLHelper.getAsDecimal(xPath, "top", 0).Value;
            Left = XMLHelper.getAsDecimal(xPath, "left", 0).Value;
            Width = XMLHelper.getAsDecimal(xPath, "width", null);
            Height = XMLHelper.getAsDecimal(xPath, "height", null);
            Text = XMLHelper.getAsString(xPath, "text", null);
            List = XMLHelper.getAsString(xPath, "list", null);
            RowHeight = XMLHelper.getAsDecimal(xPath, "rowheight", 0).Value;
            Wrap = XMLHelper.getAsInt(xPath, "wrap", null);
            Padding = XMLHelper.getAsString(xPath, "padding", null);
            Alignment = new Alignment(xPath == null ? null : xPath.SelectSingleNode("alignment"));

            // Found no block so exit
            if (xPath == null) return;

            // Schrift: eigene, sonst die des Elternblocks, beim Hauptblock die der Seite
            fontNode = xPath.SelectSingleNode("font") ?? (parent != null ? parent.fontNode : xPath.SelectSingleNode("../font"));

            // Children are built after fontNode is set so they can inherit it.
            XPathNodeIterator it = xPath.Select("block");
            while (it.MoveNext()) Blocks.Add(new PBlock(it.Current, this, invoice));
            it = xPath.Select("line");
            while (it.MoveNext()) Lines.Add(new PLine(it.Current, this, invoice));
            it = xPath.Select("image");
            while (it.MoveNext()) Images.Add(new PImage(it.Current, this, invoice));
        }

        /// <summary>
        /// The parent's rowOffset shifts every child of a list block. With parent top 20 mm, row
        /// index 2 and RowHeight 5, rowOffset is 10, so a child with Top 3 is at 33 mm. The
        /// parent's own AbsoluteTop already holds offsets from further up.
        /// </summary>
        private decimal AbsoluteTop { get { return (Parent == null ? 0 : Parent.AbsoluteTop + Parent.rowOffset) + Top; } }
        private decimal AbsoluteLeft { get { return (Parent == null ? 0 : Parent.AbsoluteLeft) + Left; } }
        /// <summary>
        /// With parent box 80 mm and Left 10, the width is 70 mm. A root block without width has 0.
        /// </summary>
        private decimal BoxWidth { get { return Width ?? (Parent == null ? 0 : Parent.BoxWidth - Left); } }

        public void Print(Graphics dc, int? line)
        {
            // paint calls the graphics delegate before the text delegate, so text is drawn over
            // images and lines.
            paint(line, (font, text, x, y, w, h) => PTextHelper.Paint(dc, font, Alignment, text, x, y, w, h),
                (x, y, w, h) =>
                {
                    foreach (PImage image in Images) image.Print(dc, x, y, w, h);
                    foreach (PLine l in Lines) l.Print(dc, x, y);
                },
                (block, row) => block.Print(dc, row));
        }

        public void Print(XGraphics xdc, int? line)
        {
            paint(line, (font, text, x, y, w, h) => PTextHelper.Paint(xdc, font, Alignment, text, x, y, w, h),
                (x, y, w, h) =>
                {
                    foreach (PImage image in Images) image.Print(xdc, x, y, w, h);
                    foreach (PLine l in Lines) l.Print(xdc, x, y);
                },
                (block, row) => block.Print(xdc, row));
        }

        private void paint(int? line, Action<PFont, string, int, int, int, int> paintText, Action<int, int, int, int> paintGraphics, Action<PBlock, int?> printBlock)
        {
            // Only the first page's scale is used to turn millimetres into pixels.
            PPage page = Invoice.Page[0];
            PFont font = null;
            string text = null;
            decimal width = BoxWidth;
            decimal height = Height ?? 0;

            if (!string.IsNullOrEmpty(Text))
            {
                // Text, its variable list, the current row and the invoice data go to ToText.
                // Inline format is then read for font and width and removed before wrapping.
                text = PTextHelper.ToText(Text, line, PTextHelper.getVariableList(Text), Invoice.Data);
                font = PTextHelper.InlineTextFormat(text, new PFont(fontNode));
                width = PTextHelper.InlineWidthFormat(text, width).Value;
                text = PTextHelper.RemoveInlineFormat(text);
                // Wrapping works on the text without inline format and joins the lines with "\n",
                // which the height estimate counts.
                if (Wrap.HasValue) text = string.Join("\n", PTextHelper.WrapText(text, Wrap.Value));
                // ohne Höhe: so hoch wie die Zeilen des Textes (1 Punkt = 0,3528 mm, mit Zeilenabstand)
                if (!Height.HasValue) height = (text.Replace("<br/>", "\n").Split('\n').Length) * font.Size * 0.3528m * 2m;
            }

            // Conversion waits until width and height are final, after the text is measured.
            int x = page.MillimeterToPixelX(AbsoluteLeft);
            int y = page.MillimeterToPixelY(AbsoluteTop);
            int w = page.MillimeterToPixelX(width);
            int h = page.MillimeterToPixelY(height);
            paintGraphics(x, y, w, h);

            if (text != null)
            {
                // Missing padding counts as zero on all sides. The text box moves right and down
                // by left and top, and shrinks by both sides, so 2 mm left and 2 mm right take 4
                // mm off the width.
                Dictionary<string, decimal> padding = PTextHelper.Padding(Padding ?? "0 0 0 0");
                int padLeft = page.MillimeterToPixelX(padding["left"]);
                int padTop = page.MillimeterToPixelY(padding["top"]);
                paintText(font, text, x + padLeft, y + padTop, w - padLeft - page.MillimeterToPixelX(padding["right"]), h - padTop - page.MillimeterToPixelY(padding["bottom"]));
            }
            // positionY keeps the lowest bottom edge in millimetres over all blocks drawn so far.
            Invoice.positionY = Math.Max(Invoice.positionY, AbsoluteTop + height);

            if (List == null)
            {
                // Without a list, children get the same row, so blocks nested inside a list row
                // still see that row.
                foreach (PBlock block in Blocks) printBlock(block, line);
                return;
            }

            // paint does not mark these rows as printed.
            List<int> rows = Invoice.Data.NotPrintedLines(List);
            for (int i = 0; i < rows.Count; i++)
            {
                // Set before the children are drawn, because they read it through AbsoluteTop.
                rowOffset = i * RowHeight;
                foreach (PBlock block in Blocks) printBlock(block, rows[i]);
                // With AbsoluteTop 40 and three rows of 5 mm, the last row pushes positionY to at
                // least 40 + 10 + 5 = 55.
                Invoice.positionY = Math.Max(Invoice.positionY, AbsoluteTop + rowOffset + RowHeight);
            }
            // Reset so the children's positions no longer carry the last row's offset.
            rowOffset = 0;
        }

        /// <summary>
        /// Der Block mit eingesetzten Daten; Listenzeilen, so viele auf die Seite passen, werden als gedruckt markiert.
        /// </summary>
        public string ToXML()
        {
            return toXML(null);
        }

        private string toXML(int? line)
        {
            // Each list row becomes its own wrapping block with top i * RowHeight, in place of the
            // rowOffset that paint uses.
            string xml = "<block>" + Environment.NewLine;
            xml += "    <top>" + XMLHelper.ToString(Top) + "</top>" + Environment.NewLine;
            xml += "    <left>" + XMLHelper.ToString(Left) + "</left>" + Environment.NewLine;
            xml += "    <width>" + XMLHelper.ToString(Width) + "</width>" + Environment.NewLine;
            xml += "    <height>" + XMLHelper.ToString(Height) + "</height>" + Environment.NewLine;
            if (Wrap.HasValue) xml += "    <wrap>" + XMLHelper.ToString(Wrap.Value) + "</wrap>" + Environment.NewLine;
            if (Padding != null) xml += "    <padding>" + Padding + "</padding>" + Environment.NewLine;
            // A font is written only when this block has its own, or when it is the root.
            if (fontNode != null && (Parent == null || Parent.fontNode != fontNode)) xml += fontNode.OuterXml + Environment.NewLine;
            xml += Alignment.ToXML();
            if (Text != null) xml += "    <text>" + XMLHelper.ToString(PTextHelper.ToText(Text, line, PTextHelper.getVariableList(Text), Invoice.Data, true)) + "</text>" + Environment.NewLine;
            foreach (PLine l in Lines) xml += l.ToXML();
            foreach (PImage image in Images) xml += image.ToXML();

            if (List == null)
            {
                foreach (PBlock block in Blocks) xml += block.toXML(line);
            }
            else
            {
                List<int> rows = Invoice.Data.NotPrintedLines(List);
                // With Height 50 and RowHeight 6, 8 rows are written, and never fewer than 1.
                // Without RowHeight or Height, all rows are written.
                int rowsPerPage = (RowHeight > 0 && Height.HasValue) ? Math.Max(1, (int)(Height.Value / RowHeight)) : rows.Count;
                for (int i = 0; i < Math.Min(rowsPerPage, rows.Count); i++)
                {
                    xml += "<block>" + Environment.NewLine;
                    xml += "    <top>" + XMLHelper.ToString(i * RowHeight) + "</top>" + Environment.NewLine;
                    xml += "    <height>" + XMLHelper.ToString(RowHeight) + "</height>" + Environment.NewLine;
                    foreach (PBlock block in Blocks) xml += block.toXML(rows[i]);
                    xml += "</block>" + Environment.NewLine;
                    // Only written rows are marked through IsPrinted; rows past rowsPerPage stay
                    // unmarked.
                    Invoice.Data.IsPrinted(List, rows[i]);
                }
            }

            xml += "</block>" + Environment.NewLine;
            return xml;
        }
    }
}

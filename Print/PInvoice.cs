/*
 * Parses invoice XML into pages, holds the PageData that fills placeholders, and sends the pages
 * to a printer or a PDF file. Both outputs first choose printInvoice. When any data is set, the
 * invoice is serialised with ToXML, which writes the pages with the data merged in, and is
 * re-parsed into a fresh instance; otherwise this instance is used. PageNo counts pages across the
 * print callbacks and the PDF loop. Each page's PageBounds is set just before drawing because its
 * millimetre conversions depend on it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Drawing.Printing;
using GlobalBasics;
using PdfSharp.Pdf;
using PdfSharp.Drawing;


namespace Print
{
    public class PInvoice
    {
        public List<PPage> Page { get; protected set; }
        public PageData Data { get; protected set; }
        public bool IsCopy { get; set; }
        public int PageNo { get; protected set; }
        /// <summary>
        /// Reads from printInvoice, so it is 0 until Print or SaveToPDF has chosen one.
        /// </summary>
        public int PageNoMax
        {
            get
            {
                if (printInvoice != null && printInvoice.Page != null)
                    return printInvoice.Page.Count;
                else
                    return 0;
            }
        }
        
        private XPathNavigator xPath = null;

        /// <summary>
        /// Shared vertical position that pages reset to 0 before drawing or serialising; PPage
        /// reads it after the root block prints.
        /// </summary>
        public decimal positionY = -1;
        private PInvoice printInvoice = null;

        /// <summary>
        /// Leaves Page and Data null.
        /// </summary>
        public PInvoice()
        {
        }

        public PInvoice(string xmlData)
        {
            XPathNodeIterator it = null;

            Page = new List<PPage>();
            Data = new PageData();

            // DTDs are ignored and no resolver is set, so external references in the input are not
            // fetched.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            xPath = new XPathDocument(XmlReader.Create(new StringReader(xmlData), settings)).CreateNavigator();
            // Only page elements directly under the root invoice element become pages, and each
            // receives this invoice as its owner.
            it = xPath.Select("/invoice/page");

            while (it.MoveNext())
            {
                Page.Add(new PPage(it.Current,this));
            }
        }
        
        public static PInvoice LoadFromFile(string Filename)
        {
            string content = File.ReadAllText(Filename);
            return new PInvoice(content);
        }

        public void Set(PageData pageData)
        {
            Data = pageData;
        }

        /// <summary>
        /// When the printable area is empty, the paper size is used instead. Both are in hundredths
        /// of an inch, so A4's 827 becomes 595.44 points.
        /// </summary>
        private void print(Graphics dc, PageSettings pageSettings, int pageNo)
        {           
            //Wie breit sind die Elemente die gedruckt werden können?
            //Unter Mono setzt DrawString Texte nur in Punkt an die richtige Stelle: in Punkt drucken (1/100 Zoll * 0,72)
            RectangleF area = pageSettings.PrintableArea.IsEmpty ? new RectangleF(0, 0, pageSettings.PaperSize.Width, pageSettings.PaperSize.Height) : pageSettings.PrintableArea;
            dc.PageUnit = GraphicsUnit.Point;
            Page[pageNo].PageBounds = new RectangleF(area.X * 0.72f, area.Y * 0.72f, area.Width * 0.72f, area.Height * 0.72f);
            Page[pageNo].Print(dc);
        }

        public void Print(string PrinterName)
        {
            PrintDocument pd = new PrintDocument();
            PrinterSettings ps = new PrinterSettings();


            if (Data.CountData > 0)
            {
                // The re-parsed instance gets its own new, empty PageData from the string
                // constructor.
                printInvoice = new PInvoice(ToXML());
            }
            else
            {
                printInvoice = this;
            }
            // Must be reset, because pd_PrintPage advances it once per page.
            this.PageNo = 0;
            
            // Printing settings
            ps.PrinterName = PrinterName;
            // StandardPrintController prints without showing a progress dialog.
            pd.PrintController = new StandardPrintController();
            pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
            pd.PrinterSettings = ps;
            pd.Print();
        }

        private void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            // The post-increment prints the current index and advances it. With 3 pages the calls
            // use 0, 1 and 2; after the third, PageNo is 3 and HasMorePages stays false.
            printInvoice.print(e.Graphics, e.PageSettings, PageNo++);

            if (PageNo < printInvoice.Page.Count)
            {
                e.HasMorePages = true;
            }            
        }

        public void SaveToPDF(string FileName)
        {
            PdfDocument pdfDoc = new PdfDocument();
            pdfDoc.Info.Author = "sample-vendor.example Invoice Creator";
            printInvoice = (Data.CountData > 0) ? new PInvoice(ToXML()) : this;
            PageNo = 0;
            //Seitengröße
            while (PageNo < printInvoice.Page.Count)
            {
                PdfPage pdfPage = pdfDoc.AddPage();
                pdfPage.Orientation = PdfSharp.PageOrientation.Portrait;
                pdfPage.Size = PdfSharp.PageSize.A4;
                // 595 × 842 points matches the A4 portrait page set just above.
                printInvoice.Page[PageNo].PageBounds = new RectangleF(0, 0, 595, 842);
                printInvoice.Page[PageNo].ToPDF(XGraphics.FromPdfPage(pdfPage));
                PageNo++;
            }

            //Save Document
            pdfDoc.Save(FileName);
        }

        /// <summary>
        /// Serialises pages only; Data is not written. Each PPage may emit several page elements.
        /// </summary>
        public string ToXML()
        {
            string xml = "<invoice>" + Environment.NewLine;

            for (int i=0; i< this.Page.Count; i++)
            {
                xml += Page[i].ToXML();
            }

            xml += "</invoice>" + Environment.NewLine;
            return xml;
        }
    }
}

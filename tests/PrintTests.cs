/*
 * Tests the Print library: PInvoice pages list rows from PageData into XML and PDF, PTextHelper
 * parses placeholders and inline formats, and PageData tracks which rows have been printed. Layout
 * and Data build a matching layout and data set, which ProgramTests reuses, and PdfText together
 * with AssertRowsOnTwoPages checks a produced PDF through the external pdftotext tool. With the
 * page layout and 40 rows, the checks expect rows 1 to 25 on the first page and 26 to 40 on the
 * second.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GlobalBasics;
using Print;
using Xunit;

namespace Tests
{
    public class PrintTests
    {
        /// <summary>
        /// Placeholders take the shapes [T|$var], [N|$var|format], [D|$var|format] and [I|$var],
        /// while [F|...] and [W|...] set an inline font and width; the list block repeats its child
        /// blocks for each $pos row at rowheight 8, so listHeight 200 leaves room for 25 rows per
        /// page.
        /// </summary>
        public static string Layout(string type, decimal width, decimal height, decimal listHeight)
        {
            // This blue logo is embedded directly as PNG data; the second image takes its picture
            // from the data's logo instead.
            var logo = new Bitmap(40, 20);
            using (var g = Graphics.FromImage(logo)) g.Clear(Color.Blue);
            return @"<invoice><page><orientation>portrait</orientation><type>" + type + @"</type><font><name>Arial</name><size>10</size></font>
<block><width>" + width + "</width><height>" + height + @"</height>
  <block><top>5</top><left>5</left><height>10</height><font><size>16</size><bold>true</bold></font><text>Rechnung [T|$nr]</text></block>
  <block><top>16</top><left>5</left><text>Datum [D|$datum|dd.MM.yyyy] Summe [N|$summe|0.00] EUR</text></block>
  <block><top>21</top><left>5</left><text>[F|BS:12C:#FF0000]Danke[W|40]</text></block>
  <line><top>27</top><left>5</left><width>60</width><height>0</height><color>#FF0000</color></line>
  <image><top>28</top><left>5</left><width>20</width><height>10</height><data>" + XMLHelper.ToString(logo, ImageFormat.Png) + @"</data></image>
  <image><top>28</top><left>30</left><width>20</width><height>10</height><data>[I|$logo]</data></image>
  <block><top>40</top><left>5</left><height>" + listHeight + @"</height><list>$pos</list><rowheight>8</rowheight>
    <block><text>[T|$pos]</text></block>
    <block><left>50</left><width>20</width><alignment><horizontal>right</horizontal></alignment><text>[N|$preis|0.00]</text></block>
  </block>
</block></page></invoice>";
        }

        /// <summary>
        /// Row i gets Artikel i and the price i + 0.5, so with 40 rows the last price prints as
        /// 40.50; nr, datum and summe come from typed pagedata XML, and a green logo fills
        /// [I|$logo].
        /// </summary>
        public static PageData Data(int rows, int nr = 1001)
        {
            var data = new PageData(GlobalBasicsTests.Nav(@"<pagedata>
<data><variable>nr</variable><value type='int'>" + nr + @"</value></data>
<data><variable>datum</variable><value type='datetime'>2026-12-11T10:00:00</value></data>
<data><variable>summe</variable><value type='decimal'>12.5</value></data></pagedata>").SelectSingleNode("/pagedata"));
            for (int i = 1; i <= rows; i++)
            {
                data.Set("pos", i, "Artikel " + i);
                data.Set("preis", i, i + 0.5m);
            }
            var logo = new Bitmap(40, 20);
            using (var g = Graphics.FromImage(logo)) g.Clear(Color.Green);
            data.Set("logo", logo);
            return data;
        }

        public static string PdfText(string file)
        {
            // pdftotext -layout writes the text to standard output with form feeds between pages;
            // the output is read to the end before WaitForExit, so the process cannot stall on a
            // full pipe.
            var p = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + file + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        public static void AssertRowsOnTwoPages(string text, int nr = 1001)
        {
            // Blank pieces left after splitting on form feeds are dropped, so a trailing form feed
            // does not count as a page.
            string[] pages = text.Split('\f').Where(p => p.Trim() != "").ToArray();
            Assert.Equal(2, pages.Length);
            var rows = Regex.Matches(text, @"Artikel (\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            Assert.Equal(Enumerable.Range(1, 40), rows);
            Assert.Contains("Artikel 25", pages[0]);
            Assert.Contains("Artikel 26", pages[1]);
            // The invoice number must also appear on the second page, so the header repeats on
            // every page; summe 12.5 with format 0.00 appears as 12.50, and datum goes through
            // dd.MM.yyyy.
            Assert.Contains("Rechnung " + nr, pages[1]);
            Assert.Contains("Summe 12.50 EUR", text);
            Assert.Contains("Datum 11.12.2026", text);
            Assert.Contains("40.50", text);
        }

        [Fact]
        public void ToXMLFillsTheDataAndPagesTheRows()
        {
            var invoice = new PInvoice(Layout("page", 210, 297, 200));
            invoice.Set(Data(40));
            string xml = invoice.ToXML();
            Assert.Equal(2, Regex.Matches(xml, "<page>").Count);
            var rows = Regex.Matches(xml, @"Artikel (\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value));
            Assert.Equal(Enumerable.Range(1, 40), rows);
            Assert.Contains("Rechnung 1001", xml);
            // AllPrinted is true once every data row has been placed on a page.
            Assert.True(invoice.Data.AllPrinted);
            Assert.DoesNotContain("[I|$logo]", xml); // the data's image is written into the copy

            // The written XML parses back into two pages, and Blocks[3], the list block, holds the
            // 25 rows of the first page.
            var copy = new PInvoice(xml);
            Assert.Equal(2, copy.Page.Count);
            Assert.Equal(25, copy.Page[0].root.Blocks[3].Blocks.Count);
        }

        [Fact]
        public void ToXMLWithoutListWritesOnePage()
        {
            var invoice = new PInvoice(Layout("bon", 80, 200, 100));
            // With no rows the list block is empty, and everything fits on one page.
            invoice.Set(Data(0));
            Assert.Equal(1, Regex.Matches(invoice.ToXML(), "<page>").Count);
        }

        [Fact]
        public void SaveToPDFWritesTheRowsOverTwoPages()
        {
            var invoice = new PInvoice(Layout("page", 210, 297, 200));
            invoice.Set(Data(40));
            string file = Path.Combine(GlobalBasicsTests.TempDir(), "rechnung.pdf");
            invoice.SaveToPDF(file);
            AssertRowsOnTwoPages(PdfText(file));
        }

        [Fact]
        public void TextHelperReadsVariablesAndInlineFormats()
        {
            // getVariableList returns the placeholders in text order, and GetFormat is empty when
            // a placeholder has no format part.
            Assert.Equal(new[] { "[T|$name]", "[N|$preis|0.00]", "[D|$datum|dd.MM.yy]" }, PTextHelper.getVariableList("[T|$name] kostet [N|$preis|0.00] am [D|$datum|dd.MM.yy]"));
            Assert.Equal("$preis", PTextHelper.GetVariableName("[N|$preis|0.00]"));
            Assert.Equal("0.00", PTextHelper.GetFormat("[N|$preis|0.00]"));
            Assert.Equal("", PTextHelper.GetFormat("[T|$name]"));

            // In [F|BS:14C:#00FF00], B sets bold, S:14 sets the size and C: sets the colour as
            // hex.
            var font = PTextHelper.InlineTextFormat("[F|BS:14C:#00FF00]Text", new PFont(null));
            Assert.True(font.Bold);
            Assert.Equal(14m, font.Size);
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), font.SystemColor.ToArgb());
            Assert.Equal(30m, PTextHelper.InlineWidthFormat("Text[W|30]", 80m));
            Assert.Equal("Text", PTextHelper.RemoveInlineFormat("[F|B]Text[W|30]"));
            // Inline tags are removed when written in lower case as well.
            Assert.Equal("Text", PTextHelper.RemoveInlineFormat("[f|b]Text[w|30]"));
            font = PTextHelper.InlineTextFormat("[F|C:#0000BB]Text", new PFont(null));
            Assert.False(font.Bold); // the B of the colour
            Assert.Equal(Color.FromArgb(0, 0, 0xBB).ToArgb(), font.SystemColor.ToArgb());
            Assert.Equal(8m, PTextHelper.InlineTextFormat("[F|S:8]Text", new PFont(null)).Size);
            // Wrapping at 10: eins zwei is 9 characters, and adding a space and drei would make
            // 14, so drei starts a new line.
            Assert.Equal(new[] { "eins zwei", "drei" }, PTextHelper.WrapText("eins zwei drei", 10));
            // The first of the four padding values is read as left.
            Assert.Equal(1.5m, PTextHelper.Padding("1.5 2 3 4")["left"]);
        }

        [Fact]
        public void PageDataKeepsRowsUntilPrinted()
        {
            // Rows are set out of order; AllPrinted turns true only after each set row is marked,
            // and setting row 2 again counts it as unprinted.
            var data = new PageData();
            data.Set("pos", 2, "b");
            data.Set("pos", 1, "a");
            data.IsPrinted("$pos", 1);
            Assert.False(data.AllPrinted);
            data.IsPrinted("$pos", 2);
            Assert.True(data.AllPrinted);
            data.Set("pos", 2, "neu");
            Assert.False(data.AllPrinted);
        }
    }
}

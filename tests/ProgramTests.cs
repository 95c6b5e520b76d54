/*
 * End-to-end tests of the redirector program through RedirectorHarness: capability announcements
 * and reconnection, echoing of other messages, invoice printing to PDF or to a missing printer,
 * and the comma-separated parameter strings exchanged for card payments. PrintMessage builds an
 * invoiceprint message from the PrintTests layout and data, and PaymentTests uses it too. The
 * printing test finds its output among the new files in the PDF folder under HOME by a random
 * invoice number.
 */
using System;
using System.IO;
using System.Linq;
using GlobalBasics.Invoice;
using GlobalFunctions;
using POSConnection.Payment;
using Xunit;

namespace Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ConnectsAnnouncesCapsAndReconnects()
        {
            // a scanner port that can't be opened leaves the program running; it logs where config.xml says
            using (var pos = new RedirectorHarness("PDF", ScannerTests.Config("/dev/gibtsnicht"), null, "<log><path>protokoll</path><maxfiles>1</maxfiles></log>"))
            {
                // Each of the three capabilities is announced in its own capdevice message that
                // carries the harness's id.
                foreach (string cap in new[] { "print", "cardpayment", "input" })
                    Assert.Contains("<id>redirector-test</id>", pos.Expect("<type>capdevice</type>", "<caps>" + cap + "</caps>"));
                string dir = Path.Combine(pos.Folder, "protokoll", "SYSTEM_00000000");
                // An older log file is planted before the restart; with maxfiles 1, only today's
                // log may remain afterwards, and it must name the scanner port that failed to
                // open.
                File.WriteAllText(Path.Combine(dir, "2020-01-01.log"), "alt");
                // Stopping and restarting the POS server makes the program reconnect and announce
                // print again.
                pos.StopPOSServer();
                pos.StartPOSServer();
                pos.Expect("<caps>print</caps>");
                string log = Assert.Single(Directory.GetFiles(dir));
                Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd") + ".log", Path.GetFileName(log));
                Assert.Contains("Scanner /dev/gibtsnicht", File.ReadAllText(log));
            }
        }

        [Fact]
        public void OtherMessagesComeBackAsTheyCame()
        {
            using (var pos = new RedirectorHarness())
            {
                pos.Expect("<caps>input</caps>");
                string message = "<message><header><id>pos-7</id><type>hello</type><device>pos</device></header><data><text>Hallo</text></data></message>";
                pos.Send(message);
                // A message of an unhandled type comes back unchanged, prefixed with received: and
                // a space.
                Assert.Equal("received: " + message, pos.Expect("<type>hello</type>"));
            }
        }

        /// <summary>
        /// The rows are written as pagedata entries with a line number each, inserted before the
        /// closing tag of Data(0, nr), so 40 rows give the same rows as Data(40).
        /// </summary>
        public static string PrintMessage(int rows, int nr = 1001)
        {
            return "<message><header><id>pos-8</id><type>invoiceprint</type><device>pos</device></header><data>" +
                PrintTests.Layout("page", 210, 297, 200) + PrintTests.Data(0, nr).ToXML().Replace("</pagedata>",
                string.Concat(Enumerable.Range(1, rows).Select(i => "<data><variable>pos</variable><line>" + i + "</line><value type='string'>Artikel " + i + "</value></data>" +
                                                                     "<data><variable>preis</variable><line>" + i + "</line><value type='decimal'>" + (i + 0.5m) + "</value></data>")) + "</pagedata>") +
                "</data></message>";
        }

        [Fact]
        public void InvoicePrintPrintsAndReportsDone()
        {
            string outDir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Directory.CreateDirectory(outDir);
            // Files already present are excluded, and the random six-digit number tells this job's
            // PDF apart from any others.
            var before = Directory.GetFiles(outDir);
            int nr = new Random().Next(100000, 1000000); // marks this test's print job among the printer's files
            using (var pos = new RedirectorHarness())
            {
                pos.Expect("<caps>input</caps>");
                pos.Send(PrintMessage(40, nr));
                Assert.Contains("<status><![CDATA[done]]></status>", pos.Expect("<type>invoiceprintstatus</type>"));
            }
            string text = null;
            // Polls for up to 150 × 200 ms = 30 s, because the file may appear only after the done
            // status has been reported.
            for (int i = 0; i < 150 && text == null; i++)
            {
                System.Threading.Thread.Sleep(200);
                text = Directory.GetFiles(outDir).Except(before).Select(PrintTests.PdfText).FirstOrDefault(t => t.Contains("Rechnung " + nr));
            }
            PrintTests.AssertRowsOnTwoPages(text, nr);
        }

        [Fact]
        public void InvoicePrintOnAMissingPrinterReportsTheError()
        {
            // The harness is given a printer name that the test expects to fail, and the error
            // status must carry exception text.
            using (var pos = new RedirectorHarness("GibtEsNicht"))
            {
                pos.Expect("<caps>input</caps>");
                pos.Send(PrintMessage(1));
                string status = pos.Expect("<type>invoiceprintstatus</type>");
                Assert.Contains("<status><![CDATA[error]]></status>", status);
                Assert.Contains("Exception", status);
            }
        }

        [Fact]
        public void PaymentRequestsAndResponsesTravelAsParameterStrings()
        {
            var invoice = new Invoice(GlobalBasicsTests.Nav(@"<invoice><items>
<invoiceitem><itemno>1</itemno><description>Kaffee, gross</description><quantity>2</quantity><salesprice>3.50</salesprice><amount>7.00</amount></invoiceitem>
<invoiceitem><itemno>2</itemno><description>Kuchen</description><quantity>1</quantity><salesprice>4.20</salesprice><amount>4.20</amount></invoiceitem>
</items></invoice>").SelectSingleNode("/invoice"));
            var request = new PostpayRequest();
            // Items and amount come from the parsed invoice, and the two receipt lines contain a
            // comma and an equals sign.
            request.Items = new SerializedProductList(invoice.Items.OfType<InvoiceItem>());
            request.PayAmount = invoice.Amount;
            request.Lines = new[] { new ReceiptLine("Beleg 1"), new ReceiptLine("Summe=11,20") }.ToList();

            // Reading back fullString shows the escaping: commas in values become periods and =
            // becomes -, since both of them delimit the key=value list.
            var sent = new PaymentRequest(request.fullString);
            Assert.Equal(new[] { "Kaffee. gross", "Kuchen" }, sent.Items.Select(i => i.Description));
            Assert.Equal(7.00m, sent.Items[0].Amount);
            Assert.Equal(2m, sent.Items[0].Quantity);
            Assert.Equal(new[] { "Beleg 1", "Summe-11.20" }, sent.LinesRaw);
            // SeqNo is read twice to show that it does not change between reads, and it is written
            // as SEQNO=n followed by a comma.
            Assert.Equal(sent.SeqNo, sent.SeqNo); // a number once given stays
            Assert.Contains("SEQNO=" + sent.SeqNo + ",", sent.fullString);
            var line = new ReceiptLine();
            // The XML form of a receipt line keeps the < and the comma unchanged.
            line.Read(new ReceiptLine("Summe <11,20>").ConvertToXml());
            Assert.Equal("Summe <11,20>", line.Content);

            // SIGNED=0 means a signature is still needed, while SIGNED=1 or no SIGNED entry means
            // none is; the [ma] prefix of RECPRT01 is stripped from the line content.
            var response = new PostPayResponse("RC=1,RCMESS=OK,TENDERCODE=01,TENDERTYPE=C,PAYAMT=11.20,TIPAMOUNT=1.50,RECEIPTS=2,SIGNED=0,RECPRT00=Karte,RECPRT01=[ma]Betrag 11.20,CUSNO=4");
            Assert.True(response.Succeeded);
            Assert.True(response.NeedsSignature);
            Assert.False(new PostPayResponse("RC=1,SIGNED=1").NeedsSignature);
            Assert.False(new PostPayResponse("RC=1").NeedsSignature);
            Assert.Equal("Betrag 11.20", response.Lines[1].Content);
            InvoicePayment payment = PostPayResponse.GetPayment(response);
            // GetPayment joins TENDERTYPE C and TENDERCODE 01 into the tender C01 and takes PAYAMT
            // as the amount.
            Assert.Equal("C01", payment.Tender);
            Assert.Equal(11.20m, payment.Amount);
        }
    }
}

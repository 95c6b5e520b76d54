/*
 * Tests the shared basics one area at a time: invoice XML round trips and amounts, configuration
 * reading and saving, SMS over HTTP, mail over SMTP, the daily log files, scanner presets and
 * session IDs. Nav turns XML text into an XPath navigator, and TempDir makes a new uniquely named
 * directory; DatabaseTests uses both. The SMS and mail tests start their own receiver on a free
 * local port and check what actually arrived there. The config tests point the static Config at
 * files written into a temp directory and reload it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.XPath;
using GlobalBasics;
using GlobalBasics.Invoice;
using GlobalBasics.Session;
using HelperBasics.Logger;
using POSRedirectorConfiguration.Classes;
using Xunit;

namespace Tests
{
    public class GlobalBasicsTests
    {
        public static XPathNavigator Nav(string xml) => new XPathDocument(new StringReader(xml)).CreateNavigator();

        public static string TempDir()
        {
            // A GUID in N format (32 hex digits, no hyphens) makes each name unique, so no two
            // tests share a directory or its files.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void InvoiceIsWrittenAndReadBackWithAmounts()
        {
            // The written amount of 999 sits against items worth 7.00 and 4.20; only the first
            // item carries a VAT element.
            var invoice = new Invoice(Nav(@"<invoice><invoiceid>7</invoiceid><documentno>1001</documentno><amount>999</amount>
<items>
 <invoiceitem><itemno>1</itemno><description>Kaffee</description><quantity>2</quantity><salesprice>3.50</salesprice><discount>0</discount><amount>7.00</amount>
   <vatcode><VatCode>A</VatCode><VatRate>19</VatRate></vatcode></invoiceitem>
 <invoiceitem><itemno>2</itemno><description>Kuchen</description><quantity>1</quantity><salesprice>5.00</salesprice><discount>0.80</discount><amount>4.20</amount></invoiceitem>
</items>
<payments><invoicepayment><tendertype>C</tendertype><tendercode>01</tendercode><amount>5</amount><tipamount>0.5</tipamount><timestampcreated>2026-12-11T10:05:00</timestampcreated>
 <receiptlines>
  <receiptLine linetype='text'><ContentCollection><string>Karte</string></ContentCollection><format>{0}</format><size>1</size><bold>1</bold><alignment>1</alignment><formattedvalue>Karte</formattedvalue></receiptLine>
  <receiptLine linetype='image'><imageAsBase64>iVBORw0KGgo=</imageAsBase64><alignment>2</alignment></receiptLine>
 </receiptlines></invoicepayment></payments>
</invoice>").SelectSingleNode("/invoice"));

            // 7.00 + 4.20 = 11.20.
            Assert.Equal(11.20m, invoice.Amount); // the items' sum, not the written amount
            Assert.Equal(5m, invoice.PayedAmount);
            // Only 5 of 11.20 is paid, so the invoice is not finished.
            Assert.False(invoice.IsFinished);

            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Writing under a culture with the Thai Buddhist calendar checks that ToXML does not
            // format the payment timestamp with the thread's calendar; the timestamp is checked
            // after reading back.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("th-TH"); // another calendar
            string written;
            // The culture is restored in finally, so a failed write cannot leave later tests on
            // the Thai calendar.
            try { written = invoice.ToXML(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            var again = new Invoice(Nav(written).SelectSingleNode("/invoice"));
            var items = again.Items.OfType<InvoiceItem>().ToList();
            Assert.Equal(new[] { "Kaffee", "Kuchen" }, items.Select(i => i.Description));
            Assert.Equal(7.00m, items[0].Amount);
            // VAT is taken out of the gross amount: 7.00 × 19 / 119 = 1.1176, rounded to 1.12.
            Assert.Equal(1.12m, items[0].VatAmount);
            Assert.Equal(4.20m, items[1].Amount);
            Assert.Equal("A", items[0].VatCode.Code);
            Assert.Equal(19m, items[0].VatCode.VatRate);
            Assert.Equal(1001, again.DocumentNo);
            var payment = again.Items.OfType<InvoicePayment>().Single();
            // Tender joins the tender type and the tender code: C and 01 give C01.
            Assert.Equal("C01", payment.Tender);
            Assert.Equal(0.5m, payment.TipAmount);
            Assert.Equal("Karte", ((TextReceiptLine)payment.ReceiptLines[0]).FormattedValue);
            Assert.True(((TextReceiptLine)payment.ReceiptLines[0]).Bold);
            Assert.Equal("iVBORw0KGgo=", ((ImageReceiptLine)payment.ReceiptLines[1]).Base64EncodedImage);
            // The alignment numbers read as enum values: 1 is CENTER and 2 is RIGHT.
            Assert.Equal(new[] { Alignment.CENTER, Alignment.RIGHT }, new[] { ((TextReceiptLine)payment.ReceiptLines[0]).Alignment, ((ImageReceiptLine)payment.ReceiptLines[1]).Alignment });
            // The timestamp comes back unchanged although it was written under the Thai culture.
            Assert.Equal(new DateTime(2026, 12, 11, 10, 5, 0), payment.TimestampCreated);
            // Without a discount, Amount is quantity times price: 2 × 3.5 = 7.
            Assert.Equal(7m, new InvoiceItem { Quantity = 2, SalesPrice = 3.5m }.Amount); // no discount given

            var content = new System.Text.StringBuilder();
            // Fragment conformance lets the collection write its elements at top level, without an
            // enclosing document element.
            using (var writer = System.Xml.XmlWriter.Create(content, new System.Xml.XmlWriterSettings { ConformanceLevel = System.Xml.ConformanceLevel.Fragment }))
                new ContentCollection { "Karte", "Betrag" }.ConvertToXml(writer);
            var contentRead = new ContentCollection();
            // Read parses that fragment text back into the same strings, in the same order.
            contentRead.Read(content.ToString());
            Assert.Equal(new object[] { "Karte", "Betrag" }, contentRead);
            var configured = new TextReceiptLine("{0}");
            // FromConfig takes the bold attribute from a configuration element.
            configured.FromConfig(Nav("<line bold='true'/>").SelectSingleNode("/line"));
            Assert.True(configured.Bold);
            Assert.Equal(11.20m, again.Amount);

            // Raising the payment to the invoice amount makes the invoice finished.
            payment.Amount = 11.20m;
            Assert.True(again.IsFinished);
            // Items holds the payments as well, so Cancel removes both and the amount drops to 0.
            again.Cancel();
            Assert.Empty(again.Items);
            Assert.Equal(0m, again.Amount);
        }

        [Fact]
        public void ConfigIsReadAndSSLConfigSaved()
        {
            string file = Path.Combine(TempDir(), "config.xml");
            File.WriteAllText(file, @"<config><websocketclient><device>ws://127.0.0.1:9000/DEVICE/</device><pos>ws://old/POS/</pos><redirector>ws://old/R/</redirector></websocketclient>
<localdeviceid>dev-1</localdeviceid><url>http://old</url><printer>PDF</printer><servertype>server</servertype>
<sms><url>http://127.0.0.1:1/sendsms?</url></sms><mail><host>127.0.0.1</host><port>2525</port><tls>false</tls><from>pos@example.org</from></mail>
<log><path>logs</path><maxfiles>3</maxfiles></log></config>");
            // Config is static: setting FileName and calling ReLoad switches every reader of it to
            // this file.
            Config.FileName = file;
            Config.ReLoad();
            Assert.Equal("ws://127.0.0.1:9000/DEVICE/", Config.WebSocketConnectionDevice);
            Assert.Equal("dev-1", Config.LocalDeviceId);
            Assert.Equal("PDF", Config.Printer);
            Assert.Equal(ConfigServerType.Server, Config.ServerType);
            Assert.Equal(2525, Config.Mail.Port);
            Assert.False(Config.Mail.TLS);
            Assert.Equal(3, Config.Log.MaxFiles);

            // The argument order is redirector, POS, then URL, as the checks after the reload
            // show; the device address is not among them.
            Config.SaveSSLConfig("wss://new/R/", "wss://new/POS/", "https://new");
            Config.ReLoad();
            Assert.Equal("wss://new/POS/", Config.WebSocketConnectionPOS);
            Assert.Equal("wss://new/R/", Config.WebSocketConnectionRedirector);
            Assert.Equal("https://new", Config.Url);

            // a mail section without a port keeps the default port, and the settings after it are read
            File.WriteAllText(file, "<config><printer>Bon</printer><mail><host>127.0.0.1</host></mail><log><maxfiles>4</maxfiles></log></config>");
            Config.ReLoad();
            Assert.Equal(587, Config.Mail.Port);
            Assert.Equal(4, Config.Log.MaxFiles);
        }

        [Fact]
        public void SMSGoesToTheConfiguredGateway()
        {
            int port = HIDTests.FreePort();
            string file = Path.Combine(TempDir(), "config.xml");
            // The gateway URL points at the HttpListener set up below; phone and text arrive there
            // as query parameters.
            File.WriteAllText(file, "<config><sms><url>http://127.0.0.1:" + port + "/sendsms?</url></sms></config>");
            Config.FileName = file;
            Config.ReLoad();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The listener task starts before anything is sent and takes exactly three requests.
            // It answers each with an empty response and returns phone plus text.
            var received = Task.Run(() => Enumerable.Range(1, 3).Select(i =>
            {
                var ctx = listener.GetContext();
                string query = ctx.Request.QueryString["phone"] + " " + ctx.Request.QueryString["text"];
                ctx.Response.Close();
                return query;
            }).ToArray());
            string message = null;
            for (int i = 1; i <= 3; i++)
                Assert.True(InvoiceSendTo.sendSMS(Config.SMS.Url, "+4917612345678", "Danke & bis bald #" + i, out message), message);
            Assert.Equal(Enumerable.Range(1, 3).Select(i => "+4917612345678 Danke & bis bald #" + i), received.Result);
            listener.Stop();

            // With the listener stopped nothing answers, so sendSMS returns false together with a
            // message.
            Assert.False(InvoiceSendTo.sendSMS(Config.SMS.Url, "+49123", "x", out message));
            Assert.NotEqual("", message);
        }

        [Fact]
        public void MailGoesToTheSMTPServer()
        {
            int port = HIDTests.FreePort();
            // python3 runs the standard library's debugging SMTP server, which prints each mail it
            // accepts; -u turns off buffering so those lines reach stdout at once.
            var smtp = Process.Start(new ProcessStartInfo("python3", "-u -m smtpd -n -c DebuggingServer 127.0.0.1:" + port)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            try
            {
                string message = null;
                // The server needs time to start: up to 50 tries, 100 ms apart (about 5 seconds),
                // until sendMail succeeds.
                for (int i = 0; i < 50 && !InvoiceSendTo.sendMail("127.0.0.1", port, false, null, null, "pos@example.org", "kunde@example.org", "Rechnung 1001", "Danke", out message); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.Equal("", message);
                string line;
                // Skips the printed mail up to its Subject header, which shows that the server
                // received this message.
                while ((line = smtp.StandardOutput.ReadLine()) != null && !line.Contains("Subject:")) { }
                Assert.Contains("Subject: Rechnung 1001", line);

                // A freshly picked free port has nothing listening on it, so sending fails and
                // message explains why.
                Assert.False(InvoiceSendTo.sendMail("127.0.0.1", HIDTests.FreePort(), false, null, null, "pos@example.org", "kunde@example.org", "x", "x", out message));
                Assert.NotEqual("", message);
            }
            finally { smtp.Kill(); }
        }

        [Fact]
        public void LoggerWritesTheDaysFileAndKeepsMaxFiles()
        {
            // OTLogger is set up through static properties; MaxFiles 2 is the number of day files
            // kept in the folder.
            OTLogger.Path = TempDir();
            OTLogger.MaxFiles = 2;
            // Logs go to this subfolder of Path; two older day files are placed there beforehand.
            string dir = Path.Combine(OTLogger.Path, "SYSTEM_00000000");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "2020-01-01.log"), "alt");
            File.WriteAllText(Path.Combine(dir, "2020-01-02.log"), "alt");

            // Both lines go into today's file.
            OTLogger.Debug("Kasse gestartet");
            OTLogger.Debug("Bon 2024 gedruckt");

            var files = Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            // With MaxFiles 2 the older of the two pre-made files is deleted, leaving the newer
            // one and today's file. The names sort by date because they start with year-month-day.
            Assert.Equal(new[] { "2020-01-02.log", DateTime.Now.ToString("yyyy-MM-dd") + ".log" }, files);
            // Each message becomes exactly one line of the file, with nothing added before or
            // after it.
            Assert.Equal(new[] { "Kasse gestartet", "Bon 2024 gedruckt" }, File.ReadAllLines(Path.Combine(dir, files[1])));
        }

        [Fact]
        public void ScannerPresetsAreLoaded()
        {
            string file = Path.Combine(TempDir(), "configScanner.xml");
            File.WriteAllText(file, @"<config>
<scanner><name>Datalogic</name><parity>None</parity><databits>8</databits><stopbits>One</stopbits><baudrate>9600</baudrate><rtsenabled>true</rtsenabled></scanner>
<scanner><name>Honeywell</name><parity>Even</parity><databits>7</databits><stopbits>Two</stopbits><baudrate>115200</baudrate><rtsenabled>false</rtsenabled></scanner>
</config>");
            // Load returns the presets in file order, and ToString gives each preset's name.
            var presets = BarcodeScannerPreDefined.Load(file);
            Assert.Equal(new[] { "Datalogic", "Honeywell" }, presets.Select(p => p.ToString()));
            // Values come back as the text written in the file, so the baud rate is a string.
            Assert.Equal("115200", presets[1].BaudRate);
            Assert.Equal("Even", presets[1].Parity);
        }

        [Fact]
        public void SessionIDsAreHashes()
        {
            // A given text maps to a fixed 32-digit hex ID.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", POSSession.Create("abc"));
            // Built from shop and user numbers, two calls with the same numbers give different
            // IDs, though both have the same 32-digit upper-case hex form.
            string a = POSSession.Create(12, 7), b = POSSession.Create(12, 7);
            Assert.Matches("^[0-9A-F]{32}$", a);
            Assert.NotEqual(a, b);
        }
    }
}

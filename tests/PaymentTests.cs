/*
 * Runs the redirector through RedirectorHarness against a simulated card terminal and checks the
 * messages it sends to the POS side for card payments: prompts, tip handling, cancellation, errors
 * and the card day-end. Each harness test waits for the input capability before sending anything,
 * then walks the expected message sequence in order with Expect and checks the returned text. The
 * shared Payment message is varied with Replace to add a fixed amount or to drop the tip flag. One
 * test builds message objects directly and checks their XML round trip.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// The two items, 7.00 + 4.20, sum to the 11.20 the tests expect when no amount element is
        /// given; enabletip true makes the redirector ask for a tip.
        /// </summary>
        public const string Payment = @"<message><header><id>pos-9</id><type>paymentcardstartrequest</type><device>pos</device></header><data><enabletip>true</enabletip><format>bon</format>
<invoice><items>
<invoiceitem><itemno>1</itemno><description>Kaffee</description><quantity>2</quantity><salesprice>3.50</salesprice><amount>7.00</amount></invoiceitem>
<invoiceitem><itemno>2</itemno><description>Kuchen</description><quantity>1</quantity><salesprice>4.20</salesprice><amount>4.20</amount></invoiceitem>
</items></invoice></data></message>";

        [Fact]
        public void CardPaymentAsksForTheTipAndReportsThePayment()
        {
            using (var pos = new RedirectorHarness())
            {
                pos.StartTerminal();
                // The payment is sent only after the input capability has been announced.
                pos.Expect("<caps>input</caps>");
                pos.Send(Payment);
                pos.Expect("<type>infotext</type>", "Bitte Karte einstecken");
                pos.Expect("<type>infotext</type>", "Betrag 11.20 EUR");
                // The tip question is a message box whose buttons include YES; typing YES answers
                // it and leads to the tip input request, where 2.50 is typed.
                Assert.Contains("<data_value><![CDATA[YES]]></data_value>", pos.Expect("<type>showmessagebox</type>", "Trinkgeld geben?"));
                pos.Type("YES");
                pos.Expect("<type>inputrequest</type>", "Trinkgeld");
                pos.Type("2.50");
                // The tip is reported on its own as tipamount, apart from the 11.20 amount, and
                // the done message also carries the receipt lines and a receipt count of 2.
                Assert.Contains("<status><![CDATA[success]]></status>", pos.Expect("<type>invoicepaymentstatus</type>"));
                string done = pos.Expect("<type>paymentcarddone</type>");
                Assert.Contains("<tendertype><![CDATA[C]]></tendertype>", done);
                Assert.Contains("<amount>11.20</amount>", done);
                Assert.Contains("<tipamount>2.50</tipamount>", done);
                Assert.Contains("Betrag EUR 11.20", done);
                Assert.Contains("<printreceipts>2</printreceipts>", done);
            }
        }

        [Fact]
        public void UnansweredPromptIsCancelledAndPaidWithoutTip()
        {
            using (var pos = new RedirectorHarness())
            {
                pos.StartTerminal(100m, 2000);
                pos.Expect("<caps>input</caps>");
                // Inserting an amount element makes 8.50 the payment amount instead of the item
                // sum; nobody answers the message box, so the redirector cancels the input and
                // pays with a tip of 0.00.
                pos.Send(Payment.Replace("<format>", "<amount>8.50</amount><format>"));
                pos.Expect("<type>showmessagebox</type>");
                pos.Expect("<type>inputcancelrequest</type>");
                string done = pos.Expect("<type>paymentcarddone</type>");
                Assert.Contains("<amount>8.50</amount>", done);
                Assert.Contains("<tipamount>0.00</tipamount>", done);
            }
        }

        [Fact]
        public void PaymentErrorsAreReportedAndTheProgramGoesOn()
        {
            using (var pos = new RedirectorHarness())
            {
                pos.StartTerminal(10m);
                pos.Expect("<caps>input</caps>");
                // A card start with empty data holds no transaction and only produces an info
                // text.
                pos.Send("<message><header><id>pos-1</id><type>paymentcardstartrequest</type><device>pos</device></header><data/></message>");
                pos.Expect("<type>infotext</type>", "Keine Transaktion in Request");

                // Without enabletip no prompt is shown; the terminal declines this payment, and
                // the decline comes back as the errormsg of an invoicepaymentstatus.
                pos.Send(Payment.Replace("<enabletip>true</enabletip>", ""));
                Assert.Contains("<errormsg><![CDATA[Zahlung abgelehnt]]></errormsg>", pos.Expect("<type>invoicepaymentstatus</type>"));

                // the terminal goes away while it asks for the tip
                pos.Send(Payment.Replace("<format>", "<amount>8.50</amount><format>"));
                pos.Expect("<type>showmessagebox</type>");
                // Stopping the terminal while the tip prompt is open makes the redirector report
                // the missing answer as an errormsg.
                pos.StopTerminal();
                Assert.Contains("<errormsg><![CDATA[Fehler: Keine Antwort auf Zahlungsanforderung erhalten!]]></errormsg>", pos.Expect("<type>invoicepaymentstatus</type>"));

                // With the terminal still stopped, a further payment gets error status, and a
                // hello sent afterwards is still echoed, so the program keeps running.
                pos.Send(Payment);
                Assert.Contains("<status><![CDATA[error]]></status>", pos.Expect("<type>invoicepaymentstatus</type>"));

                pos.Send("<message><header><id>pos-2</id><type>hello</type><device>pos</device></header></message>");
                pos.Expect("<type>hello</type>");
            }
        }

        [Fact]
        public void CardStartAndMessageBoxWriteWhatTheyHold()
        {
            // The XML written by ToXml is parsed again by the string constructor; EnableTip and
            // Amount survive, and Invoice stays null because none was set.
            var start = new POSConnection.POSMessages.POSMessagePaymentCardStart(new POSConnection.POSMessages.POSMessagePaymentCardStart { EnableTip = true, Amount = 8.50m }.ToXml());
            Assert.True(start.EnableTip);
            Assert.Equal(8.50m, start.Amount);
            Assert.Null(start.Invoice);

            var box = new POSConnection.POSMessages.PosMessageMessageBoxRequest { Text = "Nochmal?", Buttons = POSConnection.POSMessages.PosMessageMessageBoxRequest.Buttonscombination.ABORTRETRYIGNORE };
            // ABORTRETRYIGNORE writes one data_value per button, in the order ABORT, RETRY,
            // IGNORE.
            string xml = box.ToXML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP);
            Assert.Equal(new[] { "ABORT", "RETRY", "IGNORE" }, System.Text.RegularExpressions.Regex.Matches(xml, @"<data_value><!\[CDATA\[(\w+)\]\]>").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void CardDayEndReportsTheTerminalsLinesAndThePaperFormat()
        {
            using (var pos = new RedirectorHarness())
            {
                pos.StartTerminal(1000m, 2000);
                pos.Expect("<caps>input</caps>");
                // One payment without a tip makes 11.20 the only amount for the day-end.
                pos.Send(Payment.Replace("<enabletip>true</enabletip>", ""));
                pos.Expect("<type>paymentcarddone</type>");
                pos.Send(ProgramTests.PrintMessage(1)); // after a print the printer's paper is read again
                Assert.Contains("<status><![CDATA[done]]></status>", pos.Expect("<type>invoiceprintstatus</type>"));
                pos.Send("<message><header><id>pos-3</id><type>accountingcardstart</type><device>pos</device></header></message>");
                // The day-end reply lists the terminal's lines, with one payment summing to 11.20,
                // and a4 as the format.
                string done = pos.Expect("<type>accountingcarddone</type>");
                Assert.Contains("<done>True</done>", done);
                Assert.Contains("<format><![CDATA[a4]]></format>", done);
                Assert.Contains("<printline><![CDATA[Zahlungen 1]]></printline>", done);
                Assert.Contains("<printline><![CDATA[Summe EUR 11.20]]></printline>", done);
            }
        }
    }
}

// Stand-in for the payment terminal server that the redirector reaches at 127.0.0.1:5100 (PaymentServer.TcpPaymentClient).
// A request is one ParameterString line; it answers from the request itself: status lines without RC, then the final
// line with RC, RCMESS and OPMESS. READCARD reads a card, POSTPAY pays PAYAMT (declined over the limit; with ENABLETIP=1 it
// asks the cashier through the redirector's HID server on 127.0.0.1:8001 for a tip), DAYENDFORCED totals the payments taken.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GlobalFunctions;
using HID;

namespace PaymentTerminal
{
    public static class Program
    {
        static decimal limit = 1000m;
        static int promptTimeout = 30000;
        static int payments;
        static decimal total;

        // PaymentTerminal.exe [limit] [prompt timeout ms] [port]
        public static void Main(string[] args)
        {
            if (args.Length > 0) limit = decimal.Parse(args[0], CultureInfo.InvariantCulture);
            if (args.Length > 1) promptTimeout = int.Parse(args[1]);
            int port = args.Length > 2 ? int.Parse(args[2]) : 5100;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("payment terminal on 127.0.0.1:" + port + ", limit " + limit);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                    string line = reader.ReadLine();
                    if (line == null) continue;
                    Console.WriteLine("request: " + line);
                    Answer(new ParameterString(line), answer =>
                    {
                        Console.WriteLine("answer: " + answer.fullString);
                        writer.WriteLine(answer.fullString);
                    });
                }
            }
        }

        static ParameterString Message(string key, string text)
        {
            var p = new ParameterString("");
            p.Insert(key, text);
            return p;
        }

        static void Answer(ParameterString request, Action<ParameterString> send)
        {
            ParameterString result;
            switch (request.GetStrValue("CMD", ""))
            {
                case "READCARD":
                    send(Message("OPMESS", "Bitte Karte einstecken"));
                    result = Message("ISO2", "4711000000000001D2912");
                    result.Insert("RC", "1");
                    result.Insert("RCMESS", "Karte gelesen");
                    break;
                case "POSTPAY":
                    decimal amount = request.GetDecimalValue("PAYAMT", 0m);
                    send(Message("OPMESS", "Betrag " + amount.ToString("0.00", CultureInfo.InvariantCulture) + " EUR"));
                    if (amount > limit)
                    {
                        result = Message("RC", "5");
                        result.Insert("RCMESS", "Zahlung abgelehnt");
                        result.Insert("OPMESS", "Limit ueberschritten");
                        break;
                    }
                    decimal tip = request.GetStrValue("ENABLETIP", "0") == "1" ? AskTip() : 0m;
                    payments++;
                    total += amount + tip;
                    result = Message("RC", "1");
                    result.Insert("RCMESS", "Zahlung erfolgt");
                    result.Insert("TENDERCODE", "01");
                    result.Insert("TENDERTYPE", "C");
                    result.Insert("PAYAMT", amount, 2);
                    result.Insert("TIPAMOUNT", tip, 2);
                    result.Insert("RECEIPTS", "2");
                    result.Insert("RECPRT00", "Kartenzahlung " + request.GetStrValue("ISO2", ""));
                    result.Insert("RECPRT01", "Betrag EUR " + amount.ToString("0.00", CultureInfo.InvariantCulture));
                    result.Insert("RECPRT02", "Trinkgeld EUR " + tip.ToString("0.00", CultureInfo.InvariantCulture));
                    break;
                case "DAYENDFORCED":
                    send(Message("OPMESS", "Tagesabschluss laeuft"));
                    result = Message("RC", "1");
                    result.Insert("RCMESS", "Tagesabschluss erfolgt");
                    result.Insert("RECPRT00", "Tagesabschluss");
                    result.Insert("RECPRT01", "Zahlungen " + payments);
                    result.Insert("RECPRT02", "Summe EUR " + total.ToString("0.00", CultureInfo.InvariantCulture));
                    break;
                default:
                    result = Message("RC", "0");
                    result.Insert("RCMESS", "Unbekanntes Kommando");
                    break;
            }
            result.Insert("OPMESS", result.GetStrValue("OPMESS", result.GetStrValue("RCMESS", "")));
            send(result);
        }

        /// <summary>asks the cashier at the redirector's HID server: a yes/no question, then the tip</summary>
        static decimal AskTip()
        {
            var hid = new HIDclient("PaymentTerminal");
            var box = new HIDdevMSGBOX.Client("INPUT");
            var input = new HIDdevTEXTINPUT.Client("INPUT");
            hid.AssignDeviceStub(box);
            hid.AssignDeviceStub(input);
            try
            {
                if (hid.Initialize("127.0.0.1", 8001) != 0) return 0m;
                var clicked = HIDdevMSGBOX.BUTTONCLICKED.UNDEFINIED;
                var r = box.MsgBox(ref clicked, HIDdevMSGBOX.TYPE.QUESTION, promptTimeout, "Trinkgeld geben?", HIDdevMSGBOX.BUTTONSCOMBINATION.YESNO, HIDdevMSGBOX.COLOR.WHITE, TIMEOUTTYPE.HARD);
                Console.WriteLine("question: " + r + " " + clicked);
                if (r != HIDclient.DeviceStub.REQUESTRESULT.OK || clicked != HIDdevMSGBOX.BUTTONCLICKED.YES) return 0m;
                string text = "";
                r = input.GetText(ref text, promptTimeout, "", "Trinkgeld", TIMEOUTTYPE.HARD);
                Console.WriteLine("tip: " + r + " " + text);
                decimal tip;
                return r == HIDclient.DeviceStub.REQUESTRESULT.OK && decimal.TryParse(text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out tip) ? tip : 0m;
            }
            finally
            {
                hid.Shutdown();
            }
        }
    }
}

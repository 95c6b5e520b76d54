/*
 * Builds outgoing message XML for three types: paymentcarddone, invoicepaymentstatus and scanned.
 * Each is a header from POSMessageHeader followed by a data section whose values go through
 * XMLHelper.ToString. Each header uses the LocalTCP device type name both as sender id and,
 * lowercased, as device. Only POSMessagePaymentCardDone holds its values in properties; the other
 * two build the string straight from their arguments.
 */
using GlobalBasics;
using GlobalBasics.Invoice;
using WebSocketSharp;

namespace POSMessages
{
    /// <summary>
    /// Kartenzahlung fertig: die Zahlung (InvoicePayment) und was zu drucken ist
    /// </summary>
    public class POSMessagePaymentCardDone : POSMessage
    {
        public WebSocket Websocket { get; set; }
        public InvoicePayment InvoicePayment { get; set; }
        public int ReturnCode { get; set; }
        public string Message { get; set; }
        public bool NeedsSignature { get; set; }
        public int PrintReceipts { get; set; }
        public bool QuickPayment { get; set; }
        public string Format { get; set; }

        public string ToXML()
        {
            string s = "<message>";
            // The sender id is the LocalTCP type name as DeviceTypeToString returns it; the header
            // lowercases only the device element.
            s += POSMessageHeader.XML(DeviceTypeID.DeviceTypeToString(DeviceTypeID.DeviceType.LocalTCP), "paymentcarddone", DeviceTypeID.DeviceType.LocalTCP);
            s += "<data>";
            // The spaces before each element end up as text inside data.
            s += "    <returncode>" + XMLHelper.ToString(ReturnCode) + "</returncode>";
            s += "    <message>" + XMLHelper.ToString(Message) + "</message>";
            s += "    <needssignature>" + XMLHelper.ToString(NeedsSignature) + "</needssignature>";
            s += "    <printreceipts>" + XMLHelper.ToString(PrintReceipts) + "</printreceipts>";
            s += "    <quickpayment>" + XMLHelper.ToString(QuickPayment) + "</quickpayment>";
            s += "    <format>" + XMLHelper.ToString(Format) + "</format>";
            // InvoicePayment must be set, otherwise this line throws. Its XML follows the scalar
            // fields inside data.
            s += InvoicePayment.ToXML();
            s += "</data>";
            s += "</message>";
            return s;
        }
    }

    public static class POSMessageInvoicePaymentStatus
    {
        public static string ToXML(string status, string message)
        {
            string s = "<message>";
            s += POSMessageHeader.XML(DeviceTypeID.DeviceTypeToString(DeviceTypeID.DeviceType.LocalTCP), "invoicepaymentstatus", DeviceTypeID.DeviceType.LocalTCP);
            s += "<data>";
            // The message text goes into an element named errormsg, not message.
            s += "    <status>" + XMLHelper.ToString(status) + "</status>";
            s += "    <errormsg>" + XMLHelper.ToString(message) + "</errormsg>";
            s += "</data>";
            s += "</message>";
            return s;
        }
    }

    public static class POSMessageScanned
    {
        public static string ToXML(string barcode, int quantity)
        {
            string s = "<message>";
            s += POSMessageHeader.XML(DeviceTypeID.DeviceTypeToString(DeviceTypeID.DeviceType.LocalTCP), "scanned", DeviceTypeID.DeviceType.LocalTCP);
            s += "<data>";
            s += "    <barcode>" + XMLHelper.ToString(barcode) + "</barcode>";
            // The quantity is written as XMLHelper.ToString gives an int.
            s += "    <quantity>" + XMLHelper.ToString(quantity) + "</quantity>";
            s += "</data>";
            s += "</message>";
            return s;
        }
    }
}

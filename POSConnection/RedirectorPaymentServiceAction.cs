/*
 * Carries out a card payment for the invoice in a POSMessagePaymentCardStart. It reads the card,
 * then posts the payment through the base class's SendRequest, reporting each failure as an info
 * text plus an error payment status on the WebSocket. On success it fills InvoicePayment and
 * PaymentCardDoneMessage, which the caller sends afterwards, after first sending a success status.
 * A HID server with text-input and message-box processors holding the same WebSocket runs for the
 * length of the payment and is torn down on every exit.
 */
using System;
using System.Linq;
using GlobalBasics.Invoice;
using POSConnection.Payment;
using POSConnection.POSMessages;
using POSMessages;

namespace POSConnection
{
    public class RedirectorPaymentServiceAction : PaymentServiceAction
    {
        private POSMessagePaymentCardStart request;
        private Invoice invoice;

        // Hier kommt die Antwort rein
        // Nach erfolgter Zahlung ein paymentCardDone Objekt erstellen 
        private global::POSMessages.POSMessagePaymentCardDone paymentCardDoneMessage = null;

        /// <summary>
        /// Created only inside Run and cleared in its finally block, so it is non-null only while a
        /// payment is running.
        /// </summary>
        private HID.HIDserver hidServer = null;
        private HIDTextInput hidDevTextInput;
        private HIDMessageBox hidMsgBox;

        public bool QuickPayment { get; set; }

        private InvoicePayment invoicePayment;

        public RedirectorPaymentServiceAction(POSMessagePaymentCardStart request)
        {
            this.request = request;
            WebSocket = request.Websocket;
            invoice = request.Invoice;
            // Format is copied from the request and later passed unchanged into the done message.
            Format = request.Format;
        }

        public InvoicePayment InvoicePayment => invoicePayment;
        

        public string Format { get; set; }

        public void Run()
        {
            try
            {
                // Without an invoice, only an info text is sent: there is no payment status, no
                // HID server and no done message.
                if (request.Invoice == null)
                {
                    // Fehlermeldung
                    POSMessageInfoText m = new POSMessageInfoText();
                    m.Text = "Fehler: Keine Transaktion in Request geschickt!";
                    WebSocket.Send(m.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, false));
                    return;
                }

                // Device Processors an den HID Server anhängen
                hidServer = new HID.HIDserver("DalvifenPos", 8001);
                // Both processors are registered under the same name and share the WebSocket; the
                // server on port 8001 starts before the card is read, so it stays up for the whole
                // card read and payment.
                hidDevTextInput = new HIDTextInput("INPUT", WebSocket);
                hidServer.RegisterDeviceProcessorInstance(hidDevTextInput);
                hidMsgBox = new HIDMessageBox("INPUT", WebSocket);
                hidServer.RegisterDeviceProcessorInstance(hidMsgBox);
                hidServer.Start();

                var readCardRequest = new ReadCardRequest();
                var response = SendRequest(readCardRequest);

                // A null response means execution failed or the payment server was unreachable.
                // Like every later failure, this sends an info text with both flags false and an
                // error status, then returns, leaving the done message null.
                if (response == null)
                {
                    // Fehlermeldung
                    POSMessageInfoText m = new POSMessageInfoText();
                    m.Text = "Fehler: Keine Antwort auf Kartenleseanforderung erhalten!";
                    WebSocket.Send(m.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, false, false));
                    WebSocket.Send(global::POSMessages.POSMessageInvoicePaymentStatus.ToXML("error", m.Text));
                    return;
                }

                var readCardResponse = new ReadCardResponse(response.fullString);

                if (!readCardResponse.Succeeded)
                {
                    // Fehlermeldung
                    POSMessageInfoText m = new POSMessageInfoText();
                    m.Text = "Fehler: " + readCardResponse.ResultCodeMessage;
                    WebSocket.Send(m.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, false, false));
                    WebSocket.Send(global::POSMessages.POSMessageInvoicePaymentStatus.ToXML("error",readCardResponse.ResultCodeMessage));
                    return;
                }

                // Jetzt zahlen
                PostpayRequest payrequest = new PostpayRequest();
                payrequest.KT4Type = "RTX";
                // The amount due is the open rest of the invoice unless the request gives an
                // explicit amount. Example: Amount 50 and MoneyReceived 20 give 30; with
                // request.Amount 10 the payment is 10. TotalAmount stays the full invoice amount
                // in both cases.
                payrequest.PayAmount = invoice.Amount - invoice.MoneyReceived;
                payrequest.Items = new SerializedProductList(invoice.Items.OfType<InvoiceItem>());
                // Track data is passed only for the tracks the reader reports as read.
                if (readCardResponse.ISO2IsRead)
                {
                    payrequest.Iso2 = readCardResponse.ISO2;
                }
                if (readCardResponse.ISO1IsRead)
                {
                    payrequest.Iso1 = readCardResponse.ISO1;
                }
                if (request.Amount != null)
                {
                    payrequest.PayAmount = request.Amount.Value;
                }
                payrequest.TotalAmount = invoice.Amount;
                payrequest.PinCap = 1;

                // The invoice's own document number wins and the request's NextDocumentNo is the
                // fallback; with neither, the field is left unset.
                if (invoice.DocumentNo != null)
                {
                    payrequest.DocumentNumber = invoice.DocumentNo.Value;
                }
                else
                {
                    if (request.NextDocumentNo != null)
                    {
                        payrequest.DocumentNumber = request.NextDocumentNo.Value;
                    }
                }
                payrequest.Insert("SUPPORTSPETROL", "0");
                // ENABLETIP follows the request flag, while SUPPORTSPETROL is always 0.
                payrequest.Insert("ENABLETIP", request.EnableTip ? "1" : "0");

                response = SendRequest(payrequest);
                if (response == null)
                {
                    // Fehlermeldung
                    POSMessageInfoText m = new POSMessageInfoText();
                    m.Text = "Fehler: Keine Antwort auf Zahlungsanforderung erhalten!";
                    WebSocket.Send(m.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, false, false));
                    WebSocket.Send(global::POSMessages.POSMessageInvoicePaymentStatus.ToXML("error", m.Text));
                    return;
                }

                var payResponse = new PostPayResponse(response.fullString);

                if (!payResponse.Succeeded)
                {
                    // Fehlermeldung
                    POSMessageInfoText m = new POSMessageInfoText();
                    m.Text = "Fehler: " + payResponse.ResultCodeMessage;
                    WebSocket.Send(m.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, false, false));
                    WebSocket.Send(global::POSMessages.POSMessageInvoicePaymentStatus.ToXML("error", payResponse.ResultCodeMessage));
                    return;
                }

                invoicePayment = new InvoicePayment();
                invoicePayment.TenderCode = payResponse.TenderCode;
                invoicePayment.TenderType = payResponse.TenderType;
                invoicePayment.Amount = payResponse.PayAmount;
                invoicePayment.TipAmount = payResponse.TipAmount;
                // Each receipt line is appended followed by a newline, so lines A and B give Text
                // "A", newline, "B", newline.
                foreach (string line in payResponse.LinesRaw)
                {
                    invoicePayment.Text = invoicePayment.Text + line + Environment.NewLine;
                }

                //Fertig Nachricht vorbereiten
                paymentCardDoneMessage = new global::POSMessages.POSMessagePaymentCardDone();
                // Built only after a successful payment. ReturnCode, Message, signature need and
                // receipts come straight from the pay response, while ID and DeviceID come from
                // the request so the reply can be matched.
                paymentCardDoneMessage.Websocket = this.WebSocket;
                paymentCardDoneMessage.DeviceID = request.DeviceID;
                paymentCardDoneMessage.ID = request.ID;
                paymentCardDoneMessage.InvoicePayment = invoicePayment;
                paymentCardDoneMessage.ReturnCode = payResponse.ResultCode;
                paymentCardDoneMessage.Message = payResponse.ResultCodeMessage;
                paymentCardDoneMessage.NeedsSignature = payResponse.NeedsSignature;
                paymentCardDoneMessage.PrintReceipts = payResponse.Receipts;
                paymentCardDoneMessage.QuickPayment = request.QuickPayment;
                paymentCardDoneMessage.Format = Format;


                // The success status goes out before the caller sends the done message.
                WebSocket.Send(global::POSMessages.POSMessageInvoicePaymentStatus.ToXML("success", string.Empty));
            }
            catch (Exception ex)
            {
                // Any unexpected exception is reported the same way as the other failures, with
                // its message as the error text.
                POSMessageInfoText m = new POSMessageInfoText();
                m.Text = "Fehler: " + ex.Message;
                WebSocket.Send(m.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, false, false));
                WebSocket.Send(global::POSMessages.POSMessageInvoicePaymentStatus.ToXML("error", ex.Message));
            }
            finally
            {
                // Runs on every exit from the try, including the early returns; the field is reset
                // so that a later Run starts without a stale server.
                if (hidServer != null)
                {
                    hidServer.Dispose();
                    hidServer.Shutdown();
                    hidServer = null;
                }
            }
        }

        public global::POSMessages.POSMessagePaymentCardDone PaymentCardDoneMessage => paymentCardDoneMessage;
    }
}

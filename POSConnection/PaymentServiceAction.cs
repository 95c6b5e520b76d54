/*
 * Base for actions that talk to a local payment server. SendRequest runs one request over TCP and
 * blocks the calling thread until a final answer arrives, forwarding interim result texts to the
 * WebSocket as info messages along the way. Subclasses call SendRequest once per step, in
 * sequence, and must have WebSocket set first because the callbacks send on it.
 */
using System.Threading;
using POSConnection.POSMessages;
using PaymentServer;
using WebSocketSharp;

namespace POSConnection
{
    public abstract class PaymentServiceAction
    {
        public WebSocket WebSocket { get; set; }

        protected ManualResetEvent responseReceived = new ManualResetEvent(false);

        public Payment.PaymentResponse SendRequest(Payment.PaymentRequest paymentrequest)
        {
            // Every request gets the same fixed terminal fields and a new sequence number,
            // overwriting whatever the caller set.
            paymentrequest.PinpadId = paymentrequest.TerminalId = "123";
            paymentrequest.Language = "GERMAN";
            paymentrequest.OperatorId = 0;
            paymentrequest.SeqNo = Payment.PaymentRequest.GenerateNewSeqNo;

            Payment.PaymentResponse finalResponse = null;

            try
            {
                // Called for each result: asynchronous results are interim and are only shown,
                // while a non-asynchronous one is stored as the return value and releases the
                // wait.
                ResultDelegate cb = (res) =>
                {
                    var response = new Payment.PaymentResponse(res.fullString);
                    if (!string.IsNullOrEmpty(response.ResultCodeMessage))
                    {
                        POSMessageInfoText infotext = new POSMessageInfoText();
                        infotext.Text = response.ResultCodeMessage;
                        if (string.IsNullOrEmpty(infotext.Text)) infotext.Text = response.OperatorMessage;
                        if (!string.IsNullOrEmpty(infotext.Text))
                        {
                            WebSocket.Send(infotext.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, true));
                        }
                    }
                    if (!response.IsAsynchronous)
                    {
                        finalResponse = response;
                        responseReceived.Set();
                    }
                };

                // A new event per call keeps a signal left over from an earlier request from
                // releasing this wait at once.
                responseReceived = new ManualResetEvent(false);
                var tcpclient = new TcpPaymentClient(string.Format("{0}:{1}", "127.0.0.1", 5100));
                var s = new ExecutionDelegate(tcpclient.Execute);

                // The delegate itself is passed as the async state so that ExecutionCompleted can
                // recover the client, close it and end the call.
                s.BeginInvoke(paymentrequest, cb, Status, ExecutionCompleted, s);
                // Waits without a timeout; the wait ends when the callback sees a final response,
                // returning that response, or when execution fails, returning null.
                responseReceived.WaitOne();
                return finalResponse;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        private void ExecutionCompleted(System.IAsyncResult iar)
        {
            ExecutionDelegate s = (ExecutionDelegate)iar.AsyncState;
            TcpPaymentClient client = s.Target as TcpPaymentClient;
            client.Close();
            try
            {
                s.EndInvoke(iar);
            }
            catch (System.Exception ex)
            {
                // Zahlungsserver nicht erreichbar oder Verbindung abgebrochen: ohne Antwort weiter (SendRequest gibt null)
                HelperBasics.Logger.OTLogger.Debug("Payment server: " + ex.Message);
                responseReceived.Set();
            }
        }

        private void Status(GlobalFunctions.ParameterString res)
        {
            var response = new Payment.PaymentResponse(res.fullString);

            POSMessageInfoText infotextMessage = new POSMessageInfoText();
            infotextMessage.Text = response.ResultCodeMessage;
            if (string.IsNullOrEmpty(infotextMessage.Text)) infotextMessage.Text = response.OperatorMessage;
            if (!string.IsNullOrEmpty(infotextMessage.Text))
            {
                // Status texts are marked intermediate exactly when the response is asynchronous.
                WebSocket.Send(infotextMessage.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, response.IsAsynchronous));
            }
        }

    }
}

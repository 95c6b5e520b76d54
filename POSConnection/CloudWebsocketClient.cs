/*
 * Keeps the local device linked to the cloud server over one WebSocket and carries out the
 * server's requests on local hardware. The constructor wires the socket events, the optional proxy
 * and TLS settings, the barcode scanner and a 10-second reconnect timer. On every open the client
 * announces its capabilities, and scanned barcodes are pushed upstream. Each incoming message is
 * parsed and dispatched to a card payment, a card day-end or an invoice print, or else echoed
 * back. Results and errors return on the same socket, which all handlers and the payment actions
 * share.
 */
using System;
using System.Collections.Generic;
using GlobalBasics;

using System.IO;
using System.Security.Authentication;
using System.Timers;

using BarcodeReader;
using HelperBasics.Logger;
using POSConnection.POSMessages;
using POSMessages;

using WebSocketSharp;
using System.Drawing.Printing;

using HelperBasics;

namespace POSConnection
{
    public class CloudWebsocketClient
    {
        public bool IsConnected => ws.ReadyState == WebSocketState.Open;

        /// <summary>
        /// Runs on a timer thread every interval. It pings the server, logs the result and state,
        /// and calls the blocking Connect only when the socket is not Open, so an open link is left
        /// alone; a failed attempt is only logged and retried on the next tick.
        /// </summary>
        private void reconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            reconnectTimer.Enabled = true;
            OTLogger.Debug("Reconnect Timer elapsed ... ");
            bool pong = ws.Ping();
            if (!pong)
            {
                OTLogger.Debug("Did NOT receive a ping in a timely fashion ... this.ws.ReadyState: " + ws.ReadyState.ToString());
            }
            OTLogger.Debug("this.ws.ReadyState: " + ws.ReadyState.ToString());
            if (ws.ReadyState != WebSocketState.Open)
            {
                try
                {
                    OTLogger.Debug("Reconnecting ... ");
                    ws.Connect();
                }
                catch (Exception rce)
                {
                    OTLogger.Debug("Reconnecting failed: " + rce.Message);
                }
            }
        }

        /// <summary>
        /// use ws:// if you want unencrypted websocket connection
        /// use wss:// if you want SSL encrypted websocket connection
        /// </summary>
        private WebSocket ws = new WebSocket(GlobalBasics.Config.WebSocketConnectionDevice + "?localdeviceid=" + GlobalBasics.Config.LocalDeviceId);

        private BarcodeReader.BarcodeReader barcodeReader = new BarcodeReader.BarcodeReader();

        public BarcodeReader.BarcodeReader BarcodeReader
        {
            get { return this.barcodeReader; }
        }

        private System.Timers.Timer reconnectTimer = new System.Timers.Timer();

        public CloudWebsocketClient()
        {
            // Websocket Ereignisse
            ws.OnClose += Ws_OnClose;
            ws.OnError += Ws_OnError;
            // Handlers started this way may overlap, so two payment requests can run side by side
            // and interleave their sends on ws.
            ws.OnMessage += (sender, e) => System.Threading.Tasks.Task.Run(() => Ws_OnMessage(sender, e)); // eigener Thread: Zahlungen warten auf spätere Nachrichten (Eingaben)
            ws.OnOpen += Ws_OnOpen;

            if (!String.IsNullOrEmpty(Config.ProxyUrl))
            {
                ws.SetProxy(Config.ProxyUrl, Config.ProxyUsername, Config.ProxyPassword);
            }

            // For wss URLs a certificate is accepted only when the platform reports no SSL policy
            // errors, and only TLS 1.2 is offered; for ws URLs no SSL settings are touched.
            if (GlobalBasics.Config.WebSocketConnectionDevice.StartsWith("wss"))
            {
                ws.SslConfiguration.ServerCertificateValidationCallback =
                    (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
                ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
            }


            // Barcode Reader funktion
            this.barcodeReader.BarcodeScanned += barcodeReader_BarcodeScanned;

            // Config Datei laden
            if (File.Exists(GlobalBasics.Config.FileNameScanner))
            {
                this.barcodeReader.Set(GlobalBasics.Config.FileNameScanner);
            }

            // Reconnect Timer einrichten - alle 10 sec nachsehen
            reconnectTimer.Interval = 10000;
            reconnectTimer.Elapsed += reconnectTimer_Elapsed;
            // The timer is enabled here already, so even if Connect is never called, the first
            // tick after 10 seconds finds the socket not Open and connects it.
            reconnectTimer.Enabled = true;
        }

        private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            OTLogger.Debug("Connection Error ... " + e.Message);
        }

        private void Ws_OnClose(object sender, CloseEventArgs e)
        {
            OTLogger.Debug("Connection closed ... " + e.Reason);
        }

        /// <summary>
        /// Sent on every open, including each reconnect by the timer, so the server relearns the
        /// device after a dropped link; each of the three capabilities goes as its own capdevice
        /// message carrying LocalDeviceId.
        /// </summary>
        private void Ws_OnOpen(object sender, EventArgs e)
        {
            OTLogger.Debug("Connection open ... ");
            // Funktionen senden
            List<string> caps = new List<string>();
            caps.Add("print");
            caps.Add("cardpayment");
            caps.Add("input");

            foreach (var cap in caps)
            {
                var capDeviceMessage = new CapDeviceMessage();
                capDeviceMessage.Caps = cap;
                capDeviceMessage.Id = GlobalBasics.Config.LocalDeviceId;
                ws.Send(capDeviceMessage.ToXML());
            }
        }

        private void Ws_OnMessage(object sender, MessageEventArgs e)
        {

            // Nachrichten behandeln

            var msg = global::POSMessages.POSMessage.Create(e.Data);
            // When Create returns null the incoming data is dropped without any reply.
            if (msg == null) return;

            // Kartenzahlung wird angefordert
            if (msg is POSMessages.POSMessagePaymentCardStart)
            {
                try
                {
                    // The object initializer runs after the constructor, so ws replaces whatever
                    // socket the constructor copied from the request.
                    var act = new RedirectorPaymentServiceAction(msg as POSMessages.POSMessagePaymentCardStart)
                    {
                        WebSocket = ws
                    };

                    act.Run();

                    var paymentCardDone = act.PaymentCardDoneMessage;

                    // No done message exists when the payment stopped early; the action has then
                    // already sent its own error text.
                    if (paymentCardDone != null)
                    {
                        ws.Send(paymentCardDone.ToXML());
                    }
                }
                catch (Exception ex)
                {
                    // Fehlermeldung
                    POSMessageInfoText m = new POSMessageInfoText();
                    m.Text = ex.Message;
                    ws.Send(m.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, false, false));
                }
            }
            else if (msg is POSMessageAccountingCardStart)
            {
                try
                {
                    var startAccountingCard = msg as POSMessageAccountingCardStart;
                    var act = new RedirectorCardDayendAction(startAccountingCard)
                    {
                        WebSocket = ws
                    };

                    act.Run();

                    var done = act.PosMessageDone;

                    // Format hinzufügen
                    string format = "";
                    // Derives the receipt paper format from the configured printer's default page
                    // size. Example: default kind A4 gives "a4"; Letter gives "letter", which maps
                    // to "bon"; a custom size named "A4" also gives "a4". Exceptions here are
                    // swallowed so the day-end result is still sent, and with no printer
                    // configured Format is not assigned.
                    try
                    {
                        // falls das default drucker Format a4 ist, dann a4 verwenden, sonst bon
                        if (!String.IsNullOrEmpty(GlobalBasics.Config.Printer))
                        {
                            var ps = new PrinterSettings();
                            ps.PrinterName = Config.Printer;
                            // Mono liest Kind nach dem ersten Druck als Custom, der Papiername bleibt
                            PaperSize paper = ps.DefaultPageSettings.PaperSize;
                            format = (paper.Kind == PaperKind.Custom ? paper.PaperName : paper.Kind.ToString()).ToLower();
                            if (format.Equals("a4",StringComparison.InvariantCultureIgnoreCase))
                            {
                                format = "a4";
                            }
                            else
                            {
                                format = "bon";
                            }

                            done.Format = format;
                        }
                    }
                    catch (Exception ex)
                    {
                        
                    }

                    if (done != null)
                    {
                        ws.Send(done.ToXML());
                    }
                    else
                    {
                        // Fehlermeldung
                        POSMessageInfoText m = new POSMessageInfoText();
                        m.Text = "Keine Tagesende erhalten!";
                        ws.Send(m.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, false));
                    }
                }
                catch (Exception ex)
                {
                    // Fehlermeldung
                    POSMessageInfoText m = new POSMessageInfoText();
                    m.Text = ex.Message;
                    ws.Send(m.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, false));
                }
            }
            // Drucknachricht erhalten
            else if (msg.GetType() == typeof(global::POSMessages.POSMessageInvoicePrint))
            {
                // Print start
                try
                {
                    (msg as global::POSMessages.POSMessageInvoicePrint).Print(GlobalBasics.Config.Printer);
                    // A done status is sent only after Print returns; any exception, including one
                    // from the printer, sends an error status with the full exception text
                    // instead.
                    ws.Send(POSMessages.POSMessageInvoicePrintStatus.ToXML("done", ""));
                }
                catch (Exception ex)
                {
                    OTLogger.Debug("S-R-P :: " + ex.Message);
                    ws.Send(POSMessages.POSMessageInvoicePrintStatus.ToXML("error", ex.ToString()));
                }
            }
            else
            {
                // Reached by every other message type, including subclasses of
                // POSMessageInvoicePrint, since the print branch compares exact types; the type is
                // logged and the raw text is sent back to the server unchanged.
                OTLogger.Debug("S-R-P :: " + msg.Type);
                ws.Send(e.Data);
            }
        }

        public void Connect()
        {
            OTLogger.Debug("Connecting ... ");
            // Enabling the timer first means a failed or dropped first connection is retried on
            // the next tick.
            this.reconnectTimer.Enabled = true;
            ws.Connect();
        }

        public void ConnectAsync()
        {
            OTLogger.Debug("Connecting ... ");
            this.reconnectTimer.Enabled = true;
            ws.ConnectAsync();
        }

        public void Disconnect()
        {
            OTLogger.Debug("Disconnecting ... ");
            // The timer is stopped before closing so that its next tick does not find a closed
            // socket and reconnect it.
            this.reconnectTimer.Enabled = false;
            ws.Close();
        }

        #region Event Handler

        private void barcodeReader_BarcodeScanned(object sender, BarcodeReader.BarcodeReader.DataReceivedEventArgs e)
        {
            // An Server senden
            try
            {
                // The barcode is trimmed before sending; a failed send is only logged, so a scan
                // made while offline is lost rather than queued.
                ws.Send(POSMessageScanned.ToXML(e.BarcodeNo.Trim(), 1));
            }
            catch (Exception ex)
            {
                OTLogger.Debug(ex.Message);
            }
        }

        #endregion
    }
}

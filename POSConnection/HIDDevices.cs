/*
 * Passes the payment terminal's text prompts and message boxes to the POS over a WebSocket and
 * turns the POS's input reply into a return code: 0 with an answer, -1 on timeout and -2 on
 * cancel. Both servers build a request message and go through Ask. Ask subscribes a temporary
 * OnMessage handler, sends the request and waits on an event until an input message arrives or the
 * time runs out. It always unsubscribes the handler before returning.
 */
using System;
using System.Threading;
using GlobalBasics;
using HID;
using POSConnection.POSMessages;
using WebSocketSharp;

namespace POSConnection
{
    /// <summary>
    /// Texteingabe des Zahlungsterminals: die Frage geht als inputrequest an den POS, die Antwort kommt als input zurück
    /// </summary>
    public class HIDTextInput : HIDdevTEXTINPUT.Server
    {
        private WebSocket webSocket;

        public HIDTextInput(string _ID, WebSocket webSocket)
            : base(_ID)
        {
            this.webSocket = webSocket;
        }

        /// <summary>
        /// The current text is the prompt when label is null or empty. On success it is replaced by
        /// the reply, and a null input becomes "".
        /// </summary>
        public override int GetText(ref string text, string label, TimeoutInfo ti)
        {
            PosMessageInputRequest request = new PosMessageInputRequest();
            request.Text = string.IsNullOrEmpty(label) ? text : label;
            POSMessageInput answer = Ask(webSocket, request.ToXML("server", DeviceTypeID.DeviceType.LocalTCP), ti);
            if (answer == null) return -1;
            if (answer.Cancel) return -2;
            text = answer.Input ?? "";
            return 0;
        }

        /// <summary>
        /// Images are not passed to the POS; this call does nothing.
        /// </summary>
        public override void SetImage(System.Drawing.Bitmap bitmap)
        {
        }

        /// <summary>
        /// Sendet die Anfrage an den POS und wartet auf seine input-Nachricht; nach Ablauf der Zeit inputcancelrequest und null
        /// </summary>
        public static POSMessageInput Ask(WebSocket webSocket, string requestXml, TimeoutInfo ti)
        {
            POSMessageInput answer = null;
            ManualResetEvent received = new ManualResetEvent(false);
            // The handler runs on the socket's receive thread. Other message types, and unreadable
            // XML for which Create returns null, are ignored, so only an input message ends the
            // wait.
            EventHandler<MessageEventArgs> onMessage = (sender, e) =>
            {
                POSMessageInput input = global::POSMessages.POSMessage.Create(e.Data) as POSMessageInput;
                if (input != null)
                {
                    answer = input;
                    received.Set();
                }
            };

            // Subscribing before Send means a reply that arrives at once is not missed.
            webSocket.OnMessage += onMessage;
            try
            {
                webSocket.Send(requestXml);
                // NOTIMEOUT or ms <= 0 waits without limit; ms = 30000 waits 30 seconds.
                int timeout = (ti.type == TIMEOUTTYPE.NOTIMEOUT || ti.ms <= 0) ? Timeout.Infinite : ti.ms;
                if (!received.WaitOne(timeout))
                {
                    // On timeout the POS is told to close its prompt with an inputcancelrequest,
                    // and the caller gets null, which means -1.
                    webSocket.Send(new PosMessageInputCancelRequest().XML("server", DeviceTypeID.DeviceType.LocalTCP));
                    return null;
                }
                return answer;
            }
            finally
            {
                // Unsubscribing in finally keeps later input messages from reaching a request that
                // has already finished.
                webSocket.OnMessage -= onMessage;
                received.Close();
            }
        }
    }

    /// <summary>
    /// Meldung des Zahlungsterminals mit Knöpfen: showmessagebox an den POS, der gewählte Knopf (data_value) kommt als input zurück
    /// </summary>
    public class HIDMessageBox : HIDdevMSGBOX.Server
    {
        private WebSocket webSocket;

        public HIDMessageBox(string _ID, WebSocket webSocket)
            : base(_ID)
        {
            this.webSocket = webSocket;
        }

        public override int MsgBox(ref HIDdevMSGBOX.BUTTONCLICKED buttonclicked, HIDdevMSGBOX.TYPE type, string text, HIDdevMSGBOX.BUTTONSCOMBINATION buttonscombination, HIDdevMSGBOX.COLOR color, TimeoutInfo ti)
        {
            PosMessageMessageBoxRequest request = new PosMessageMessageBoxRequest();
            request.Text = text;
            // These casts go by the enums' numeric values, so both enums of each pair must keep
            // the same numbering.
            request.MsgBoxType = (PosMessageMessageBoxRequest.MessageBoxType)type;
            request.MsgBoxColor = (PosMessageMessageBoxRequest.MessageBoxColor)color;
            request.Buttons = (PosMessageMessageBoxRequest.Buttonscombination)buttonscombination;
            POSMessageInput answer = HIDTextInput.Ask(webSocket, request.ToXML("server", DeviceTypeID.DeviceType.LocalTCP), ti);
            if (answer == null) return -1;
            if (answer.Cancel) return -2;
            // The reply text, the chosen button's data_value, is converted with StringToEnum, with
            // UNDEFINIED passed as the fallback.
            buttonclicked = HIDsys.StringToEnum(answer.Input ?? "", HIDdevMSGBOX.BUTTONCLICKED.UNDEFINIED);
            return 0;
        }
    }
}

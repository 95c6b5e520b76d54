/*
 * Runs a card day-end on the payment server and turns the answer into a
 * POSMessageAccountingCardDone carrying the request's DeviceID and ID. Any failure, including no
 * answer, sends an error info text on the WebSocket and yields a done message with Done false and
 * no print lines. A normal return of Run therefore always leaves PosMessageDone set.
 */
using System;
using System.Collections.Generic;
using GlobalBasics;
using POSConnection.POSMessages;

namespace POSConnection
{
    public class RedirectorCardDayendAction : PaymentServiceAction
    {
        private POSMessageAccountingCardStart request;
        
        private POSMessageAccountingCardDone posMessageDone;

        public POSMessageAccountingCardDone PosMessageDone => posMessageDone;
        
        private List<string> printLines;
        private bool done;

        public RedirectorCardDayendAction(POSMessageAccountingCardStart request)
        {
            this.request = request;
            // The socket comes from the request here; a caller may replace it afterwards, and it
            // must be set before Run because errors are sent on it.
            this.WebSocket = request.Websocket;
        }

        public List<string> PrintLines => printLines;

        public bool Done => done;

        public void Run()
        {
            try
            {
                Payment.DayEndRequest dayEndRequest = new Payment.DayEndRequest();
                var response = SendRequest(dayEndRequest);
                if (response == null)
                {
                    throw new Exception("Keine Antwort auf Tagesabschlussanforderung erhalten!");
                }

                posMessageDone = new POSMessageAccountingCardDone();
                posMessageDone.Done = response.Succeeded;
                posMessageDone.PrintLines = response.LinesRaw;
                posMessageDone.DeviceID = request.DeviceID;
                posMessageDone.ID = request.ID;
            }
            catch (Exception ex)
            {
                // Fehlermeldung
                POSMessageInfoText m = new POSMessageInfoText();
                m.Text = "Fehler: " + ex.Message;
                WebSocket.Send(m.XML("server", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP, false));

                posMessageDone = new POSMessageAccountingCardDone();
                posMessageDone.Done = false;
                posMessageDone.PrintLines = new List<string>();
                posMessageDone.DeviceID = request.DeviceID;
                posMessageDone.ID = request.ID;
            }
        }

    }
    
}

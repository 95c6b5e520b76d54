/*
 * Asks the local device to run a card day-end; the message has only a header of type
 * accountingcardstart and no data.
 */
using System.Xml.XPath;
using GlobalBasics;
using GlobalBasics.Invoice;
using POSMessages;
using WebSocketSharp;

namespace POSConnection.POSMessages
{
    public class POSMessageAccountingCardStart : POSMessage
    {
        /// <summary>
        /// The day-end action's constructor copies this socket, but the WebSocket client then sets
        /// the action's socket itself.
        /// </summary>
        public WebSocket Websocket { get; set; }

        public POSMessageAccountingCardStart()
        {
            
        }

        public POSMessageAccountingCardStart(string XML)
            : base(XML)
        {

        }

        public string ToXML()
        {
            string s = "<message>";
            s += POSMessageHeader.XML(GlobalBasics.DeviceTypeID.DeviceTypeToString(GlobalBasics.DeviceTypeID.DeviceType.LocalTCP), "accountingcardstart", GlobalBasics.DeviceTypeID.DeviceType.LocalTCP);
            s += "</message>";
            return s;
        }

    }
}

/*
 * Carries the result of a card day-end: whether it succeeded, the receipt lines to print and the
 * paper format. It is either parsed from server XML through the XML constructor or built in code
 * and serialized with ToXML, as the day-end action and the WebSocket client do.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using GlobalBasics;
using GlobalBasics.Invoice;
using POSMessages;

namespace POSConnection.POSMessages
{
    public class POSMessageAccountingCardDone : POSMessage
    {

        private string format;
        public string Format
        {
            get { return format; }
            set { format = value; }
        }

        /// <summary>
        /// Starts empty so that a message built in code serializes an empty printlines element when
        /// no lines are set.
        /// </summary>
        public List<string> PrintLines = new List<string>();

        public POSMessageAccountingCardDone()
        {

        }

        public POSMessageAccountingCardDone(string XML)
            : base(XML)
        {
            setPosMessage(this);
        }

        public bool Done { get; set; }

        private void setPosMessage(POSMessage msg)
        {
            this.PrintLines = new List<string>();

            this.format = XMLHelper.getAsString(this.xPathNav, "/message/data/format");

            XPathNodeIterator it = this.xPathNav.Select("message/data/printlines/printline");

            while (it.MoveNext())
            {
                string printline = it.Current.Value;
                this.PrintLines.Add(printline);
            }

            // When the done lookup gives null, Done is false.
            this.Done = XMLHelper.getAsBoolean(this.xPathNav, "message/data/done") ?? false;
        }

        public string ToXML()
        {
            string s = "<message>";
            // The header names LocalTCP as sender and uses type accountingcarddone; format, done
            // and each print line follow in the data element in that order.
            s += global::POSMessages.POSMessageHeader.XML(DeviceTypeID.DeviceTypeToString(DeviceTypeID.DeviceType.LocalTCP), "accountingcarddone", DeviceTypeID.DeviceType.LocalTCP);
            s += "<data>";
            s += "    <format>" + XMLHelper.ToString(this.Format) + "</format>";
            s += "    <done>" + XMLHelper.ToString(this.Done) + "</done>";
            s += "<printlines>";
            foreach (var printLine in this.PrintLines)
            {
                s += "<printline>" + XMLHelper.ToString(printLine) + "</printline>";
            }
            s += "</printlines>";
            s += "</data>";
            s += "</message>";
            return s;
        }
    }
}

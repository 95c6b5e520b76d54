/*
 * Asks for text input with a prompt; the prompt is read from /message/data/text when parsed and
 * written back in a CDATA section of an inputrequest message by ToXML.
 */
using System;
using System.Xml.XPath;
using GlobalBasics;
using static GlobalBasics.DeviceTypeID;
using POSMessages;

namespace POSConnection.POSMessages
{
    public class PosMessageInputRequest : POSMessage
    {
        public string Text { get; set; }

        public PosMessageInputRequest()
        {

        }

        public PosMessageInputRequest(string XML)
            : base(XML)
        {
            setPOSMessage(this);
        }

        private void setPOSMessage(POSMessage msg)
        {
            Text = getAsString("/message/data/text", null);
        }

        public string ToXML(string sender, DeviceType DeviceType)
        {
            string s = "<message>" + Environment.NewLine;
            s += POSMessageHeader.XML(sender, "inputrequest", DeviceType);
            s += "<data>" + Environment.NewLine;
            // Text is placed in CDATA verbatim; a null Text gives an empty section.
            s += "   <text><![CDATA[" + Text + "]]></text>" + Environment.NewLine;
            s += "</data>" + Environment.NewLine;
            s += "</message>";
            return s;
        }
    }
    
}

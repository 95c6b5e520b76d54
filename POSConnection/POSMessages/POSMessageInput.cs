/*
 * Reads a user's answer from server XML: the entered value and whether the input was cancelled;
 * both can only be set by parsing.
 */
using System.Xml.XPath;
using GlobalBasics;
using GlobalBasics.Invoice;
using POSMessages;

namespace POSConnection.POSMessages
{
    public class POSMessageInput : POSMessage
    {
        private string input;
        private bool cancel;

        public string Input
        {
            get { return input; }
        }

        public bool Cancel
        {
            get { return cancel; }
        }
        
        public POSMessageInput(string XML)
            : base(XML)
        {
            setPOSMessage(this);
        }

        private void setPOSMessage(POSMessage msg)
        {
            input = XMLHelper.getAsString(xPathNav, "/message/data/value");
            // When the cancel lookup gives null, Cancel is false.
            cancel = XMLHelper.getAsBoolean(xPathNav, "/message/data/cancel") ?? false;
        }
        
    }
}

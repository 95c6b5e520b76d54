/*
 * Produces the XML for an invoice print status message: a message element with a header of type
 * invoiceprintstatus and a data element carrying a status and an error message.
 */
using GlobalBasics;

using POSMessages;

namespace POSConnection.POSMessages
{
    public class POSMessageInvoicePrintStatus : POSMessage
    {
        public POSMessageInvoicePrintStatus(string XML)
            : base(XML)
        {
            POSMessage msg = new POSMessage(XML);
            this.setPOSMessage(msg);
        }

        public override void Run()
        {
            
        }

        /// <summary>
        /// Static, so no instance is needed. The header's sender string and device type both come
        /// from DeviceType.UNDEFINED, and each value passes through XMLHelper.ToString before it is
        /// placed between its tags.
        /// </summary>
        public static string ToXML(string status, string errorMessage)
        {
            string msg = "<message>";
            msg += POSMessageHeader.XML(GlobalBasics.DeviceTypeID.DeviceTypeToString(GlobalBasics.DeviceTypeID.DeviceType.UNDEFINED), "invoiceprintstatus", GlobalBasics.DeviceTypeID.DeviceType.UNDEFINED);
            msg += "    <data>";
            msg += "        <status>" + XMLHelper.ToString(status) + "</status>";
            msg += "        <errormsg>" + XMLHelper.ToString(errorMessage) + "</errormsg>";
            msg += "    </data>";
            msg += "</message>";

            return msg;
        }

        private void setPOSMessage(POSMessage msg)
        {

        }
    }
}

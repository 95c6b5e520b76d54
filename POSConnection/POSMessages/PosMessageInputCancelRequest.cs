/*
 * Tells the other side to withdraw a pending input request; both serializers emit only a header of
 * type inputcancelrequest, with no data element.
 */
using System.Xml.XPath;
using GlobalBasics;
using GlobalBasics.Invoice;
using static GlobalBasics.DeviceTypeID;
using POSMessages;

namespace POSConnection.POSMessages
{
    public class PosMessageInputCancelRequest : POSMessage
    {
        
        public PosMessageInputCancelRequest()
        {
            
        }

        public PosMessageInputCancelRequest(string XML)
            : base(XML)
        {
        }

        public string XML(string sender, DeviceType DeviceType, bool? showLoadingScreen = null)
        {
            string s = "<message>" + System.Environment.NewLine;
            s += POSMessageHeader.XML(sender, "inputcancelrequest", DeviceType);
            s += "</message>";
            return s;
        }

        /// <summary>
        /// Static, so callers can build the cancel message without creating an instance; the result
        /// matches the instance XML method for the same sender and device type.
        /// </summary>
        public static string ToXML(string sender, DeviceType DeviceType, string text)
        {
            string s = "<message>" + System.Environment.NewLine;
            s += POSMessageHeader.XML(sender, "inputcancelrequest", DeviceType);
            s += "</message>";
            return s;
        }
    }
}

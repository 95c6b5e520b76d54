/*
 * Collects XML request fragments, each under a unique requestID, and sends them together in one
 * HID REQ message through an HIDclient.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using NLog;

namespace HID
{
    public class Macro
    {
        public List<request> requestlist;
        Logger logger = LogManager.GetLogger("HID");

        public Macro()
        {
            requestlist = new List<request>();
        }

        /// <summary>
        /// Returns -99 for a null client, -1 when the exchange fails and 0 otherwise; the reply is
        /// not examined. With requests &lt;A/&gt; and &lt;B/&gt; the text sent is
        /// &lt;HID&gt;&lt;REQ&gt;&lt;A/&gt;&lt;B/&gt;&lt;/REQ&gt;&lt;/HID&gt;, waiting up to 10000
        /// ms.
        /// </summary>
        public int Execute(HIDclient hc) {

            // Build xml
            if (hc == null) return -99;
            
            string xmlsend;
            string xmlreceive = "";

            xmlsend =  "<HID><REQ>";
            for (int i = 0; i < requestlist.Count; i++)
                xmlsend += requestlist[i].xmlrequest;
            xmlsend += "</REQ></HID>";

            int result = hc.SendReceive(xmlsend, ref xmlreceive, 10000);
            if (result != 0) return -1;
            return 0;
        }

        public void Clear()
        {
            requestlist.Clear();
        }

        /// <summary>
        /// Returns false and adds nothing when requestID is already listed; requests keep their
        /// append order.
        /// </summary>
        public bool Append(string requestID, string xmlrequest) { 
            // check if exists already
            for (int i = 0; i < requestlist.Count; i++)
                if (requestID == requestlist[i].requestID) return false;

            requestlist.Add(new request(xmlrequest, requestID));
            return true;
        }

        public class request
        {
            public string requestID;
            public string xmlrequest;
            /// <summary>
            /// Takes the XML first and the ID second, the reverse of Append.
            /// </summary>
            public request( string _xmlrequest, string _requestID ) { 
                requestID = _requestID;
                xmlrequest = _xmlrequest;
            }
        }

    }
}

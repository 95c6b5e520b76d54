/*
 * Keeps one TCP connection to a HID server and exchanges XML requests with it, tracking the
 * connection in a STATE value. Initialize opens the socket and confirms the server with a PING
 * whose reply supplies SERVERNAME. SendReceive then wraps each XML text in an HIDsys packet
 * carrying the client's guid and a growing sequence number, and waits for one reply. Device stubs
 * registered here point back at the client through hidClient, which Shutdown clears and Initialize
 * sets again.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Xml;
using NLog;

namespace HID
{
    public class HIDclient : IDisposable
    {
        //PROTECTED VARIABLES
        protected Logger logger = LogManager.GetLogger("HID");

        //PUBLIC CLASSES/ENUMERATORS
        public enum STATE
        {
            /// <summary>
            /// The ts values are set only while Initialize or Shutdown runs; ERROR comes from a
            /// failed SendReceive or a failed close in Shutdown, and only Shutdown leaves it.
            /// </summary>
            DISCONNECTED = 1,
            tsCONNECTING = 2,
            CONNECTED = 3,
            tsDISCONNECTING = 4,
            ERROR = 99
        }

        //INNER CLASSES
        
        #region DEVICESTUB_FAMILY
        public abstract class DeviceStub
        {
            public string REQUESTNAME;
            public string ID;
            /// <summary>
            /// Set by AssignDeviceStub and Initialize and cleared by Shutdown and
            /// UnassignDeviceStub; null means the stub is not bound to any client.
            /// </summary>
            public HIDclient hidClient;

            protected Logger logger = LogManager.GetLogger("HID");
            
            /// <summary>
            /// Both values are stored in upper case, so AssignDeviceStub treats names that differ
            /// only in case as duplicates; a null argument throws on ToUpper.
            /// </summary>
            public DeviceStub(string _REQUESTNAME, string _ID)
            {
                REQUESTNAME = _REQUESTNAME.ToUpper();
                ID = _ID.ToUpper();
                hidClient = null;
            }

            /// <summary>
            /// Zero means success and each other member is negative; several names share a value,
            /// so a switch on this enum cannot have separate cases for a name and its alias.
            /// </summary>
            public enum REQUESTRESULT {
                OK = 0,
                COMMUNICATION_ERROR = -1,
                CANCELBYUSER = -2,
                UNSPECIFIEDERROR = -3,
    
                REQUESTTIMEOUT = -4,

                ERROR_DEVICENOTASSIGNEDTOHIDCLIENT = -99,

                ERROR_DEVICESELECTION = -300,
                ERROR_LOCKING = -301,
                ERROR_PREPROCESSING = -302,
                ERROR_PROCESSING = -303,
                ERROR_UNLOCKING = -304,

                ERROR_SERVERPROBLEM = -399,
                ERROR_UNKNOWN = -400,

                // names under which the device stubs (MSGBOX, TEXTINPUT) report the same results
                DEVICE_NOT_FOUND = ERROR_DEVICENOTASSIGNEDTOHIDCLIENT,
                ERROR_WRONGIMPLEMENTATION = ERROR_DEVICENOTASSIGNEDTOHIDCLIENT,
                ERROR_REQUEST_NACK = COMMUNICATION_ERROR,
                ERROR_COMM = COMMUNICATION_ERROR,
                ERROR_BUSY_DEVICESELECTION = ERROR_DEVICESELECTION,
                ERROR_BUSY_LOCKING = ERROR_LOCKING,
                ERROR_BUSY_PREPROCESSING = ERROR_PREPROCESSING,
                ERROR_BUSY_PROCESSING = ERROR_PROCESSING,
                ERROR_BUSY_UNLOCKING = ERROR_UNLOCKING,
                ERROR_BUSY_UNDEFINED = ERROR_SERVERPROBLEM,
                ERROR_RESULT = ERROR_SERVERPROBLEM,
                ERROR_TIMEOUT_AUTOMATICALLY = REQUESTTIMEOUT,
                REQUEST_TIMEDOUT = REQUESTTIMEOUT,
                ERROR_TIMEOUT_INTERRUPTED_BY_HOST = CANCELBYUSER,
                REQUEST_CANCELLED = CANCELBYUSER,
                ERROR_REQUEST_ACCEPTED_DESPITE_SOME_TROUBLES = UNSPECIFIEDERROR,
                ERROR_TEST = UNSPECIFIEDERROR,
                ERROR_RESULT_NACK = ERROR_UNKNOWN,
                ERROR_CORRUPTRESULT = ERROR_UNKNOWN,
            }
        }
        #endregion DEVICESTUB_FAMILY

        public Socket socket;
        public STATE state;
        public string ServerIP;
        public int ServerPort;
        public string SERVERNAME;
        public Guid guid;
        /// <summary>
        /// Stubs stay in this list across Shutdown and Initialize; only UnassignDeviceStub removes
        /// them.
        /// </summary>
        List<DeviceStub> devicestublist;
        /// <summary>
        /// SendReceive uses this value and then increments it, so the first request carries 1.
        /// </summary>
        public int seqnum;
        public string CLIENTNAME;

        public HIDclient(string _CLIENTNAME) 
        {
            state = STATE.DISCONNECTED;
            ServerIP = "";
            ServerPort = 0;
            guid = Guid.NewGuid();
            seqnum = 1;
            devicestublist = new List<DeviceStub>();
            CLIENTNAME = _CLIENTNAME;
        }

        /// <summary>
        /// Returns 0 if already CONNECTED, without comparing addresses, and -1 when a connect or
        /// disconnect is in progress, in ERROR, or when connecting or the ping fails.
        /// </summary>
        public int Initialize( string _ServerIP, int _ServerPort)
        {
            if (state == STATE.CONNECTED) return 0; // CONNECTED
            if (state != STATE.DISCONNECTED) return -1; // BUSY
            state = STATE.tsCONNECTING;

            // SET ADDRESS
            try {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
               socket.Connect(_ServerIP, _ServerPort);
            }
            catch( Exception localex ) {
                logger.Trace("ERROR: " + localex.Message);
                // Closing the socket and returning to DISCONNECTED lets Initialize be called again
                // after a connect failure.
                if (socket != null) socket.Close();
                state = STATE.DISCONNECTED;
                return -1;
                }

            ServerIP = _ServerIP;
            ServerPort = _ServerPort;

            // CONNECTED is set before the ping because Shutdown does nothing in DISCONNECTED and
            // could not otherwise close the socket when the ping fails.
            state = STATE.CONNECTED;

            // PING
            if (Ping() != 0)
            {
                Shutdown();
                return -1;
            }

            // Communicate to all assigned ds
            for (int i = 0; i < devicestublist.Count; i++)
                devicestublist[i].hidClient = this;

            return 0;
        }

        /// <summary>
        /// From CONNECTED or ERROR this unbinds all stubs, closes the socket and clears the server
        /// details. If Close throws, state becomes ERROR and -1 is returned with ServerIP and
        /// socket still set.
        /// </summary>
        public int Shutdown() {

            // Communicate to all assigned ds
            if ((state == STATE.DISCONNECTED) || (state == STATE.tsDISCONNECTING)) return 0;

            for (int i = 0; i < devicestublist.Count; i++)
                devicestublist[i].hidClient = null;

            // SHUTDOWN
            state = STATE.tsDISCONNECTING;

            try {
                socket.Close();
            }
            catch {
                state = STATE.ERROR;
                return -1;
            }

            ServerIP = "";
            ServerPort = 0;
            socket = null;
            SERVERNAME = "";

            state = STATE.DISCONNECTED;


            return 0;
        }

        /// <summary>
        /// Waits up to 3000 ms; returns -1 when the exchange fails, the reply is not XML, or it
        /// lacks an HID element with a servername attribute, since the null lookup then throws
        /// inside the try.
        /// </summary>
        public int Ping() { 
            string xmlSend = "<HID><PING clientname='"+CLIENTNAME+"' /></HID>";
            string xmlReceive = "";
            int result = SendReceive( xmlSend, ref xmlReceive, 3000);
            if (result != 0) return -1;
            try
            {
                XmlDocument xrx = new XmlDocument();
                xrx.LoadXml(xmlReceive);
                string servername_str = xrx.SelectSingleNode("//HID").Attributes.GetNamedItem("servername").Value;
                SERVERNAME = servername_str;
            }
            catch
            {
                return -1;
            }
            return 0;
        }


        /// <summary>
        /// Returns 0 with the reply text, or -2 after a failed send or receive, leaving xmlReceive
        /// empty and state at ERROR. The sequence number is used up even when sending fails.
        /// </summary>
        public int SendReceive( string xmlSend, ref string xmlReceive, int timeout_ms) {

            xmlReceive = "";

            HIDsys.HIDprotocol pSend = new HIDsys.HIDprotocol(seqnum++, guid, xmlSend);
            logger.Trace("Sending request!");
            int result = HIDsys.ProtoSend(socket, ref pSend);
            if (result != 0)
            {
                logger.Trace("Sending request failed!");
                logger.Error("SendReceive: ProtoSend(..) error");
                state = STATE.ERROR;
                return -2; 
            }

            HIDsys.HIDprotocol pRecv = new HIDsys.HIDprotocol();
            logger.Trace("Receiving");
            result = HIDsys.ProtoRecv(socket, ref pRecv, timeout_ms);
            if (result != 0)
            {

                logger.Trace("Receiving response failed!");
                logger.Error("SendReceive: ProtoRecv(..) error; timeout_ms="+timeout_ms);
                state = STATE.ERROR;
                return -2;
            }
            xmlReceive = pRecv.msgtext;

            return 0;
        }


        /// <summary>
        /// Returns -2 if the stub is bound to any client, -1 if a stub with the same REQUESTNAME
        /// and ID is listed, and otherwise lists it and binds it here, even while disconnected.
        /// </summary>
        public int AssignDeviceStub(DeviceStub ds)
        {
            if (ds.hidClient != null) return -2; //DEVICE STILL HAS CLIENT; unassign first

            // check if registered already
            for (int i = 0; i < devicestublist.Count; i++)
            {
                if ((devicestublist[i].REQUESTNAME == ds.REQUESTNAME) && (devicestublist[i].ID == ds.ID))
                    return -1; // EXISTS ALREADY
            }

            devicestublist.Add(ds);

            ds.hidClient = this;
            return 0;
        }

        /// <summary>
        /// Matches by reference, not by name and ID; returns -1 when the stub is not listed,
        /// leaving its hidClient untouched.
        /// </summary>
        public int UnassignDeviceStub(DeviceStub ds)
        {
            for (int i = 0; i < devicestublist.Count; i++)
            {
                if (devicestublist[i] == ds)
                {
                    ds.hidClient = null;
                    devicestublist.Remove(ds);
                    return 0;
                }
            }
            return -1;
        }

        public void Dispose() // IDispose Interface
        {
            Shutdown();
        }

    }

}

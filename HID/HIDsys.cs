/*
 * Frames XML text into length-prefixed TCP packets and moves them over a socket. HIDprotocol
 * builds a packet from a sequence number, session guid and text, or parses one back. ProtoSend
 * writes the whole buffer through TCPSend, and ProtoRecv reads the fixed 52-byte header with
 * TCPRecv, takes the total size from it, reads the rest and parses it. The other static helpers
 * convert text for XML, map timeout kinds to XML names and parse enum names.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace HID
{
    public static class HIDsys
    {
        static NLog.Logger logger = NLog.LogManager.GetLogger("HID");

        static HIDsys()
        {
            logger.Trace("HIDsys (STATIC INSTANCE CREATED)");
        }

        public class HIDprotocol
        {
            /// <summary>
            /// Only the low 16 bits go into a packet, so the header's sequence field wraps from
            /// FFFF to 0000.
            /// </summary>
            public long seqnum;
            public Guid guid;
            public string msgtext;

            public int msgbufsize;
            public byte[] msgbuf;

            /// <summary>
            /// Builds a header-only 52-byte packet so msgbuf is set; ProtoRecv uses such an
            /// instance only as a target for disassembleTCPPackage.
            /// </summary>
            public HIDprotocol()
            {
                seqnum = 0;
                guid = Guid.Empty;
                msgtext = "";

                assembleTCPPackage();
            }
            public HIDprotocol(long _seqnum, Guid _guid, string _msgtext)
            {
                seqnum = _seqnum;
                guid = _guid;
                msgtext = _msgtext;
                assembleTCPPackage();
            }
            public HIDprotocol(byte[] _msgbuf)
            {
                disassembleTCPPackage(_msgbuf);
            }
            /// <summary>
            /// Layout: 3 marker bytes, the total size as six hex digits, a separator, the sequence
            /// number as four hex digits, a separator, the 36-character guid, a separator, then
            /// UTF-8 text from offset 52. For a 6-byte text and sequence 70000, the size field is
            /// 00003A (58) and the sequence field is 1170 (70000 masked to 4464).
            /// </summary>
            int assembleTCPPackage()
            {
                int i = 0;

                System.Text.Encoding useEncoding = new System.Text.UTF8Encoding();
                // Guid.ToString() gives the 36-character hyphenated form, all ASCII, so exactly 36
                // bytes are copied.
                byte[] sessionidBytes = useEncoding.GetBytes(guid.ToString());
                byte[] MsgTextBytes = useEncoding.GetBytes(msgtext);

                msgbufsize = 52 + MsgTextBytes.Length;
                msgbuf = new byte[msgbufsize];

                // ASSEMBLE PACKET HEADER
                msgbuf[0] = 0x68; // h
                msgbuf[1] = 0x69; // i
                msgbuf[2] = 0x64; // d
                // X6 zero-pads to six uppercase hex digits, each stored as one ASCII byte.
                string msgbufsize_hex = String.Format("{0,6:X6}", msgbufsize);
                msgbuf[3] = (byte)msgbufsize_hex[0];
                msgbuf[4] = (byte)msgbufsize_hex[1];
                msgbuf[5] = (byte)msgbufsize_hex[2];
                msgbuf[6] = (byte)msgbufsize_hex[3];
                msgbuf[7] = (byte)msgbufsize_hex[4];
                msgbuf[8] = (byte)msgbufsize_hex[5];
                msgbuf[9] = 0x5F;

                string seqnum_hex = String.Format("{0,4:X4}", seqnum & 0xFFFF);
                msgbuf[10] = (byte)seqnum_hex[0];
                msgbuf[11] = (byte)seqnum_hex[1];
                msgbuf[12] = (byte)seqnum_hex[2];
                msgbuf[13] = (byte)seqnum_hex[3];
                msgbuf[14] = 0x5F;

                i = 15;
                for (int j = 0; j < 36; j++) msgbuf[i++] = sessionidBytes[j];

                msgbuf[i++] = 0x7E;

                for (int j = 0; j < MsgTextBytes.Length; j++) msgbuf[i++] = MsgTextBytes[j];

                // 52 bytes header...
                return 0;
            }
            /// <summary>
            /// Reads the sequence number and guid from fixed offsets and takes everything from
            /// offset 52 as text; the size field is not compared with the array length. A non-hex
            /// sequence field or malformed guid throws FormatException, which ProtoRecv turns into
            /// -1.
            /// </summary>
            public int disassembleTCPPackage(byte[] _msgbuf)
            {
                msgbuf = _msgbuf;
                System.Text.Encoding useEncoding = new System.Text.UTF8Encoding();

                // PARSE PACKET HEADER
                seqnum = 0;
                string seqnumHEX = "";
                seqnumHEX += (char)msgbuf[10];
                seqnumHEX += (char)msgbuf[11];
                seqnumHEX += (char)msgbuf[12];
                seqnumHEX += (char)msgbuf[13];
                seqnum = int.Parse(seqnumHEX, System.Globalization.NumberStyles.HexNumber);

                guid = new Guid(useEncoding.GetString(msgbuf, 15, 36));
                msgbufsize = msgbuf.Length;

                msgtext = useEncoding.GetString(msgbuf, 52, msgbuf.Length - 52);
                return 0;
            }
        }

        /// <summary>
        /// Any result other than the full length gives -1; the write gets 100 ms.
        /// </summary>
        public static int ProtoSend(Socket socket, ref HIDprotocol p)
        {
            int sentbytes = TCPSend(socket, p.msgbuf, 0, p.msgbuf.Length, 100);
            if (sentbytes != p.msgbuf.Length) return -1;
            return 0;
        }
        /// <summary>
        /// Drains pending bytes by reading one at a time with a 1 ms receive timeout until a read
        /// throws, then restores the previous timeout.
        /// </summary>
        static void ClearSocketReceiveBuffer( Socket socket) {
            int prev = 0;
            try {
                prev = socket.ReceiveTimeout;
                socket.ReceiveTimeout = 1;
                int flushed = 0;
                byte[] flushbuffer = new byte[2];
                while (true) flushed += socket.Receive(flushbuffer, 0, 1, SocketFlags.None);
            }
            catch { }
            try {
                socket.ReceiveTimeout = prev;
            }
            catch { } 
        }
        /// <summary>
        /// Any TCPRecv failure, including the peer closing, a size field that is not hex or is
        /// under 52, or an unparsable header gives -1. The header read and the body read each get
        /// their own timeout_ms.
        /// </summary>
        public static int ProtoRecv(Socket socket, ref HIDprotocol p, int timeout_ms)
        {
            byte[] tempbuffer = new byte[52];

            int result = TCPRecv(socket, tempbuffer, 0, 52, timeout_ms);
            if (result < 0) return -1;

            int totalsize = 0;
            string tempstring = "";
            tempstring += (char)tempbuffer[3];
            tempstring += (char)tempbuffer[4];
            tempstring += (char)tempbuffer[5];
            tempstring += (char)tempbuffer[6];
            tempstring += (char)tempbuffer[7];
            tempstring += (char)tempbuffer[8];
            if (!int.TryParse(tempstring, System.Globalization.NumberStyles.AllowHexSpecifier,
                    System.Globalization.CultureInfo.InvariantCulture, out totalsize))
                return -1;
            // A size below the header length would make the body length negative.
            if (totalsize < 52) return -1;

            byte[] entirebuffer = new byte[totalsize];
            for (int i = 0; i < 52; i++) entirebuffer[i] = tempbuffer[i];

            result = TCPRecv(socket, entirebuffer, 52, totalsize - 52, timeout_ms);
            if (result < 0) return -1;
            try
            {
                p.disassembleTCPPackage(entirebuffer);
            }
            catch (FormatException)
            {
                return -1;
            }
            catch (OverflowException)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Resumes at offset plus bytes written after a partial send. Returns the count written, -1
        /// once timeout ms have passed before an attempt, or -2 on other errors; WouldBlock,
        /// IOPending and NoBufferSpaceAvailable are retried after 10 ms.
        /// </summary>
        public static int TCPSend(Socket socket, byte[] buffer, int offset, int size, int timeout)
        {
            int startTime = System.Environment.TickCount;

            int writen = 0;
            do
            {
                if (System.Environment.TickCount > startTime + timeout)
                    return -1;

                try
                {
                    writen += socket.Send(buffer, offset + writen,
                        size - writen, SocketFlags.None);

                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode == SocketError.WouldBlock ||
                        e.SocketErrorCode == SocketError.IOPending ||
                        e.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
                    {
                        // buffer is full, wait and try again assuming the timeout has 
                        // not passed
                        System.Threading.Thread.Sleep(10);
                    }
                    else
                    {
                        logger.Trace("HID IPRecv: Socket exception:" + e.Message);
                        System.Threading.Thread.Sleep(10);
                        return -2;
                    }
                }
                catch (Exception e)
                {
                    logger.Trace("HID IPSend: Exception:" + e.Message);
                    return -2;
                }
            } while (writen < size);

            return writen;
        }

        /// <summary>
        /// Reads exactly size bytes, with ReceiveTimeout set so one Receive cannot block past
        /// timeout. A TimedOut exception repeats the loop, whose elapsed-time check then returns
        /// -1; a timeout of 0 or less skips that check. Returns -3 when the peer closes and -2 on
        /// other errors.
        /// </summary>
        public static int TCPRecv(Socket socket, byte[] buffer, int offset, int size, int timeout)
        {
            socket.ReceiveTimeout = timeout;
            if (size == 0) return 0; // an empty text: Receive would wait for the next message
            int startTime = System.Environment.TickCount;

            int read = 0;
            do
            {
                if (timeout > 0)
                    if (System.Environment.TickCount > startTime + timeout)
                        return -1;

                try
                {
                    int received = socket.Receive(buffer, offset + read,
                        size - read, SocketFlags.None);

                    if (received == 0) return -3; // peer closed the connection
                    read += received;
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode == SocketError.WouldBlock ||
                        e.SocketErrorCode == SocketError.IOPending ||
                        e.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
                    {
                        System.Threading.Thread.Sleep(30);//some data available
                    }
                    else if (e.SocketErrorCode == SocketError.TimedOut)
                    {
                    }
                    else {
                        System.Threading.Thread.Sleep(10);
                        return -2;
                    }
                }
                catch
                {
                    return -2;
                }

            } while (read < size);

            return read;
        }
        /// <summary>
        /// A socket that polls readable within 1 ms yet has no bytes available has been closed by
        /// the peer, so that case returns false.
        /// </summary>
        static bool IsSocketConnected(Socket s)
        {
            bool readable = s.Poll(1000, SelectMode.SelectRead);
            bool noData = (s.Available == 0);
            if (readable && noData) return false;
            else return true;
        }


        /// <summary>
        /// HTML-encodes the text, so '&lt;' becomes '&amp;lt;' and '&amp;' becomes '&amp;amp;';
        /// null and empty strings come back unchanged.
        /// </summary>
        public static string EncodeText(string t)
        {
            if (String.IsNullOrEmpty(t)) return t;

            if (t == "") return "";
            t = System.Web.HttpUtility.HtmlEncode(t);

            return t;

        }
        /// <summary>
        /// Reverses EncodeText; null and empty strings come back unchanged.
        /// </summary>
        public static string DecodeText(string t)
        {
            if (String.IsNullOrEmpty(t)) return t;

            string result = String.Empty;
            result = System.Web.HttpUtility.HtmlDecode(t);
            return result;

        }

        /// <summary>
        /// Unknown values give NOTIMEOUT, as unknown names do in TIMEOUTTYPEfromxmlname.
        /// </summary>
        public static string TIMEOUTTYPExmlname(TIMEOUTTYPE tot)
        {
            switch (tot)
            {
                case TIMEOUTTYPE.NOTIMEOUT: return "NOTIMEOUT";
                case TIMEOUTTYPE.HARDTIMEOUT: return "HARD";
                case TIMEOUTTYPE.SOFTTIMEOUT: return "SOFT";
                default: return "NOTIMEOUT";
            }
        }
        /// <summary>
        /// Matching ignores case, so 'soft' gives SOFTTIMEOUT; a null name throws on ToUpper.
        /// </summary>
        public static TIMEOUTTYPE TIMEOUTTYPEfromxmlname(string TOTname)
        {
            switch( TOTname.ToUpper() ) {
                case "NOTIMEOUT": return TIMEOUTTYPE.NOTIMEOUT;
                case "HARD": return TIMEOUTTYPE.HARDTIMEOUT;
                case "SOFT": return TIMEOUTTYPE.SOFTTIMEOUT;
                default: return TIMEOUTTYPE.NOTIMEOUT;
            }
        }

        /// <summary>
        /// IsDefined compares names case-sensitively, so "ok" for REQUESTRESULT returns
        /// defaultvalue rather than OK; a null name throws.
        /// </summary>
        public static T StringToEnum<T>( string name, T defaultvalue ) {
            if (!Enum.IsDefined(typeof(T), name))
            {
                return defaultvalue;
            }
            return (T)Enum.Parse(typeof(T), name);
        }

    }

}
